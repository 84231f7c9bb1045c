// Stand-in for BepInEx logging: a named log source that writes to the console's error stream.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32
    }

    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        /// <summary>Writes "[Info   :Source] text"; Debug is hidden, as by BepInEx's default console.</summary>
        public void Log(LogLevel level, object data)
        {
            if (level != LogLevel.None && level != LogLevel.Debug)
            {
                Console.Error.WriteLine($"[{level,-7}:{SourceName}] {data}");
            }
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
