/*
 * Patches RoundManager.SpawnScrapInLevel with two transpilers that share the static _lifted list.
 * Lift runs first and cuts out the chain of static int-to-int calls that sits between the load of
 * SelectableLevel.maxScrap and the Random.Next(int, int) call after it. PutBack runs later, takes
 * that chain, and reinserts it right after the maxScrap load in whatever code the transpilers in
 * between produced.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace GarneBex;

/// <summary>
///   Another mod's change to the roll for a moon's scrap count is lifted out just before
///   ButteRyBalance's transpiler runs and put back just after, so the roll keeps both.
/// </summary>
internal static class ScrapCountFix
{
    /// <summary>
    /// Harmony applies higher-priority transpilers first, so 101 and 99 place Lift and PutBack on
    /// either side of any transpiler at priority 100.
    /// </summary>
    private const int JustBefore = 101;
    private const int JustAfter = 99;

    private static List<CodeInstruction> _lifted;
    private static bool _said;

    internal static void Apply(Harmony h)
    {
        var spawnScrap = AccessTools.Method(typeof(RoundManager), nameof(RoundManager.SpawnScrapInLevel));
        h.Patch(spawnScrap,
            transpiler: new HarmonyMethod(typeof(ScrapCountFix), nameof(PutBack)) { priority = JustAfter });
        h.Patch(spawnScrap,
            transpiler: new HarmonyMethod(typeof(ScrapCountFix), nameof(Lift)) { priority = JustBefore });
    }

    private static IEnumerable<CodeInstruction> Lift(IEnumerable<CodeInstruction> instructions)
    {
        var code = instructions.ToList();
        // Cleared on each run so that PutBack never reinserts a chain left over from an earlier
        // patching.
        _lifted = null;
        var start = code.FindIndex(instruction => instruction.LoadsField(MaxScrap));
        if (start < 0)
        {
            return code;
        }

        var end = start + 1;
        while (end < code.Count && TakesAndGivesNumber(code[end]))
        {
            end++;
        }

        // Nothing is taken unless at least one call was found and the next instruction is the
        // Random.Next call; for [ldfld maxScrap, call A, call B, callvirt Next], start is 0, end
        // is 3, and A and B are lifted.
        if (end == start + 1 || end >= code.Count || !code[end].Calls(Roll))
        {
            return code;
        }

        _lifted = code.GetRange(start + 1, end - start - 1);
        code.RemoveRange(start + 1, end - start - 1);
        return code;
    }

    private static IEnumerable<CodeInstruction> PutBack(IEnumerable<CodeInstruction> instructions)
    {
        var code = instructions.ToList();
        var lifted = _lifted;
        _lifted = null;
        if (lifted == null)
        {
            return code;
        }

        var at = code.FindIndex(instruction => instruction.LoadsField(MaxScrap));
        if (at < 0)
        {
            Plugin.Log.LogWarning("ScrapCountFix: the moon's scrap maximum is gone from the roll, so another mod's change to it couldn't be put back");
            return code;
        }

        code.InsertRange(at + 1, lifted);
        var after = at + 1 + lifted.Count;
        // The notice is logged once, and only when the reinserted chain is directly followed by
        // ldc.i4.1 and add.
        if (after + 1 < code.Count && code[after].opcode == OpCodes.Ldc_I4_1 &&
            code[after + 1].opcode == OpCodes.Add && !_said)
        {
            _said = true;
            var mods = string.Join(", ", lifted
                .Select(instruction => ((MethodInfo)instruction.operand).DeclaringType?.Assembly.GetName().Name)
                .Distinct());
            Plugin.Log.LogInfo($"ScrapCountFix: the roll for a moon's scrap count keeps the change from {mods} and the 1 ButteRyBalance adds to the maximum");
        }

        return code;
    }

    private static bool TakesAndGivesNumber(CodeInstruction instruction)
    {
        // Calls that carry labels or exception blocks are not taken, since moving them would also
        // move a jump target or block boundary.
        if (instruction.opcode != OpCodes.Call || !(instruction.operand is MethodInfo method) ||
            ((ICollection)Labels.GetValue(instruction)).Count > 0 || instruction.blocks.Count > 0)
        {
            return false;
        }

        var parameters = method.GetParameters();
        return method.IsStatic && method.ReturnType == typeof(int) && parameters.Length == 1 &&
               parameters[0].ParameterType == typeof(int);
    }

    private static readonly FieldInfo MaxScrap = AccessTools.Field(typeof(SelectableLevel), "maxScrap");

    private static readonly MethodInfo Roll =
        AccessTools.Method(typeof(System.Random), "Next", new[] { typeof(int), typeof(int) });

    private static readonly FieldInfo Labels = AccessTools.Field(typeof(CodeInstruction), "labels");
}
