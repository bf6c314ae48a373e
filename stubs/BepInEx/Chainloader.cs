// Stand-in for BepInEx's chainloader and preloader: runs patchers, then loads plug-ins by GUID (case ignored), dependencies first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using Mono.Cecil;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    internal static readonly ManualLogSource Log = Logger.CreateLogSource("BepInEx");

    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

    public static void Start(IEnumerable<Assembly> pluginAssemblies)
    {
        var found = pluginAssemblies.SelectMany(assembly => assembly.GetTypes())
            .Where(type => typeof(BaseUnityPlugin).IsAssignableFrom(type) && !type.IsAbstract)
            .Select(type => (type, meta: type.GetCustomAttribute<BepInPlugin>()))
            .Where(plugin => plugin.meta != null)
            .ToDictionary(plugin => plugin.meta.GUID);
        var visited = new HashSet<string>();
        foreach (var guid in found.Keys.Order(StringComparer.OrdinalIgnoreCase)) Load(guid, found, visited);
    }

    static void Load(string guid, Dictionary<string, (Type type, BepInPlugin meta)> found, HashSet<string> visited)
    {
        if (!visited.Add(guid)) return;
        var (type, meta) = found[guid];
        var dependencies = type.GetCustomAttributes<BepInDependency>().ToList();
        foreach (var dependency in dependencies.Where(d => found.ContainsKey(d.DependencyGUID)))
            Load(dependency.DependencyGUID, found, visited);
        var missing = dependencies
            .Where(d => d.Flags == BepInDependency.DependencyFlags.HardDependency && !PluginInfos.ContainsKey(d.DependencyGUID))
            .Select(d => d.DependencyGUID).ToList();
        if (missing.Count > 0)
        {
            Log.LogError($"Could not load [{meta.Name} {meta.Version}] because it has missing dependencies: {string.Join(", ", missing)}");
            return;
        }
        Log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
        var info = PluginInfos[guid] = new PluginInfo { Metadata = meta };
        // Each plug-in gets a GameObject of its own here, while BepInEx adds all plug-in
        // components to one shared manager object.
        info.Instance = (BaseUnityPlugin)new UnityEngine.GameObject(meta.Name).AddComponent(type);
    }
}

public static class Preloader
{
    // Each of the patcher's TargetDLLs is read from Paths.ManagedPath and handed to its Patch.
    public static void Run(Type patcher)
    {
        var patch = patcher.GetMethod("Patch", new[] { typeof(AssemblyDefinition) });
        foreach (var dll in (IEnumerable<string>)patcher.GetProperty("TargetDLLs").GetValue(null))
        {
            using var assembly = AssemblyDefinition.ReadAssembly(Path.Combine(Paths.ManagedPath, dll));
            Chainloader.Log.LogInfo($"Patching [{assembly.Name.Name}] with [{patcher.FullName}]");
            // The patched assembly is disposed once Patch returns and is never loaded, unlike
            // BepInEx, which loads the patched assemblies into the game.
            patch.Invoke(null, new object[] { assembly });
        }
    }
}
