// Stand-in for BepInEx (the mod loader that hosts GarneBex): plug-in attributes, base class and paths.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin(string GUID, string Name, string Version) : Attribute
{
    public string GUID { get; } = GUID;
    public string Name { get; } = Name;
    public Version Version { get; } = new(Version);
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags = BepInDependency.DependencyFlags.HardDependency) : Attribute
{
    public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

    public string DependencyGUID { get; } = DependencyGUID;
    public DependencyFlags Flags { get; } = Flags;
}

public class PluginInfo
{
    public BepInPlugin Metadata { get; internal set; }
    public BaseUnityPlugin Instance { get; internal set; }
}

public static class Paths
{
    /// <summary>
    /// ConfigPath here starts from the current working directory, whereas BepInEx puts the config
    /// folder under its own root folder.
    /// </summary>
    public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    /// <summary>
    /// ManagedPath here is the running program's base directory, not the game's Managed folder that
    /// BepInEx points it at.
    /// </summary>
    public static string ManagedPath { get; set; } = AppContext.BaseDirectory;
}

public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        var metadata = GetType().GetCustomAttribute<BepInPlugin>();
        Logger = Logging.Logger.CreateLogSource(metadata.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
    }

    protected ManualLogSource Logger { get; }
    public ConfigFile Config { get; }
}
