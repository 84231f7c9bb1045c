/*
 * Base for item sources that live on placed pieces rather than in container inventories. Unity
 * enables each instance before Start, so it joins the shared search list at once and leaves it
 * when disabled or destroyed. Start then drops any instance not on a valid Piece, runs the
 * subclass Setup and asks the signs near it to refresh for its item names. Moving the piece
 * refreshes signs at both the old and the new position, and the static helpers let game patches
 * trigger the same refresh.
 */
using BepInEx;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zen.Lib;

namespace EvsaNex
{
    /// <summary>
    /// Provides item search capabilities having Start/Destroy event integrations
    /// </summary>
    internal abstract class WatcherBase : MonoBehaviour, IContainer, IRedecorate
    {
        private Piece _piece;
        /// <summary>
        /// Set from OnDestroy onward, so helpers can skip a watcher whose teardown is under way
        /// even though Unity's null check still passes for it then.
        /// </summary>
        protected bool IsDestroyed { get; private set; }

        public Piece Piece => _piece;
        public Vector3 Position => transform.position;

        protected abstract void Setup();

        /// <summary>
        /// The number of times an itemName has been found.
        /// If 2 stacks of "stone" are found, returns 2.
        /// </summary>
        public abstract int GetItemAmount(string itemName);
        /// <summary>
        /// Get a hashset containing all the items this watcher exposes
        /// </summary>
        public abstract HashSet<string> GetItemNames();

        public virtual void OnRedecorateBefore()
        {
        }

        public virtual void OnRedecorateAfter((Vector3 position, Quaternion rotation) before)
        {
            Logging.Info("After move, updating signs...");
            Logging.Info("Updating signs at old position");
            // Names are taken once and used for both positions; the signs updated at the old
            // position are handed to the second call.
            var itemNames = GetItemNames();
            var affectedSigns = SignItem.UpdateAffected(itemNames, before.position, null);
            Logging.Info("Updating signs at new position");
            SignItem.UpdateAffected(itemNames, transform.position, affectedSigns);
        }

        private void Start()
        {
            if (!TryGetComponent(out _piece))
            {
                Logging.Warning($"{GetType()} Must be attached to pieces.");
                Destroy(this);
                return;
            }
            // Uses this class's own check; subclasses apply a stricter check of their own in
            // Setup.
            if (!IsValidPiece(_piece))
            {
                _piece = null;
                Destroy(this);
                return;
            }

            Logging.Info($"{GetType()} Start");
            Setup();
            SignItem.UpdateAffected(GetItemNames(), transform.position, null);
        }

        private void OnEnable()
        {
            Search.All.Containers.Add(this);
        }

        private void OnDisable()
        {
            Search.All.Containers.Remove(this);
        }

        protected virtual void OnDestroy()
        {
            IsDestroyed = true;
        }

        public override string ToString()
        {
            return $"{GetType()}: {(_piece ? _piece.name : "unknown")} {transform.position.XZY()}";
        }

        internal static void Shutdown()
        {
            // Iterates a copy of the search list and destroys only WatcherBase entries; container
            // watchers are left to their own shutdown.
            foreach (var container in Search.All.Containers.ToArray())
            {
                if (container is WatcherBase w) Destroy(w);
            }
        }

        protected static bool IsValidPiece(Piece piece, bool isPrefab = false)
        {
            // With isPrefab true the placement test is waived; placement ghosts and pieces whose
            // prefab name is in IgnoredPieces fail either way.
            var isPlaced = piece.IsPlacedByPlayer() || isPrefab;
            var isGhost = Player.IsPlacementGhost(piece.gameObject);
            var name = Utils.GetPrefabName(piece.name);
            return !(Configs.IgnoredPieces.Value.Contains(name, true)
                || !isPlaced
                || isGhost);
        }

        internal static void UpdateAffectedSigns(GameObject g)
        {
            if (g.TryGetComponent(out WatcherBase watcher))
            {
                UpdateAffectedSigns(watcher);
            }
        }

        internal static void UpdateAffectedSigns(WatcherBase watcher)
        {
            if (!watcher || watcher.IsDestroyed) return;
            Logging.Info($"Update affected signs: {watcher.name}");
            SignItem.UpdateAffected(watcher.GetItemNames(), watcher.transform.position, null);
        }
    }
}
