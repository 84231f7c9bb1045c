// Replacement for Zen.Lib (written from the plug-in's calls): logging for a mod (Zen.Logging<T>) and for the library (Zen.Lib.Logging).
using BepInEx.Logging;

namespace Zen
{
    /// <summary>Logs through the mod's own Logger; before the mod wakes, through a source named after the type.</summary>
    public static class Logging<T> where T : Lib.ZenMod<T>
    {
        private static ManualLogSource _fallback;

        private static ManualLogSource Log =>
            Lib.ZenMod<T>.Instance is Lib.IZenMod mod ? mod.Log : _fallback ??= new ManualLogSource(typeof(T).Name);

        public static void Info(string message) => Log.LogInfo(message);
        public static void Warning(string message) => Log.LogWarning(message);
        public static void Debug(string message) => Log.LogDebug(message);
        public static void Error(string message) => Log.LogError(message);
    }
}

namespace Zen.Lib
{
    public static class Logging
    {
        private static readonly ManualLogSource Log = new ManualLogSource("Zen.Lib");

        public static void Info(string message) => Log.LogInfo(message);
        public static void Warning(string message) => Log.LogWarning(message);
        public static void Debug(string message) => Log.LogDebug(message);
        public static void Error(string message) => Log.LogError(message);
    }
}
