/*
 * Lets the player press a search input while hovering an item in the inventory or the piece
 * selection, to find that item in nearby containers. Hover patches on InventoryGrid record the
 * item under the mouse or gamepad cursor in _hoveredItem. Each Hud.Update then checks the input,
 * falls back to the current tooltip when no item is recorded, and calls Search.Find, which closes
 * the open panels on success. A transpiler keeps requirement tooltips unlocalized so their text
 * can match item names. RegisterInputs and CreateKeyHints bind the input and show its hints.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Zen;
using Zen.Lib;
using Zen.Lib.Controls;

namespace EvsaNex;

[HarmonyPatch]
internal static class SignUI
{
    /// <summary>
    /// Filled once, on the first tooltip lookup that finds it empty, with the name of every
    /// ObjectDB item that has an ItemDrop.
    /// </summary>
    private static readonly HashSet<string> ItemNameCache = new HashSet<string>();

    private static ItemDrop.ItemData _hoveredItem;

    private static class Inputs
    {
        public static readonly ActionString InventorySearch = ControlInputs.Create("$inventory_search");
    }

    internal static void RegisterInputs()
    {
        Inputs.InventorySearch.AddButton(GamepadInput.ButtonY);
        Inputs.InventorySearch.AddButton(Configs.InventorySearchKeyboard.Value);
    }

    internal static void CreateKeyHints()
    {
        KeyHint.Create(
            HintType.VerticalHints,
            Inputs.InventorySearch,
            order: 1
        );

        KeyHint.Create(
            HintType.PieceSelection,
            Inputs.InventorySearch,
            order: 1
        );
    }

    private static void BuildItemNameCache()
    {
        ItemNameCache.Clear();
        foreach (var gobj in ObjectDB.instance.m_items)
        {
            if (!gobj.TryGetComponent<ItemDrop>(out var item)) continue;
            var name = item.GetName();
            if (!name.IsNullOrWhiteSpace())
                ItemNameCache.Add(name);
        }
    }

    private static void HandleInventorySearch()
    {
        // With both panels closed, the remembered hover is dropped, so a stale item is not
        // searched the next time a panel opens.
        if (!InventoryGui.IsVisible() && !Hud.IsPieceSelectionVisible())
        {
            _hoveredItem = null;
            return;
        }

        // God mode bypasses the disabled-config check.
        if (!Configs.InventorySearchEnabled.Value && !Player.m_localPlayer.InGodMode()) return;
        // The search acts on button release, so holding the button fires it only once.
        if (!ZInput.GetButtonUp(Inputs.InventorySearch)) return;
        var name = _hoveredItem?.GetName() ?? string.Empty;
        _hoveredItem = null;

        if (name.IsNullOrWhiteSpace())
        {
            // Piece selection hover
            var uiElement = UITooltip.m_current;
            if (uiElement)
            {
                name = uiElement.m_topic;

                if (name.IsNullOrWhiteSpace() && !uiElement.m_text.IsNullOrWhiteSpace())
                    name = !uiElement.m_text.Contains("\n") ? uiElement.m_text : string.Empty;

                if (ItemNameCache.Count == 0)
                    BuildItemNameCache();

                // Tooltip text that is not a known item name is discarded, so hovering other UI
                // elements starts no search.
                if (!ItemNameCache.Contains(name))
                    name = string.Empty;
            }
        }

        if (name.IsNullOrWhiteSpace())
        {
            Logging<Plugin>.Info("No item selected for search");
            return;
        }

        var localPlayer = Player.m_localPlayer;
        // The search centers on the player; the callback, which delays input briefly and closes
        // the open panels, runs only when Search.Find shows a result message.
        Search.Find(Search.All.Containers, name, localPlayer.transform.position, Configs.PlayerDetectRange, true, true, true, true, () => {
            PlayerController.SetTakeInputDelay(0.5f);
            if (InventoryGui.IsVisible())
                InventoryGui.instance.Hide();

            if (Hud.IsPieceSelectionVisible())
                Hud.HidePieceSelection();
        });
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    [HarmonyPostfix]
    private static void InventoryGui_Show()
    {
        _hoveredItem = null;
    }

    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.GetGamepadSelectedItem))]
    [HarmonyPostfix]
    private static void InventoryGrid_GetGamepadSelectedItem(InventoryGrid __instance, ItemDrop.ItemData __result)
    {
        // Gamepad and mouse hovers are tracked by separate patches, and each ignores the other
        // mode so they do not overwrite each other.
        if (!ZInput.IsGamepadActive()) return;
        _hoveredItem = __result;
    }

    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.GetHoveredElement))]
    [HarmonyPostfix]
    private static void InventoryGrid_GetHoveredElement(InventoryGrid __instance, InventoryElement __result)
    {
        if (ZInput.IsGamepadActive()) return;
        if (__result == null) return;

        var viewArea = __instance.GetComponent<RectMask2D>();
        // Elements outside the grid's visible mask area, such as scrolled-off slots, are ignored.
        if (!viewArea.canvasRect.Contains(viewArea.rectTransform.InverseTransformPoint(ZInput.pointerPosition))) return;
        _hoveredItem = __instance.m_inventory.GetItemAt(__result.Position.x, __result.Position.y);
    }

    [HarmonyPatch(typeof(Hud), nameof(Hud.Update))]
    [HarmonyPostfix]
    private static void Hud_Update()
    {
        HandleInventorySearch();
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetupDragItem))]
    [HarmonyPostfix]
    private static void InventoryGui_SetupDragItem(InventoryGui __instance)
    {
        // The drop button takes raycasts only while a drag object exists.
        __instance.m_dropButton.image.raycastTarget = __instance.m_dragGo;
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.SetupRequirement))]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> InventoryGui_SetupRequirement(IEnumerable<CodeInstruction> codes)
    {
        // Stands in for Localize and passes its input through unchanged, so the tooltip keeps the
        // raw, unlocalized item name.
        string LocalizeIntercept(Localization s, string text)
        {
            return text;
        }

        // Only the first Localize call whose result is stored straight into UITooltip.m_text is
        // replaced; ThrowIfInvalid fails the patch when that instruction pair is not found.
        return new CodeMatcher(codes)
            .MatchStartForward([
                new CodeMatch(OpCodes.Callvirt, AccessTools.Method(typeof(Localization), nameof(Localization.Localize), [typeof(string)])),
                new CodeMatch(OpCodes.Stfld, AccessTools.Field(typeof(UITooltip), nameof(UITooltip.m_text)))
            ]).ThrowIfInvalid("Invalid IL match")
            .SetInstruction(new CodeInstruction(OpCodes.Call, ((System.Func<Localization, string, string>)LocalizeIntercept).Method))
            .InstructionEnumeration();
    }
}
