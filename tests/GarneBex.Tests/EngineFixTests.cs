/*
 * xUnit tests that drive game and engine code with the GarneBex fixes already loaded, then check
 * both the outcome and the log lines those fixes write. Each test makes its objects through Make
 * so that Dispose can destroy them. Each takes Loaded.Mark() before acting and reads only what
 * Loaded.Since(mark) returns, so lines from earlier tests don't count. Tests that patch with
 * Harmony or swap AudioThreadFix's static thread field undo this in a finally block, because the
 * patched methods and the log are shared by the whole collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using HarmonyLib;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

namespace GarneBex.Tests;

/// <summary>
/// Both test classes are in the GarneBex collection, so xUnit runs them one at a time while they
/// share singletons, Harmony patches and the captured log.
/// </summary>
[Collection("GarneBex")]
public class EngineFixTests(Loaded loaded) : IDisposable
{
    readonly List<GameObject> made = [];
    /// <summary>
    /// Tests that add a RoundManager can replace RoundManager.Instance, so the value from
    /// construction is put back in Dispose.
    /// </summary>
    readonly RoundManager round = RoundManager.Instance;

    /// <summary>
    /// Records every object it creates, so that even after a failed assertion Dispose has the full
    /// list to destroy.
    /// </summary>
    GameObject Make(string name, params Type[] types)
    {
        made.Add(new GameObject(name, types));
        return made[^1];
    }

    public void Dispose()
    {
        made.ForEach(Object.Destroy);
        RoundManager.Instance = round;
    }

    /// <summary>
    /// Counts non-overlapping occurrences: splitting "a X b X" on "X" gives three pieces, so the
    /// count is 2.
    /// </summary>
    static int Count(string log, string text) => log.Split(text).Length - 1;

    [Fact]
    public void TypeByNameFindsATypeLoadedAfterAMiss()
    {
        Assert.Contains("TypeByNameFix: AccessTools.TypeByName is now cached", loaded.LoadLog);
        Assert.Equal(typeof(NetworkPrefabs), AccessTools.TypeByName("Unity.Netcode.NetworkPrefabs"));
        Assert.Equal(typeof(NetworkPrefabs), AccessTools.TypeByName("NetworkPrefabs"));
        // Both a dotted and a bare name are looked up before their types exist, so each lookup is
        // first a miss.
        string[] names = ["GbLate.Dotted", "GbLateBare"];
        foreach (var name in names) Assert.Null(AccessTools.TypeByName(name));
        var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("GbLate"), AssemblyBuilderAccess.Run).DefineDynamicModule("GbLate");
        var late = names.Select(name => module.DefineType(name, TypeAttributes.Public).CreateType()).ToList();
        // The same names must now resolve to the types just emitted, so a miss seen earlier can't
        // keep hiding a type loaded after it.
        Assert.Equal(late, names.Select(AccessTools.TypeByName));
    }

    /// <summary>
    /// The hash set on the NetworkObject is the value that prefab registration compares.
    /// </summary>
    GameObject Prefab(string name, uint hash)
    {
        var go = Make(name);
        go.AddComponent<NetworkObject>().GlobalObjectIdHash = hash;
        return go;
    }

    [Fact]
    public void DuplicateNetworkPrefabIsSkipped()
    {
        var prefabs = new NetworkPrefabs();
        var mark = Loaded.Mark();
        Assert.True(prefabs.AddPrefabRegistration(new NetworkPrefab { Prefab = Prefab("Bolt", 7) }));
        // Same name and same hash as the first registration, so it is expected to be refused with
        // an Info line rather than registered twice.
        Assert.False(prefabs.AddPrefabRegistration(new NetworkPrefab { Prefab = Prefab("Bolt", 7) }));
        Assert.Single(prefabs.Prefabs);
        Assert.Contains("[Info   : GarneBex] Skipped duplicate network prefab 'Bolt' (hash 7)", Loaded.Since(mark));
    }

    [Fact]
    public void SharedPrefabHashWarnsAndOverridesGoToTheGame()
    {
        var prefabs = new NetworkPrefabs();
        prefabs.AddPrefabRegistration(new NetworkPrefab { Prefab = Prefab("Bolt", 7) });
        var mark = Loaded.Mark();
        // Same hash under another name is refused, with a warning that the first prefab is kept.
        Assert.False(prefabs.AddPrefabRegistration(new NetworkPrefab { Prefab = Prefab("Nut", 7) }));
        var washer = Prefab("Washer", 8);
        // An override of hash 7 and a prefab with no NetworkObject are expected to produce the
        // registration code's own Unity Log errors, not GarneBex lines.
        prefabs.AddPrefabRegistration(new NetworkPrefab { Override = NetworkPrefabOverride.Hash, SourceHashToOverride = 7, Prefab = washer, OverridingTargetPrefab = washer });
        prefabs.AddPrefabRegistration(new NetworkPrefab { Prefab = Make("Bare") });
        var log = Loaded.Since(mark);
        Assert.Contains("[Warning: GarneBex] Network hash 7 is shared by 'Bolt' and 'Nut'. Keeping 'Bolt'.", log);
        Assert.Contains("[Error  : Unity Log] NetworkPrefab \"Washer\" has a duplicate GlobalObjectIdHash 7", log);
        Assert.Contains("[Error  : Unity Log] NetworkPrefab \"Bare\" has no NetworkObject", log);
    }

    [Fact]
    public void DestroyedLightsAreDroppedAtEveryStep()
    {
        var rm = Make("Round", typeof(RoundManager)).GetComponent<RoundManager>();
        var lights = Enumerable.Range(0, 4).Select(i => Make("Light", typeof(Animator)).GetComponent<Animator>()).ToList();
        rm.allPoweredLightsAnimators.AddRange(lights);
        // lights[1] is gone before the lights turn on; lights[3] is destroyed later, between
        // flicker steps.
        Object.Destroy(lights[1]);
        // turnOnLights and FlickerPoweredLights are enumerators, so calling MoveNext by hand steps
        // through them without a coroutine runner.
        for (var on = rm.turnOnLights(true); on.MoveNext();) { }
        var flicker = rm.FlickerPoweredLights();
        flicker.MoveNext();
        flicker.MoveNext();
        // Destroyed after two steps of the flicker, so a light lost partway through must be
        // dropped as well, not only one that was gone at the start.
        Object.Destroy(lights[3]);
        while (flicker.MoveNext()) { }
        Assert.Equal([lights[0], lights[2]], rm.allPoweredLightsAnimators);
        // Only the two live lights remain, and they still got the Animator values the steps set.
        Assert.True(lights[0].GetBool("on") && lights[2].GetBool("on") && lights[2].GetBool("Flicker"));
    }

    [Fact]
    public void EnemyOffTheNavMeshKeepsItsDestinationWithoutErrors()
    {
        var type = ScriptableObject.CreateInstance<EnemyType>();
        type.enemyName = "GbCrawler";
        // Each call makes a new enemy of the same type heading for (3, 0, 4) and runs one AI
        // interval.
        EnemyAI Enemy(bool onMesh)
        {
            var enemy = Make("Crawler", typeof(NavMeshAgent), typeof(EnemyAI)).GetComponent<EnemyAI>();
            enemy.agent = enemy.GetComponent<NavMeshAgent>();
            enemy.agent.isOnNavMesh = onMesh;
            (enemy.enemyType, enemy.moveTowardsDestination, enemy.destination) = (type, true, new Vector3(3, 0, 4));
            enemy.DoAIInterval();
            return enemy;
        }
        var mark = Loaded.Mark();
        // Two enemies of the same type off the mesh both keep moveTowardsDestination, yet the
        // notice below is expected only once for that type name.
        Assert.True(Enemy(false).moveTowardsDestination && Enemy(false).moveTowardsDestination);
        // On the mesh, one interval is expected to leave the enemy at its destination.
        Assert.True(Enemy(true).transform.position == new Vector3(3, 0, 4));
        var log = Loaded.Since(mark);
        // No engine error line may appear for the off-mesh enemies.
        Assert.DoesNotContain("Unity Log", log);
        Assert.Equal(1, Count(log, "OffNavMeshLogFix: 'GbCrawler' is off the nav mesh, so it can't path until it's back on."));
    }

    /// <summary>
    /// GetData calls Dispose, and Dispose signals Inside and then blocks on Release. So whichever
    /// of GetContent or Dispose the first worker runs, it parks inside that call until the test
    /// lets it go.
    /// </summary>
    sealed class Held : DownloadHandler
    {
        public readonly ManualResetEventSlim Inside = new(), Release = new();
        protected override byte[] GetData() { Dispose(); return null; }
        public override void Dispose() { Inside.Set(); Release.Wait(); }
    }

    /// <summary>
    /// A background thread, so one left blocked can't keep the test process alive. When mainThread
    /// is passed, the thread is stored in that static field before it starts, so the fix sees it as
    /// the main thread from its first call.
    /// </summary>
    static Thread Run(Action action, FieldInfo mainThread = null)
    {
        var thread = new Thread(() => action()) { IsBackground = true };
        mainThread?.SetValue(null, thread);
        thread.Start();
        return thread;
    }

    [Fact]
    public void AudioWorkersTakeTurnsAndTheMainThreadNeverWaits()
    {
        // A thread of the test's stands in for the one that applied the fix.
        var main = AccessTools.Field(typeof(AudioThreadFix), "_mainThread");
        var was = main.GetValue(null);
        // clip reads a clip from a request with a plain handler, and dispose disposes a fresh
        // request; clip + dispose is one delegate that runs both in turn.
        Action clip = () => DownloadHandlerAudioClip.GetContent(new("file:///gb.wav") { downloadHandler = new() }), dispose = new UnityWebRequest("gb").Dispose;
        try
        {
            // Runs once with the first worker held inside GetContent and once with it held inside
            // Dispose, so each operation gets tried as the one holding the turn.
            foreach (var inClip in new[] { true, false })
            {
                var held = new Held();
                var holder = new UnityWebRequest("file:///gb.wav") { downloadHandler = held };
                var first = Run(inClip ? () => DownloadHandlerAudioClip.GetContent(holder) : holder.Dispose);
                Assert.True(held.Inside.Wait(5000));
                // The second worker runs the other operation, so it must queue behind the first.
                var second = Run(inClip ? dispose : clip);
                // The thread marked as main runs both operations while the first worker is still
                // held, and it must finish within five seconds.
                Assert.True(Run(clip + dispose, main).Join(5000));
                // After 300 ms the second worker is still expected to be waiting, because the held
                // worker hasn't let go.
                Assert.False(second.Join(300));
                held.Release.Set();
                // Releasing the held worker lets both workers finish.
                Assert.True(first.Join(5000) && second.Join(5000));
            }
        }
        finally { main.SetValue(null, was); }
        // Since(0) reads the whole captured log, so the notice must have been written once in the
        // run, not once per worker or per loop.
        Assert.Equal(1, Count(Loaded.Since(0), "AudioThreadFix: sound clips are being made on worker threads, so they now take turns"));
    }

    [Fact]
    public void KeyBindingWithoutControlShowsItsKey()
    {
        // Builds a change-binding option for the action and returns the text that
        // SetBindingToCurrentSetting leaves on its label.
        string Shown(InputAction action)
        {
            var option = Make("Jump", typeof(SettingsOption), typeof(TextMeshProUGUI)).GetComponent<SettingsOption>();
            (option.optionType, option.rebindableAction, option.currentlyUsedKeyText) =
                (SettingsOptionType.ChangeBinding, InputActionReference.Create(action), option.GetComponent<TextMeshProUGUI>());
            option.SetBindingToCurrentSetting();
            return option.currentlyUsedKeyText.text;
        }
        // A binding with no resolved control shows its key from the path, no binding shows
        // nothing, and a resolved control wins over the binding path.
        Assert.Equal("F", Shown(new InputAction("Jump", "<Keyboard>/f")));
        Assert.Equal("", Shown(new InputAction("Jump")));
        Assert.Equal("Space", Shown(new InputAction("Jump", "<Keyboard>/f") { controls = new([new InputControl { path = "<Keyboard>/space" }]) }));
    }

    /// <summary>
    /// isReadable defaults to false, so by default the source is a mesh that can't be read.
    /// </summary>
    static NavMeshBuildSource Source(string name, bool readable = false) =>
        new() { shape = NavMeshBuildSourceShape.Mesh, sourceObject = new Mesh { name = name, isReadable = readable } };

    [Fact]
    public void UnreadableMeshesAreLeftOutOfBakesQuietly()
    {
        // One readable mesh, two unreadable ones that share a name, and a box, which has no mesh.
        var sources = new List<NavMeshBuildSource> { Source("Ground", true), Source("Rock"), Source("Rock"), new() { shape = NavMeshBuildSourceShape.Box } };
        var mark = Loaded.Mark();
        var data = NavMeshBuilder.BuildNavMeshData(default, sources, default, default, Quaternion.identity);
        // This second bake leaves out another Rock, yet the log is still expected to end with the
        // first bake's line, so no later line is written for it.
        NavMeshBuilder.UpdateNavMeshData(new NavMeshData(), default, [Source("Rock")], default);
        var log = Loaded.Since(mark);
        // The two unreadable sources are taken out of the caller's own list as well as out of the
        // bake, so both counts end at 2.
        Assert.Equal((2, 2), (sources.Count, data.sourceCount));
        Assert.DoesNotContain("Unity Log", log);
        // Rock is named once even though two sources carried that name.
        Assert.EndsWith("NavMeshSourceFix: left 2 models out of a nav mesh bake, as Unity does with meshes it can't read, now without an error for each: Rock", log.TrimEnd());
    }

    [Fact]
    public void AtMostEightMeshNamesAreReported()
    {
        var mark = Loaded.Mark();
        // Nine unreadable meshes, one more than the report will name.
        var names = Enumerable.Range(1, 9).Select(i => "GbBoulder" + i).ToList();
        NavMeshBuilder.UpdateNavMeshDataAsync(new NavMeshData(), default, names.Select(name => Source(name)).ToList(), default);
        // Only the first eight names are listed, followed by 'and more', while the count still
        // says 9.
        Assert.EndsWith($"left 9 models out of a nav mesh bake, as Unity does with meshes it can't read, now without an error for each: {string.Join(", ", names.Take(8))} and more", Loaded.Since(mark).TrimEnd());
    }

    [Fact]
    public void ScrapWithoutScanNodeGetsOne()
    {
        // Each call makes a fresh item with the same item name and no scan node.
        GrabbableObject Scrap()
        {
            var item = Make("GbIdol(Clone)", typeof(GrabbableObject)).GetComponent<GrabbableObject>();
            (item.itemProperties = ScriptableObject.CreateInstance<Item>()).itemName = "GbIdol";
            return item;
        }
        var mark = Loaded.Mark();
        var idol = Scrap();
        idol.SetScrapValue(80);
        // A second value on the same item must update its one node instead of adding another, so
        // the node shows $90, not $80.
        idol.SetScrapValue(90);
        // Another item with the same name gets its own node, yet the notice below is expected only
        // once.
        Scrap().SetScrapValue(5);
        var node = Assert.Single(idol.GetComponentsInChildren<ScanNodeProperties>());
        // The added node is expected to carry exactly these values, with the header and value text
        // taken from the item.
        Assert.Equal(("ScanNode", 22, true, "GbIdol", "Value: $90", 90, 2, 1, 13, true, -1),
            (node.name, node.gameObject.layer, node.GetComponent<BoxCollider>().isTrigger, node.headerText, node.subText, node.scrapValue,
                node.nodeType, node.minRange, node.maxRange, node.requiresLineOfSight, node.creatureScanID));
        Assert.Equal(1, Count(Loaded.Since(mark), "ScanNodeFix: 'GbIdol' had no scan node, so it got one"));
    }

    /// <summary>
    /// Handles the two transpilers use to find the maxScrap load and the call to Random.Next(int,
    /// int).
    /// </summary>
    static readonly FieldInfo MaxScrap = AccessTools.Field(typeof(SelectableLevel), "maxScrap");
    static readonly MethodInfo Next = AccessTools.Method(typeof(System.Random), "Next", [typeof(int), typeof(int)]);

    /// <summary>
    /// AddDouble puts a call to this after each load of maxScrap, so the value read is doubled.
    /// </summary>
    public static int Double(int max) => max * 2;

    static IEnumerable<CodeInstruction> AddDouble(IEnumerable<CodeInstruction> code)
    {
        foreach (var i in code)
        {
            yield return i;
            if (i.LoadsField(MaxScrap)) yield return new(OpCodes.Call, ((Func<int, int>)Double).Method);
        }
    }

    /// <summary>
    /// Walks from the end so that inserts don't shift indexes still to be checked. It matches only
    /// a maxScrap load followed directly by the call to Next, and there it adds 1 to the bound.
    /// </summary>
    static IEnumerable<CodeInstruction> AddOne(IEnumerable<CodeInstruction> instructions)
    {
        var code = instructions.ToList();
        for (var i = code.Count - 2; i >= 0; i--)
            if (code[i].LoadsField(MaxScrap) && code[i + 1].Calls(Next))
                code.InsertRange(i + 1, [new(OpCodes.Ldc_I4_1), new(OpCodes.Add)]);
        return code;
    }

    /// <summary>
    /// Records the upper bound it is given and returns the lower one, so the test can read the
    /// bound the game passes.
    /// </summary>
    sealed class Roll : System.Random
    {
        public int Bound;

        public override int Next(int minValue, int maxValue)
        {
            Bound = maxValue;
            return minValue;
        }
    }

    [Fact]
    public void ScrapRollKeepsAnotherModsChangeAndButteRyBalancesOne()
    {
        var rm = Make("Round", typeof(RoundManager)).GetComponent<RoundManager>();
        (rm.currentLevel = ScriptableObject.CreateInstance<SelectableLevel>()).maxScrap = 10;
        var roll = new Roll();
        // The scrap roll is expected to go through AnomalyRandom, which is how Roll sees the
        // bound.
        rm.AnomalyRandom = roll;
        var spawn = typeof(RoundManager).GetMethod("SpawnScrapInLevel");
        Harmony doubling = new("gb.tests.doubling"), butteRy = new("gb.tests.butteRy");
        var mark = Loaded.Mark();
        try
        {
            doubling.Patch(spawn, transpiler: new HarmonyMethod(typeof(EngineFixTests), nameof(AddDouble)));
            // Priority 100 is below Harmony's default of 400, so AddOne runs after AddDouble. By
            // then a Double call sits between the maxScrap load and Next, and AddOne's pattern
            // alone would not match.
            butteRy.Patch(spawn, transpiler: new HarmonyMethod(typeof(EngineFixTests), nameof(AddOne)) { priority = 100 });
            rm.SpawnScrapInLevel();
        }
        finally
        {
            // Only this test's own patches are removed, so the fixes' patches on the same method
            // stay.
            doubling.UnpatchAll(doubling.Id);
            butteRy.UnpatchAll(butteRy.Id);
        }
        // 10 doubled to 20, plus 1, gives 21, so both transpilers' changes must reach the roll.
        Assert.Equal(21, roll.Bound);
        Assert.Contains("ScrapCountFix: the roll for a moon's scrap count keeps the change from GarneBex.Tests and the 1 ButteRyBalance adds to the maximum", Loaded.Since(mark));
    }
}
