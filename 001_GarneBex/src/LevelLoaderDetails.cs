/*
 * Adds terminal lines drawn from Lethal Level Loader's data. One gives a moon's interior odds,
 * from its valid dungeon flows weighted by rarity. The other lists every clocked moon whose day
 * speed multiplier is not about 1, with its day length in minutes. Interiors returns null when the
 * level is not registered or no flow has weight.
 */
using System;
using System.Linq;
using BepInEx.Bootstrap;
using LethalLevelLoader;
using UnityEngine;
using WeatherRegistry;

namespace GarneBex;

/// <summary>
/// Extra lines for the terminal's route details, drawn from Lethal Level Loader's data.
/// </summary>
internal static class LevelLoaderDetails
{
    internal static bool Installed => Chainloader.PluginInfos.ContainsKey("imabatby.lethallevelloader");

    /// <summary>The interior odds, from the moon's valid dungeon flows and their rarities.</summary>
    internal static string Interiors(SelectableLevel level)
    {
        if (!LevelManager.TryGetExtendedLevel(level, out var extended))
            return null;

        var flows = DungeonManager.GetValidExtendedDungeonFlows(extended);
        // The rarities are summed as a long so that a large sum cannot overflow. A total of zero
        // leaves nothing to divide by, so no line is shown.
        var total = flows.Sum(flow => (long)flow.rarity);
        if (total <= 0)
            return null;

        var parts = new System.Collections.Generic.List<string>();
        var remaining = 100;
        foreach (var flow in flows.OrderByDescending(flow => flow.rarity))
        {
            var percent = (int)Math.Round(100.0 * flow.rarity / total);
            // Flows come in descending rarity, so the first one that rounds below 1% ends the
            // loop, and the rest fall into the others share. Example: rarities 200, 100 and 1 give
            // 66% and 33%, then 0% stops the loop and leaves others at 1%.
            if (percent < MinInteriorPercent)
                break;
            parts.Add($"{flow.extendedDungeonFlow.DungeonName.Trim()} {percent}%");
            remaining -= percent;
        }
        if (remaining > 0)
            parts.Add($"others {remaining}%");

        return "INTERIOR: " + string.Join(", ", parts);
    }

    const int MinInteriorPercent = 1;

    /// <summary>Every moon whose clock runs at other than normal speed, with its day length in minutes.</summary>
    internal static string MoonClocks(int dayLengthPercent)
    {
        // Sorting by ascending multiplier lists the slowest clocks, and so the longest days,
        // first.
        var levels = PatchedContent.ExtendedLevels
            .Where(level => level.SelectableLevel != null &&
                            level.SelectableLevel.planetHasTime &&
                            level.SelectableLevel.DaySpeedMultiplier > 0f &&
                            !Mathf.Approximately(level.SelectableLevel.DaySpeedMultiplier, 1f))
            .OrderBy(level => level.SelectableLevel.DaySpeedMultiplier)
            .Select(level =>
            {
                // The normal day is stretched by the day-length percent and then divided by the
                // moon's multiplier. At 50% and a multiplier of 2, the day lasts 0.75 of a normal
                // day.
                var seconds = GameSetup.NormalDaySeconds * (100 + dayLengthPercent) / 100f /
                              level.SelectableLevel.DaySpeedMultiplier;
                var minutes = (seconds / 60f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
                return $"{level.NumberlessPlanetName} {minutes} min";
            })
            .ToList();

        return levels.Count == 0
            ? "Every moon runs at normal speed."
            : "These run at a different speed, shown here at this day length: " + string.Join(", ", levels) + ".";
    }
}
