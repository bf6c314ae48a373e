using HarmonyLib;
using UnityEngine;

namespace GarneBex
{
    // Destroyed light animators are dropped from the powered lights list before the light
    // coroutines step, so the coroutines don't call into missing objects.
    internal static class DestroyedLightsFix
    {
        internal static void Apply(Harmony h)
        {
            var remove = new HarmonyMethod(typeof(DestroyedLightsFix), nameof(RemoveDestroyedLights));
            // Both names are iterator methods, so the prefix goes on each compiler-built MoveNext
            // and runs before every step, not just once at the call.
            foreach (var name in new[] { "turnOnLights", "FlickerPoweredLights" })
                h.Patch(AccessTools.EnumeratorMoveNext(AccessTools.Method(typeof(RoundManager), name)), prefix: remove);
        }

        /// <summary>
        /// Unity's == null is also true for destroyed objects, so this drops both null and
        /// destroyed animators.
        /// </summary>
        private static void RemoveDestroyedLights() =>
            RoundManager.Instance?.allPoweredLightsAnimators?.RemoveAll(animator => animator == null);
    }
}
