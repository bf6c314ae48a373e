/*
 * A Harmony prefix on NetworkPrefabs.AddPrefabRegistration stops a plain prefab from being
 * registered when its source hash already has a link, keeping the first prefab and logging the
 * clash.
 */
using BepInEx;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace GarneBex
{
    [HarmonyPatch(typeof(NetworkPrefabs), nameof(NetworkPrefabs.AddPrefabRegistration))]
    internal static class DuplicatePrefabFix
    {
        [HarmonyPrefix]
        private static bool Prefix(NetworkPrefabs __instance, NetworkPrefab networkPrefab, ref bool __result)
        {
            // Null entries and ones with an override go to the original method unchanged.
            if (networkPrefab == null || networkPrefab.Override != NetworkPrefabOverride.None) return true;
            var prefab = networkPrefab.Prefab;
            if (prefab == null || !prefab.TryGetComponent<NetworkObject>(out var incomingNetworkObject)) return true;

            var key = networkPrefab.SourcePrefabGlobalObjectIdHash;
            if (!__instance.NetworkPrefabOverrideLinks.TryGetValue(key, out var existingPrefab)) return true;

            var existingName = existingPrefab?.Prefab != null ? existingPrefab.Prefab.name : "(unknown)";
            if (existingName == prefab.name)
                Plugin.Log.LogInfo($"Skipped duplicate network prefab '{prefab.name}' (hash {key})");
            else
                Plugin.Log.LogWarning($"Network hash {key} is shared by '{existingName}' and '{prefab.name}'. Keeping '{existingName}'.");
            // Skipping the original with a false result reports the registration as failed rather
            // than replacing the existing link.
            __result = false;
            return false;
        }
    }
}
