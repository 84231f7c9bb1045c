// Replacement for Zen.Lib (written from the plug-in's calls): item names and counts (ItemDataExt, Tally) and prefab lookups (GlobalStatic).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zen.Lib
{
    /// <summary>Counts per item name; a name never set counts 0.</summary>
    public class Tally
    {
        private readonly Dictionary<string, int> _counts = new Dictionary<string, int>();

        public int this[string name]
        {
            get => _counts.TryGetValue(name, out var n) ? n : 0;
            set => _counts[name] = value;
        }

        public IEnumerable<string> Keys => _counts.Keys;

        /// <summary>Names whose counts differ from other's, or that only one of the two holds; null counts as empty.</summary>
        public HashSet<string> Diff(Tally other)
        {
            var otherCounts = other?._counts ?? new Dictionary<string, int>();
            var result = new HashSet<string>();
            foreach (var name in _counts.Keys.Union(otherCounts.Keys))
            {
                if (!_counts.TryGetValue(name, out var a) || !otherCounts.TryGetValue(name, out var b) || a != b)
                    result.Add(name);
            }
            return result;
        }
    }

    public static class ItemDataExt
    {
        /// <summary>The raw name token, e.g. "$item_wood".</summary>
        public static string GetName(this ItemDrop item) => item.m_itemData.m_shared.m_name;

        public static string GetName(this ItemDrop.ItemData item) => item.m_shared.m_name;

        /// <summary>The prefab name of the object: its name without "(Clone)".</summary>
        public static string GetPrefabName(this Component component) => component.gameObject.GetPrefabName();

        public static string GetPrefabName(this GameObject gameObject) => Utils.GetPrefabName(gameObject.name);

        /// <summary>The item's prefab name ("Wood"); null when no item prefab is known for it.</summary>
        public static string GetPrefabName(this ItemDrop.ItemData item)
        {
            // Item data without a drop prefab (a prefab's own) is found among ObjectDB's items.
            var prefab = item.m_dropPrefab ? item.m_dropPrefab : ObjectDB.instance?.m_items
                .FirstOrDefault(g => g && g.TryGetComponent(out ItemDrop d) && d.m_itemData.m_shared == item.m_shared);
            return prefab ? prefab.GetPrefabName() : null;
        }

        /// <summary>The prefab name's stable hash, as ObjectDB.GetItemPrefab(int) takes it; 0 when unknown.</summary>
        public static int GetPrefabHash(this ItemDrop.ItemData item) => item.GetPrefabName()?.GetStableHashCode() ?? 0;

        public static bool IsStackable(this ItemDrop.ItemData item) => item.m_shared.m_maxStackSize > 1;

        /// <summary>The total stack count per name token.</summary>
        public static Tally SumItemsByName(this Inventory inventory)
        {
            var tally = new Tally();
            foreach (var item in inventory.GetAllItems()) tally[item.GetName()] += item.m_stack;
            return tally;
        }
    }

    public static class GlobalStatic
    {
        // alsoItems: when no ZNetScene prefab has that name (hash) and component, ObjectDB's items are searched too.

        public static T GetPrefab<T>(string name, bool alsoItems) where T : Component =>
            Pick<T>(ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null,
                alsoItems && ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null);

        public static bool TryGetPrefab<T>(int hash, out T prefab, bool alsoItems) where T : Component
        {
            prefab = Pick<T>(ZNetScene.instance ? ZNetScene.instance.GetPrefab(hash) : null,
                alsoItems && ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(hash) : null);
            return prefab;
        }

        private static T Pick<T>(GameObject scenePrefab, GameObject itemPrefab) where T : Component
        {
            if (scenePrefab && scenePrefab.TryGetComponent(out T found)) return found;
            return itemPrefab && itemPrefab.TryGetComponent(out found) ? found : null;
        }
    }
}
