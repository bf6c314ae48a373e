/*
 * Loads the plugin. It sets up the shared logger and one Harmony instance, then tries every fix in
 * a fixed order through Apply. Apply catches and logs each fix's exception, so a failing fix is
 * skipped and the remaining ones still run. The bonus sort is patched only when both of the
 * plugins it needs are loaded.
 */
using System;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace GarneBex;

/// <summary>
/// The soft dependencies make BepInEx load those plugins first when they are installed, so the
/// fixes that look them up in Chainloader.PluginInfos can find their instances. Without MrovLib,
/// this plugin does not load.
/// </summary>
[BepInPlugin(Guid, "GarneBex", Version)]
[BepInDependency("MrovLib", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("mrov.WeatherRegistry", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("TerminalFormatter", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("mrov.TerminalUtils", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("MaxWasUnavailable.LethalModDataLib", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("me.loaforc.soundapi", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("butterystancakes.lethalcompany.chameleon", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("me.loaforc.facilitymeltdown", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("JacobG5.DestroyItemInSlotFix", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("com.github.zehsteam.ImmersiveEntrance", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("solidlib", BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// The GUID also serves as the Harmony id under which every patch is registered.
    /// </summary>
    internal const string Guid = "garnebex";
    internal const string Version = "1.2.1";
    internal static BepInEx.Logging.ManualLogSource Log;

    void Awake()
    {
        // The logger is set before any fix runs, because the fixes and Apply log through
        // Plugin.Log.
        Log = Logger;
        var h = new Harmony(Guid);

        // Each fix is independent: one failing must not leave the others unapplied.
        Apply("TypeByNameFix", () => TypeByNameFix.Apply(h));
        // PatchAll with a type applies only the Harmony patch attributes declared on that class.
        Apply("StorePriceFix", () => h.PatchAll(typeof(StorePriceFix)));
        Apply("ModDataFix", () => ModDataFix.Apply(h));
        Apply("WeatherMultiplierDisplay", () => WeatherMultiplierDisplay.Apply(h));
        Apply("DuplicatePrefabFix", () => h.PatchAll(typeof(DuplicatePrefabFix)));
        Apply("DestroyedLightsFix", () => DestroyedLightsFix.Apply(h));
        // This fix patches nothing, so it is passed as a method group with no Harmony instance.
        Apply("SoftDependencyFix", SoftDependencyFix.Apply);
        Apply("ChameleonSupport", () => ChameleonSupport.Apply(h));
        Apply("SortBonus", () => ApplySortBonus(h));
        Apply("OffNavMeshLogFix", () => h.PatchAll(typeof(OffNavMeshLogFix)));
        Apply("TerminalHelp", () => h.PatchAll(typeof(TerminalHelp)));
        Apply("GameSetup", () => GameSetup.Apply(h));
        Apply("TerminalQuality", () => TerminalQuality.Apply(h, Config));
        Apply("FacilityMeltdownFix", () => FacilityMeltdownFix.Apply(h));
        Apply("DestroyItemFix", () => DestroyItemFix.Apply(h));
        Apply("ImmersiveEntranceFix", () => ImmersiveEntranceFix.Apply(h));
        Apply("AudioThreadFix", () => AudioThreadFix.Apply(h));
        Apply("EmptyKeybindFix", () => h.PatchAll(typeof(EmptyKeybindFix)));
        Apply("GibHeadFix", () => h.PatchAll(typeof(GibHeadFix)));
        Apply("IconMemoryFix", () => IconMemoryFix.Apply(h));
        Apply("NavMeshSourceFix", () => NavMeshSourceFix.Apply(h));
        Apply("OutsideMusicFix", () => OutsideMusicFix.Apply(h));
        Apply("ScanNodeFix", () => h.PatchAll(typeof(ScanNodeFix)));
        Apply("ScrapCountFix", () => ScrapCountFix.Apply(h));
        Apply("SoundPackFix", () => SoundPackFix.Apply(h));

        // The load message is logged even when some fixes have failed, because their warnings come
        // before it.
        Log.LogInfo($"GarneBex {Version} loaded");
    }

    /// <summary>
    /// Applies the bonus sort only when both TerminalUtils and Weather Registry are loaded.
    /// </summary>
    static void ApplySortBonus(Harmony h)
    {
        // Both GUIDs must be present, because the sort uses TerminalUtils' types and reads its
        // score from Weather Registry.
        if (Chainloader.PluginInfos.ContainsKey("mrov.TerminalUtils") &&
            Chainloader.PluginInfos.ContainsKey("mrov.WeatherRegistry"))
            PatchSortBonus(h);
    }

    /// <summary>
    /// The sort refers to TerminalUtils directly. Keeping it in its own non-inlined method means
    /// that assembly is only needed once the check above has passed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void PatchSortBonus(Harmony h) => SortBonus.Apply(h);

    /// <summary>
    /// The fix is run under its name. On an exception only the message is logged, with no stack
    /// trace, and Awake goes on to the next fix.
    /// </summary>
    static void Apply(string name, Action fix)
    {
        try { fix(); }
        catch (Exception e) { Log.LogWarning($"{name} failed: {e.Message}"); }
    }
}
