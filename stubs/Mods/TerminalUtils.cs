// Stand-in for the TerminalUtils mod (moon sort types and weather names for the moons list); only what GarneBex and the other stand-ins use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TerminalUtils.Definitions;
using WeatherRegistry;

namespace TerminalUtils
{
    [BepInPlugin("mrov.TerminalUtils", "TerminalUtils", "1.0.0")]
    public class TerminalUtilsPlugin : BaseUnityPlugin
    {
        // The types are registered again each time a terminal starts.
        void Awake()
        {
            TerminalManager.RegisterLocalInfoTypes();
            new Harmony("mrov.TerminalUtils").Patch(AccessTools.Method(typeof(Terminal), nameof(Terminal.Start)),
                postfix: new HarmonyMethod(typeof(TerminalManager), nameof(TerminalManager.RegisterLocalInfoTypes)));
        }
    }

    public static class TerminalManager
    {
        public static Dictionary<string, SortInfoType<SelectableLevel>> SortInfoTypes = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterLocalInfoTypes()
        {
            SortInfoTypes["None"] = new("None");
            SortInfoTypes["Name"] = new("Name", levels => levels.OrderBy(level => level.PlanetName).ToList());
        }
    }
}

namespace TerminalUtils.Definitions
{
    // Without a sort function the order is kept.
    public class SortInfoType<T>(string name, Func<List<T>, List<T>> sort = null)
    {
        public string Name = name;

        public virtual List<T> Sort(List<T> inputList) => sort == null ? new(inputList) : sort(inputList);
    }
}

namespace TerminalUtils.Utils
{
    public static class GetWeatherName
    {
        // "" for a moon without weather.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetWeather(SelectableLevel level, bool ignoreOverride)
        {
            string name = Chainloader.PluginInfos.ContainsKey("mrov.WeatherRegistry")
                ? WeatherManager.GetCurrentWeatherName(level, ignoreOverride)
                : level.currentWeather.ToString();
            return name == "None" ? "" : name;
        }
    }
}
