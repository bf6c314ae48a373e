/*
 * Adds weather bonuses and moon details to terminal text made by other plugins, by postfixing
 * their methods, which are found through reflection by type and method name. Apply checks which
 * plugins are loaded and patches what it finds. It also stores the route-resolving methods that
 * the route page postfixes later invoke to learn which moon a page is about. Bonus figures come
 * only from WeatherRegistry; without it, the weather is the moon's current weather and both
 * multipliers are 1. The weather-name and route-page postfixes swallow every exception, so if one
 * fails, the other plugin's text stays as it was.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;
using MrovLib.ContentType;
using UnityEngine;

namespace GarneBex
{
    // Shows weather bonuses next to TerminalUtils' weather names, and moon details
    // (bonus, selling, loot, interiors, day length, dangers) on TerminalFormatter's route pages.
    internal static class WeatherMultiplierDisplay
    {
        // Bonus and selling lines.
        private const string BonusColor = "#8CFF8C";
        // Loot lines.
        private const string LootColor = "#FFD24D";
        /// <summary>
        /// Interior lines.
        /// </summary>
        private const string InteriorColor = "#6BD9FF";
        // Day length.
        private const string TimeColor = "#C9A6FF";
        // Weather dangers.
        private const string DangerColor = "#FF6B6B";

        // Weather names at least this long are replaced by the short name.
        private const int LongWeatherName = 16;

        // Resolve a route page's node into its route.
        private static MethodInfo _resolveRoute;
        /// <summary>
        /// The same kind of method as _resolveRoute, used for the page shown after CONFIRM.
        /// </summary>
        private static MethodInfo _resolveRouteAfter;

        /// <summary>
        /// Set once in Apply; it decides both where weather comes from and whether a bonus line is
        /// shown.
        /// </summary>
        private static bool _weatherRegistry;
        // Set when the bonuses are shown next to the weather names.
        private static bool _bonusesInList;

        internal static void Apply(Harmony h)
        {
            _weatherRegistry = Chainloader.PluginInfos.ContainsKey("mrov.WeatherRegistry");

            // TerminalUtils' weather names.
            if (_weatherRegistry &&
                Chainloader.PluginInfos.TryGetValue("mrov.TerminalUtils", out var tu) && tu.Instance != null)
            {
                // If the type or method cannot be found, the weather names stay unpatched and no
                // error is raised.
                Type t = tu.Instance.GetType().Assembly.GetType("TerminalUtils.Utils.GetWeatherName", false);
                MethodInfo m = t == null ? null : AccessTools.Method(t, "GetWeather", new[] { typeof(SelectableLevel), typeof(bool) });
                if (m != null)
                {
                    h.Patch(m, postfix: new HarmonyMethod(typeof(WeatherMultiplierDisplay), nameof(WeatherNamePostfix)));
                    // This is set only once the patch is in place, and MoonsPostfix adds its
                    // legend only when it is set.
                    _bonusesInList = true;
                }
            }

            // TerminalFormatter's two pages: ">MOON NAME" before CONFIRM, and the page
            // after it.
            if (Chainloader.PluginInfos.TryGetValue("TerminalFormatter", out var tf) && tf.Instance != null)
            {
                var asm = tf.Instance.GetType().Assembly;
                _resolveRoute = PatchRoutePage(h, asm.GetType("TerminalFormatter.Nodes.Route", false), nameof(RoutePostfix));
                _resolveRouteAfter = PatchRoutePage(h, asm.GetType("TerminalFormatter.Nodes.RouteAfter", false), nameof(RouteAfterPostfix));
                // The help entry for moon pages is added when at least one of the two route pages
                // was patched.
                TerminalHelp.MoonPagesAdded = _resolveRoute != null || _resolveRouteAfter != null;

                // The MOONS page.
                Type t = asm.GetType("TerminalFormatter.Nodes.Moons", false);
                MethodInfo m = t == null ? null : AccessTools.Method(t, "GetNodeText", new[] { typeof(TerminalNode) });
                // The MOONS page is patched even when neither route page could be.
                if (m != null) h.Patch(m, postfix: new HarmonyMethod(typeof(WeatherMultiplierDisplay), nameof(MoonsPostfix)));
            }

            if (TerminalHelp.MoonPagesAdded || _bonusesInList)
                Plugin.Log.LogInfo(_weatherRegistry
                    ? "WeatherMultiplierDisplay: weather multipliers + info shown in terminal"
                    : "WeatherMultiplierDisplay: moon info shown in terminal, without weather bonuses because WeatherRegistry isn't installed");
        }

        // Null when the pages or the method they postfix on aren't usable.
        private static MethodInfo PatchRoutePage(Harmony h, Type t, string postfix)
        {
            // The type is missing from this TerminalFormatter assembly.
            if (t == null) return null;
            MethodInfo text = AccessTools.Method(t, "GetNodeText", new[] { typeof(TerminalNode) });
            MethodInfo route = AccessTools.Method(t, "ResolveNodeIntoRoute", new[] { typeof(TerminalNode) });
            // Without these, the page keeps TerminalFormatter's own text.
            if (text == null || route == null) return null;
            h.Patch(text, postfix: new HarmonyMethod(typeof(WeatherMultiplierDisplay), postfix));
            // The route method is returned only once the postfix is in place; until the caller
            // stores it, AppendInfo sees null and returns early.
            return route;
        }

        // Culture-invariant, trimmed: "1.5" in every locale.
        private static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// Uses a small tolerance so that float noise such as 1.0004 still counts as no change.
        /// </summary>
        private static bool NotOne(float v) => Math.Abs(v - 1f) > 0.001f;

        // The weather with its bonuses, read from the moon.
        private static bool TodaysWeather(SelectableLevel level, out string name, out float value, out float amount)
        {
            // The short name from the registry is discarded here.
            if (_weatherRegistry) return RegistryWeather.TryGet(level, out name, out _, out value, out amount);
            // Without WeatherRegistry, the name is the game's weather enum name, for example
            // "None".
            name = level.currentWeather.ToString();
            value = amount = 1f;
            return true;
        }

        // The percent changes from 1x, e.g. "value+50% items-20%"; parts that round to 0 are left out.
        internal static string BonusText(float value, float amount)
        {
            var parts = new List<string>(2);
            AddPercent(parts, "value", value);
            AddPercent(parts, "items", amount);
            return string.Join(" ", parts);
        }

        private static void AddPercent(List<string> parts, string label, float multiplier)
        {
            // For example, a value of 1.5 gives 50 and "value+50%"; 0.8 gives about -19.9999,
            // which rounds to -20 and "-20%"; 1.004 rounds to 0 and is left out. The "+0;-0"
            // format puts a plus sign on gains.
            int change = (int)Math.Round((multiplier - 1f) * 100f, MidpointRounding.AwayFromZero);
            if (change != 0) parts.Add(label + change.ToString("+0;-0", CultureInfo.InvariantCulture) + "%");
        }

        // Adds the bonus after TerminalUtils' weather name; long names are shortened first.
        private static void WeatherNamePostfix(SelectableLevel level, ref string __result)
        {
            try
            {
                // An empty name, or a moon the registry gives no weather for, leaves the name
                // unchanged.
                if (string.IsNullOrEmpty(__result) || !RegistryWeather.TryGet(level, out _, out var name, out var value, out var amount)) return;
                // Long names are replaced by the registry's short name before the bonus is added.
                if (__result.Length >= LongWeatherName) __result = name;
                string bonus = BonusText(value, amount);
                if (bonus.Length > 0)
                    __result += " <size=70%><color=" + BonusColor + ">" + bonus + "</color></size>";
            }
            catch { }
        }

        // Names the selling moons, and adds a legend for the bonuses under the "Buying at" line.
        private static void MoonsPostfix(ref string __result)
        {
            __result = RouteDetails.NameSellingMoons(__result);
            if (!_bonusesInList) return;
            // The legend goes on a new line right after the line that contains "Buying at". If
            // that text, or a newline after it, is missing, nothing is inserted.
            int note = __result.IndexOf("Buying at", StringComparison.Ordinal);
            int end = note < 0 ? -1 : __result.IndexOf('\n', note);
            string sort = TerminalHelp.SortBonusAdded ? " Type SORT BONUS for the best-paying moons." : "";
            if (end >= 0)
                __result = __result.Insert(end + 1, " <size=70%>Weather bonus: value = what scrap sells for, items = how much spawns." + sort + "</size>\n");
        }

        // Adds the moon details to the route pages.
        private static void RoutePostfix(object __instance, TerminalNode node, ref string __result)
            => AppendInfo(__instance, _resolveRoute, node, ref __result);

        private static void RouteAfterPostfix(object __instance, TerminalNode node, ref string __result)
            => AppendInfo(__instance, _resolveRouteAfter, node, ref __result);

        private static void AppendInfo(object instance, MethodInfo resolve, TerminalNode node, ref string text)
        {
            try
            {
                if (resolve == null || string.IsNullOrEmpty(text)) return;
                // Invokes TerminalFormatter's own resolver on its page object; a result that is
                // not a Route leaves level null, and the page is left unchanged.
                var level = (resolve.Invoke(instance, new object[] { node }) as Route)?.Level;
                if (level == null) return;

                // A weather named "None", in any case, counts as no weather.
                bool hasWeather = TodaysWeather(level, out var weatherName, out float value, out float amount)
                                  && !string.Equals(weatherName, "None", StringComparison.OrdinalIgnoreCase);
                // No weather, no bonus.
                if (!hasWeather) value = amount = 1f;

                var lines = new List<string>();
                // The SCRAP BONUS line needs WeatherRegistry, because without it both multipliers
                // are always 1.
                if (hasWeather && _weatherRegistry)
                {
                    if (NotOne(value) || NotOne(amount))
                    {
                        var parts = new List<string>();
                        // For example, 1.5 and 0.8 give "SCRAP BONUS: items worth x1.5, x0.8 more
                        // items".
                        if (NotOne(value)) parts.Add("items worth x" + F(value));
                        if (NotOne(amount)) parts.Add("x" + F(amount) + " more items");
                        lines.Add(Colored(BonusColor, "SCRAP BONUS: " + string.Join(", ", parts)));
                    }
                    else
                    {
                        lines.Add(Colored(BonusColor, "SCRAP BONUS: none"));
                    }
                }

                lines.Add(Colored(BonusColor, RouteDetails.Selling(level)));
                // Loot and interior lines appear only for moons that spawn enemies and scrap.
                if (level.spawnEnemiesAndScrap)
                {
                    // The loot estimate uses the weather multipliers combined with GameSetup's
                    // scrap factors.
                    lines.Add(Colored(LootColor, RouteDetails.Loot(level, value * GameSetup.ScrapValueFactor, amount * GameSetup.ScrapAmountFactor)));
                    if (LevelLoaderDetails.Installed) lines.Add(Colored(InteriorColor, LevelLoaderDetails.Interiors(level)));
                }
                lines.Add(Colored(TimeColor, RouteDetails.DayLength(level)));
                // DangerLine returns null for a weather with no known dangers, and that null is
                // removed below.
                if (hasWeather) lines.Add(Colored(DangerColor, DangerLine(weatherName)));

                // Colored passes null and empty lines through unchanged, so any detail that
                // produced nothing is dropped here.
                lines.RemoveAll(string.IsNullOrEmpty);
                if (lines.Count > 0)
                    text = text.TrimEnd() + "\n\n" + string.Join("\n", lines) + "\n\n";
            }
            catch { }
        }

        // The known dangers of a weather; combined weathers are split on '+' and '>'.
        private static string DangerLine(string weatherName)
        {
            // For example, "Rainy + Foggy" becomes Rainy and Foggy, and gives "DANGER: Rainy: Mud
            // slows you down, ... Foggy: Thick fog, ...". A single known part gives "DANGER:" and
            // its text without the name, and unknown parts are dropped.
            var known = weatherName.Split('+', '>')
                .Select(part => part.Trim())
                .Where(Info.ContainsKey)
                .ToList();
            if (known.Count == 0) return null;
            return "DANGER: " + (known.Count == 1
                ? Info[known[0]]
                : string.Join(" ", known.Select(part => part + ": " + Info[part])));
        }

        // Colours a line up to and including its first colon.
        private static string Colored(string color, string line)
        {
            // For example, "DANGER: x" becomes "<color=...>DANGER:</color> x". A null line is
            // returned as null, and a line without a colon is returned uncoloured.
            int colon = line == null ? -1 : line.IndexOf(':');
            if (colon >= 0)
                return "<color=" + color + ">" + line.Substring(0, colon + 1) + "</color>" + line.Substring(colon + 1);
            return line;
        }

        /// <summary>
        /// Keys are matched ignoring case, and both spellings of dust clouds are listed so that
        /// either form is found.
        /// </summary>
        private static readonly Dictionary<string, string> Info = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Rainy", "Mud slows you down, watch for quicksand." },
            { "Foggy", "Thick fog, very low visibility outside." },
            { "Stormy", "Lightning strikes metal items outside." },
            { "Flooded", "Water rises during the day, can drown." },
            { "Eclipsed", "Many more enemies spawn from the start." },
            { "DustClouds", "Dust storm, low visibility outside." },
            { "Dust Clouds", "Dust storm, low visibility outside." },
            { "Earthquakes", "Roof collapses inside crush players." },
            { "Forsaken", "Blood rain. Wail inside, Emma at 2PM." },
            { "Hallowed", "Scrap heads bite for 99, new enemies." },
            { "Hurricane", "Falling trees deal 50 and knock back." },
            { "Minefield", "Beeping mines outside. Blasts can kill." }
        };
    }
}
