// Stand-in for the SolidLib mod (moons' own outside music), made for an older game version; only what GarneBex uses.
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SolidLib.Components;

[BepInPlugin("solidlib", "SolidLib", "1.0.0")]
public class SolidLibPlugin : BaseUnityPlugin
{
    void Awake() => new Harmony("solidlib").Patch(AccessTools.Method(typeof(SoundManager), nameof(SoundManager.PlayRandomOutsideMusic)),
        prefix: new HarmonyMethod(typeof(SolidLibPlugin), nameof(PlayMoonMusic)));

    // Puts the moon's songs in. It first reads the playing-music flag of the older SoundManager,
    // a field this game version lacks, so it throws NullReferenceException here.
    static void PlayMoonMusic(SoundManager __instance)
    {
        bool playing = (bool)AccessTools.Field(typeof(SoundManager), "playingOutsideMusic").GetValue(__instance);
        var moon = Object.FindObjectOfType<API_MoonMusic>();
        if (playing || moon == null) return;
        __instance.DaytimeMusic = moon.ambientDayCues;
        __instance.EveningMusic = moon.ambientEveningCues;
    }
}

// Placed on a moon to give it its own day and evening songs.
public class API_MoonMusic : MonoBehaviour
{
    public AudioClip[] ambientDayCues, ambientEveningCues;
}
