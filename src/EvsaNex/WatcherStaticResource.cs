/*
 * Exposes the build requirements of stack or pile pieces, or of pieces named in
 * StaticResourcePieces, as fixed item amounts; a pile built from 10 wood counts as 10 wood.
 * Watchers are added to every matching prefab in ZNetScene at init and to existing pieces on hot
 * restore. Setup fills the name-to-amount map once, and destruction refreshes nearby signs.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zen.Lib;

namespace EvsaNex
{
    /// <summary>
    /// This watcher monitors the self-inventory of this MonoBehaviour.
    /// Primarily used for showing quantities of chopped resources.
    /// </summary>
    [HarmonyPatch]
    internal class WatcherStaticResource : WatcherBase
    {
        private readonly Dictionary<string, int> _resources = new Dictionary<string, int>();

        public override HashSet<string> GetItemNames()
        {
            return _resources.Keys.ToHashSet();
        }

        private static IEnumerable<string> AllowedStaticPieces =>
            Configs.StaticResourcePieces.Value.Select(n => n.Split(':')[0]);

        protected override void Setup()
        {
            if (!Piece || !IsValidPiece(Piece))
            {
                Destroy(this);
                return;
            }
            // A piece with no requirements has nothing to expose, so the watcher removes itself.
            if (Piece.m_resources.Length == 0)
            {
                Destroy(this);
                return;
            }

            var name = Utils.GetPrefabName(Piece.name);
            // The entry whose piece part (before the first colon) is this piece name is used.
            var entry = Configs.StaticResourcePieces.Value.FirstOrDefault(n => n.Split(':')[0].Trim() == name);
            var pieceWhitelist = new List<string>();
            // An entry such as "pile:Wood:Stone" yields the whitelisted prefab names Wood and
            // Stone; an entry without a colon, or no entry at all, leaves the list empty and lets
            // every requirement through.
            if (entry != null && entry.Contains(":"))
            {
                var split = entry.Split(':');
                pieceWhitelist.AddRange(split.Skip(1).Select(s => s.Trim()));
            }

            foreach (var requirement in Piece.m_resources)
            {
                if (pieceWhitelist.Count > 0 && !pieceWhitelist.Contains(requirement.m_resItem.GetPrefabName()))
                    continue;
                // A repeated item name keeps the amount from the last requirement that lists it.
                _resources[requirement.m_resItem.GetName()] = requirement.m_amount;
            }
        }

        public override int GetItemAmount(string itemName)
        {
            // Reads zero once teardown has begun, though the names remain in the map.
            if (IsDestroyed) return 0;
            return _resources.TryGetValue(itemName, out var amount) ? amount : 0;
        }

        protected override void OnDestroy()
        {
            // The base runs first so IsDestroyed is already set when signs are refreshed, making
            // this watcher report zero to any query during that update.
            base.OnDestroy();
            if (Piece)
            {
                // Update signs in case containers had matching items.
                SignItem.UpdateAffected(GetItemNames(), transform.position, null);
            }
        }

        private static bool IsValidPiece(Piece piece, bool isPrefab = false)
        {
            return WatcherBase.IsValidPiece(piece, isPrefab)
                && (piece.IsStackOrPile() || AllowedStaticPieces.Contains(piece.GetPrefabName()));
        }

        internal static void InitPrefabs()
        {
            foreach (var g in ZNetScene.instance.m_prefabs)
            {
                if (!(g.TryGetComponent(out Piece piece) && IsValidPiece(piece, true))) continue;
                Logging.Info($"Add {nameof(WatcherBase)} to {g.name}");
                g.AddComponent<WatcherStaticResource>();
            }
        }

        public static void HotRestore(Piece piece)
        {
            if (!IsValidPiece(piece)) return;
            Logging.Warning("Hot restore WatcherStaticResource");
            piece.gameObject.AddComponent<WatcherStaticResource>();
        }
    }
}
