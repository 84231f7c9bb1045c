// Replacement for Jotunn: its id, asset bundles from embedded resources, network attributes, crafting stations and a plug-in's translations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using BepInEx.Configuration;
using UnityEngine;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        /// <summary>Loads the bundle embedded in the calling assembly whose resource name ends with resourceName.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AssetBundle LoadAssetBundleFromResources(string resourceName)
        {
            var assembly = Assembly.GetCallingAssembly();
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceName, StringComparison.Ordinal))
                ?? throw new FileNotFoundException($"No embedded resource {resourceName} in {assembly.GetName().Name}");
            using var stream = assembly.GetManifestResourceStream(name);
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return AssetBundle.LoadFromMemory(memory.ToArray());
        }
    }

    public enum AdminOnlyStrictness { Always, IfOnServer }

    public enum CompatibilityLevel { NotEnforced, EveryoneMustHaveMod, ClientMustHaveMod }

    public enum VersionStrictness { None, Major, Minor, Patch }

    // Network settings: recorded only (there is no network).
    [AttributeUsage(AttributeTargets.Class)]
    public class SynchronizationModeAttribute(AdminOnlyStrictness strictness) : Attribute
    {
        public AdminOnlyStrictness EnforceAdminOnly { get; } = strictness;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness version) : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; } = level;
        public VersionStrictness EnforceSameVersion { get; } = version;
    }
}

namespace Jotunn.Configs
{
    /// <summary>The game's crafting station prefab names; None means no station.</summary>
    public static class CraftingStations
    {
        public const string None = "None";
        public const string Workbench = "piece_workbench";
        public const string Forge = "forge";
        public const string Cauldron = "piece_cauldron";
        public const string Stonecutter = "piece_stonecutter";
        public const string ArtisanTable = "piece_artisanstation";
        public const string BlackForge = "blackforge";
        public const string GaldrTable = "piece_magetable";

        public static AcceptableValueList<string> GetAcceptableValueList() =>
            new AcceptableValueList<string>(None, Workbench, Forge, Cauldron, Stonecutter, ArtisanTable, BlackForge, GaldrTable);
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        private static PrefabManager _instance;
        public static PrefabManager Instance => _instance ??= new PrefabManager();

        /// <summary>The CraftingStation of the scene prefab of that name; null for None, blank or unknown.</summary>
        public CraftingStation GetCraftingStation(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name == Configs.CraftingStations.None || !ZNetScene.instance) return null;
            var prefab = ZNetScene.instance.GetPrefab(name);
            return prefab ? prefab.GetComponent<CraftingStation>() : null;
        }
    }

    /// <summary>
    /// Loads a plug-in's texts, Translations/English/*.json beside its dll (token to text), into
    /// the game's Localization.
    /// </summary>
    public static class LocalizationManager
    {
        public static void LoadTranslations(Assembly plugin)
        {
            var folder = Path.Combine(Path.GetDirectoryName(plugin.Location) ?? string.Empty, "Translations", "English");
            if (!Directory.Exists(folder)) return;
            foreach (var file in Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories))
                foreach (var (token, text) in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)))
                    Localization.instance.AddWord(token, text);
        }
    }
}
