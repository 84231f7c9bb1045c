// Replacement for Zen.Lib (written from the plug-in's calls): named input actions bound to keys and gamepad buttons, and on-screen key hints.
using System.Collections.Generic;
using UnityEngine;

namespace Zen.Lib.Controls
{
    public enum GamepadInput
    {
        ButtonA,
        ButtonB,
        ButtonX,
        ButtonY,
        Select,
        Start
    }

    public enum HintType
    {
        VerticalHints,
        PieceSelection
    }

    /// <summary>A named input action; its name is the ZInput button name.</summary>
    public sealed class ActionString
    {
        internal ActionString(string name) => Name = name;

        public string Name { get; }

        public void AddButton(GamepadInput button) => ZInput.AddButton(Name, ButtonName(button));

        public void AddButton(KeyCode key) => ZInput.AddButton(Name, key);

        public static implicit operator string(ActionString action) => action?.Name;

        public override string ToString() => Name;

        /// <summary>The game's gamepad button name, e.g. "JoyButtonY".</summary>
        private static string ButtonName(GamepadInput button) => button switch
        {
            GamepadInput.Select => "JoyBack",
            GamepadInput.Start => "JoyStart",
            _ => "Joy" + button
        };
    }

    public static class ControlInputs
    {
        /// <summary>The game's alt-function gamepad button.</summary>
        public const string JoyAlt = "JoyAltKeys";

        public static ActionString Create(string name) => new ActionString(name);
    }

    public static class KeyHint
    {
        public readonly record struct Hint(HintType Type, string Action, int Order);

        private static readonly List<Hint> Hints = new List<Hint>();

        /// <summary>The key hints shown, in the order created.</summary>
        public static IReadOnlyList<Hint> Shown => Hints.AsReadOnly();

        /// <summary>Shows a hint for the action; the same hint twice is shown once.</summary>
        public static void Create(HintType type, ActionString action, int order = 0)
        {
            var hint = new Hint(type, action, order);
            if (!Hints.Contains(hint)) Hints.Add(hint);
        }

        internal static void Clear() => Hints.Clear();
    }
}
