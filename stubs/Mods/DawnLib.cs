// Stand-in for the DawnLib mod (a content library with game event hooks); only what GarneBex uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;

namespace DawnLib;

// Loads after DestroyItemInSlotFix, so its transpiler runs on that mod's changed code.
[BepInPlugin("com.github.teamxiaolan.dawnlib", "DawnLib", "1.0.0")]
[BepInDependency("JacobG5.DestroyItemInSlotFix", BepInDependency.DependencyFlags.SoftDependency)]
public class DawnLibPlugin : BaseUnityPlugin
{
    static ManualLogSource Log;

    // Raised with the player and slot when DestroyItemInSlot destroys an item.
    public static event Action<PlayerControllerB, int> ItemDestroyed;

    void Awake()
    {
        Log = Logger;
        new Harmony("com.github.teamxiaolan.dawnlib").Patch(AccessTools.Method(typeof(PlayerControllerB), nameof(PlayerControllerB.DestroyItemInSlot)),
            transpiler: new HarmonyMethod(typeof(DawnLibPlugin), nameof(AddHook)));
    }

    // After the game's Object.Destroy call, calls OnItemDestroyed(this, itemSlot).
    static IEnumerable<CodeInstruction> AddHook(IEnumerable<CodeInstruction> instructions)
    {
        var code = instructions.ToList();
        int at = code.FindIndex(c => c.Calls(AccessTools.Method(typeof(UnityEngine.Object), nameof(UnityEngine.Object.Destroy), new[] { typeof(UnityEngine.Object) })));
        if (at < 0)
        {
            Log.LogWarning("DestroyItemInSlot doesn't call Object.Destroy as expected; its item hook is left out");
            return code;
        }
        code.InsertRange(at + 1, [new(OpCodes.Ldarg_0), new(OpCodes.Ldarg_1), CodeInstruction.Call(typeof(DawnLibPlugin), nameof(OnItemDestroyed))]);
        return code;
    }

    public static void OnItemDestroyed(PlayerControllerB player, int itemSlot) => ItemDestroyed?.Invoke(player, itemSlot);
}
