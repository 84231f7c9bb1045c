// Replacement for Zen.Lib (written from the plug-in's calls): extension methods for positions, pieces, behaviours, strings and numbers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Zen.Lib
{
    public static class VectorExt
    {
        public static float DistanceTo(this Vector3 a, Vector3 b) => (a - b).magnitude;

        public static float DistanceToSqr(this Vector3 a, Vector3 b) => (a - b).sqrMagnitude;

        /// <summary>The position for logs as "(x, z, y)": map coordinates first, height last.</summary>
        public static string XZY(this Vector3 v) => FormattableString.Invariant($"({v.x:F1}, {v.z:F1}, {v.y:F1})");

        /// <summary>True when the local player may access the wards over that point (flash: a denying ward flashes).</summary>
        public static bool CanAccessWard(this Vector3 point, bool flash = false) => PrivateArea.CheckAccess(point, 0f, flash);
    }

    public static class ComponentExt
    {
        /// <summary>The ward check at the object's position.</summary>
        public static bool CanAccessWard(this Component component, bool flash = false) => component.transform.position.CanAccessWard(flash);

        /// <summary>Piles and stacks: prefab names ending in "_stack" or "_pile".</summary>
        public static bool IsStackOrPile(this Piece piece)
        {
            var name = piece.GetPrefabName();
            return name.EndsWith("_stack", StringComparison.Ordinal) || name.EndsWith("_pile", StringComparison.Ordinal);
        }

        /// <summary>Runs the action after the delay, on a coroutine of the owner.</summary>
        public static Coroutine Delay(this MonoBehaviour owner, float seconds, Action action) =>
            owner.StartCoroutine(DelayRoutine(seconds, action));

        private static IEnumerator DelayRoutine(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }

    public static class StringExt
    {
        public static bool ContainsString(this IEnumerable<string> list, string value) => list.Contains(value, StringComparer.Ordinal);

        /// <summary>The text localized, with the words filling its parameters.</summary>
        public static string Localize(this string text, params string[] words)
        {
            var loc = Localization.instance;
            if (loc == null) return text;
            return words.Length == 0 ? loc.Localize(text) : loc.Localize(text, words);
        }

        /// <summary>A short count: as is below 1000, else one truncated decimal and k, M or B (1234 → "1.2k", 12345 → "12.3k").</summary>
        public static string ToHumanString(this int value)
        {
            long n = Math.Abs((long)value);
            var sign = value < 0 ? "-" : "";
            if (n < 1000) return sign + n.ToString(CultureInfo.InvariantCulture);
            var (unit, suffix) = n >= 1_000_000_000 ? (1_000_000_000L, "B") : n >= 1_000_000 ? (1_000_000L, "M") : (1000L, "k");
            var tenths = n * 10 / unit;
            return sign + (tenths / 10.0).ToString("0.#", CultureInfo.InvariantCulture) + suffix;
        }
    }
}

namespace Zen.Lib.Extensions
{
    public static class StringExtensionMethods
    {
        private static readonly Regex Tags = new Regex("<[^<>]*>");

        /// <summary>The text without rich-text tags (anything in angle brackets); null gives "".</summary>
        public static string RemoveRichTextTags(this string text) => text == null ? string.Empty : Tags.Replace(text, string.Empty);
    }
}
