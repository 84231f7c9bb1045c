/*
 * Keeps signs in step with a chest's contents. Unless the chest is ignored, Start registers the
 * watcher in the shared search list and subscribes to the inventory's change event. Each change
 * rebuilds per-name totals, compares them with the previous revision and asks SignItem to refresh
 * signs near the chest for only the names that differ. On destroy it reports every held name at
 * zero before leaving the list, and moving the chest refreshes signs at both positions. It does
 * not derive from WatcherBase, so it has its own shutdown and hot restore.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zen.Lib;
using static EvsaNex.Configs;

namespace EvsaNex
{
    /// <summary>
    /// This watcher monitors the inventory of this container
    /// </summary>
    public class WatcherContainer : MonoBehaviour, IContainer, IRedecorate
    {
        private Container _container;

        public int GetItemAmount(string itemName)
        {
            return ItemTotals[itemName];
        }

        public Piece Piece => _container.m_piece;
        public Vector3 Position => transform.position;
        public HashSet<string> GetItemNames()
        {
            return ItemTotals.Keys.ToHashSet();
        }

        private Zen.Lib.Tally _itemTotalsCache;
        /// <summary>
        /// Sums the inventory lazily on first read; ContainerChanged replaces the cache on every
        /// change, so reads in between reuse the same tally.
        /// </summary>
        private Zen.Lib.Tally ItemTotals
        {
            get { return _itemTotalsCache ?? (_itemTotalsCache = _container.GetInventory().SumItemsByName()); }
            set { _itemTotalsCache = value; }
        }

        // There not a good solution for checking for new items when last an item was removed and no longer
        // exists in the inventory, so track the last change made.
        private Zen.Lib.Tally _itemTotalsLastRevision;

        internal static bool IsIgnored(Container container)
        {
            if (!container) return true;
            var go = container.gameObject;
            bool isPrivate = container.m_privacy == Container.PrivacySetting.Private;
            bool isPlacedByPlayer = container.m_piece && container.m_piece.IsPlacedByPlayer();
            bool isVehicle = container.m_wagon || go.GetComponentInParent<Ship>();
            bool isGhost = Player.IsPlacementGhost(go);
            // The chest is ignored when its piece's prefab name is in IgnoredPieces, or when it is
            // private, a placement ghost, not placed by a player, or part of a wagon or ship; for
            // example a player-placed public chest on a ship is still ignored because of the
            // vehicle test.
            bool result = 
                (container.m_piece && Configs.IgnoredPieces.Value.Contains(container.m_piece.gameObject.GetPrefabName(), true)
                || isPrivate
                || isGhost
                || !isPlacedByPlayer)
                || isVehicle;
            if (result)
            {
                Logging.Info($"Ignored: {container.name} {container.transform.position} " +
                    $"IsBuildCursor: {isGhost} IsPrivateChest: {isPrivate} IsPlacedByPlayer: {isPlacedByPlayer} IsVehicle: {isVehicle}");
            }
            return result;
        }

        internal static void HotRestore()
        {
            // If mod was hot reloaded and world is ongoing, initialize things again.
            var containers = Object.FindObjectsByType<Container>(FindObjectsSortMode.None);
            Logging.Warning($"HotRestore: {containers.Length} containers");
            foreach (var container in containers)
            {
                if (IsIgnored(container)) continue;
                Logging.Debug("Init WatcherContainer");
                container.gameObject.AddComponent<WatcherContainer>();
            }
        }

        internal static void Shutdown()
        {
            var containers = Object.FindObjectsByType<WatcherContainer>(FindObjectsSortMode.None);
            Logging.Info($"- Containers: {containers.Length}");
            // Destroying each watcher runs its OnDestroy, which for registered watchers reports
            // their items at zero to nearby signs.
            foreach (var wc in containers)
            {
                Destroy(wc);
            }
        }

        private void Awake()
        {
            // Cached in Awake so that IsIgnored in Start and the property getters have the
            // container.
            _container = GetComponent<Container>();
        }

        /// <summary>
        /// The inventory handler is added only for watched containers, and OnDestroy removes it
        /// only for a watcher that Start added to the search list.
        /// </summary>
        private void Start()
        {
            if (IsIgnored(_container))
            {
                Logging.Info("Destroying");
                Destroy(this);
                return;
            }
            if (!_container.m_piece)
            {
                // Filling a missing piece from a parent keeps the Piece property from returning
                // null for chests whose Container sits below the Piece.
                _container.m_piece = transform.GetComponentInParent<Piece>();
            }
            Logging.Info($"Start Watching: {this}");
            Search.All.Containers.Add(this);
            _container.GetInventory().m_onChanged += OnInventoryChanged;
        }

        private void OnInventoryChanged()
        {
            ContainerChanged(false);
        }

        private void OnDestroy()
        {
            if (!Search.All.Containers.Contains(this)) return;
            // Unsubscribing first leaves no handler pointing at a destroyed watcher.
            _container.GetInventory().m_onChanged -= OnInventoryChanged;
            Logging.Info($"Watched container destroyed {this}");
            ContainerChanged(true); // Run this first. It needs to find destroyed stuff in old SumItemsByName cache.
            Search.All.Containers.Remove(this);
            Logging.Debug($"Stop Watching: {this}");
        }

        public void OnRedecorateBefore()
        {
        }

        public void OnRedecorateAfter((Vector3 position, Quaternion rotation) before)
        {
            // This object was moved and had keys mapped. They all need adjusted.
            Logging.Info("After move, updating signs...");
            Logging.Info("Updating signs at old position");
            // Sums the inventory afresh here instead of reading the cached totals.
            var itemNames = _container.GetInventory().SumItemsByName().Keys.ToHashSet();
            var affectedSigns = SignItem.UpdateAffected(itemNames, before.position, null);
            Logging.Info("Updating signs at new position");
            SignItem.UpdateAffected(itemNames, transform.position, affectedSigns);
        }

        private void ContainerChanged(bool destroyed)
        {
            Logging.Info($"Container Changed: {this} destroyed: {destroyed}");
            if (!destroyed)
            {
                ItemTotals = _container.GetInventory().SumItemsByName();
            }
            else
            {
                // On destroy each current item name is set to zero, so a chest with 20 wood and 5
                // stone is compared as wood 0 and stone 0 against its last revision, and signs can
                // drop its counts.
                ItemTotals = new Zen.Lib.Tally();
                foreach (var item in _container.GetInventory().GetAllItems())
                {
                    ItemTotals[item.GetName()] = 0;
                }
            }
            var itemNames = ItemTotals.Diff(_itemTotalsLastRevision);
            // Stored after the diff so the next change compares against this state.
            _itemTotalsLastRevision = ItemTotals;

            // Stops here when no name differs, so no signs are refreshed.
            if (itemNames.Count == 0)
            {
                Logging.Info($"No changes detected");
                return;
            }

            Logging.Info($"Changed Items: {itemNames.Count}: {string.Join(", ", itemNames)}");

            SignItem.UpdateAffected(itemNames, transform.position, null);
        }

        public override string ToString()
        {
            return $"{_container.m_name} {transform.position.XZY()}";
        }
    }
}
