// Stand-in for HarmonyX's Harmony.PatchAll(Type), which BepInEx ships and Lib.Harmony lacks.
using System;

namespace HarmonyLib;

public static class HarmonyExtensions
{
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
}
