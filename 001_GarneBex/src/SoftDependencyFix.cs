/*
 * Finds SoundAPI's sound pack pipeline by reflection and reads its static mappings dictionary.
 * Where the two FacilityMeltdown keys are missing, it adds each with an empty list.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace GarneBex;

/// <summary>
/// Adds empty entries for FacilityMeltdown's warning voice and music keys to SoundAPI's sound pack
/// mappings, where they are missing.
/// </summary>
internal static class SoftDependencyFix
{
    internal static void Apply()
    {
        if (!Chainloader.PluginInfos.TryGetValue("me.loaforc.soundapi", out var soundApi) ||
            soundApi.Instance == null)
            return;

        var pipeline = soundApi.Instance.GetType().Assembly
            .GetType("loaforcsSoundAPI.SoundPacks.SoundPackLoadPipeline", false);
        var mappings = pipeline == null
            ? null
            : AccessTools.Field(pipeline, "mappings")?.GetValue(null);
        // This check covers a missing pipeline type, a missing field, a null value and a
        // dictionary of another type.
        if (!(mappings is Dictionary<string, List<string>> dict))
        {
            Plugin.Log.LogWarning("SoftDependencyFix: SoundAPI layout changed, skipping");
            return;
        }

        // Keys that already exist keep their lists; only absent ones are added.
        foreach (var key in new[] { "FacilityMeltdown:warning_voice", "FacilityMeltdown:music" })
            if (!dict.ContainsKey(key))
                dict[key] = new List<string>();
    }
}
