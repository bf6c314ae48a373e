using System;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace GarneBex
{
    // FacilityMeltdown's enemy handling step gets a finalizer, so an enemy it can't handle is
    // left out of the meltdown instead of failing the step.
    internal static class FacilityMeltdownFix
    {
        internal static void Apply(Harmony h)
        {
            var plugin = Chainloader.PluginInfos;
            if (!plugin.TryGetValue("me.loaforc.facilitymeltdown", out var fm) || fm.Instance == null) return;
            var handler = fm.Instance.GetType().Assembly.GetType("FacilityMeltdown.MeltdownSequence.Behaviours.MeltdownHandler", false);
            // The handler is found by shape, not name: a nested method whose name contains
            // HandleEnemies, returns bool and takes an enemy first.
            var enemyTryCatch = handler?.GetNestedTypes(AccessTools.all).SelectMany(type => AccessTools.GetDeclaredMethods(type))
                .FirstOrDefault(method => method.Name.Contains("HandleEnemies") && method.ReturnType == typeof(bool) && method.GetParameters().FirstOrDefault()?.ParameterType == typeof(SpawnableEnemyWithRarity));
            if (enemyTryCatch == null)
            {
                Plugin.Log.LogWarning("FacilityMeltdownFix: FacilityMeltdown's layout changed, skipping");
                return;
            }
            h.Patch(enemyTryCatch, finalizer: new HarmonyMethod(typeof(FacilityMeltdownFix), nameof(LeaveEnemyOut)));
            Plugin.Log.LogInfo("FacilityMeltdownFix: enemies DawnLib doesn't know are left out of meltdowns");
        }

        // A NullReferenceException is swallowed and the enemy reported as not handled;
        // any other exception passes through.
        private static Exception? LeaveEnemyOut(Exception? __exception, ref bool __result)
        {
            // Any other exception is returned unchanged, so Harmony still rethrows it.
            if (__exception is not NullReferenceException) return __exception;
            // False reports the enemy as not handled, which is what leaves it out of the meltdown.
            __result = false;
            return null;
        }
    }
}
