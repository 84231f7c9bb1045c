// Stand-in for the BepInEx loader: plug-in attributes, BaseUnityPlugin and the chainloader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public Version Version { get; } = System.Version.TryParse(Version, out var v) ? v : null;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string DependencyGUID) : Attribute
    {
        public string DependencyGUID { get; } = DependencyGUID;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInIncompatibility(string IncompatibilityGUID) : Attribute
    {
        public string IncompatibilityGUID { get; } = IncompatibilityGUID;
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; set; }
        public BaseUnityPlugin Instance { get; set; }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        /// <summary>Reads [BepInPlugin], makes Config (in memory) and Logger, and registers the plug-in.</summary>
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>() ?? throw new InvalidOperationException($"{GetType()} has no [BepInPlugin]");
            Info = new PluginInfo { Metadata = metadata, Instance = this };
            Config = new ConfigFile();
            Logger = new ManualLogSource(metadata.Name);
            Chainloader.PluginInfos[metadata.GUID] = Info;
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public static class Utility
    {
        public static bool IsNullOrWhiteSpace(this string self) => string.IsNullOrWhiteSpace(self);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The plug-ins known by id; Jotunn and Zen.Lib stand for the library plug-ins.</summary>
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new()
        {
            [Jotunn.Main.ModGuid] = new PluginInfo { Metadata = new BepInPlugin(Jotunn.Main.ModGuid, "Jotunn", "1.0") },
            ["RenvoTro.Zen.ModLib"] = new PluginInfo { Metadata = new BepInPlugin("RenvoTro.Zen.ModLib", "Zen.ModLib", "1.0") },
        };

        private static readonly ManualLogSource Log = new("BepInEx");

        public static BaseUnityPlugin LoadPlugin(string dllPath) => LoadPlugin(Assembly.LoadFrom(dllPath));

        /// <summary>Adds the plug-in class to a new GameObject, unless BepInEx would refuse it (then null).</summary>
        public static BaseUnityPlugin LoadPlugin(Assembly assembly)
        {
            // Only the first plug-in class of the assembly is taken, and every [BepInDependency]
            // counts as hard, with no version check; BepInEx loads each plug-in class it finds and
            // honours soft dependencies and minimum versions.
            var type = assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.IsDefined(typeof(BepInPlugin)));
            var meta = type?.GetCustomAttribute<BepInPlugin>();
            var missing = type?.GetCustomAttributes<BepInDependency>().Select(d => d.DependencyGUID).Where(id => !PluginInfos.ContainsKey(id));
            var clashes = type?.GetCustomAttributes<BepInIncompatibility>().Select(d => d.IncompatibilityGUID).Where(PluginInfos.ContainsKey);
            var why = type == null ? $"no plug-in class in {assembly.GetName().Name}"
                : missing.Any() ? $"{meta.Name}: missing dependencies {string.Join(", ", missing)}"
                : clashes.Any() ? $"{meta.Name}: incompatible with {string.Join(", ", clashes)}"
                : PluginInfos.TryGetValue(meta.GUID, out var old) && old.Instance != null ? $"{meta.Name}: already loaded"
                : null;
            if (why != null)
            {
                Log.LogError("Could not load " + why);
                return null;
            }
            Log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
            // Jotunn loads each plug-in's translations.
            Jotunn.Managers.LocalizationManager.LoadTranslations(assembly);
            var plugin = (BaseUnityPlugin)new UnityEngine.GameObject(meta.GUID).AddComponent(type);
            PluginInfos[meta.GUID] = plugin.Info;
            return plugin;
        }
    }
}
