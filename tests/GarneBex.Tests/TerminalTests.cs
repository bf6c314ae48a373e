/*
 * Checks the terminal fixes: help and moon pages, weather bonuses, route details, store prices and
 * the terminal quality setting. Moon registers a SelectableLevel with the weather and level
 * registries. Round and Make build the game singletons the pages read. Node, Word and Term
 * assemble terminal content from plain objects. Dispose unregisters every moon and destroys made
 * objects. It also puts back the StartOfRound, TimeOfDay and GameNetworkManager instances, the
 * screen height, the sort types and the quality setting, so tests don't affect each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using LethalLevelLoader;
using MrovLib.ContentType;
using TerminalUtils;
using TerminalUtils.Utils;
using TMPro;
using UnityEngine;
using WeatherRegistry;
using Xunit;
using Object = UnityEngine.Object;
using TF = TerminalFormatter.Nodes;

namespace GarneBex.Tests;

[Collection("GarneBex")]
public class TerminalTests(Loaded loaded) : IDisposable
{
    /// <summary>
    /// Expected tail of the route page for the rainy moon: multipliers 1.2 and 0.9 show as x1.2 and
    /// x0.9, and interiors weighted 200 and 100 give 67% and 33% of 300.
    /// </summary>
    const string Rainy = "<color=#8CFF8C>SCRAP BONUS:</color> items worth x1.2, x0.9 more items\n<color=#FFD24D>LOOT:</color> about $260 (14 items)\n<color=#6BD9FF>INTERIOR:</color> Facility 67%, Mansion 33%\n<color=#C9A6FF>DAY LENGTH:</color> 11.7 min\n<color=#FF6B6B>DANGER:</color> Mud slows you down, watch for quicksand.\n\n";
    readonly List<GameObject> made = new();
    readonly List<SelectableLevel> levels = new();
    /// <summary>
    /// Keeps the singletons and screen height from before the test, so Dispose can put them back
    /// after tests replace them.
    /// </summary>
    readonly StartOfRound round0 = StartOfRound.Instance;
    readonly TimeOfDay time0 = TimeOfDay.Instance;
    readonly GameNetworkManager net0 = GameNetworkManager.Instance;
    readonly int screen0 = Screen.height;
    /// <summary>
    /// Copies the sort types, so a test that clears TerminalManager.SortInfoTypes doesn't empty the
    /// saved set.
    /// </summary>
    readonly Dictionary<string, TerminalUtils.Definitions.SortInfoType<SelectableLevel>> sorts0 = new(TerminalManager.SortInfoTypes);
    /// <summary>
    /// The quality dropdown a test built. Dispose sets it back to 0 while it still exists, and
    /// since setting the value writes the config file, this also resets the saved setting.
    /// </summary>
    TMP_Dropdown quality;

    public void Dispose()
    {
        if (quality != null) quality.value = 0;
        foreach (var level in levels)
        {
            // Removing the moons from the static registries keeps a later test's lists to its own
            // moons.
            WeatherManager.CurrentWeathers.Remove(level);
            WeatherManager.NameOverrides.Remove(level);
            PatchedContent.ExtendedLevels.RemoveAll(e => e.SelectableLevel == level);
        }
        made.ForEach(Object.Destroy);
        (StartOfRound.Instance, TimeOfDay.Instance, GameNetworkManager.Instance) = (round0, time0, net0);
        (Screen.height, TerminalManager.SortInfoTypes) = (screen0, sorts0);
        // Sets TerminalQuality's private static _normalHeight back to 0 through reflection, before
        // the next test's terminal.
        AccessTools.Field(typeof(TerminalQuality), "_normalHeight").SetValue(null, 0);
    }

    [Fact]
    public void HelpEndsTheOtherPageOnce()
    {
        // other holds the text the help fix extends. second sits behind a keyword also spelt other
        // and must keep x.
        TerminalNode other = Node(text: "Other commands:\n\n>VIEW MONITOR\n\n"), second = Node(text: "x");
        var terminal = Term(null, Word("store", Node()), Word("OTHER", other), Word("other", second));
        terminal.Start();
        var once = other.displayText;
        // A second Start must not append the lines again, so the text after both runs equals the
        // text after the first.
        terminal.Start();
        Assert.EndsWith("MONITOR\n\n>SORT BONUS\nTo list moons with the best weather bonus first. SORT NONE puts the order back.\n\n>MOON NAME\nTo see a moon's weather bonus, likely loot and interiors, day length and dangers. Then CONFIRM or DENY.", once.TrimEnd());
        Assert.Equal((once, "x"), (other.displayText, second.displayText));
    }

    [Fact]
    public void SortBonusPutsTheBestPayingMoonsFirst()
    {
        var half = Moon("Half", new("Half", 0.5f));
        var plain = Moon("Plain");
        var rainy = Moon("Rainy", new("Rainy", 1.2f, 0.9f));
        var eclipsed = Moon("Eclipsed", new("Eclipsed", 1.5f, 1.2f));
        // Cleared first so Start has to register the sorts again; they must come back as None,
        // Name and Bonus, in that order.
        TerminalManager.SortInfoTypes.Clear();
        Term().Start();
        Assert.Equal(["None", "Name", "Bonus"], TerminalManager.SortInfoTypes.Keys);
        // Bonus orders Eclipsed (1.5, 1.2), Rainy (1.2, 0.9), Plain (no weather) and Half (0.5),
        // whatever the input order.
        Assert.Equal([eclipsed, rainy, plain, half], TerminalManager.SortInfoTypes["Bonus"].Sort([half, plain, rainy, eclipsed]));
    }

    [Fact]
    public void MoonsListAndPageShowWeatherBonuses()
    {
        var rainy = Moon("Rainy", new("Rainy", 1.2f, 0.9f));
        Moon("GaletryLevel");
        Round();
        // Multipliers 1.2 and 0.9 show after the name as value+20% items-10% in a smaller green
        // tag.
        Assert.Equal("Rainy <size=70%><color=#8CFF8C>value+20% items-10%</color></size>", GetWeatherName.GetWeather(rainy, false));
        var page = new TF.Moons().GetNodeText(Node()).Split('\n');
        // GaletryLevel appears as Galetry in the header, and the next line ends with the SORT
        // BONUS hint.
        Assert.StartsWith("The Company and Galetry // Buying at", page[0]);
        Assert.EndsWith("Type SORT BONUS for the best-paying moons.</size>", page[1]);
        Assert.Contains("WeatherMultiplierDisplay: weather multipliers + info shown in terminal", loaded.LoadLog);
    }

    [Fact]
    public void WeatherNamesShortenRoundAndSkipNoBonus()
    {
        string Name(Weather weather) => GetWeatherName.GetWeather(Moon("M", weather), false);
        // The short name S+F replaces Stormy + Flooded, while Rainy + Flooded keeps its full name
        // despite R+F.
        Assert.Equal("S+F <size=70%><color=#8CFF8C>value+50%</color></size>", Name(new("Stormy + Flooded", 1.5f, 1f, "S+F")));
        Assert.Equal("Rainy + Flooded <size=70%><color=#8CFF8C>value+50%</color></size>", Name(new("Rainy + Flooded", 1.5f, 1f, "R+F")));
        // 1.004 rounds to +0% and is left out, while 0.875 rounds to -13%. No multipliers means no
        // tag, and a name override replaces the whole text, tag included.
        Assert.Equal("Foggy <size=70%><color=#8CFF8C>items-13%</color></size>", Name(new("Foggy", 1.004f, 0.875f)));
        Assert.Equal("Foggy", Name(new("Foggy")));
        var renamed = Moon("R", new("Foggy", 2f));
        WeatherManager.NameOverrides[renamed] = "Mist";
        Assert.Equal("Mist", GetWeatherName.GetWeather(renamed, false));
    }

    [Fact]
    public void RoutePagesListTheMoonsDetails()
    {
        var rainy = Moon("Rainy", new("Rainy", 1.2f, 0.9f), true, ("Facility", 200), ("Mansion", 100));
        var company = Moon("CompanyBuildingLevel");
        // The company moon spawns no scrap; with a buying rate of 0.8, its page shows buying at
        // 80%.
        company.spawnEnemiesAndScrap = false;
        Round(0.8f);
        // The day length line needs a TimeOfDay in the scene.
        Make<TimeOfDay>();
        Assert.EndsWith("\n\n" + Rainy, Route(rainy));
        // The page after routing, reached through buyRerouteToMoon, ends the same way as the route
        // page.
        Assert.EndsWith("\n\n" + Rainy, new TF.RouteAfter().GetNodeText(Node(moon: rainy.levelID)));
        Assert.Contains("\n\n<color=#8CFF8C>SELLS SCRAP:</color> buying at 80%\n", Route(company));

        // A hosted Custom save doubling scrap value and amount.
        var net = Make<GameNetworkManager>();
        // The assignment sets saveFileNum to 0 and passes that same 0, so the game's slot and the
        // settings slot agree.
        var slot = GameSetup.ForSlot(net.saveFileNum = 0);
        net.isHostingGame = true;
        slot.Preset.Value = Difficulty.Custom;
        // Doubling value and amount on Custom raises the same moon from 14 items and $260 to 27
        // items and $1040.
        slot.ScrapValuePercent.Value = slot.ScrapAmountPercent.Value = 200;
        try
        {
            Make<TimeOfDay>();
            Assert.Contains("LOOT:</color> about $1040 (27 items)\n", Route(rainy));
        }
        finally
        {
            // Restores the Normal preset, hosting and a fresh TimeOfDay even if the assertion
            // fails.
            slot.Choose(Difficulty.Normal);
            net.isHostingGame = false;
            Make<TimeOfDay>();
        }
    }

    [Fact]
    public void RouteDetailsWithoutWeatherOrClock()
    {
        // Interior weights 194, 4, 1 and 1 of 200 show as 97% and 2%, and the two 0.5% entries
        // merge into others 1%.
        var plain = Moon("Plain", null, true, ("A", 194), ("B", 4), ("C", 1), ("D", 1));
        plain.planetHasTime = false;
        var mixed = Moon("Mixed", new("Rainy + Foggy"));
        Round();
        Make<TimeOfDay>();
        // No weather means no SCRAP BONUS or DANGER line, and no clock gives "no clock here". 10
        // to 20 scrap items with no multipliers show as 15 items.
        Assert.EndsWith(".\n\n<color=#FFD24D>LOOT:</color> about $240 (15 items)\n<color=#6BD9FF>INTERIOR:</color> A 97%, B 2%, others 1%\n<color=#C9A6FF>DAY LENGTH:</color> no clock here\n\n", Route(plain));
        // Mixed has weather without multipliers, so SCRAP BONUS reads none. Without scrap or
        // interiors those lines are absent, and each weather's danger is listed.
        Assert.EndsWith(".\n\n<color=#8CFF8C>SCRAP BONUS:</color> none\n<color=#C9A6FF>DAY LENGTH:</color> 11.7 min\n<color=#FF6B6B>DANGER:</color> Rainy: Mud slows you down, watch for quicksand. Foggy: Thick fog, very low visibility outside.\n\n", Route(mixed));
    }

    [Fact]
    public void StorePriceComesFromTheConfirmNode()
    {
        // Unlockable 0 has no price of its own and the buy node for ship 0 costs nothing, so the
        // price must come from the confirm node's 200.
        Round().unlockablesList = new() { unlockables = { new() { unlockableName = "Desk lamp" } } };
        var mark = Loaded.Mark();
        Assert.Equal(200, Buy(Node(ship: 0), Node(200)).Price);
        Assert.Contains("[Info   : GarneBex] Fixed store price for 'Desk lamp': $200", Loaded.Since(mark));
    }

    [Fact]
    public void StorePriceSources()
    {
        // Unlockables are 0 plain, 1 with a shop node costing 75, and 2 plain. The buy keyword
        // lists nouns for ship 0 at 150 and ship 1 at 999.
        Round().unlockablesList = new() { unlockables = { new(), new() { shopSelectionNode = Node(75) }, new() } };
        Term(Word("buy", null, Node(150, 0), Node(999, 1)));
        // Ship 0 takes 150 from the buy noun, and ship 1 takes 75 from its shop node over the
        // noun's 999. Ship 2 finds no price and stays 0. A node's own cost of 50 wins over a
        // confirm node's 200.
        Assert.Equal(150, Buy(Node(ship: 0)).Price);
        Assert.Equal(75, Buy(Node(ship: 1)).Price);
        Assert.Equal(0, Buy(Node(ship: 2)).Price);
        Assert.Equal(50, Buy(Node(50, 2), Node(200)).Price);
    }

    [Fact]
    public void QualitySharpensTheTerminalWhileInUse()
    {
        var terminal = Term();
        var screen = terminal.playerScreenTexHighRes;
        // At screen height 1800, High gives 1.5 times the normal 800x600 and Max gives 3 times,
        // which matches the screen height.
        Screen.height = 1800;
        QualityRow().value = 1;
        terminal.BeginUsingTerminal();
        Assert.Equal((1200, 900), (screen.width, screen.height));
        quality.value = 2;
        terminal.BeginUsingTerminal();
        Assert.Equal((2400, 1800), (screen.width, screen.height));
        // Quitting, and Start after use, both put the texture back to 800x600.
        terminal.QuitTerminal();
        Assert.Equal((800, 600), (screen.width, screen.height));
        terminal.BeginUsingTerminal();
        terminal.Start();
        Assert.Equal((800, 600), (screen.width, screen.height));
    }

    [Fact]
    public void QualityScaleCaps()
    {
        var terminal = Term();
        var screen = terminal.playerScreenTexHighRes;
        terminal.Start();
        Assert.Equal((800, 600), (screen.width, screen.height));
        Screen.height = 750;
        QualityRow().value = 1;
        terminal.BeginUsingTerminal();
        // High would give 900 rows but is capped at the 750 screen height, with the width kept at
        // 4:3 as 1000. Max on a 400 screen never goes below the normal 800x600.
        Assert.Equal((1000, 750), (screen.width, screen.height));
        Screen.height = 400;
        quality.value = 2;
        terminal.BeginUsingTerminal();
        Assert.Equal((800, 600), (screen.width, screen.height));
    }

    [Fact]
    public void QualityRowIsAddedToBothMenus()
    {
        var bare = Menu(SettingsOptionType.Slider);
        // A menu with only a slider row gets no quality row.
        Assert.Equal(1, bare.transform.childCount);
        Object.Destroy(bare);

        var panel = Menu(SettingsOptionType.Slider, SettingsOptionType.Boolean, SettingsOptionType.Boolean);
        // With rows Slider, Boolean, Boolean, the quality row lands at index 2, between the two
        // Boolean rows.
        var row = panel.transform.GetChild(2);
        quality = row.GetComponent<TMP_Dropdown>();
        Assert.Equal("GarneBex Terminal Quality", row.name);
        // The row carries no SettingsOption and sits at y -245, while the other rows are at -100.
        Assert.Null(row.GetComponent<SettingsOption>());
        Assert.Equal(new Vector2(0f, -245f), ((RectTransform)row).anchoredPosition);
        Assert.Equal("Terminal quality:", row.Find("Label2").GetComponent<TMP_Text>().text);
        Assert.Equal(["Normal", "High", "Max"], quality.options.Select(option => option.text));
        quality.value = 2;
        // Choosing Max writes the setting to the plugin's config file.
        Assert.Contains("Quality = Max", File.ReadAllText(Chainloader.PluginInfos["garnebex"].Instance.Config.ConfigFilePath));
        // The quick menu, starting on the same panel, adds a second row for five children in all,
        // and the earlier row still shows the saved Max.
        Make<QuickMenuManager>().Start();
        Assert.Equal(5, panel.transform.childCount);
        Assert.Equal(2, panel.transform.GetChild(2).GetComponent<TMP_Dropdown>().value);
    }

    T Make<T>() where T : Component
    {
        // Names the object after the component type and tracks it for Dispose.
        var go = new GameObject(typeof(T).Name);
        made.Add(go);
        return go.AddComponent<T>();
    }

    SelectableLevel Moon(string name, Weather weather = null, bool scrap = false, params (string, int)[] interiors)
    {
        var level = ScriptableObject.CreateInstance<SelectableLevel>();
        level.name = level.PlanetName = name;
        // levelID is the index in levels, so Round's levels array lines up with the IDs the nodes
        // point at.
        level.levelID = levels.Count;
        levels.Add(level);
        if (weather != null) WeatherManager.CurrentWeathers[level] = weather;
        // With scrap, the moon gets 10 to 20 items of one kind, worth 20 to 60, at rarity 10.
        if (scrap)
        {
            (level.minScrap, level.maxScrap) = (10, 20);
            level.spawnableScrap.Add(new() { rarity = 10, spawnableItem = new Item { minValue = 20, maxValue = 60 } });
        }
        // Interiors are name and weight pairs, attached through an ExtendedLevel registered in
        // PatchedContent.
        if (interiors.Length > 0)
            PatchedContent.ExtendedLevels.Add(new(level) { DungeonFlows = interiors.Select(f => new ExtendedDungeonFlowWithRarity(new(f.Item1), f.Item2)).ToList() });
        return level;
    }

    StartOfRound Round(float rate = 0.3f)
    {
        // Round's levels are every moon made so far; 0.3 is the default company buying rate.
        var round = Make<StartOfRound>();
        (round.levels, round.companyBuyingRate) = (levels.ToArray(), rate);
        return round;
    }

    static string Route(SelectableLevel level) => new TF.Route().GetNodeText(Node(planet: level.levelID));

    /// <summary>
    /// Ids default to -1; cost, text and ids are set directly on the node.
    /// </summary>
    static TerminalNode Node(int cost = 0, int ship = -1, string text = null, int moon = -1, int planet = -1) =>
        new() { itemCost = cost, shipUnlockableID = ship, displayText = text, buyRerouteToMoon = moon, displayPlanetInfo = planet };

    static TerminalKeyword Word(string word, TerminalNode special, params TerminalNode[] nouns) =>
        new() { word = word, specialKeywordResult = special, compatibleNouns = nouns.Select(n => new CompatibleNoun { result = n }).ToArray() };

    Terminal Term(params TerminalKeyword[] words)
    {
        var terminal = Make<Terminal>();
        terminal.terminalNodes = new() { allKeywords = words };
        // The 800x600 render texture is the normal size the quality tests compare against.
        terminal.playerScreenTexHighRes = new RenderTexture(800, 600, 24);
        return terminal;
    }

    /// <summary>
    /// Uses whatever Terminal is in the scene, with node as the buy node and confirm as its confirm
    /// node.
    /// </summary>
    static BuyableUnlockable Buy(TerminalNode node, TerminalNode confirm = null) =>
        new(Object.FindObjectOfType<Terminal>(), new RelatedNodes { Node = node, NodeConfirm = confirm });

    // A hidden settings panel, then the menu starts.
    GameObject Menu(params SettingsOptionType[] types)
    {
        var panel = new GameObject("Settings", typeof(RectTransform));
        made.Add(panel);
        foreach (var type in types)
        {
            // Each row gets a SettingsOption of its type, a dropdown, y -100 and a Label2 text
            // child.
            var row = new GameObject(type.ToString(), typeof(RectTransform), typeof(SettingsOption), typeof(TMP_Dropdown));
            row.GetComponent<SettingsOption>().optionType = type;
            ((RectTransform)row.transform).anchoredPosition = new Vector2(0f, -100f);
            row.transform.SetParent(panel.transform, false);
            new GameObject("Label2", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(row.transform, false);
        }
        panel.SetActive(false);
        Make<MenuManager>().Start();
        return panel;
    }

    /// <summary>
    /// Builds a menu with one Boolean row and keeps the quality row added after it, at index 1.
    /// </summary>
    TMP_Dropdown QualityRow() => quality = Menu(SettingsOptionType.Boolean).transform.GetChild(1).GetComponent<TMP_Dropdown>();
}
