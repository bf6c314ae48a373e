/*
 * When a terminal starts, appends help entries for this mod's commands to the page that the OTHER
 * keyword opens. The two flags choose which entries appear, and with neither set nothing is added.
 * The moon page entry lists only the details that will really be shown, which depends on which
 * other plugins are loaded.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace GarneBex
{
    // Adds help text for the commands and pages this mod provides to the terminal's OTHER page.
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.Start))]
    internal static class TerminalHelp
    {
        /// <summary>
        /// Turns on the SORT BONUS help entry.
        /// </summary>
        internal static bool SortBonusAdded;
        /// <summary>
        /// Set by WeatherMultiplierDisplay.Apply when at least one route page was patched.
        /// </summary>
        internal static bool MoonPagesAdded;

        [HarmonyPostfix]
        private static void AddToOtherPage(Terminal __instance)
        {
            string text = Text();
            // Neither flag is set, so the OTHER page is left alone.
            if (text.Length == 0) return;

            foreach (var keyword in __instance.terminalNodes.allKeywords)
            {
                if (keyword == null || !string.Equals(keyword.word, "other", System.StringComparison.OrdinalIgnoreCase))
                    continue;

                var node = keyword.specialKeywordResult;
                // The Contains check keeps the entries from being added a second time when Start
                // runs again on a node that already has them.
                if (node != null && !node.displayText.Contains(text))
                    node.displayText = node.displayText.TrimEnd() + "\n\n" + text + "\n\n";
                // Only the first OTHER keyword is used.
                return;
            }
        }

        private static string Text()
        {
            var lines = new List<string>();
            if (SortBonusAdded)
                lines.Add(">SORT BONUS\nTo list moons with the best weather bonus first. SORT NONE puts the order back.");
            if (MoonPagesAdded)
                lines.Add(">MOON NAME\nTo see a moon's " + MoonPageLines() + ". Then CONFIRM or DENY.");
            return string.Join("\n\n", lines);
        }

        private static string MoonPageLines()
        {
            var lines = new List<string>();
            if (Chainloader.PluginInfos.ContainsKey("mrov.WeatherRegistry")) lines.Add("weather bonus");
            lines.Add(LevelLoaderDetails.Installed ? "likely loot and interiors" : "likely loot");
            lines.Add("day length");
            lines.Add("dangers");
            // Joins all items but the last with commas and puts "and" before the last; for example
            // "weather bonus, likely loot and interiors, day length and dangers". There are always
            // at least three items, so Take and Last always have something to work on.
            return string.Join(", ", lines.Take(lines.Count - 1)) + " and " + lines.Last();
        }
    }
}
