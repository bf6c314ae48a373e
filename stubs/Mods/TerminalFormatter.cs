// Stand-in for the TerminalFormatter mod (the terminal's MOONS page and route pages); only what GarneBex uses.
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;
using static TerminalUtils.Utils.GetWeatherName;

namespace TerminalFormatter.Nodes;

[BepInPlugin("TerminalFormatter", "TerminalFormatter", "1.0.0")]
public class TerminalFormatterPlugin : BaseUnityPlugin
{
    // The moon with this levelID, or null.
    internal static MrovLib.ContentType.Route RouteTo(int levelID) =>
        StartOfRound.Instance.levels.FirstOrDefault(l => l.levelID == levelID) is { } level
            ? new(level)
            : null;
}

public class Moons
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetNodeText(TerminalNode node)
    {
        var round = StartOfRound.Instance;
        string text = $"The Company // Buying at {Mathf.RoundToInt(round.companyBuyingRate * 100f)}%.\n\n";
        foreach (var level in round.levels)
        {
            string weather = GetWeather(level, false);
            text += $"* {level.PlanetName}{(weather == "" ? "" : $" ({weather})")}\n";
        }
        return text;
    }
}

// The page before CONFIRM: its node names the moon in displayPlanetInfo.
public class Route
{
    public MrovLib.ContentType.Route ResolveNodeIntoRoute(TerminalNode node) => TerminalFormatterPlugin.RouteTo(node.displayPlanetInfo);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetNodeText(TerminalNode node) => ResolveNodeIntoRoute(node) is { } route
        ? $"ROUTE TO {route.Level.PlanetName}\nCost: ${node.itemCost}\n\nPlease CONFIRM or DENY.\n"
        : node.displayText;
}

// The page after CONFIRM: its node names the moon in buyRerouteToMoon.
public class RouteAfter
{
    public MrovLib.ContentType.Route ResolveNodeIntoRoute(TerminalNode node) => TerminalFormatterPlugin.RouteTo(node.buyRerouteToMoon);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetNodeText(TerminalNode node) => ResolveNodeIntoRoute(node) is { } route
        ? $"Routing autopilot to {route.Level.PlanetName}.\nCost: ${node.itemCost}\n"
        : node.displayText;
}
