/*
 * Before SoundAPI's pipeline loads a pack's replacement collections, scans every .json file under
 * the pack's replacers folder for quoted "#name" strings. Each name missing from the pipeline's
 * static mappings dictionary gets an empty list. Apply finds the pipeline type, its
 * LoadSoundReplacementCollections method, the pack type from that method's first parameter, and
 * the mappings field and the PackFolder and Name properties, all by reflection. It patches only
 * when all three members are found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using HarmonyLib;

namespace GarneBex;

/// <summary>
///   Sound packs can replace sounds of mods that aren't installed. Their names are added to
///   SoundAPI's mappings before a pack's replacements are loaded, so those sounds stay as they are.
/// </summary>
internal static class SoundPackFix
{
    private const string SoundApiGuid = "me.loaforc.soundapi";
    private const string PipelineType = "loaforcsSoundAPI.SoundPacks.SoundPackLoadPipeline";

    private static System.Reflection.FieldInfo _mappings;
    private static System.Reflection.PropertyInfo _packFolder;
    private static System.Reflection.PropertyInfo _packName;

    internal static void Apply(Harmony h)
    {
        // Nothing is patched unless the SoundAPI plugin is present with a live instance, whose
        // assembly holds the pipeline type.
        if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(SoundApiGuid, out var soundApi) ||
            soundApi.Instance is null)
        {
            return;
        }

        var assembly = soundApi.Instance.GetType().Assembly;
        var pipeline = assembly.GetType(PipelineType, false);
        var loadEvery = pipeline == null
            ? null
            : AccessTools.Method(pipeline, "LoadSoundReplacementCollections");
        var pack = loadEvery == null ? null : loadEvery.GetParameters()[0].ParameterType;
        _mappings = pipeline == null ? null : AccessTools.Field(pipeline, "mappings");
        _packFolder = pack == null ? null : AccessTools.Property(pack, "PackFolder");
        _packName = pack == null ? null : AccessTools.Property(pack, "Name");

        if (_mappings == null || _packFolder == null || _packName == null)
        {
            Plugin.Log.LogWarning("SoundPackFix: SoundAPI layout changed, skipping");
            return;
        }

        h.Patch(loadEvery,
            prefix: new HarmonyMethod(typeof(SoundPackFix), nameof(AddMissingMappings)));
    }

    /// <summary>
    ///   Adds an empty mapping for every "#name" in a pack's replacers that SoundAPI doesn't know yet.
    /// </summary>
    private static void AddMissingMappings(object pack)
    {
        try
        {
            // The mappings field is read as a static; if it isn't a Dictionary<string,
            // List<string>>, nothing is added.
            if (!(_mappings.GetValue(null) is Dictionary<string, List<string>> mappings))
            {
                return;
            }

            var folder = Path.Combine((string)_packFolder.GetValue(pack), "replacers");
            if (!Directory.Exists(folder))
            {
                return;
            }

            // Ordinal sorting keeps the logged names distinct and in a fixed order, even when a
            // name appears in several files.
            var added = new SortedSet<string>(StringComparer.Ordinal);
            foreach (var file in Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories))
            {
                foreach (Match match in MappingName.Matches(File.ReadAllText(file)))
                {
                    var name = match.Groups[1].Value;
                    // Only names not yet mapped are added, so existing mappings keep their lists,
                    // and a name repeated in a later file is skipped.
                    if (!mappings.ContainsKey(name))
                    {
                        mappings[name] = new List<string>();
                        added.Add(name);
                    }
                }
            }

            if (added.Count > 0)
            {
                Plugin.Log.LogInfo(
                    $"SoundPackFix: '{_packName.GetValue(pack)}' has sounds for mods that aren't installed, so these stay as they are: {string.Join(", ", added)}");
            }
        }
        catch (Exception e)
        {
            // Any failure is logged and the prefix returns normally, so the original load still
            // runs.
            Plugin.Log.LogWarning($"SoundPackFix: {e.Message}");
        }
    }

    /// <summary>
    /// Matches a double-quoted string starting with #, capturing what follows up to the closing
    /// quote; "#abc" gives abc, and a string with a backslash inside isn't matched.
    /// </summary>
    private static readonly Regex MappingName = new("\"#([^\"\\\\]+)\"");
}
