// Stand-in for the LethalLevelLoader mod (extended moons and their interiors); only what GarneBex uses.
using System.Collections.Generic;
using System.Linq;
using BepInEx;

namespace LethalLevelLoader;

[BepInPlugin("imabatby.lethallevelloader", "LethalLevelLoader", "1.0.0")]
public class LethalLevelLoaderPlugin : BaseUnityPlugin
{
}

public static class PatchedContent
{
    public static List<ExtendedLevel> ExtendedLevels = new();
}

public class ExtendedLevel(SelectableLevel selectableLevel)
{
    public SelectableLevel SelectableLevel = selectableLevel;
    // The interiors this moon can generate, with their rarities.
    public List<ExtendedDungeonFlowWithRarity> DungeonFlows = new();
    // "41 Plain" gives "Plain".
    public string NumberlessPlanetName => SelectableLevel.PlanetName.TrimStart("0123456789".ToCharArray()).Trim();
}

public class ExtendedDungeonFlow(string dungeonName)
{
    public string DungeonName = dungeonName;
}

public class ExtendedDungeonFlowWithRarity(ExtendedDungeonFlow extendedDungeonFlow, int rarity)
{
    public ExtendedDungeonFlow extendedDungeonFlow = extendedDungeonFlow;
    public int rarity = rarity;
}

public static class LevelManager
{
    public static bool TryGetExtendedLevel(SelectableLevel selectableLevel, out ExtendedLevel extendedLevel) =>
        (extendedLevel = PatchedContent.ExtendedLevels.Find(level => level.SelectableLevel == selectableLevel)) != null;
}

public static class DungeonManager
{
    // Flows that can be picked: a flow and a positive rarity.
    public static List<ExtendedDungeonFlowWithRarity> GetValidExtendedDungeonFlows(ExtendedLevel extendedLevel) =>
        extendedLevel.DungeonFlows.Where(flow => flow.extendedDungeonFlow != null && flow.rarity > 0).ToList();
}
