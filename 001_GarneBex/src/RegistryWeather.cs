using System.Runtime.CompilerServices;
using UnityEngine;
using WeatherRegistry;

namespace GarneBex;

/// <summary>The moon's current Weather Registry weather, as one read of it.</summary>
internal static class RegistryWeather
{
    /// <summary>
    /// True with the moon's weather when Weather Registry reports one for it. It is false when there
    /// is no weather, when the reported name does not match, or when the lookup throws. In those
    /// cases both multipliers are 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool TryGet(SelectableLevel level, out string name, out string shortName,
        out float value, out float amount)
    {
        // Defaults are set first so that every false return, including one from the catch, gives
        // null names and multipliers of 1.
        name = shortName = null;
        value = amount = 1f;

        try
        {
            var weather = level == null ? null : WeatherRegistry.WeatherManager.GetCurrentWeather(level);
            // A mismatch between the weather object and the reported name is treated as no
            // weather.
            if (weather == null || WeatherRegistry.WeatherManager.GetCurrentWeatherName(level, false) != weather.Name)
                return false;

            name = weather.Name;
            shortName = weather.NameShort;
            value = weather.ScrapValueMultiplier;
            amount = weather.ScrapAmountMultiplier;
            return true;
        }
        catch
        {
            // Any failure from Weather Registry counts as no weather, so callers such as the sort
            // never see an exception.
            return false;
        }
    }
}
