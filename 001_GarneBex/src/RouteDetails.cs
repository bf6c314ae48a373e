using System;
using System.Linq;
using UnityEngine;

namespace GarneBex;

/// <summary>
/// Extra lines for the terminal's route details: the selling rate, an estimate of a moon's scrap
/// value, and how long its day is.
/// </summary>
internal static class RouteDetails
{
    const float ScrapValueScale = 0.4f;

    const string CompanyLevel = "CompanyBuildingLevel";
    const string GaletryLevel = "GaletryLevel";
    const string CompanyHeader = "The Company // Buying at";
    const string CompanyAndGaletryHeader = "The Company and Galetry // Buying at";

    /// <summary>The buying rate on the levels that buy scrap, or null on any other level.</summary>
    internal static string Selling(SelectableLevel level)
    {
        if (level.name != CompanyLevel && level.name != GaletryLevel)
            return null;

        // A rate of 0.8 shows as "80%".
        return $"SELLS SCRAP: buying at {Mathf.RoundToInt(StartOfRound.Instance.companyBuyingRate * 100f)}%";
    }

    /// <summary>Names both selling moons in the header when Galetry is among the levels, otherwise leaves the text as it is.</summary>
    internal static string NameSellingMoons(string text) =>
        StartOfRound.Instance.levels.Any(level => level != null && level.name == GaletryLevel)
            ? text.Replace(CompanyHeader, CompanyAndGaletryHeader)
            : text;

    /// <summary>An estimate of a moon's scrap value: the mean item count times the rarity-weighted mean item value.</summary>
    internal static string Loot(SelectableLevel level, float valueBonus, float amountBonus)
    {
        // Moons with no scrap list or no maximum get no estimate.
        if (level.spawnableScrap == null || level.maxScrap <= 0)
            return null;

        // Each item's value is taken as the middle of its min..max range.
        float weight = 0f, valueSum = 0f;
        foreach (var entry in level.spawnableScrap)
            if (entry?.spawnableItem != null && entry.rarity > 0)
            {
                weight += entry.rarity;
                // Entries with no item or a rarity of zero or less are skipped. Example: rarity 10
                // with a range of 20..60 adds 10 * 40 to the sum.
                valueSum += entry.rarity * (entry.spawnableItem.minValue + entry.spawnableItem.maxValue) / 2f;
            }

        if (weight <= 0f)
            return null;

        var meanValue = valueSum / weight;
        var meanCount = (level.minScrap + level.maxScrap) / 2f * amountBonus;
        // The estimate is rounded to the nearest $10. Example: 15 items * $40 * 0.4 * 1 = 240,
        // which shows as $240.
        var dollars = Mathf.RoundToInt(meanCount * meanValue * ScrapValueScale * valueBonus / 10f) * 10;

        return $"LOOT: about ${dollars} ({Mathf.RoundToInt(meanCount)} items)";
    }

    /// <summary>How long the moon's day is, in minutes, at the current time speed.</summary>
    internal static string DayLength(SelectableLevel level)
    {
        var time = TimeOfDay.Instance;
        if (time == null || level.DaySpeedMultiplier <= 0f || time.globalTimeSpeedMultiplier <= 0f)
            return null;

        if (!level.planetHasTime)
            return "DAY LENGTH: no clock here";

        // The first 100 seconds and the moon's own time offset are taken off the total before it
        // is scaled by both speeds.
        var seconds = (time.totalTime - 100f - level.OffsetFromGlobalTime) / level.DaySpeedMultiplier / time.globalTimeSpeedMultiplier;
        return "DAY LENGTH: " + (seconds / 60f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " min";
    }
}
