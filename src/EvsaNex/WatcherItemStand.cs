/*
 * Exposes the one item hung on an item stand, counted as 1, for the stand prefabs in PrefabNames.
 * A Harmony prefix and postfix on the stand's visual-item setter refresh nearby signs both before
 * and after the item changes. They pass the incoming item hash through a temporary override, so
 * the prefab check resolves that item instead of the attached one. Watchers are added to the stand
 * prefabs at init and to existing stands on hot restore.
 */
using BepInEx;
using HarmonyLib;
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using Zen.Lib;

namespace EvsaNex
{
    /// <summary>
    /// This watcher retrieves the current attached item from item stands
    /// </summary>
    [HarmonyPatch]
    internal class WatcherItemStand : WatcherBase
    {
        private ItemStand _itemStand;
        /// <summary>
        /// Nonzero only during UpdateSignsWithItem; zero means the attached item is used.
        /// </summary>
        private int _itemOverridePrefabHash;

        public override HashSet<string> GetItemNames()
        {
            if (!_itemStand || _itemStand.m_currentItemName.IsNullOrWhiteSpace())
            {
                // One set is reused and cleared on every call, so it holds at most one name, and a
                // result a caller got earlier changes with the next call.
                _itemNames.Clear();
            }
            else
            {
                _itemNames.Clear();
                _itemNames.Add(_itemStand.m_currentItemName);
            }
            return _itemNames;
        }

        /// <summary>
        /// Item should always be there if placed, so we won't have run this
        /// every collection check for container items.
        /// </summary>
        public override int GetItemAmount(string itemName)
        {
            return _itemStand && _itemStand.m_currentItemName == itemName
                && IsCurrentItem(itemName) ? 1 : 0;
        }

        private bool IsCurrentItem(string itemName)
        {
            if (!_itemStand) return false;
            // Resolves the prefab from the override hash when it is set, otherwise from the
            // stand's attached item, and passes only if that prefab's item name equals itemName.
            return GlobalStatic.TryGetPrefab<ItemDrop>(_itemOverridePrefabHash != 0 ? _itemOverridePrefabHash
                : _itemStand.GetAttachedItem(), out var prefab, true)
                && ItemDataExt.GetName(prefab) == itemName;
        }

        private readonly HashSet<string> _itemNames = new HashSet<string>();
        private static readonly string[] PrefabNames = { "itemstand", "itemstandh", "Placeable_HardRock" };

        protected override void Setup()
        {
            if (!Piece || !IsValidPiece(Piece))
            {
                Destroy(this);
                return;
            }
            // Validity is settled before this point, so a valid stand piece lacking an ItemStand
            // component throws instead of being dropped.
            if (!TryGetComponent(out _itemStand)) throw new MissingComponentException(nameof(ItemStand));
        }

        internal static void HotRestore(Piece piece)
        {
            if (!IsValidPiece(piece)) return;
            Logging.Warning("Hot restore WatcherItemStand");
            piece.gameObject.AddComponent<WatcherItemStand>();
        }

        internal static void InitPrefabs()
        {
            foreach (var name in PrefabNames)
            {
                var piece = GlobalStatic.GetPrefab<Piece>(name, false);
                if (!(piece && IsValidPiece(piece, true))) continue;
                Logging.Info($"Add watcher to {piece.m_name}");
                piece.gameObject.AddComponent<WatcherItemStand>();
            }

        }

        private static bool IsValidPiece(Piece piece, bool isPrefab = false)
        {
            var name = Utils.GetPrefabName(piece.name);
            return PrefabNames.ContainsString(name)
                && WatcherBase.IsValidPiece(piece, isPrefab);
        }

        private void UpdateSignsWithItem(int itemHash)
        {
            Logging.Info($"Update signs using itemHash: {itemHash}");
            _itemOverridePrefabHash = itemHash;
            UpdateAffectedSigns(this);
            // Reset right after the update so later amount queries go back to the attached item.
            _itemOverridePrefabHash = 0;
        }

        [HarmonyPatch(typeof(ItemStand), nameof(ItemStand.SetVisualItem))]
        private static class ItemStandSetVisualItem
        {
            [UsedImplicitly]
            private static void Prefix(ItemStand __instance, int itemHash, ref WatcherItemStand __state)
            {
                // Intention is to update signs before the change.
                if (__instance.m_visualHash == itemHash) return;
                if (!__instance.TryGetComponent(out WatcherItemStand w)) return;
                w.UpdateSignsWithItem(itemHash);
                __state = w;
            }

            [UsedImplicitly]
            private static void Postfix(ItemStand __instance, int itemHash, WatcherItemStand __state)
            {
                // Intention is to update signs after the change.
                if (__state) __state.UpdateSignsWithItem(itemHash);
            }
        }
    }
}
