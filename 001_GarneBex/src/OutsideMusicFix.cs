using System;
using HarmonyLib;
using UnityEngine;

namespace GarneBex;

/// <summary>
/// Replaces SolidLib's outside music prefix with one that uses the moon's own day and evening
/// songs.
/// </summary>
internal static class OutsideMusicFix
{
    private const string SolidLib = "solidlib";

    private static Type _moonMusic;
    private static System.Reflection.FieldInfo _day;
    private static System.Reflection.FieldInfo _evening;

    internal static void Apply(Harmony h)
    {
        // SolidLib's prefix throws on this game version, so it is taken off and the moon's own
        // music is put in here instead.
        if (!BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(SolidLib))
        {
            return;
        }

        var replaced = AccessTools.Method(typeof(SoundManager), nameof(SoundManager.PlayRandomOutsideMusic));
        if (replaced == null)
        {
            return;
        }

        // Only prefixes registered under the Harmony ID "solidlib" are removed; other patches
        // stay.
        h.Unpatch(replaced, HarmonyPatchType.Prefix, SolidLib);

        _moonMusic = AccessTools.TypeByName("SolidLib.Components.API_MoonMusic");
        _day = _moonMusic != null ? AccessTools.Field(_moonMusic, "ambientDayCues") : null;
        _evening = _moonMusic != null ? AccessTools.Field(_moonMusic, "ambientEveningCues") : null;
        // Without these fields, SolidLib's prefix is still removed and the game's songs play as
        // they are.
        if (_day != null && _evening != null)
        {
            h.Patch(replaced,
                prefix: new HarmonyMethod(typeof(OutsideMusicFix), nameof(MoonClips)),
                postfix: new HarmonyMethod(typeof(OutsideMusicFix), nameof(GameClips)));
        }

        Plugin.Log.LogInfo("OutsideMusicFix: took off SolidLib's outside music patch, which throws on this game version");
    }

    /// <summary>
    ///   Puts the moon's own songs in only while one is played, and the game's are put back after.
    /// </summary>
    private static void MoonClips(SoundManager __instance, out AudioClip[][] __state)
    {
        // Null tells GameClips that nothing was swapped.
        __state = null;
        var moon = UnityEngine.Object.FindAnyObjectByType(_moonMusic);
        if (moon == null)
        {
            return;
        }

        // Index 0 holds daytime and index 1 evening, matching the order GameClips restores them
        // in.
        __state = new[] { __instance.DaytimeMusic, __instance.EveningMusic };

        // An empty daytime list on the moon keeps the game's.
        if (_day.GetValue(moon) is AudioClip[] daytimeMusic && daytimeMusic.Length > 0)
        {
            __instance.DaytimeMusic = daytimeMusic;
        }

        // Unlike daytime, an empty evening list from the moon still replaces the game's.
        if (_evening.GetValue(moon) is AudioClip[] eveningMusic)
        {
            __instance.EveningMusic = eveningMusic;
        }
    }

    private static void GameClips(SoundManager __instance, AudioClip[][] __state)
    {
        if (__state == null)
        {
            return;
        }

        __instance.DaytimeMusic = __state[0];
        __instance.EveningMusic = __state[1];
    }
}
