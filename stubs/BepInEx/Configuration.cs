// Stand-in for BepInEx.Configuration: settings bound and kept in memory (no .cfg file).
using System;
using System.Collections.Generic;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigDefinition(string section, string key)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    }

    public abstract class AcceptableValueBase(Type valueType)
    {
        public Type ValueType { get; } = valueType;
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);

        // What an entry keeps for a value this does not accept.
        internal virtual object Fallback(object value, object defaultValue) => Clamp(value);
    }

    /// <summary>
    /// BepInEx's constructor throws unless minValue is below maxValue; this stub takes any pair.
    /// </summary>
    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase(typeof(T)) where T : IComparable
    {
        public T MinValue { get; } = minValue;
        public T MaxValue { get; } = maxValue;
        public override object Clamp(object value) => MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;
    }

    public class AcceptableValueList<T>(params T[] acceptableValues) : AcceptableValueBase(typeof(T)) where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; } = acceptableValues;
        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues.FirstOrDefault();
        public override bool IsValid(object value) => value is T v && AcceptableValues.Any(a => a.Equals(v));
        /// <summary>
        /// In BepInEx an entry takes Clamp's result, which for a list is its first value; entries
        /// in this stub keep the default instead.
        /// </summary>
        internal override object Fallback(object value, object defaultValue) => defaultValue;
    }

    public abstract class ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
    {
        public ConfigFile ConfigFile { get; } = configFile;
        public ConfigDefinition Definition { get; } = definition;
        public ConfigDescription Description { get; } = description ?? new ConfigDescription("");
        public Type SettingType { get; } = settingType;
        public object DefaultValue { get; } = defaultValue;
        public abstract object BoxedValue { get; set; }

        // A range clamps; a list keeps the default for a value it does not hold.
        protected object Accept(object value) =>
            Description.AcceptableValues is { } a && !a.IsValid(value) ? a.Fallback(value, DefaultValue) : value;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            value = (T)Accept(defaultValue);
        }

        /// <summary>Raised with sender = this entry when Value changes.</summary>
        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                var accepted = (T)Accept(value);
                if (EqualityComparer<T>.Default.Equals(this.value, accepted))
                {
                    return;
                }
                this.value = accepted;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public sealed class SettingChangedEventArgs(ConfigEntryBase changedSetting) : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; } = changedSetting;
    }

    /// <summary>A plug-in's settings, in memory only.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), ConfigEntryBase> entries = new();

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Binding the same section and key again returns the existing entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (entries.TryGetValue((section, key), out var old))
            {
                return old as ConfigEntry<T> ?? throw new ArgumentException($"{old.Definition} is bound as {old.SettingType}");
            }
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
            entries.Add((section, key), entry);
            return entry;
        }

        internal void OnSettingChanged(ConfigEntryBase entry) => SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
    }
}
