// Replacement for Zen.Lib (written from the plug-in's calls): the mod base class, its lifecycle, Zen.Lib's game hooks and the help page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace Zen.Lib
{
    internal interface IZenMod
    {
        ManualLogSource Log { get; }
        HelpInfo GetHelp();
        void OnPrefabsRegistered();
        void OnLocalPlayerSpawned();
    }

    /// <summary>
    /// Awake binds the settings, patches, runs Setup and RegisterInputs; in an open world then
    /// HotRestore. Otherwise PrefabsRegistered runs after ZNetScene.Awake (returned actions run
    /// at once and on every setting change) and WorldStart at the world's first local spawn.
    /// </summary>
    public abstract class ZenMod<T> : BaseUnityPlugin, IZenMod where T : ZenMod<T>
    {
        public static T Instance { get; private set; }

        /// <summary>True after WorldStart or HotRestore; false once the mod is destroyed.</summary>
        public static bool Initialized { get; private set; }

        private Harmony _harmony;
        private ConfigFile _configFile;
        private readonly List<Action> _configActions = new List<Action>();
        private int _worldStartedAt = -1;

        protected event Action RegisterInputs;
        protected event Func<Action> PrefabsRegistered;

        protected virtual void Setup() { }
        protected virtual void TitleScene(bool isFirstBoot) { }
        protected virtual void WorldStart() { }
        protected virtual void Shutdown() { }
        protected virtual void HotRestore() { }
        protected virtual HelpInfo GetHelpInfo() => null;

        ManualLogSource IZenMod.Log => Logger;
        HelpInfo IZenMod.GetHelp() => GetHelpInfo();

        private void Awake()
        {
            Instance = (T)this;
            var assembly = typeof(T).Assembly;
            _configFile = global::Zen.Lib.Config.Config.Use(assembly, Config);
            foreach (var type in AccessTools.GetTypesFromAssembly(assembly).Where(DeclaresSettings))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);

            _harmony = new Harmony(Info.Metadata.GUID);
            RunOriginalPatcher.PatchAll(_harmony, assembly);
            Setup();
            RegisterInputs?.Invoke();

            ZenHooks.Add(this);
            _configFile.SettingChanged += OnSettingChanged;
            if (ZNetScene.instance && Player.m_localPlayer)
            {
                HotRestore();
                _worldStartedAt = ZenHooks.SceneWakes;
                Initialized = true;
            }
            else if (ZNetScene.instance)
            {
                // The prefabs exist already; the world starts when the local player spawns.
                ((IZenMod)this).OnPrefabsRegistered();
            }
        }

        private static bool DeclaresSettings(Type type) =>
            !type.ContainsGenericParameters &&
            type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Any(f => typeof(ConfigEntryBase).IsAssignableFrom(f.FieldType));

        void IZenMod.OnPrefabsRegistered()
        {
            _configActions.Clear();
            if (PrefabsRegistered == null) return;
            foreach (var handler in PrefabsRegistered.GetInvocationList().Cast<Func<Action>>())
            {
                try
                {
                    var action = handler();
                    if (action == null) continue;
                    action();
                    _configActions.Add(action);
                }
                catch (Exception ex)
                {
                    Logger.LogError($"PrefabsRegistered handler {handler.Method.Name} failed: {ex}");
                }
            }
        }

        void IZenMod.OnLocalPlayerSpawned()
        {
            // Once per world: a respawn in the same world does not start it again.
            if (_worldStartedAt == ZenHooks.SceneWakes) return;
            _worldStartedAt = ZenHooks.SceneWakes;
            WorldStart();
            Initialized = true;
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            foreach (var action in _configActions.ToArray()) action();
        }

        private void OnDestroy()
        {
            try
            {
                Shutdown();
            }
            finally
            {
                _harmony?.UnpatchAll(_harmony.Id);
                if (_configFile != null) _configFile.SettingChanged -= OnSettingChanged;
                _configActions.Clear();
                ZenHooks.Remove(this);
                Initialized = false;
                if (ReferenceEquals(Instance, this)) Instance = null;
            }
        }
    }

    /// <summary>Zen.Lib's own patches, installed once; they drive every live ZenMod.</summary>
    internal static class ZenHooks
    {
        internal static readonly List<IZenMod> Live = new List<IZenMod>();

        /// <summary>ZNetScene wakes: one per world opened.</summary>
        internal static int SceneWakes;

        private static Harmony _harmony;

        internal static void Add(IZenMod mod)
        {
            if (!Live.Contains(mod)) Live.Add(mod);
            if (_harmony != null) return;
            _harmony = new Harmony("RenvoTro.Zen.ModLib");
            _harmony.Patch(AccessTools.Method(typeof(ZNetScene), nameof(ZNetScene.Awake)),
                postfix: new HarmonyMethod(typeof(ZenHooks), nameof(SceneAwake)));
            _harmony.Patch(AccessTools.Method(typeof(Player), nameof(Player.OnSpawned)),
                postfix: new HarmonyMethod(typeof(ZenHooks), nameof(PlayerSpawned)));
        }

        internal static void Remove(IZenMod mod)
        {
            Live.Remove(mod);
            // Hints and highlights belong to the mods: none are left once no mod is loaded.
            if (Live.Count > 0) return;
            Controls.KeyHint.Clear();
            Highlight.None();
        }

        private static void SceneAwake()
        {
            SceneWakes++;
            ForEach(m => m.OnPrefabsRegistered());
        }

        private static void PlayerSpawned(Player __instance)
        {
            if (__instance == Player.m_localPlayer) ForEach(m => m.OnLocalPlayerSpawned());
        }

        private static void ForEach(Action<IZenMod> call)
        {
            foreach (var mod in Live.ToArray())
            {
                try
                {
                    call(mod);
                }
                catch (Exception ex)
                {
                    mod.Log.LogError(ex);
                }
            }
        }
    }

    public static class Help
    {
        /// <summary>Every live mod's help, each as its title line, then its text, then a blank line.</summary>
        public static string Page()
        {
            var sb = new StringBuilder();
            foreach (var info in ZenHooks.Live.Select(m => m.GetHelp()).Where(i => i != null))
                sb.Append(info.Title).Append('\n').Append(info.Text?.TrimEnd()).Append("\n\n");
            return sb.ToString();
        }
    }

    public class HelpInfo
    {
        public HelpInfo(string title, string text)
        {
            Title = title;
            Text = text;
        }

        public string Title { get; }
        public string Text { get; }

        /// <summary>A heading line, then the text.</summary>
        public static string Format(string title, string text) => $"{title}\n{text}";

        /// <summary>The setting's key as heading, then its description.</summary>
        public static string Format(ConfigEntryBase entry) => Format(entry, false);

        /// <summary>With showValue, the heading also gives the current value: "Key [Value]".</summary>
        public static string Format(ConfigEntryBase entry, bool showValue) =>
            Format(showValue ? $"{entry.Definition.Key} [{entry.BoxedValue}]" : entry.Definition.Key, entry.Description.Description);

        public override string ToString() => Format(Title, Text);
    }
}
