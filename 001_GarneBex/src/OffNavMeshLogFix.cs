using HarmonyLib;
using System.Collections.Generic;
using UnityEngine.AI;

namespace GarneBex;

/// <summary>
/// An enemy whose agent is off the nav mesh is kept from moving towards its destination while its AI
/// interval runs. The flag is restored afterwards. The enemy is reported once per enemy type.
/// </summary>
[HarmonyPatch(typeof(EnemyAI), nameof(EnemyAI.DoAIInterval))]
internal static class OffNavMeshLogFix
{
    /// <summary>
    /// This set lives for the whole session, so each enemy type is logged only once.
    /// </summary>
    static readonly HashSet<string> Reported = new();

    [HarmonyPrefix]
    static void Prefix(EnemyAI __instance, out bool __state)
    {
        var agent = __instance.agent;
        // The flag is only cleared when it was set. __state records this so that the finalizer
        // restores only what this prefix changed.
        __state = __instance.moveTowardsDestination && agent != null && agent.enabled && !agent.isOnNavMesh;
        if (!__state)
            return;

        // Turned off for the interval, so pathing is not attempted while the agent is off the
        // mesh.
        __instance.moveTowardsDestination = false;

        var key = __instance.enemyType != null ? __instance.enemyType.enemyName : __instance.name;
        if (Reported.Add(key))
            Plugin.Log.LogInfo($"OffNavMeshLogFix: '{key}' is off the nav mesh, so it can't path until it's back on.");
    }

    /// <summary>
    /// A finalizer runs even when DoAIInterval throws, so the flag is always restored.
    /// </summary>
    [HarmonyFinalizer]
    static void Finalizer(EnemyAI __instance, bool __state)
    {
        if (__state)
            __instance.moveTowardsDestination = true;
    }
}
