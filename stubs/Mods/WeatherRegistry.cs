// Stand-in for the WeatherRegistry mod (each moon's weather with its scrap multipliers); only what GarneBex and the other stand-ins use.
using System.Collections.Generic;
using BepInEx;

namespace WeatherRegistry;

[BepInPlugin("mrov.WeatherRegistry", "WeatherRegistry", "1.0.0")]
public class WeatherRegistryPlugin : BaseUnityPlugin
{
}

public class Weather(string name, float scrapValueMultiplier = 1f, float scrapAmountMultiplier = 1f, string nameShort = null)
{
    public string Name = name, NameShort = nameShort ?? name;
    public float ScrapValueMultiplier = scrapValueMultiplier, ScrapAmountMultiplier = scrapAmountMultiplier;
}

public static class WeatherManager
{
    public static readonly Weather NoneWeather = new("None");
    // Today's weather of each moon; a moon without an entry has NoneWeather.
    public static Dictionary<SelectableLevel, Weather> CurrentWeathers = new();
    // Names shown instead of the weather's own, unless asked to ignore them.
    public static Dictionary<SelectableLevel, string> NameOverrides = new();

    public static Weather GetCurrentWeather(SelectableLevel level) => CurrentWeathers.GetValueOrDefault(level, NoneWeather);

    public static string GetCurrentWeatherName(SelectableLevel level, bool ignoreOverride = false) =>
        !ignoreOverride && NameOverrides.TryGetValue(level, out var name) ? name : GetCurrentWeather(level).Name;
}
