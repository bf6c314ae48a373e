using System;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace GarneBex;

/// <summary>
/// Replaces LethalModDataLib's attribute registration over every loaded plugin. The replacement
/// registers one type at a time, so one plugin or type that fails reflection no longer stops the rest.
/// </summary>
internal static class ModDataFix
{
    /// <summary>
    /// Kept from Apply so that the prefix can call the per-type overload directly.
    /// </summary>
    static System.Reflection.MethodInfo _registerOne;

    internal static void Apply(Harmony h)
    {
        Type collector = null;
        if (Chainloader.PluginInfos.TryGetValue("MaxWasUnavailable.LethalModDataLib", out var info) &&
            info.Instance != null)
            collector = info.Instance.GetType().Assembly
                .GetType("LethalModDataLib.Features.ModDataAttributeCollector", false);

        if (collector == null)
            return;

        // The parameterless overload is the one that gets replaced. The four-argument overload
        // does the work for each type.
        var whole = AccessTools.Method(collector, "RegisterModDataAttributes", Type.EmptyTypes);
        _registerOne = AccessTools.Method(collector, "RegisterModDataAttributes",
            new[] { typeof(string), typeof(Type), typeof(object), typeof(string) });

        if (whole == null || _registerOne == null)
        {
            Plugin.Log.LogWarning("ModDataFix: LethalModDataLib layout changed, skipping");
            return;
        }

        h.Patch(whole, prefix: new HarmonyMethod(typeof(ModDataFix), nameof(Prefix)));
        Plugin.Log.LogInfo("ModDataFix: patched LethalModDataLib attribute registration");
    }

    /// <summary>
    /// Registers each loaded plugin's types one by one. It keeps the types that did load from an
    /// assembly that only partly loads, and it skips plugins with no instance or no readable types.
    /// </summary>
    static bool Prefix()
    {
        var declared = 0;
        var unreadable = 0;

        foreach (var info in Chainloader.PluginInfos.Values)
        {
            var instance = info?.Instance;
            if (instance == null)
            {
                unreadable++;
                continue;
            }

            Type[] types;
            try
            {
                // An assembly that only partly loads throws ReflectionTypeLoadException. Its Types
                // array still holds the types that loaded, with nulls in place of the rest.
                types = instance.GetType().Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException partial)
            {
                types = partial.Types.Where(t => t != null).ToArray();
            }
            catch
            {
                unreadable++;
                continue;
            }

            // The plugin's GUID with the type; the remaining arguments are left null.
            foreach (var t in types)
                try { _registerOne.Invoke(null, new object[] { info.Metadata.GUID, t, null, null }); }
                catch { }
            declared++;
        }

        Plugin.Log.LogInfo($"ModDataFix: scanned {declared} plugin(s), skipped {unreadable} that failed to load");
        // Returning false stops the original registration, so plugins are not registered twice.
        return false;
    }
}
