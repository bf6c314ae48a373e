/*
 * xUnit tests for GameSetup, which keeps rules per save file. MenuManager.Start builds a panel and
 * bar, the preset and step buttons save their choices to garnebex.gamesetup.cfg, and a host's
 * TimeOfDay applies the file's quota, credits, clock speed, scrap and enemy factors. Tests build
 * components with Make, which sets fields while the object is still inactive, then drive game
 * methods and read texts, fields and log lines. Static singletons, slot presets, the save file and
 * the added moon are put back in Dispose, since the tests change them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using LethalLevelLoader;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace GarneBex.Tests;

[Collection("GarneBex")]
public class GameSetupTests : IDisposable
{
    /// <summary>
    /// Static because the Harmony postfixes that fill it are static; it keeps the order in which
    /// the patched RPCs ran.
    /// </summary>
    static readonly List<string> Calls = new();
    readonly List<GameObject> made = new();
    /// <summary>
    /// Making these components can replace the singletons, so the values at construction are kept
    /// for Dispose.
    /// </summary>
    readonly (GameNetworkManager, TimeOfDay, StartOfRound, RoundManager, NetworkManager) before =
        (GameNetworkManager.Instance, TimeOfDay.Instance, StartOfRound.Instance, RoundManager.Instance, NetworkManager.Singleton);
    /// <summary>
    /// File 2's save, named the way Net names it (SaveFile plus the file number + 1); once it
    /// exists, the panel treats the save as started.
    /// </summary>
    readonly string save = Path.Combine(Application.persistentDataPath, "SaveFile2");
    /// <summary>
    /// A moon with a non-normal day speed, which the panel is expected to list as 'Fast' with its
    /// own minutes.
    /// </summary>
    readonly ExtendedLevel moon = new(new SelectableLevel { PlanetName = "7 Fast", DaySpeedMultiplier = 2f });
    MenuManager menu;
    GameObject window, bar;

    [Fact]
    public void PanelShowsAndSavesTheChosenFilesRules()
    {
        Menu();
        // Neither the bar nor the window shows until a file is chosen.
        Assert.False(bar.activeSelf || window.activeSelf);
        // Slot index 1 is the file the panel calls FILE 2.
        Slot(1).SetFileToThis();
        Assert.True(bar.activeSelf && window.activeSelf);
        Assert.Contains("GAME RULES: FILE 2", Texts(window));
        Assert.Contains("FILE 2 RULES: NORMAL   $60   Quota $130   3 days   Day +0% (11.7 min)", Texts(bar));
        // The selected preset is marked by its button's normal color, which must move to HARD.
        var selected = Btn("NORMAL").colors.normalColor;
        Click("HARD");
        Assert.Equal(selected, Btn("HARD").colors.normalColor);
        Assert.NotEqual(selected, Btn("NORMAL").colors.normalColor);
        // Hard's -10% day: 11.7 min × 0.9 = 10.53, shown as 10.5.
        Assert.Contains("FILE 2 RULES: HARD   $30   Quota $200   3 days   Day -10% (10.5 min)", Texts(bar));
        // The third text of each Rule row, in order: credits, quota, quota growth, days, day
        // length, scrap amount, scrap value, enemies.
        Assert.Equal("$30 $200 150% 3 -10% (10.5 min) 100% 100% 125%", string.Join(" ", window.GetComponentsInChildren<Transform>(true).Where(t => t.name == "Rule").Select(r => Texts(r.gameObject)[2])));
        // Reading the config file afresh shows the choice was saved, because Bind returns the
        // stored value rather than the default passed here.
        var file = new ConfigFile(Path.Combine(Paths.ConfigPath, "garnebex.gamesetup.cfg"), false);
        Assert.Equal((Difficulty.Hard, 30, -10), (file.Bind("File 2", "Difficulty", Difficulty.Normal, "").Value,
            file.Bind("File 2", "Starting credits", 0, "").Value, file.Bind("File 2", "Day length percent", 0, "").Value));
    }

    [Fact]
    public void StepsMakeTheFileCustomWithinTheirLimits()
    {
        Menu();
        Slot(1).SetFileToThis();
        // With no moon of another speed and no save yet, the panel says so.
        Assert.Contains("Every moon runs at normal speed.", Texts(window));
        Assert.Contains(Texts(window), t => t.StartsWith("NEW SAVE."));
        // After the next click, the panel is expected to list the added moon and mark the save as
        // started.
        PatchedContent.ExtendedLevels.Add(moon);
        File.WriteAllText(save, "");
        Click("EASY");
        Assert.Contains("These run at a different speed, shown here at this day length: Fast 7 min.", Texts(window));
        Assert.Contains(Texts(window), t => t.StartsWith("THIS SAVE HAS STARTED."));
        Click("HARD");
        // One step up from Hard's -10% gives +0% and turns the file Custom, keeping Hard's $30 and
        // $200.
        Click("+", "Day length");
        Assert.Contains("FILE 2 RULES: CUSTOM   $30   Quota $200   3 days   Day +0% (11.7 min)", Texts(bar));
        Click("HARD");
        // Three steps down from Hard's 3 days stop at the limit of 1: 3, 2, 1, 1.
        for (var i = 0; i < 3; i++) Click("-", "Days per quota");
        Assert.Contains("FILE 2 RULES: CUSTOM   $30   Quota $200   1 days   Day -10% (10.5 min)", Texts(bar));
        Click("DONE");
        // DONE closes the window but leaves the bar.
        Assert.True(bar.activeSelf && !window.activeSelf);
        Slot(1).SetFileToThis();
        menu.ClickHostButton();
        // Choosing the file again and then hosting keeps the window closed.
        Assert.True(bar.activeSelf && !window.activeSelf);
        Slot(0).SetFileToThis();
        // File 1 keeps its own Normal rules.
        Assert.Contains(Texts(bar), t => t.StartsWith("FILE 1 RULES: NORMAL   $60 "));
    }

    [Fact]
    public void HostingAHardFileSetsTheQuotaAndTheClock()
    {
        File2(Difficulty.Hard);
        // Hosting on file 2, which is Net's default.
        Net(true);
        var terminal = Make<Terminal>();
        var mark = Loaded.Mark();
        var time = Time(true);
        var q = time.quotaVariables;
        // Hard's 150% growth on the 200 that a Normal file keeps gives a baseIncrease of 300.
        Assert.Equal((30, 200, 300f, 3), (q.startingCredits, q.startingQuota, q.baseIncrease, q.deadlineDaysAmount));
        // Clock speed 1.111 is 1 / 0.9, for a day 10% shorter.
        Assert.Contains("GameSetup: Hard on file 2: 30 credits, 200 quota, 150% growth, 3 days, day length -10% (clock speed 1.111), scrap 100% amount 100% value, enemies 125%", Loaded.Since(mark));
        // Start hands the quota and credits to the game: 200 to profitQuota and 30 to the
        // terminal's credits.
        time.Start();
        Assert.Equal((200, 30), (time.profitQuota, terminal.groupCredits));
    }

    [Fact]
    public void ClientsAndNormalFilesKeepTheGamesRules()
    {
        var slot = File2(Difficulty.Hard);
        // A client's TimeOfDay keeps the game's values even when the file is Hard.
        Net(false);
        var client = Time(false);
        Net(true);
        slot.Choose(Difficulty.Normal);
        // Credits set on a Normal file are expected to be ignored, so a Normal host gets 60 as
        // well.
        slot.Credits.Value = 999;
        var normal = Time(true);
        foreach (var time in new[] { client, normal })
        {
            var q = time.quotaVariables;
            Assert.Equal((60, 200f, 1f), (q.startingCredits, q.baseIncrease, time.globalTimeSpeedMultiplier));
        }
    }

    [Fact]
    public void ScrapAndEnemiesFollowTheFile()
    {
        var slot = File2(Difficulty.Normal);
        Net(true);
        Time(true);
        // Spawn seeds its random with 7 and uses minScrap 10 and maxScrap 11, so on Normal it is
        // expected to give 10 items, and a second call rolls the same ones.
        var normal = Spawn();
        slot.Choose(Difficulty.Custom);
        slot.ScrapAmountPercent.Value = 150;
        slot.ScrapValuePercent.Value = 50;
        slot.EnemyPercent.Value = 150;
        Time(true);
        var custom = Spawn();
        // 150% of 10 items is 15, and at 50% value the first ten come out at half the Normal
        // values, matching value / 2 in integer arithmetic.
        Assert.Equal((10, 15), (normal.Length, custom.Length));
        Assert.Equal(normal.Select(value => value / 2), custom.Take(10));
        var round = RoundManager.Instance;
        // The factors are applied without going through the round's multipliers, which stay at 1.
        Assert.Equal((1f, 1f), (round.scrapAmountMultiplier, round.scrapValueMultiplier));
        // On the server the enemy power caps are 150% of the level's 8 and 4; elsewhere they stay
        // at 8 and 4.
        Assert.Equal((12f, 6f), Caps(round, true));
        Assert.Equal((8f, 4f), Caps(round, false));
        // A later Normal session drops the factors.
        slot.Choose(Difficulty.Normal);
        Time(true);
        Assert.Equal((8f, 4f), Caps(round, true));
    }

    [Fact]
    public void DaySpeedSyncIsClampedAndSpaced()
    {
        var slot = File2(Difficulty.Hard);
        slot.DayLengthPercent.Value = 0;
        slot.DaysPerQuota.Value = 4;
        Net(true);
        Make<NetworkManager>();
        var harmony = new Harmony("GarneBex.Tests.GameSetup");
        // The postfixes record each RPC sent, with its deadline or rate, in Calls.
        harmony.Patch(AccessTools.Method(typeof(TimeOfDay), "SyncTimeClientRpc"), postfix: new(GetType(), nameof(SyncTime)));
        harmony.Patch(AccessTools.Method(typeof(StartOfRound), "SyncCompanyBuyingRateClientRpc"), postfix: new(GetType(), nameof(SyncRate)));
        Calls.Clear();
        try
        {
            var client = Time(false);
            client.Start();
            var host = Time(true);
            // The client's own process has its own TimeOfDay.Instance.
            TimeOfDay.Instance = client;
            client.globalTimeSpeedMultiplier = 0.5f;
            // A direct SyncTimeClientRpc is not expected to change the client's speed, either here
            // or below.
            host.SyncTimeClientRpc(1f, 2);
            Assert.Equal(0.5f, client.globalTimeSpeedMultiplier);
            // -90% would give a speed of 1 / 0.1 = 10, yet the client is expected to end at 4.
            slot.DayLengthPercent.Value = -90;
            host = Time(true);
            TimeOfDay.Instance = client;
            // SetNewProfitQuota is the path that passes the speed on to the client.
            host.SetNewProfitQuota();
            Assert.Equal(4f, client.globalTimeSpeedMultiplier);
            client.globalTimeSpeedMultiplier = 0.5f;
            host.SyncTimeClientRpc(1f, 2);
            Assert.Equal(0.5f, client.globalTimeSpeedMultiplier);
            var round = Make<StartOfRound>();
            host.timeUntilDeadline = 1600f;
            // Called before the StartOfRound is spawned and again after; only one rate call is
            // expected, the one made after IsSpawned is set.
            host.SetBuyingRateForDay();
            round.IsSpawned = true;
            host.SetBuyingRateForDay();
            Assert.Equal(new[] { "time 2", "time 3200", "time 2", "rate 0.6" }, Calls);
        }
        finally { harmony.UnpatchAll(harmony.Id); }
    }

    /// <summary>
    /// Harmony fills deadline and buyingRate from the RPC arguments with the same names.
    /// </summary>
    static void SyncTime(int deadline) => Calls.Add($"time {deadline}");
    static void SyncRate(float buyingRate) => Calls.Add($"rate {buyingRate}");

    /// <summary>
    /// IsServer is set before RefreshEnemiesList because only the server side is expected to get
    /// the enemy factor.
    /// </summary>
    static (float, float) Caps(RoundManager round, bool server)
    {
        round.IsServer = server;
        round.RefreshEnemiesList();
        return (round.currentMaxInsidePower, round.currentMaxOutsidePower);
    }

    /// <summary>
    /// Spawns with a fixed seed so repeated calls roll alike, then collects the scrap of this one
    /// item and returns its values. The items are added to made for cleanup.
    /// </summary>
    int[] Spawn()
    {
        var item = new Item { itemName = "Rules Scrap", minValue = 20, maxValue = 100 };
        var level = new SelectableLevel { minScrap = 10, maxScrap = 11, maxEnemyPowerCount = 8, maxOutsideEnemyPowerCount = 4 };
        level.spawnableScrap.Add(new SpawnableItemWithRarity { spawnableItem = item, rarity = 1 });
        Make<RoundManager>(round => (round.currentLevel, round.AnomalyRandom) = (level, new System.Random(7))).SpawnScrapInLevel();
        var spawned = Object.FindObjectsOfType<GrabbableObject>().Where(g => g.itemProperties == item).ToArray();
        made.AddRange(spawned.Select(g => g.gameObject));
        return spawned.Select(g => g.scrapValue).ToArray();
    }

    void Menu()
    {
        // Not hosting while the menu is built.
        Net(false, -1);
        var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        menu = Make<MenuManager>(m => m.lobbyNameInputField = Make<TMP_InputField>(f => f.textComponent = Make<TextMeshProUGUI>(t => t.font = font)));
        made.Add(menu.HostSettingsScreen = new GameObject("Host"));
        menu.Start();
        // Start is expected to have built the window and the bar as children of
        // HostSettingsScreen, which are found here by name.
        window = menu.HostSettingsScreen.transform.Find("GarneBex Game Rules").gameObject;
        bar = menu.HostSettingsScreen.transform.Find("GarneBex Rules Bar").gameObject;
    }

    SaveFileUISlot Slot(int file) => Make<SaveFileUISlot>(s => s.fileNum = file);
    static string[] Texts(GameObject root) => root.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text).ToArray();

    /// <summary>
    /// Finds the first button whose label matches. When rule is given, the button's parent's first
    /// text must also be that rule, which tells apart the + and - buttons of each row.
    /// </summary>
    Button Btn(string label, string rule = null) => window.GetComponentsInChildren<Button>(true)
        .First(b => Texts(b.gameObject)[0] == label && (rule == null || Texts(b.transform.parent.gameObject)[0] == rule));

    void Click(string label, string rule = null) => Btn(label, rule).onClick.Invoke();

    static SlotSetup File2(Difficulty preset)
    {
        var slot = GameSetup.ForSlot(1);
        slot.Choose(preset);
        return slot;
    }

    GameNetworkManager Net(bool hosting, int file = 1) =>
        Make<GameNetworkManager>(n => (n.isHostingGame, n.saveFileNum, n.currentSaveFileName) = (hosting, file, $"SaveFile{file + 1}"));

    TimeOfDay Time(bool server) => Make<TimeOfDay>(t => t.IsServer = server);

    /// <summary>
    /// The object stays inactive while the component is added and set up, so set runs before the
    /// object goes live; in Unity, Awake and OnEnable on an inactive object wait until it is
    /// activated.
    /// </summary>
    T Make<T>(Action<T> set = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        made.Add(go);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        // colors starts as an all-zero ColorBlock here, multiplier included, while Unity's
        // Selectable starts from ColorBlock.defaultColorBlock, with a white normal color and a
        // multiplier of 1.
        set?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    public void Dispose()
    {
        foreach (var go in made) Object.Destroy(go);
        // Puts all three slots back to Normal, since the presets are saved.
        for (var i = 0; i < 3; i++) GameSetup.ForSlot(i).Choose(Difficulty.Normal);
        File.Delete(save);
        PatchedContent.ExtendedLevels.Remove(moon);
        // A TimeOfDay waking with no host drops GameSetup's rules.
        Object.Destroy(new GameObject().AddComponent<TimeOfDay>().gameObject);
        (GameNetworkManager.Instance, TimeOfDay.Instance, StartOfRound.Instance, RoundManager.Instance) = (before.Item1, before.Item2, before.Item3, before.Item4);
        // Set through AccessTools so that a setter which isn't public can still be reached.
        AccessTools.Property(typeof(NetworkManager), "Singleton").SetValue(null, before.Item5);
    }
}
