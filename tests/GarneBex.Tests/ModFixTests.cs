/*
 * Drives each mod fix against small scenes built from fresh GameObjects and components, then
 * checks positions, colours, flags, log lines or returned values. Helpers such as Go, Round,
 * Portal, Music and Beam build the scenes, and every object they make is tracked so Dispose can
 * destroy it. Static fields of the touched game and mod types are snapshotted when the instance is
 * built and written back afterwards. The few collections that tests change in place are cleaned by
 * hand. Log checks read either the shared load log or the text after a Loaded.Mark.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Chameleon;
using Chameleon.Info;
using Chameleon.Overrides.Interior;
using com.github.zehsteam.ImmersiveEntrance.Helpers;
using com.github.zehsteam.ImmersiveEntrance.MonoBehaviours;
using DawnLib;
using FacilityMeltdown.MeltdownSequence.Behaviours;
using GameNetcodeStuff;
using HarmonyLib;
using LethalModDataLib.Attributes;
using LethalModDataLib.Features;
using loaforcsSoundAPI.SoundPacks;
using SolidLib.Components;
using UnityEngine;
using Xunit;
using Y4NGZCompany.Experience.BloodFX;
using static LevelWeatherType;
using Object = UnityEngine.Object;

namespace GarneBex.Tests;

/// <summary>
/// xUnit builds one instance per test and calls Dispose after it, so the snapshot and the cleanup
/// bracket each test.
/// </summary>
[Collection("GarneBex")]
public class ModFixTests(Loaded loaded) : IDisposable
{
    /// <summary>
    /// Holds every GameObject from Go, so Dispose can destroy it after the test.
    /// </summary>
    readonly List<GameObject> made = [];
    /// <summary>
    /// Holds the value of every static field of these six types, taken when the instance is built.
    /// Restoring them puts back references, not contents, so a collection changed in place stays
    /// changed.
    /// </summary>
    readonly Dictionary<FieldInfo, object> statics = new[] { typeof(StartOfRound), typeof(SoundManager), typeof(Common), typeof(DoorLightColorer), typeof(RetextureCaverns), typeof(SoundPackLoadPipeline) }
        .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)).ToDictionary(f => f, f => f.GetValue(null));

    public void Dispose()
    {
        made.ForEach(Object.Destroy);
        // Writes each saved static back, undoing whatever a test assigned, e.g. Common.interior or
        // a replaced mappings dictionary.
        foreach (var (f, v) in statics) f.SetValue(null, v);
        // These entries went into collections that the restored fields still point at, so they are
        // removed by key: the Mesa weight list, the OtherMod sound mapping, the two plugin infos
        // and the mod data registered for saves.
        RetextureCaverns.cavernWeightLists.Remove("Mesa");
        Mappings.Remove("OtherMod:sound");
        Chainloader.PluginInfos.Remove("saves");
        Chainloader.PluginInfos.Remove("failed");
        ModDataAttributeCollector.Registered.RemoveAll(e => e.Guid == "saves");
    }

    /// <summary>
    /// Parents without keeping the world position, so at is the local position; with no parent it
    /// is the world position.
    /// </summary>
    GameObject Go(string name, Vector3 at = default, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = at;
        made.Add(go);
        return go;
    }

    /// <summary>
    /// Adds a StartOfRound whose current level is a fresh SelectableLevel named moon.
    /// </summary>
    StartOfRound Round(string moon)
    {
        var round = Go("Round").AddComponent<StartOfRound>();
        round.currentLevel = ScriptableObject.CreateInstance<SelectableLevel>();
        round.currentLevel.name = moon;
        return round;
    }

    /// <summary>
    /// Rounds each value to four places and joins them with spaces. Adding 0f turns -0 into 0, so a
    /// forward of (-0, 0, -1) prints as "0 0 -1".
    /// </summary>
    static string F(params float[] values) => string.Join(" ", values.Select(v => MathF.Round(v, 4) + 0f));
    static string F(Vector3 v) => F(v.x, v.y, v.z);
    /// <summary>
    /// Reads the private field by reflection on every use, so it follows a test that replaces the
    /// dictionary.
    /// </summary>
    static Dictionary<string, List<string>> Mappings => Traverse.Create(typeof(SoundPackLoadPipeline)).Field<Dictionary<string, List<string>>>("mappings").Value;

    [Fact]
    public void WindowsOpenInSpookyManor()
    {
        // The window starts inactive. Applying the fix in SpookyManorFlow must activate it and
        // leave the interior name unchanged.
        var window = Go("Window");
        window.SetActive(false);
        Common.interior = "SpookyManorFlow";
        ManorWindows.Apply();
        Assert.True(window.activeSelf);
        Assert.Equal("SpookyManorFlow", Common.interior);
    }

    [Fact]
    public void OnlyModdedInteriorsPassAsVanilla()
    {
        // On SnowyLevel, Level1Flow leaves retexturedWith null, while AquaticDungeonFlow sets it
        // to 0.
        var round = Round("SnowyLevel");
        Common.interior = "Level1Flow";
        RetextureCaverns.Apply();
        Assert.Null(RetextureCaverns.retexturedWith);
        Common.interior = "AquaticDungeonFlow";
        RetextureCaverns.Apply();
        Assert.Equal(0, RetextureCaverns.retexturedWith);
        // With no current level, the NullReferenceException must reach the caller rather than be
        // caught by the fix.
        round.currentLevel = null;
        Assert.Throws<NullReferenceException>(RetextureCaverns.Apply);
        Assert.Equal("AquaticDungeonFlow", Common.interior);
    }

    [Fact]
    public void DoorLightAndSnowFollowMainCave()
    {
        // Apply colours this sprite, and DoorLightColorer.doorLightColor must equal the sprite's
        // colour after every call.
        var light = Go("LightBehindDoor").AddComponent<SpriteRenderer>();
        DoorLightColorer.lightBehindDoor = null;
        // Mesa gets a weight list of id 0 at rarity 40 and id 3 at rarity 60.
        RetextureCaverns.cavernWeightLists["Mesa"] = [new() { id = 0, rarity = 40 }, new() { id = 3, rarity = 60 }];
        string Door(string moon, LevelWeatherType weather = None, LevelCosmeticInfo info = null)
        {
            // Each call builds a new round for its moon and weather, and sets the cosmetic info,
            // before applying.
            Round(moon).currentLevel.currentWeather = weather;
            Common.currentLevelCosmeticInfo = info;
            DoorLightColorer.Apply();
            Assert.True(DoorLightColorer.doorLightColor == light.color);
            return F(light.color.r, light.color.g, light.color.b);
        }
        // The results: GlacierLevel without weather and Mesa get different colours; Foggy turns
        // GlacierLevel grey; Flooded, Stormy and Eclipsed give it Mesa's colour.
        Assert.Equal("0.4845 0.4987 0.51", Door("GlacierLevel"));
        Assert.Equal("0.4906 0.4166 0.3355", Door("Mesa"));
        Assert.Equal("0.42 0.42 0.42", Door("GlacierLevel", Foggy));
        foreach (var weather in new[] { Flooded, Stormy, Eclipsed })
            Assert.Equal("0.4906 0.4166 0.3355", Door("GlacierLevel", weather));
        // A cosmetic info with its own door light colour wins over both moon and weather.
        Assert.Equal("1 0 0", Door("GlacierLevel", info: new() { doorLightColor = new(1, 0, 0) }));
        // The newest round is still on GlacierLevel, which counts as snow; a new Mesa round does
        // not.
        Assert.True(Queries.IsSnowLevel());
        Round("Mesa");
        Assert.False(Queries.IsSnowLevel());
    }

    /// <summary>
    /// Builds an enemy with only a name; its rarity stays 0.
    /// </summary>
    static SpawnableEnemyWithRarity Enemy(string name) => new() { enemyType = new() { enemyName = name } };

    /// <summary>
    /// Glitch is dropped. The rarities 50 and 80 come from HandleEnemies, since every input carries
    /// 0.
    /// </summary>
    [Fact]
    public void MeltdownLeavesOutUnknownEnemy() =>
        Assert.Equal(["Stalker 50", "Crawler 80"], MeltdownHandler.HandleEnemies([Enemy("Stalker"), Enemy("Glitch"), Enemy("Crawler")]).Select(e => $"{e.enemyType.enemyName} {e.rarity}"));

    /// <summary>
    /// A null enemy name makes HandleEnemies throw ArgumentNullException, which must reach the
    /// caller.
    /// </summary>
    [Fact]
    public void OtherMeltdownErrorsPass() => Assert.Throws<ArgumentNullException>(() => MeltdownHandler.HandleEnemies([Enemy(null)]));

    [Fact]
    public void ViewBlockerIsNearOrUnderTheDoorsParent()
    {
        // Trace of the layout: the portal and the doors under it sit at z 50, the inactive blocker
        // under the portal at z 58 (8 m away), and the root blocker at z 60 (10 m away).
        GameObject Blocker(Transform doors) => EntranceObjectsHelper.GetViewBlocker(doors);
        var portal = Go("Portal", new(0, 0, 50)).transform;
        var doors = Go("Doors", default, portal).transform;
        var under = Go("ViewBlocker", new(0, 0, 8), portal);
        under.SetActive(false);
        var far = Go("ViewBlocker", new(0, 0, 60));
        // Doors at the root, not under the portal, get the 10 m blocker even though the inactive
        // one is nearer.
        Assert.Same(far, Blocker(Go("Doors", new(0, 0, 50)).transform));
        // Doors under the portal get the inactive blocker that shares their parent.
        Assert.Same(under, Blocker(doors));
        var near = Go("ViewBlocker", new(0, 0, 54));
        // An active blocker 4 m away beats the one under the parent.
        Assert.Same(near, Blocker(doors));
        // Once the doors have a WallDoor child, no blocker is returned.
        Go("WallDoor", default, doors);
        Assert.Null(Blocker(doors));
    }

    // 1 m doors either side of (10, 0, 20), blocker 0.5 m behind, entrance point 3 m before.
    DoorPortal Portal(bool outside = false, float height = 2.5f, string mesh = "DoorMesh", Vector3 offset = default)
    {
        // Root of the entrance. Door places each door at local x and gives its mesh child bounds
        // centred at half the height, 1 m wide and 0.1 m deep.
        var root = Go("Entrance", new(10, 0, 20)).transform;
        var portal = root.gameObject.AddComponent<DoorPortal>();
        GameObject Door(float x)
        {
            var door = Go("Door", new(x, 0, 0), root);
            Go(mesh, default, door.transform).AddComponent<MeshFilter>().sharedMesh = new() { bounds = new(new(0, height / 2, 0), new(1, height, 0.1f)) };
            return door;
        }
        var teleport = Go("Teleport", default, root).AddComponent<EntranceTeleport>();
        teleport.entrancePoint = Go("Point", new(0, 0, 3), root).transform;
        portal.PortalSettings.PivotPositionOffset = offset;
        // The view blocker sits 1 m up and 0.5 m behind the root. SetDynamicPivot runs last, once
        // the doors, blocker, entrance point and offset are set.
        portal.MainEntrance = new() { EntranceTeleport = teleport, EntranceObjects = new() { IsOutside = outside, DoorLeft = Door(-0.5f), DoorRight = Door(0.5f), ViewBlocker = Go("ViewBlocker", new(0, 1, -0.5f), root) } };
        portal.SetDynamicPivot();
        return portal;
    }

    /// <summary>
    /// Returns the world position of the Pivot child that SetDynamicPivot leaves under the portal.
    /// </summary>
    static string Pivot(DoorPortal portal) => F(portal.transform.Find("Pivot").position);

    [Fact]
    public void PortalFitsAModdedDoorway()
    {
        var portal = Portal();
        var pivot = portal.transform.Find("Pivot");
        // Pivot trace: x 10 is midway between the doors, y 1.25 is half of the 2.5 m height, and z
        // 19.5 is the blocker's 0.5 m behind z 20.
        Assert.Equal("10 1.25 19.5", F(pivot.position));
        // Forward points to -z, away from the entrance point 3 m in front, and the screen is
        // scaled to the 2.5 m door height.
        Assert.Equal("0 0 -1", F(pivot.forward));
        Assert.Equal("2.5 2.5 2.5", F(pivot.Find("Screen").localScale));
        Assert.Equal((0.1f, 0.1f, 0f, 0f), portal.ScreenCrop);
    }

    [Fact]
    public void PortalKeepsPivotWhereNotFitted()
    {
        var level = Round("Moon").currentLevel;
        level.levelID = 12;
        // An outside portal stays at the root with levelID 12 and is fitted with 13.
        Assert.Equal("10 0 20", Pivot(Portal(outside: true)));
        level.levelID = 13;
        Assert.Equal("10 1.25 19.5", Pivot(Portal(outside: true)));
        // A pivot offset, a mesh not named DoorMesh, or a 7 m tall door each leave the pivot
        // unfitted, at the root plus any offset.
        Assert.Equal("10 0 21", Pivot(Portal(offset: new(0, 0, 1))));
        Assert.Equal("10 0 20", Pivot(Portal(mesh: "Frame")));
        Assert.Equal("10 0 20", Pivot(Portal(height: 7)));
    }

    [Fact]
    public void ModDataRegisteredOnceAPlugin()
    {
        // Traverse sets Instance and Metadata on a fresh PluginInfo for a plugin with GUID saves.
        var saves = Traverse.Create(new PluginInfo());
        saves.Property("Instance").SetValue(Go("Saves").AddComponent<SavesPlugin>());
        saves.Property("Metadata").SetValue(new BepInPlugin("saves", "Saves", "1.0"));
        Chainloader.PluginInfos["saves"] = saves.GetValue<PluginInfo>();
        // This plugin info has no instance and no metadata, which the fix reports as a plugin that
        // failed to load.
        Chainloader.PluginInfos["failed"] = new PluginInfo();
        var mark = Loaded.Mark();
        ModDataAttributeCollector.RegisterModDataAttributes();
        // SavesPlugin's static field Coins and property Slot must each be registered exactly once;
        // Order makes the check independent of scan order.
        Assert.Equal(["saves Coins", "saves Slot"], ModDataAttributeCollector.Registered.Select(e => $"{e.Guid} {e.Member.Name}").Order());
        // The reported count leaves out the skipped entry: all PluginInfos minus the one without
        // an instance.
        Assert.Contains($"ModDataFix: scanned {Chainloader.PluginInfos.Count - 1} plugin(s), skipped 1 that failed to load", Loaded.Since(mark));
    }

    [Fact]
    public void MeltdownSoundsMappedWhereMissing()
    {
        // After loading, both FacilityMeltdown keys already exist with empty lists.
        Assert.Empty(Mappings["FacilityMeltdown:warning_voice"]);
        Assert.Empty(Mappings["FacilityMeltdown:music"]);
        // Replaces the mappings with a dictionary in which only music is mapped, to Siren. Apply
        // must keep that mapping as it is.
        Traverse.Create(typeof(SoundPackLoadPipeline)).Field("mappings").SetValue(new Dictionary<string, List<string>> { ["FacilityMeltdown:music"] = ["Siren"] });
        SoftDependencyFix.Apply();
        Assert.Equal(["Siren"], Mappings["FacilityMeltdown:music"]);
    }

    [Fact]
    public void PackForAMissingModLoads()
    {
        // The pack's folder lies under the config path. horn.json under replacers/ship matches one
        // game sound and one sound of a mod that isn't loaded.
        var pack = new SoundPack("PACK", Path.Combine(Paths.ConfigPath, "PACK"));
        File.WriteAllText(Directory.CreateDirectory(Path.Combine(pack.PackFolder, "replacers", "ship")).FullName + "/horn.json", """{"matches": ["#Game:ship_horn", "#OtherMod:sound"]}""");
        var mark = Loaded.Mark();
        // Loading must still replace ShipHorn, give OtherMod:sound an empty mapping and log the
        // key rather than fail.
        SoundPackLoadPipeline.LoadSoundReplacementCollections(pack);
        Assert.Equal(["ShipHorn"], pack.ReplacedSounds);
        Assert.Empty(Mappings["OtherMod:sound"]);
        Assert.Contains("SoundPackFix: 'PACK' has sounds for mods that aren't installed, so these stay as they are: OtherMod:sound", Loaded.Since(mark));
    }

    [Fact]
    public void DawnLibsHookRuns()
    {
        var player = Go("Player").AddComponent<PlayerControllerB>();
        // Uses slot 1 because destroyed starts at 0, so a hook called with slot 0 couldn't be told
        // apart from one never called.
        player.ItemSlots[1] = Go("Item").AddComponent<GrabbableObject>();
        var destroyed = 0;
        Action<PlayerControllerB, int> hook = (_, slot) => destroyed = slot;
        // Unsubscribes right after the call, so the static event doesn't keep this hook for later
        // tests.
        DawnLibPlugin.ItemDestroyed += hook;
        player.DestroyItemInSlot(1);
        DawnLibPlugin.ItemDestroyed -= hook;
        Assert.Equal(1, destroyed);
        // This line is written at load, when DestroyItemFix removes the other plugin's patch.
        Assert.Contains("DestroyItemFix: removed DestroyItemInSlotFix's patch so DawnLib's can finish", loaded.LoadLog);
    }

    [Fact]
    public void SlotFixStaysWithoutDawnLib()
    {
        // A Harmony instance with that plugin's id patches DestroyItemInSlot with its GuardDestroy
        // transpiler, the patch DestroyItemFix would remove.
        var fix = new Harmony("JacobG5.DestroyItemInSlotFix");
        var method = AccessTools.Method(typeof(PlayerControllerB), "DestroyItemInSlot");
        fix.Patch(method, transpiler: new(typeof(DestroyItemInSlotFix.DestroyItemInSlotFixPlugin), "GuardDestroy"));
        // Takes DawnLib's plugin info out of the chainloader for the Apply call; it is put back
        // afterwards under its GUID.
        Chainloader.PluginInfos.Remove("com.github.teamxiaolan.dawnlib", out var dawnLib);
        DestroyItemFix.Apply(fix);
        // Stores the result, then restores the plugin info and unpatches before asserting, so a
        // failing check leaves no patch or missing plugin behind.
        var kept = Harmony.GetPatchInfo(method).Transpilers.Any(p => p.owner == fix.Id);
        Chainloader.PluginInfos[dawnLib.Metadata.GUID] = dawnLib;
        fix.UnpatchAll(fix.Id);
        Assert.True(kept);
    }

    SoundManager Music()
    {
        // Gives one day clip and one evening clip, so the random pick can only be that clip.
        var music = Go("Music").AddComponent<SoundManager>();
        music.musicSource = music.gameObject.AddComponent<AudioSource>();
        music.DaytimeMusic = [new() { name = "Day" }];
        music.EveningMusic = [new() { name = "Evening" }];
        return music;
    }

    static string Play(SoundManager music, bool evening = false)
    {
        // Plays through the fix and returns the name of the clip now on the music source.
        music.PlayRandomOutsideMusic(evening);
        return music.musicSource.clip.name;
    }

    [Fact]
    public void MoonPlaysItsOwnMusic()
    {
        var music = Music();
        // Keeps the array instances. ValueTuple equality compares arrays by reference, so the fix
        // must leave the same arrays in place.
        var songs = (music.DaytimeMusic, music.EveningMusic);
        var moon = Go("Moon").AddComponent<API_MoonMusic>();
        moon.ambientDayCues = [new() { name = "MoonDay" }];
        moon.ambientEveningCues = [new() { name = "MoonEvening" }];
        // With a moon component holding its own cues, day and evening play MoonDay and MoonEvening
        // instead of the game's clips.
        Assert.Equal("MoonDay MoonEvening", Play(music) + " " + Play(music, true));
        Assert.Equal(songs, (music.DaytimeMusic, music.EveningMusic));
    }

    [Fact]
    public void GameMusicWhereTheMoonHasNone()
    {
        var music = Music();
        // Without a moon component, the game's evening clip plays.
        Assert.Equal("Evening", Play(music, true));
        // A moon with an empty day list falls back to the game's day clip.
        Go("Moon").AddComponent<API_MoonMusic>().ambientDayCues = [];
        Assert.Equal("Day", Play(music));
    }

    [Fact]
    public void IconsLoadedLaterKeepNoRamCopy()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Paths.ConfigPath, "RuntimeIcons")).FullName;
        // Writes sixteen identical files into the RuntimeIcons config folder before its loader
        // runs.
        for (var i = 0; i < 16; i++) File.WriteAllBytes(Path.Combine(folder, $"{i}.png"), [0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 1, 0, 0, 0, 1, 0]);
        // Loads RuntimeIcons by name and reaches its static OverrideIcons dictionary and
        // LoadOverrides method through reflection.
        var icons = Assembly.Load("RuntimeIcons").GetType("RuntimeIcons.RuntimeIcons");
        var overrides = (IDictionary)icons.GetField("OverrideIcons").GetValue(null);
        var mark = Loaded.Mark();
        icons.GetMethod("LoadOverrides").Invoke(null, null);
        var sprites = overrides.Values.Cast<Sprite>().ToList();
        // Clears the dictionary and deletes the folder before the checks, so a failing assertion
        // leaves neither behind.
        overrides.Clear();
        Directory.Delete(folder, true);
        // isReadable false means Unity keeps no CPU-side copy of the texture's pixels.
        Assert.All(sprites, s => Assert.False(s.texture.isReadable));
        Assert.Contains("IconMemoryFix: 16 RuntimeIcons icons no longer keep a copy in RAM, about 4 MB", Loaded.Since(mark));
    }

    [Fact]
    public void HeadsStayOutOfUtilitySlot()
    {
        foreach (var item in new GrabbableObject[] { Go("Head").AddComponent<BloodFXHeadBody>(), Go("Item").AddComponent<GrabbableObject>() })
        {
            // Each item gets its own fresh Item asset, so the flag set for the head can't carry
            // over to the plain item.
            item.itemProperties = ScriptableObject.CreateInstance<Item>();
            item.Start();
            // Start must set disallowUtilitySlot for a BloodFXHeadBody only.
            Assert.Equal(item is BloodFXHeadBody, item.itemProperties.disallowUtilitySlot);
        }
    }

    // A player (client 0) died without a body; their head is in the facility.
    BloodFXHeadBody Beam(Action<PlayerControllerB, BloodFXHeadBody> change = null)
    {
        var round = Round("Moon");
        // The ship is at z -200, so the pad at local (3, 0, -1) ends up at world (3, 0, -201).
        round.elevatorTransform = Go("Ship", new(0, 0, -200)).transform;
        round.mapScreen = Go("Map").AddComponent<ManualCameraRenderer>();
        // The dead player is the one the map screen targets, and their head lies at (40, -30, 10).
        var player = round.mapScreen.targetedPlayer = Go("Player").AddComponent<PlayerControllerB>();
        player.isPlayerDead = true;
        var head = Go("Head", new(40, -30, 10)).AddComponent<BloodFXHeadBody>();
        var teleporter = Go("Teleporter").AddComponent<ShipTeleporter>();
        teleporter.teleporterPosition = Go("Pad", new(3, 0, -1), round.elevatorTransform).transform;
        // change alters the player or the head before the teleport, for the cases that must not
        // beam the head up.
        change?.Invoke(player, head);
        // Drains the coroutine with MoveNext and no Unity scheduler, so its yields are passed over
        // and it runs to the end at once.
        for (var beam = teleporter.beamUpPlayer(); beam.MoveNext();) { }
        return head;
    }

    [Fact]
    public void HeadBeamedUpWithoutABody()
    {
        var mark = Loaded.Mark();
        var head = Beam();
        // The head must be parented to the ship, moved onto the pad, counted as in the ship room
        // and the elevator but not the factory, and counted as one ship item.
        Assert.Same(StartOfRound.Instance.elevatorTransform, head.transform.parent);
        Assert.Equal("3 0 -201", F(head.transform.position));
        Assert.True(head.isInShipRoom && head.isInElevator && !head.isInFactory);
        Assert.Equal(1, StartOfRound.Instance.currentShipItemCount);
        Assert.Contains("GibHeadFix: beamed Player's head up to the ship", Loaded.Since(mark));
    }

    [Fact]
    public void OtherHeadsStayBehind()
    {
        // Three cases must keep the head in place: the player has a dead body, the head is held,
        // or its Tag.Slot is 1.
        foreach (var change in new Action<PlayerControllerB, BloodFXHeadBody>[]
                 {
                     (player, _) => player.deadBody = Go("Body").AddComponent<DeadBodyInfo>(),
                     (_, head) => head.isHeld = true,
                     (_, head) => head.Tag.Slot = 1
                 })
        {
            Assert.Equal("40 -30 10", F(Beam(change).transform.position));
            // Destroys this pass's objects, so the next Beam builds its scene without the previous
            // round, player and head.
            made.ForEach(Object.Destroy);
        }
    }
}

/// <summary>
/// A plugin with one ModData static field and one ModData instance property, reached through the
/// saves plugin info.
/// </summary>
[BepInPlugin("saves", "Saves", "1.0")]
public class SavesPlugin : BaseUnityPlugin
{
    [ModData] public static int Coins;
    [ModData] public string Slot { get; set; }
}
