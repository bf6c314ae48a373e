using System.Linq;
using HarmonyLib;
using TerminalUtils.Definitions;

namespace GarneBex;

/// <summary>
/// A TerminalUtils sort named "Bonus". It orders moons by their Weather Registry scrap value times
/// scrap amount multipliers, highest first.
/// </summary>
internal sealed class SortBonus : SortInfoType<SelectableLevel>
{
    /// <summary>
    /// Private: instances come only from Register.
    /// </summary>
    SortBonus() : base("Bonus")
    {
    }

    /// <summary>Orders the moons by <see cref="Score"/>, descending.</summary>
    public override System.Collections.Generic.List<SelectableLevel> Sort(
        System.Collections.Generic.List<SelectableLevel> inputList) =>
        inputList.OrderByDescending(Score).ToList();

    /// <summary>
    /// The weather's value multiplier times its amount multiplier. It is 1 for a moon without a
    /// weather.
    /// </summary>
    static float Score(SelectableLevel level)
    {
        return RegistryWeather.TryGet(level, out _, out _, out var value, out var amount)
            ? value * amount
            : 1f;
    }

    internal static void Apply(Harmony h)
    {
        var method = AccessTools.Method(typeof(TerminalUtils.TerminalManager), "RegisterLocalInfoTypes");
        if (method == null)
        {
            Plugin.Log.LogWarning("SortBonus: TerminalUtils layout changed, skipping");
            return;
        }

        h.Patch(method, postfix: new HarmonyMethod(typeof(SortBonus), nameof(Register)));
        // Set once the postfix is in place, even though the sort itself only appears after
        // TerminalUtils next registers its types.
        TerminalHelp.SortBonusAdded = true;
    }

    // Added each time TerminalUtils registers its local info types.
    static void Register() =>
        TerminalUtils.TerminalManager.SortInfoTypes["Bonus"] = new SortBonus();
}
