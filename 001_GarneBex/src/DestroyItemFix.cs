/*
 * Removes one plugin's transpiler from PlayerControllerB.DestroyItemInSlot, but only when both
 * that plugin and DawnLib are loaded.
 */
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;

namespace GarneBex
{
    // With DawnLib installed, DestroyItemInSlotFix's transpiler on DestroyItemInSlot is removed
    // so DawnLib's patch can finish.
    internal static class DestroyItemFix
    {
        private const string DestroyItemInSlotFix = "JacobG5.DestroyItemInSlotFix";
        private const string DawnLib = "com.github.teamxiaolan.dawnlib";

        internal static void Apply(Harmony h)
        {
            if (!Chainloader.PluginInfos.ContainsKey(DestroyItemInSlotFix) || !Chainloader.PluginInfos.ContainsKey(DawnLib)) return;
            // Unpatching by that plugin's Harmony id removes only its transpilers on this method;
            // other patches stay in place.
            h.Unpatch(AccessTools.Method(typeof(PlayerControllerB), nameof(PlayerControllerB.DestroyItemInSlot)), HarmonyPatchType.Transpiler, DestroyItemInSlotFix);
            Plugin.Log.LogInfo("DestroyItemFix: removed DestroyItemInSlotFix's patch so DawnLib's can finish");
        }
    }
}
