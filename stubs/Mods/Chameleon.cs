// Stand-in for the Chameleon mod (interior cosmetics: manor windows, cave textures, door lights); only what GarneBex uses.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using Chameleon.Info;
using Chameleon.Overrides.Interior;
using UnityEngine;

namespace Chameleon
{
    [BepInPlugin("butterystancakes.lethalcompany.chameleon", "Chameleon", "1.0.0")]
    public class ChameleonPlugin : BaseUnityPlugin
    {
    }

    public static class Common
    {
        // The name of the interior generated today, e.g. "Level2Flow" for the manor.
        public static string interior;
        // Cosmetics Chameleon knows for the current moon; null on moons it doesn't know.
        public static LevelCosmeticInfo currentLevelCosmeticInfo;
    }
}

namespace Chameleon.Info
{
    public class LevelCosmeticInfo
    {
        public Color doorLightColor;
    }

    public static class Queries
    {
        static readonly HashSet<string> SnowLevels = new() { "FrozenLevel", "SnowyLevel", "GlacierLevel" };

        // A vanilla snowy moon, or one whose caves can be ice caves.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSnowLevel() => StartOfRound.Instance.currentLevel is { } level &&
            (SnowLevels.Contains(level.name) || RetextureCaverns.cavernWeightLists.TryGetValue(level.name, out var caves) && caves.Any(cave => cave.id == 0 && cave.rarity > 0));
    }
}

namespace Chameleon.Overrides.Interior
{
    public static class ManorWindows
    {
        // In the manor, its window objects are turned on.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Apply()
        {
            if (Common.interior != "Level2Flow") return;
            foreach (var window in Object.FindObjectsOfType<Transform>(true).Where(t => t.name == "Window"))
                window.gameObject.SetActive(true);
        }
    }

    public static class RetextureCaverns
    {
        // Cave ids: -1 vanilla, 0 ice, 1 amethyst, 2 desert, 3 mesa, 4 gravel, 5 salt, 6 slate.
        public static Dictionary<string, IntWithRarity[]> cavernWeightLists = new()
        {
            ["PlainLevel"] = Weights(-1, 100),
            ["CanyonLevel"] = Weights(3, 70, 2, 30),
            ["DuneLevel"] = Weights(2, 100),
            ["FrozenLevel"] = Weights(0, 100),
            ["SnowyLevel"] = Weights(0, 60, 5, 40),
            ["GlacierLevel"] = Weights(0, 50, 6, 50),
            ["CrystalLevel"] = Weights(1, 100),
        };
        // The caves' type after the last retexture; null while they are vanilla.
        public static int? retexturedWith;

        static IntWithRarity[] Weights(params int[] idRarity) =>
            idRarity.Chunk(2).Select(pair => new IntWithRarity { id = pair[0], rarity = pair[1] }).ToArray();

        // In Level3Flow, the caves take the most likely type of the moon's weights (the earlier on a tie).
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Apply()
        {
            if (Common.interior != "Level3Flow" || !cavernWeightLists.TryGetValue(StartOfRound.Instance.currentLevel.name, out var caves) || caves.Length == 0) return;
            var top = caves.Aggregate((best, cave) => cave.rarity > best.rarity ? cave : best);
            retexturedWith = top.id == -1 ? null : top.id;
        }
    }

    public static class DoorLightColorer
    {
        public static SpriteRenderer lightBehindDoor;
        public static Color doorLightColor;

        // The light behind the main entrance takes the moon's colour, or the default one.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Apply()
        {
            if (lightBehindDoor == null) lightBehindDoor = Object.FindObjectsOfType<SpriteRenderer>().FirstOrDefault(s => s.name == "LightBehindDoor");
            if (lightBehindDoor == null) return;
            doorLightColor = Common.currentLevelCosmeticInfo?.doorLightColor ?? new Color(0.490566f, 0.4165709f, 0.3355286f);
            lightBehindDoor.color = doorLightColor;
        }
    }
}
