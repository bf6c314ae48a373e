// Stand-in for BepInEx.Logging: log sources that write one BepInEx-style line each to the console.
using System;

namespace BepInEx.Logging;

public enum LogLevel { Error, Warning, Info, Debug }

public static class Logger
{
    public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
}

public class ManualLogSource(string sourceName)
{
    public string SourceName { get; } = sourceName;

    /// <summary>
    /// Writes straight to the console, where BepInEx passes each log event to its registered
    /// listeners.
    /// </summary>
    public void Log(LogLevel level, object data) => Console.WriteLine($"[{level,-7}: {SourceName}] {data}");
    public void LogError(object data) => Log(LogLevel.Error, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogInfo(object data) => Log(LogLevel.Info, data);
    public void LogDebug(object data) => Log(LogLevel.Debug, data);
}
