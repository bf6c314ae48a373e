/*
 * Extends the Chameleon plugin's interior and moon cosmetics to cases its own lookups miss, by
 * patching four of its methods through reflection. Apply finds that plugin and resolves its
 * private fields and methods by name, and patches nothing if any of them is missing. The window
 * and cave retexture prefixes swap the shared interior name for a vanilla one, and a finalizer
 * puts the real name back. The door light and snow postfixes base their answer on the current
 * moon's cave weights, read from Chameleon's static dictionary.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace GarneBex;

internal static class ChameleonSupport
{
    internal static void Apply(Harmony h)
    {
        // Nothing is patched, and no warning is logged, when the plugin is not loaded or has no
        // instance.
        if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("butterystancakes.lethalcompany.chameleon", out var info) || info.Instance == null) return;
        var asm = info.Instance.GetType().Assembly;
        var common = asm.GetType("Chameleon.Common", false);
        var doorColorer = asm.GetType("Chameleon.Overrides.Interior.DoorLightColorer", false);
        var retexture = asm.GetType("Chameleon.Overrides.Interior.RetextureCaverns", false);
        _interior = AccessTools.Field(common, "interior");
        _cosmeticInfo = AccessTools.Field(common, "currentLevelCosmeticInfo");
        _lightBehindDoor = AccessTools.Field(doorColorer, "lightBehindDoor");
        _doorLightColor = AccessTools.Field(doorColorer, "doorLightColor");
        // The dictionary reference is read once here from a static field, so later lookups see the
        // same dictionary Chameleon uses, keyed by level name.
        _caveLists = AccessTools.Field(retexture, "cavernWeightLists")?.GetValue(null) as Dictionary<string, IntWithRarity[]>;
        var windows = AccessTools.Method(asm.GetType("Chameleon.Overrides.Interior.ManorWindows", false), "Apply");
        var caves = AccessTools.Method(retexture, "Apply");
        var dualColor = AccessTools.Method(doorColorer, "Apply");
        var snow = AccessTools.Method(asm.GetType("Chameleon.Info.Queries", false), "IsSnowLevel");
        // One check covers every lookup, so a renamed type, field or method leaves all four
        // patches off rather than some of them.
        if (_interior == null || _cosmeticInfo == null || _lightBehindDoor == null || _doorLightColor == null || _caveLists == null || windows == null || caves == null || dualColor == null || snow == null)
        {
            Plugin.Log.LogWarning("ChameleonSupport: Chameleon layout changed, skipping");
            return;
        }
        // The finalizer gets the prefix's saved name through __state and runs even when Apply
        // throws, so the interior name is restored either way.
        h.Patch(windows, prefix: new HarmonyMethod(typeof(ChameleonSupport), nameof(WindowsPrefix)), finalizer: new HarmonyMethod(typeof(ChameleonSupport), nameof(RestoreInterior)));
        h.Patch(caves, prefix: new HarmonyMethod(typeof(ChameleonSupport), nameof(CavesPrefix)), finalizer: new HarmonyMethod(typeof(ChameleonSupport), nameof(RestoreInterior)));
        h.Patch(dualColor, postfix: new HarmonyMethod(typeof(ChameleonSupport), nameof(DoorLightPostfix)));
        h.Patch(snow, postfix: new HarmonyMethod(typeof(ChameleonSupport), nameof(SnowPostfix)));
        Plugin.Log.LogInfo("ChameleonSupport: windows in Spooky Manor, caves in Aquatic Dungeon, door lights and snow checks for modded moons");
    }

    /// <summary>
    /// These hold reflected static fields of Chameleon's types and are read and written with a null
    /// target; the patches that use them are applied only when all of them resolved to non-null
    /// values.
    /// </summary>
    private static FieldInfo _interior = null!;
    private static FieldInfo _cosmeticInfo = null!;
    private static FieldInfo _lightBehindDoor = null!;
    private static FieldInfo _doorLightColor = null!;
    private static Dictionary<string, IntWithRarity[]> _caveLists = null!;

    /// <summary>
    /// These ids are matched against the id of each cave weight entry in MainCaveType and LightFor.
    /// </summary>
    private const int VanillaCaves = -1, IceCaves = 0, AmethystCaves = 1, DesertCaves = 2, MesaCaves = 3, GravelCaves = 4, SaltCaves = 5, SlateCaves = 6;
    private static readonly Color DefaultLight = new(0.490566f, 0.4165709f, 0.3355286f);
    private static readonly Color SnowLight = new(0.4845f, 0.4986666f, 0.51f);
    private static readonly Color AmethystLight = new(0.4901961f, 0.3714178f, 0.3578431f);
    private static readonly Color DimLight = new(0.3f, 0.3f, 0.33f);
    private static readonly Color FoggyLight = new(0.42f, 0.42f, 0.42f);
    private static readonly Color GreenLight = new(0.4901961f, 0.4693464f, 0.3764706f);

    // Chameleon's switches only know the vanilla interior names, so the modded interior is
    // passed through as its vanilla parent while they run.
    private static void WindowsPrefix(out string __state) => PassAs("SpookyManorFlow", "Level2Flow", out __state);
    private static void CavesPrefix(out string __state) => PassAs("AquaticDungeonFlow", "Level3Flow", out __state);

    private static void PassAs(string modded, string vanilla, out string real)
    {
        // The real name is saved even when it is not replaced, so for other interiors the
        // finalizer's write puts back the same value.
        real = (string)_interior.GetValue(null);
        if (real == modded) _interior.SetValue(null, vanilla);
    }

    private static void RestoreInterior(string __state) => _interior.SetValue(null, __state);

    // A moon without Chameleon cosmetic info gets a door light matching its main cave type,
    // or the fog color in foggy weather; flooded, stormy and eclipsed moons are left alone.
    private static void DoorLightPostfix()
    {
        var sprite = _lightBehindDoor.GetValue(null) as SpriteRenderer;
        // A level that has Chameleon cosmetic info keeps the color Chameleon chose.
        if (sprite == null || _cosmeticInfo.GetValue(null) != null) return;
        var level = StartOfRound.Instance.currentLevel;
        var weather = level.currentWeather;
        if (weather is LevelWeatherType.Flooded or LevelWeatherType.Stormy or LevelWeatherType.Eclipsed) return;
        var cave = MainCaveType(level);
        // A moon with no cave weights, or with an empty list, keeps its door light.
        if (cave == null) return;
        // Example: weights whose highest rarity is on id 1 give AmethystLight in clear weather and
        // FoggyLight in foggy weather.
        var color = weather == LevelWeatherType.Foggy ? FoggyLight : LightFor(cave.Value);
        // Both Chameleon's stored color and the sprite are set, so later reads of the field agree
        // with what is shown.
        _doorLightColor.SetValue(null, color);
        sprite.color = color;
    }

    // A moon whose main caves are desert or mesa is never treated as snowy
    private static void SnowPostfix(ref bool __result)
    {
        // Only a true result is changed; a moon with no cave list gives null, which matches
        // neither type, so it keeps Chameleon's answer.
        if (__result && MainCaveType(StartOfRound.Instance.currentLevel) is DesertCaves or MesaCaves) __result = false;
    }

    /// <summary>
    /// Desert, mesa and any unlisted id fall through to DefaultLight.
    /// </summary>
    private static Color LightFor(int cave) => cave switch
    {
        VanillaCaves => GreenLight,
        IceCaves or SaltCaves => SnowLight,
        AmethystCaves => AmethystLight,
        GravelCaves => FoggyLight,
        SlateCaves => DimLight,
        _ => DefaultLight
    };

    // The cave Chameleon retextures a level with: the most likely type in the moon's own weights.
    private static int? MainCaveType(SelectableLevel? level)
    {
        if (level == null || !_caveLists.TryGetValue(level.name, out var list) || list.Length == 0) return null;
        // Ties keep the earlier entry, because only a strictly higher rarity replaces top:
        // rarities 40, 60, 60 pick the second entry.
        var top = list[0];
        foreach (var entry in list)
            if (entry.rarity > top.rarity) top = entry;
        return top.id;
    }
}
