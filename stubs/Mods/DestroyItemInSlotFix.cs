// Stand-in for the DestroyItemInSlotFix mod (a transpiler on PlayerControllerB.DestroyItemInSlot); only what GarneBex uses.
using System.Collections.Generic;
using BepInEx;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace DestroyItemInSlotFix;

[BepInPlugin("JacobG5.DestroyItemInSlotFix", "DestroyItemInSlotFix", "1.0.0")]
public class DestroyItemInSlotFixPlugin : BaseUnityPlugin
{
    void Awake() => new Harmony("JacobG5.DestroyItemInSlotFix").Patch(AccessTools.Method(typeof(PlayerControllerB), nameof(PlayerControllerB.DestroyItemInSlot)),
        transpiler: new HarmonyMethod(typeof(DestroyItemInSlotFixPlugin), nameof(GuardDestroy)));

    // The slot's Object.Destroy call goes through DestroyIfAlive instead.
    static IEnumerable<CodeInstruction> GuardDestroy(IEnumerable<CodeInstruction> instructions)
    {
        var destroy = AccessTools.Method(typeof(Object), nameof(Object.Destroy), new[] { typeof(Object) });
        foreach (var instruction in instructions)
        {
            if (instruction.Calls(destroy)) instruction.operand = AccessTools.Method(typeof(DestroyItemInSlotFixPlugin), nameof(DestroyIfAlive));
            yield return instruction;
        }
    }

    // An item already destroyed is not destroyed again.
    public static void DestroyIfAlive(Object item)
    {
        if (item != null) Object.Destroy(item);
    }
}
