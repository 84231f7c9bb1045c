// Replacement for Zen.Lib (written from the plug-in's calls): defining settings (Config) and the comma-separated string list setting type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;

namespace Zen.Lib.Config
{
    public static class Config
    {
        private static ConfigFile _current;
        private static readonly Dictionary<Assembly, ConfigFile> Files = new Dictionary<Assembly, ConfigFile>();
        private static readonly HashSet<ConfigEntryBase> Shared = new HashSet<ConfigEntryBase>();

        /// <summary>Makes the mod assembly's file current: its first instance's, as static settings bind once per process.</summary>
        internal static ConfigFile Use(Assembly assembly, ConfigFile file)
        {
            if (!Files.TryGetValue(assembly, out var existing)) Files[assembly] = existing = file;
            return _current = existing;
        }

        public static ConfigEntry<T> Define<T>(bool shared, string section, string key, T defaultValue, string description) =>
            Define(shared, section, key, defaultValue, null, description);

        /// <summary>Binds the setting in the current mod's ConfigFile; shared ones are synced from the server.</summary>
        public static ConfigEntry<T> Define<T>(bool shared, string section, string key, T defaultValue, AcceptableValueBase acceptable, string description)
        {
            var file = _current ?? throw new InvalidOperationException($"Zen.Lib: no ConfigFile for {section}.{key}: no ZenMod has woken");
            var entry = file.Bind(section, key, defaultValue, new ConfigDescription(description, acceptable));
            if (shared) Shared.Add(entry);
            else Shared.Remove(entry);
            return entry;
        }

        /// <summary>True for a setting defined as shared (server-synced).</summary>
        public static bool IsShared(ConfigEntryBase entry) => Shared.Contains(entry);

        public static AcceptableValueRange<T> AcceptRange<T>(T min, T max) where T : IComparable =>
            new AcceptableValueRange<T>(min, max);
    }

    /// <summary>A list of strings, written as comma-separated text; equal by content.</summary>
    public sealed class StringList : IEnumerable<string>, IEquatable<StringList>
    {
        private readonly List<string> _items = new List<string>();

        /// <summary>A new empty list each time.</summary>
        public static StringList Empty => new StringList();

        public void Add(string value)
        {
            if (!string.IsNullOrWhiteSpace(value)) _items.Add(value.Trim());
        }

        public bool Contains(string value, bool ignoreCase) =>
            _items.Any(s => string.Equals(s, value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));

        /// <summary>Entries "Item:Amount" (amount 1 when missing); unknown items and bad amounts are skipped with a warning.</summary>
        public Piece.Requirement[] ToRequirements()
        {
            var result = new List<Piece.Requirement>();
            foreach (var entry in _items)
            {
                var parts = entry.Split(':');
                var name = parts[0].Trim();
                var amount = 1;
                if (parts.Length > 1 && !int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out amount))
                {
                    Logging.Warning($"Requirement {entry}: bad amount, skipped");
                    continue;
                }
                var prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null;
                if (!prefab || !prefab.TryGetComponent(out ItemDrop item))
                {
                    Logging.Warning($"Requirement {entry}: unknown item, skipped");
                    continue;
                }
                result.Add(new Piece.Requirement { m_resItem = item, m_amount = amount });
            }
            return result.ToArray();
        }

        public IEnumerator<string> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(StringList other) => other is not null && _items.SequenceEqual(other._items);
        public override bool Equals(object obj) => Equals(obj as StringList);
        public override int GetHashCode() => _items.Aggregate(17, (h, s) => h * 31 + s.GetHashCode());
        public override string ToString() => string.Join(", ", _items);
    }
}
