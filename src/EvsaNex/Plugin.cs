/*
 * Hooks the mod into the lifecycle of its ZenMod base class. At setup it adds input registration
 * and two prefab callbacks, and at each world start it clears search state and builds key hints.
 * At shutdown it unloads assets and destroys sign and watcher components. After a hot restore it
 * re-creates container watchers and offers every existing Piece to each piece watcher type, each
 * of which filters by its own rules. Help text includes the search keybinding only when inventory
 * search is enabled.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;
using Zen.Lib;
using static EvsaNex.Configs;
using static ItemDrop.ItemData.SharedData;

namespace EvsaNex
{
    [BepInIncompatibility("Tekla_ColorfulSigns")]
    [BepInIncompatibility("cjayride.AdvancedSigns")]
    [BepInIncompatibility("redseiko.valheim.comfysigns")]
    [BepInIncompatibility("Azumatt.AzuSigns")]
    [BepInPlugin(PluginID, PluginName, PluginVersion)]
    [BepInDependency("RenvoTro.Zen.ModLib")]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [SynchronizationMode(AdminOnlyStrictness.IfOnServer)]
    [NetworkCompatibility(CompatibilityLevel.ClientMustHaveMod, VersionStrictness.Patch)]
    internal class Plugin : ZenMod<Plugin>
    {
        public const string PluginName = "EvsaNex";
        public const string PluginVersion = "1.9.2";
        public const string PluginID = "RenvoTro.EvsaNex";

        protected override void Setup()
        {
            RegisterInputs += SignUI.RegisterInputs;
            PrefabsRegistered += PrefabInit.SignInit;
            PrefabsRegistered += InitWatcherPrefabs;
        }

        /// <summary>
        /// Attaches watcher components to the prefabs themselves, so objects instantiated from them
        /// already carry a watcher; the null return supplies no further action.
        /// </summary>
        private static System.Action InitWatcherPrefabs()
        {
            WatcherStaticResource.InitPrefabs();
            WatcherBeehive.InitPrefabs();
            WatcherItemStand.InitPrefabs();
            return null;
        }

        protected override void TitleScene(bool isFirstBoot)
        {
        }

        protected override void WorldStart()
        {
            Search.Reset();
            SignUI.CreateKeyHints();
        }

        protected override void Shutdown()
        {
            Assets.Unload();
            SignItem.Shutdown();
            WatcherContainer.Shutdown();
            WatcherBase.Shutdown();
        }

        protected override void HotRestore()
        {
            // If mod was hot reloaded and world is ongoing, initialize things again.
            SignItem.HotRestore();
            WatcherContainer.HotRestore();
            // Each piece goes to all three restorers; a piece that matches none of their prefab
            // rules gets no watcher.
            foreach (var piece in Object.FindObjectsByType<Piece>(FindObjectsSortMode.None))
            {
                WatcherBeehive.HotRestore(piece);
                WatcherItemStand.HotRestore(piece);
                WatcherStaticResource.HotRestore(piece);
            }
        }


        protected override Zen.Lib.HelpInfo GetHelpInfo()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(HelpInfo.Format("Description",
                "Items can be assigned to signs. Assigned items will show the total available in nearby chests.\r\n" +
                "The style can be adjusted in the configs if you would prefer icon or text."));
            // The keyboard entry is listed only alongside the enabled search option.
            if (InventorySearchEnabled.Value)
            {
                sb.AppendLine(HelpInfo.Format(InventorySearchEnabled));
                sb.AppendLine(HelpInfo.Format(InventorySearchKeyboard, true));
            }
            return new HelpInfo("Sign", sb.ToString());
        }
    }
}
