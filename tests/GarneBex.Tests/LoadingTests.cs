/*
 * Checks what loading the plugin leaves behind and how the preloader rewrites a game assembly. The
 * load test reads Harmony's patch registry and the load log of the shared Loaded instance. The
 * fault test calls the private static Apply directly. The two preloader tests run
 * DunGenForwarder.Patch on Mono.Cecil definitions read from the game's assembly files, and those
 * definitions are changed only in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using GameNetcodeStuff;
using GarneBex.Preloader;
using HarmonyLib;
using Mono.Cecil;
using Xunit;

namespace GarneBex.Tests;

/// <summary>
/// Tests in one xUnit collection never run in parallel with each other, and they receive the same
/// Loaded instance through the constructor.
/// </summary>
[Collection("GarneBex")]
public class LoadingTests(Loaded loaded)
{
    [Fact]
    public void LoadingAppliesEveryFix()
    {
        // Harmony lists every patched method in the process. Only methods whose patch info names
        // Plugin.Guid as an owner are kept, keyed as type name, a dot, then method name, so a
        // constructor comes out as BuyableUnlockable..ctor.
        var patched = Harmony.GetAllPatchedMethods()
            .Where(method => Harmony.GetPatchInfo(method).Owners.Contains(Plugin.Guid))
            .Select(method => method.DeclaringType.Name + "." + method.Name)
            .ToHashSet();
        // Each entry must be in that set, so a fix that patched nothing leaves its key out and
        // fails here.
        foreach (var method in new[]
                 {
                     "AccessTools.TypeByName", "BuyableUnlockable..ctor", "ModDataAttributeCollector.RegisterModDataAttributes",
                     "GetWeatherName.GetWeather", "NetworkPrefabs.AddPrefabRegistration", "ManorWindows.Apply",
                     "TerminalManager.RegisterLocalInfoTypes", "EnemyAI.DoAIInterval", "Terminal.Start", "TimeOfDay.Awake",
                     "Terminal.BeginUsingTerminal", "DownloadHandlerAudioClip.GetContent", "SettingsOption.SetBindingToCurrentSetting",
                     "ShipTeleporter.beamUpPlayer", "NavMeshBuilder.BuildNavMeshData",
                     "SoundManager.PlayRandomOutsideMusic", "GrabbableObject.SetScrapValue", "RoundManager.SpawnScrapInLevel",
                     "SoundPackLoadPipeline.LoadSoundReplacementCollections", "EntranceObjectsHelper.GetViewBlocker"
                 })
            Assert.Contains(method, patched);
        // By GUID, case ignored, each after the plug-ins it depends on, though GarneBex was handed in first.
        Assert.Equal(["Chameleon", "DestroyItemInSlotFix", "DawnLib", "ImmersiveEntrance", "MrovLib", "WeatherRegistry",
                         "TerminalFormatter", "TerminalUtils", "LethalModDataLib", "loaforcsSoundAPI", "FacilityMeltdown", "SolidLib",
                         "GarneBex", "LethalLevelLoader"],
            loaded.LoadLog.Split('\n').Where(line => line.Contains("] Loading [")).Select(line => line.Split('[')[2].Split(' ')[0]));
        Assert.Contains("FacilityMeltdownFix: enemies DawnLib doesn't know are left out of meltdowns", loaded.LoadLog);
        Assert.Contains("DestroyItemFix: removed DestroyItemInSlotFix's patch", loaded.LoadLog);
        // Apply logs "<name> failed: <message>" when a fix throws, as the next test shows, so the
        // absence of that text means every fix ran through.
        Assert.DoesNotContain("failed:", loaded.LoadLog);
        // Splitting on '\n' can leave a trailing '\r' or spaces, and TrimEnd drops them before the
        // exact comparison. The last line from the GarneBex source must be the version line.
        Assert.Equal("[Info   : GarneBex] GarneBex 1.2.1 loaded", loaded.LoadLog.Split('\n').Last(line => line.Contains(": GarneBex]")).TrimEnd());
    }

    [Fact]
    public void OneFixFailingLeavesTheNextApplied()
    {
        // Apply is private and static, so it is reached by reflection and invoked with a null
        // target. Its two arguments are the fix name and the work to run.
        var apply = AccessTools.Method(typeof(Plugin), "Apply");
        var mark = Loaded.Mark();
        var next = false;
        // If Apply let the exception out, Invoke would rethrow it wrapped in a
        // TargetInvocationException and the test would stop here.
        apply.Invoke(null, new object[] { "Broken", (Action)(() => throw new InvalidOperationException("no such method")) });
        apply.Invoke(null, new object[] { "Next", (Action)(() => next = true) });
        Assert.True(next);
        // Only log text after the mark is searched, so earlier output can't satisfy the check.
        Assert.Contains("[Warning: GarneBex] Broken failed: no such method", Loaded.Since(mark));
    }

    [Fact]
    public void PreloaderForwardsDunGensPublicTypes()
    {
        // Patch changes only this in-memory definition; nothing here writes it back to the file.
        var game = AssemblyDefinition.ReadAssembly(typeof(RoundManager).Assembly.Location);
        // Adding a public DunGen.Tile to the game module itself makes a clash with DunGen's own
        // Tile, which the forwarder must then leave out.
        game.MainModule.Types.Add(new TypeDefinition("DunGen", "Tile", Mono.Cecil.TypeAttributes.Public, game.MainModule.TypeSystem.Object));
        DunGenForwarder.Patch(game);
        var forwarded = game.MainModule.ExportedTypes.Where(type => type.IsForwarder).ToList();
        Assert.All(forwarded, type => Assert.Equal("DunGen", type.Scope.Name));
        var names = forwarded.Select(type => type.FullName).ToList();
        Assert.Contains("DunGen.Dungeon", names);
        Assert.DoesNotContain("DunGen.TileConnectionRule", names);
        Assert.DoesNotContain("DunGen.Tile", names);
        var dungen = AssemblyDefinition.ReadAssembly(Path.Combine(Paths.ManagedPath, "DunGen.dll")).MainModule;
        // Every other public type of DunGen.dll is forwarded, so DunGen's public count minus the
        // two left out, Tile and TileConnectionRule, must equal the forwarder count.
        Assert.Equal(dungen.Types.Count(type => type.IsPublic) - 2, names.Count);
    }

    [Fact]
    public void PreloaderWithoutDunGenChangesNothing()
    {
        var game = AssemblyDefinition.ReadAssembly(typeof(RoundManager).Assembly.Location);
        var managed = Paths.ManagedPath;
        // Pointing ManagedPath at a new empty temp folder hides DunGen.dll. The finally block puts
        // the real path back even if Patch throws, since later tests read Paths.ManagedPath.
        Paths.ManagedPath = Directory.CreateTempSubdirectory().FullName;
        var mark = Loaded.Mark();
        try { DunGenForwarder.Patch(game); }
        finally { Paths.ManagedPath = managed; }
        var unreferenced = AssemblyDefinition.ReadAssembly(typeof(PlayerControllerB).Assembly.Location);
        // The second case removes the module's DunGen reference instead; First throws if the
        // assembly never had one.
        unreferenced.MainModule.AssemblyReferences.Remove(unreferenced.MainModule.AssemblyReferences.First(r => r.Name == "DunGen"));
        DunGenForwarder.Patch(unreferenced);
        Assert.Empty(game.MainModule.ExportedTypes.Concat(unreferenced.MainModule.ExportedTypes));
        // Splitting on the message gives one more piece than it has occurrences: "a M b M c" gives
        // three pieces for two. The message must therefore be logged once per case.
        Assert.Equal(2, Loaded.Since(mark).Split("DunGen.dll not found or not referenced. Nothing to forward.").Length - 1);
    }
}
