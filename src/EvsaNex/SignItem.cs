/*
 * Attaches a component to each sign that binds the sign to one item and shows the total of that
 * item across the containers tracked by Search. AssignItem and ResetSign change the item, Save
 * writes its prefab hash to the sign's ZDO, and an RPC sends the hash to other peers. Those peers
 * resolve the hash through ObjectDB and recount locally. Start registers real signs in
 * Search.All.Signs and reloads the hash from the ZDO, and OnDestroy undoes both, while
 * build-placement previews skip this.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using BepInEx;
using BepInEx.Configuration;

using HarmonyLib;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Zen;
using Zen.Lib;
using Zen.Lib.Extensions;

using static Zen.Lib.Config.Config;

namespace EvsaNex
{
    [DisallowMultipleComponent]
    internal class SignItem : MonoBehaviour, ISign, IRedecorate
    {
        /// <summary>
        /// Caches the SignItem for each sign GameObject so the hover and interact patches avoid
        /// repeated component lookups. Entries are removed in OnDestroy and cleared in Shutdown.
        /// </summary>
        private static readonly Dictionary<GameObject, SignItem> LookupCache = new Dictionary<GameObject, SignItem>();

        /// <summary>
        /// Only successful lookups are cached, so a sign without a SignItem is probed with
        /// TryGetComponent on every call.
        /// </summary>
        internal static bool TryLookup(Sign sign, out SignItem signItem)
        {
            if (LookupCache.TryGetValue(sign.gameObject, out signItem)) return true;
            if (!sign.TryGetComponent(out signItem)) return false;

            LookupCache[sign.gameObject] = signItem;
            return true;
        }

        internal static void HotRestore()
        {
            PrefabInit.SignInit();
            var signs = FindObjectsByType<Sign>(FindObjectsSortMode.None);
            Logging<Plugin>.Warning($"HotRestore {signs.Length} signs");
            foreach (var s in signs)
            {
                PrefabInit.CreateStructure(s);
            }
        }

        /// <summary>
        /// Clears the cache and the search registry before destroying components. Destroy takes
        /// effect at the end of the frame, so the removals in each later OnDestroy find nothing
        /// left to remove.
        /// </summary>
        internal static void Shutdown()
        {
            LookupCache.Clear();
            Search.All.Signs.Clear();
            PrefabInit.RemoveStructure();
            var signItems = Resources.FindObjectsOfTypeAll<SignItem>();
            Logging<Plugin>.Info($"Cleaning up Signs: {signItems.Length}");
            foreach (var sign in signItems)
            {
                Destroy(sign);
            }
        }

        [SerializeField] internal Sign vanillaSign;
        [SerializeField] internal Piece piece;

        [SerializeField] internal GameObject origLayout;
        [SerializeField] internal GameObject itemLayout;

        [SerializeField] internal TextMeshProUGUI qtyText;
        [SerializeField] internal Image iconImage;
        [SerializeField] internal Image iconImageOutline;

        /// <summary>
        /// Example: a sign counting 50 of an item returns 50 for that item's name, and 0 for any
        /// other name or when nothing is assigned.
        /// </summary>
        public int GetItemAmount(string itemName) =>
            IsAssignedItem && ItemName == itemName ? ItemQty : 0;

        public Piece Piece => piece;

        public Vector3 Position => transform.position;

        public enum ViewMode
        {
            Normal,  // normal sign view
            ItemQty  // item info view
        }

        private int _itemQty;

        public ViewMode Mode { get; private set; }

        // true while this is the placement preview of a sign being built
        private bool _isBuildCursor = true;

        /// <summary>
        /// _nview is set in Start only for real signs. The default true of _isBuildCursor makes
        /// OnDestroy leave it alone if the component is destroyed before Start has run.
        /// </summary>
        private ZNetView _nview;
        private ItemDrop.ItemData _item;

        public bool IsAssignedItem => !(_item is null);
        public string ItemName => _item?.GetName() ?? string.Empty;
        /// <summary>
        /// Throws when no item is assigned, so callers check IsAssignedItem first. The result is
        /// the localized name, a newline, then the count from ToHumanString.
        /// </summary>
        public string ItemText => _item is null
            ? throw new InvalidOperationException("No item assigned")
            : $"{ItemName.Localize()}\n{ItemQty.ToHumanString()}";
        public Sprite ItemIcon => _item is null
            ? throw new InvalidOperationException("No item assigned")
            : _item.GetIcon();

        /// <summary>
        /// Every write goes through UpdateDisplayQty, so setting the count also refreshes the
        /// quantity label and the vanilla text widget.
        /// </summary>
        public int ItemQty
        {
            get => _itemQty;
            private set
            {
                _itemQty = value;
                UpdateDisplayQty();
            }
        }

        /// <summary>
        /// Both subscribed entries route here, and the sender's generic type tells which setting
        /// changed.
        /// </summary>
        private void OnConfigChanged(object sender, EventArgs a)
        {
            switch (sender)
            {
                case ConfigEntry<Color> textConfig:
                    SetTextColor(textConfig.Value);
                    break;
                case ConfigEntry<Configs.ItemDisplayMode> displayConfig:
                    UpdateDisplayMode(displayConfig.Value);
                    break;
            }
        }

        private void UpdateDisplayMode() => UpdateDisplayMode(Configs.ItemDisplayStyle.Value);

        /// <summary>
        /// An assigned sign in Icons mode shows the item layout. Text mode, or no item, falls back
        /// to the vanilla layout, which still carries the item text written by UpdateDisplayQty.
        /// </summary>
        private void UpdateDisplayMode(Configs.ItemDisplayMode mode)
        {
            var iconMode = mode == Configs.ItemDisplayMode.Icons;
            SetViewMode(IsAssignedItem && iconMode ? ViewMode.ItemQty : ViewMode.Normal);
        }

        private void SetTextColor(Color color)
        {
            // Unity's overloaded truth test catches both unset and destroyed objects, and this
            // method can run from a settings event at any time.
            if (!qtyText || !vanillaSign || !vanillaSign.m_textWidget) return;
            qtyText.color = color;
            vanillaSign.m_textWidget.color = color;
        }

        private void Start()
        {
            // Subscribing happens before the placement-ghost check, so previews follow setting
            // changes too. This is also why OnDestroy unsubscribes before its own early return.
            Configs.SignTextColor.SettingChanged += OnConfigChanged;
            Configs.ItemDisplayStyle.SettingChanged += OnConfigChanged;

            SetTextColor(Configs.SignTextColor.Value);
            UpdateDisplayMode(Configs.ItemDisplayStyle.Value);

            _isBuildCursor = Player.IsPlacementGhost(vanillaSign.gameObject);
            if (_isBuildCursor) return; // Ignore preview representation of pieces being constructed

            _nview = vanillaSign.m_nview;
            // Each real copy registers the handler, so SyncDisplayItem broadcasts reach every
            // peer's copy of the sign.
            _nview.Register(nameof(RPC_SyncDisplayItem), new Action<long, int>(RPC_SyncDisplayItem));

            Search.All.Signs.Add(this);

            // LoadFromZDO only sets the item. The count is taken a frame later through
            // Timing.NextFrame.
            LoadFromZDO();
            Timing.NextFrame(this, UpdateQty);
        }

        private void OnEnable()
        {
            // OnEnable runs before Start, when the layouts may not exist yet. In that case
            // SetViewMode returns without recording a mode.
            UpdateDisplayMode();
        }

        private void OnDisable()
        {
            SetViewMode(ViewMode.Normal);
        }

        private void OnDestroy()
        {
            Logging<Plugin>.Info($"Unloading {this} IsBuildCursor: {_isBuildCursor}");
            Configs.SignTextColor.SettingChanged -= OnConfigChanged;
            Configs.ItemDisplayStyle.SettingChanged -= OnConfigChanged;

            if (_isBuildCursor) return; // Don't try to clean up the build cursor sign

            _nview.Unregister(nameof(RPC_SyncDisplayItem));

            Search.All.Signs.Remove(this);
            LookupCache.Remove(vanillaSign.gameObject);
            Destroy(itemLayout);
        }

        public void OnRedecorateBefore()
        {
        }

        public void OnRedecorateAfter((Vector3 position, Quaternion rotation) before)
        {
            Logging<Plugin>.Info("Position changed, updating sign from nearby containers");
            // Recounts after the sign is moved, because the containers summed depend on the sign's
            // position.
            UpdateQty();
        }

        // Refresh count of nearby items
        public void UpdateQty()
        {
            // Unassigned signs keep their last count. Assigning through ItemQty refreshes the
            // display with the new sum.
            if (!IsAssignedItem) return;
            Logging<Plugin>.Info($"UpdateQty: {this}");
            ItemQty = Search.SumInRange<IContainer>(Search.All.Containers, ItemName, transform.position, 0f);
        }

        private void SetViewMode(ViewMode newMode)
        {
            if (Mode == newMode) return;
            // Mode stays unchanged when a layout is missing, so a later call for the same mode
            // still passes the equality check above and applies it.
            if (!origLayout || !itemLayout) return; // delay changing display mode until we have something prefabbed
            Mode = newMode;
            switch (Mode)
            {
                case ViewMode.Normal:
                    origLayout.SetActive(true);
                    itemLayout.SetActive(false);
                    break;
                case ViewMode.ItemQty:
                    origLayout.SetActive(false);
                    itemLayout.SetActive(true);
                    break;
                default:
                    throw new Exception($"Unknown view mode: {newMode}");
            }
        }
        
        /// <summary>
        /// Clears the sign locally, restores the default text, and stores hash 0 so reloads find no
        /// item. It then tells the other peers to clear.
        /// </summary>
        public void ResetSign()
        {
            Logging<Plugin>.Info("Reset sign");
            SetItem(null);
            SetVanillaSignText(null);
            Save();

            SyncDisplayItem();
        }

        private void SetVanillaSignText(string text)
        {
            text = text ?? vanillaSign.m_defaultText;
            vanillaSign.SetText(text);
        }

        private void SetItem(ItemDrop.ItemData item)
        {
            Logging<Plugin>.Info($"Set item: {item?.GetName() ?? "null"}");
            _item = item;
            // A null item leaves the old sprites in place. They are hidden anyway, because
            // UpdateDisplayMode then picks the Normal view.
            if (item != null)
            {
                iconImage.sprite = item.GetIcon();
                iconImageOutline.sprite = item.GetIcon();
            }

            UpdateDisplayMode();
        }

        public void AssignItem(ItemDrop.ItemData item)
        {
            Logging<Plugin>.Info($"AssignItem: {item.GetName()}");
            // The sign text becomes the localized item name and passes through the SetText patch.
            // Binding, saving, counting and broadcasting follow.
            SetVanillaSignText(item.GetName().Localize());
            SetItem(item);
            Save();
            UpdateQty();

            SyncDisplayItem();
        }

        private void SyncDisplayItem()
        {
            _nview.InvokeRPC(ZNetView.Everybody, nameof(RPC_SyncDisplayItem), _item?.GetPrefabHash() ?? 0);
        }

        private void RPC_SyncDisplayItem(long sender, int itemHash)
        {
            // The sender has already applied the change locally, so its own broadcast is ignored.
            if (sender == ZNet.GetUID()) return;

            Logging<Plugin>.Info($"Syncing display item");

            // Hash 0 means reset. The default text is written straight to the widget and the sign
            // is made viewable before the item is cleared.
            if (itemHash == 0)
            {
                Logging<Plugin>.Info($"Reset sign to default text");
                vanillaSign.SetWidgetText(vanillaSign.m_defaultText);
                vanillaSign.m_isViewable = true;

                SetItem(null);
                return;
            }

            if (!TryGetItemFromHash(itemHash, out var item)) return;

            SetItem(item);
            // Peers receive only the item and compute the count from their own view of the
            // containers.
            UpdateQty();
        }

        private void UpdateDisplayQty()
        {
            if (!IsAssignedItem) return;
            qtyText.text = ItemQty.ToHumanString();
            vanillaSign.SetWidgetText(ItemText);
        }

        /// <summary>
        /// Logs and fails when the hash matches no ObjectDB prefab or the prefab has no ItemDrop.
        /// Otherwise it yields that prefab's m_itemData.
        /// </summary>
        public static bool TryGetItemFromHash(int itemHash, out ItemDrop.ItemData item)
        {
            item = null;
            var prefab = ObjectDB.instance.GetItemPrefab(itemHash);
            if (!prefab)
            {
                Logging<Plugin>.Warning($"Prefab not found for itemhash {itemHash}.  Was the mod removed?");
                return false;
            }

            if (!prefab.TryGetComponent(out ItemDrop itemDrop))
            {
                Logging<Plugin>.Error($"ItemDrop component missing from {prefab.name}");
                return false;
            }

            item = itemDrop.m_itemData;
            return true;
        }

        private void LoadFromZDO()
        {
            var itemHash = _nview.GetZDO().GetInt(ZDOVars.s_itemPrefab);
            if (itemHash == 0) return;
            if (!TryGetItemFromHash(itemHash, out var item)) return;
            
            SetItem(item);
        }

        private void Save()
        {
            if (_item != null) Logging<Plugin>.Info($"Save item: {_item.GetName()}");
            // Ownership is claimed before the ZDO write.
            _nview.ClaimOwnership();
            _nview.GetZDO().Set(ZDOVars.s_itemPrefab, _item?.GetPrefabHash() ?? 0);
        }

        public override string ToString() => $"{(IsAssignedItem ? ItemName : (vanillaSign ? vanillaSign.GetText() : "(unknown)"))} {transform.position.XZY()}";

        /// <summary>
        /// Recounts the assigned signs within SignDetectRange of position whose item name is in
        /// items, skips those in ignoreSigns, and returns the ones recounted. Example: with one
        /// name, two matching signs nearby and one of them ignored, only the other is recounted and
        /// returned.
        /// </summary>
        public static HashSet<ISign> UpdateAffected(HashSet<string> items, Vector3 position, HashSet<ISign> ignoreSigns = null)
        {
            Logging<Plugin>.Info($"UpdateSigns at {position.XZY()}");
            if (items.Count == 0)
            {
                Logging<Plugin>.Info($"No items to update");
                return new HashSet<ISign>();
            }

            // find signs that need updating
            var sw = new Stopwatch();
            sw.Start();
            var updatedSigns = new HashSet<ISign>();
            foreach (var sign in Search.All.Signs.InRange(position, Configs.SignDetectRange.Value, true))
            {
                if (ignoreSigns?.Contains(sign) == true) continue;

                if (sign.IsAssignedItem && items.Contains(sign.ItemName))
                {
                    sign.UpdateQty();
                    updatedSigns.Add(sign);
                }
            }

            sw.Stop();
            
            Logging<Plugin>.Info($"Update {updatedSigns.Count} signs in {sw.ElapsedMilliseconds}ms");

            return updatedSigns;
        }
    }
}
