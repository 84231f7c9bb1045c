/*
 * Harmony patches that route the game's Sign hover, interact, use-item, text and permission
 * handling through the SignItem attached to a sign. Every patch that looks up a SignItem leaves
 * signs without one to the game. Interacting with an assigned sign starts a container search
 * instead of opening the text editor. Using an item on a sign assigns that item, or resets the
 * sign if the item is already assigned. The text patches strip rich-text tags when configured and
 * choose a font style from the first two characters.
 */
using System.Text;

using BepInEx;

using HarmonyLib;

using TMPro;

using UnityEngine;

using Zen;
using Zen.Lib;

using static Zen.Lib.Extensions.StringExtensionMethods;
using static Zen.Lib.UIColor;

namespace EvsaNex
{
    [HarmonyPatch(typeof(Sign))]
    internal static class SignPatch
    {
        /// <summary>
        /// Text that is blank once tags are stripped, or that equals the default text, counts as
        /// none.
        /// </summary>
        private static bool HasTextAssigned(this Sign sign)
        {
            var text = sign.GetText().RemoveRichTextTags();
            return !text.IsNullOrWhiteSpace() && text != sign.m_defaultText;
        }

        /// <summary>
        /// Writes only the local current-text field and the widget, without going through
        /// Sign.SetText, so the SetText prefix and its tag stripping do not apply.
        /// </summary>
        internal static void SetWidgetText(this Sign sign, string text)
        {
            sign.m_currentText = text;
            sign.m_textWidget.text = text;
        }

        /// <summary>
        /// A shared buffer for hover text, cleared at the start of each use.
        /// </summary>
        private static readonly StringBuilder Sb = new StringBuilder();

        [HarmonyPostfix, HarmonyPatch(typeof(Sign), nameof(Sign.Awake))]
        private static void Sign_Awake(Sign __instance)
        {
            __instance.m_textWidget.ApplyOutline();
        }

        [HarmonyPrefix, HarmonyPatch(nameof(Sign.GetHoverText))]
        private static void GetHoverText(Sign __instance, ref bool __runOriginal, ref string __result)
        {
            // Until the plugin is initialized, the game's own hover text is kept.
            if (!ZenMod<Plugin>.Initialized) return;
            if (!SignItem.TryLookup(__instance, out var signItem)) return;

            __runOriginal = false;
            Sb.Clear();

            Sb.Append(__instance.m_name);
            switch (signItem.Mode)
            {
                // An assigned sign in Text display style also shows the Normal view, which is why
                // the item name can appear in this branch.
                case SignItem.ViewMode.Normal:
                    if (__instance.CanAccessWard())
                    {
                        Sb.Append($"\n{UI.PromptInteract} $piece_sign_input");
                        Sb.Append($"\n{UI.PromptUseItem} $hud_switchitem");
                    }

                    if (signItem.IsAssignedItem)
                    {
                        Sb.Append($"\n<color={MinorInfo}>{signItem.ItemName}</color>");
                    }
                    else if (__instance.HasTextAssigned())
                    {
                        var signText = __instance.GetText().RemoveRichTextTags();
                        Sb.Append($"\n<color={MinorInfo}>“{signText}”</color>");
                    }

                    break;

                case SignItem.ViewMode.ItemQty:
                    var itemName = signItem.ItemName;
                    if (!__instance.CanAccessWard())
                    {
                        Sb.Append($"\n<color={MinorInfo}>{itemName}</color>");
                    }
                    else
                    {
                        Sb.Append($"\n{UI.PromptInteract} $inventory_search");
                        Sb.Append($"\n{UI.PromptUseItem} $hud_switchitem");
                        Sb.Append($"\n<color={MinorInfo}>{itemName}</color>");
                        // Large counts add the exact figure with group separators. For example,
                        // 12345 appends 12,345 in a culture that groups with commas.
                        if (signItem.ItemQty >= 10000)
                            Sb.Append($"<color={MinorInfo}>  {signItem.ItemQty:n0}</color>");
                    }

                    break;

                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            __result = Sb.ToString().Localize();
        }

        [HarmonyPrefix, HarmonyPatch(nameof(Sign.Interact))]
        public static void Interact(Sign __instance, bool hold, bool alt, ref bool __runOriginal, ref bool __result)
        {
            if (!SignItem.TryLookup(__instance, out var signItem)) return;

            __runOriginal = false; // we're replacing base functionality
            if (!__instance.CanAccessWard())
            {
                __result = false;
                return;
            }

            // Unassigned signs let the original run, so the game's text editor opens as usual.
            if (!signItem.IsAssignedItem)
            {
                __runOriginal = true;
                __result = true;

                return;
            }

            // search on the initial press only, not while the button is held
            if (!hold)
            {
                Search.Find(Search.All.Containers, signItem.ItemName, signItem.transform.position, Configs.SignDetectRange.Value, true, true, true, true, null);
            }

            __result = false; // don't show text editor
        }

        /// <summary>
        /// The very low priority makes this prefix run after the others. It steps aside if any of
        /// them already cancelled the original.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(nameof(Sign.UseItem)),
         HarmonyPriority(Priority.VeryLow)]
        private static void UseItem(Sign __instance, ref bool __runOriginal, ref bool __result, ItemDrop.ItemData item)
        {
            if (!SignItem.TryLookup(__instance, out var signItem)) return;
            if (!__runOriginal) return;

            // Rejected items return while __runOriginal is still true, so the game's own UseItem
            // runs for them.
            if (Configs.StackableOnly.Value && !item.IsStackable())
            {
                Logging<Plugin>.Info($"Configured to only allow stackable items");
                return;
            }

            if (Configs.IgnoredItems.Value.Contains(item.GetPrefabName(), true))
            {
                Logging<Plugin>.Info($"Configured to explicitly ignore assignment of: {item.GetPrefabName()}");
                return;
            }

            __result = true;
            __runOriginal = false; // explicitly replace functionality

            // Without ward access the use is reported as handled, but nothing changes.
            if (!__instance.CanAccessWard(true)) return;

            // Using the already-assigned item again toggles the sign back to empty.
            if (signItem.ItemName == item.GetName())
            {
                signItem.ResetSign();
                return;
            }

            signItem.AssignItem(item);
        }

        [HarmonyPostfix, HarmonyPatch(nameof(Sign.UpdateText))]
        private static void UpdateText(Sign __instance)
        {
            var widget = __instance.m_textWidget;
            var text = widget.text ?? string.Empty;
            // Example: "Wood" gets Bold and SmallCaps, while "WOOD" or a one-character text gets
            // Bold only.
            if (text.Length >= 2 && char.IsUpper(text[0]) && char.IsLower(text[1]))
                widget.fontStyle = FontStyles.Bold | FontStyles.SmallCaps;
            else
                widget.fontStyle = FontStyles.Bold;
        }

        [HarmonyPrefix, HarmonyPatch(nameof(Sign.SetText))]
        private static void SetText(Sign __instance, ref string text)
        {
            // Runs before the original, so the original receives the stripped text.
            if (Configs.NoRichTextTags.Value)
            {
                text = text.RemoveRichTextTags();
            }
        }

        [HarmonyPostfix, HarmonyPatch(nameof(Sign.OnCheckPermissionCompleted))]
        private static void Sign_OnCheckPermissionCompleted(Sign __instance)
        {
            // After the original finishes, assigned signs get their item name and count back in
            // the widget.
            if (!SignItem.TryLookup(__instance, out var signItem)) return;
            if (signItem.IsAssignedItem) SetWidgetText(__instance, signItem.ItemText);
        }
    }
}
