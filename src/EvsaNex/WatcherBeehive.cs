/*
 * Exposes the honey held by beehive pieces as a searchable item whose amount is the hive's honey
 * level, not a stack count. Watchers are attached to the beehive prefab at init and to existing
 * hives on hot restore, and a postfix on the level increase refreshes nearby signs.
 */
using HarmonyLib;
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using Zen.Lib;

namespace EvsaNex
{
    /// <summary>
    /// This watcher retrieves the Honey item from a beehive
    /// </summary>
    [HarmonyPatch]
    internal class WatcherBeehive : WatcherBase
    {
        private Beehive _beehive;
        private const string PrefabName = "piece_beehive";

        public override HashSet<string> GetItemNames()
        {
            if (!_beehive) return new HashSet<string>();
            return new HashSet<string> { ItemDataExt.GetName(_beehive.m_honeyItem) };
        }

        protected override void Setup()
        {
            // The base Start ran only the generic check; this one also requires the beehive prefab
            // name.
            if (!Piece || !IsValidPiece(Piece))
            {
                Destroy(this);
                return;
            }
            _beehive = GetComponent<Beehive>();
        }

        private static bool IsValidPiece(Piece piece, bool isPrefab = false)
        {
            // A prefix match lets instance names that carry a suffix after the prefab name still
            // pass.
            return piece.name.StartsWith(PrefabName) && WatcherBase.IsValidPiece(piece, isPrefab);
        }

        public override int GetItemAmount(string itemName)
        {
            return _beehive && ItemDataExt.GetName(_beehive.m_honeyItem) == itemName
                ? _beehive.GetHoneyLevel()
                : 0;
        }

        internal static void HotRestore(Piece piece)
        {
            if (!IsValidPiece(piece)) return;
            Logging.Warning("Hot restore WatcherBeehive");
            piece.gameObject.AddComponent<WatcherBeehive>();
        }

        internal static void InitPrefabs()
        {
            var piece = GlobalStatic.GetPrefab<Piece>(PrefabName, false);
            if (!(piece && IsValidPiece(piece, true))) return;
            Logging.Info($"Add watcher to {piece.m_name}");
            piece.gameObject.AddComponent<WatcherBeehive>();
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Beehive), nameof(Beehive.IncreseLevel))]
        private static void Beehive_IncreaseLevel(Beehive __instance)
        {
            // Runs after the level has risen, so signs read the new honey level.
            UpdateAffectedSigns(__instance.gameObject);
        }
    }
}
