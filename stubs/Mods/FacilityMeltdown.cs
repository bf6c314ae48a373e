// Stand-in for the FacilityMeltdown mod (a reactor meltdown that changes which enemies spawn); only what GarneBex uses.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;

namespace FacilityMeltdown.MeltdownSequence.Behaviours;

[BepInPlugin("me.loaforc.facilitymeltdown", "FacilityMeltdown", "1.0.0")]
public class FacilityMeltdownPlugin : BaseUnityPlugin
{
}

public class MeltdownEnemy(int rarity)
{
    public int rarity = rarity;
}

public static class MeltdownHandler
{
    // The enemies it knows, by name, with their rarity during a meltdown.
    public static Dictionary<string, MeltdownEnemy> MeltdownEnemies = new()
    {
        ["Stalker"] = new(50),
        ["Crawler"] = new(80),
        ["Centipede"] = new(30),
        ["Blob"] = new(20),
        ["Nutcracker"] = new(40),
    };

    // Each enemy takes its meltdown rarity; an unknown one throws NullReferenceException.
    public static List<SpawnableEnemyWithRarity> HandleEnemies(List<SpawnableEnemyWithRarity> enemies) =>
        enemies.Where([MethodImpl(MethodImplOptions.NoInlining)] (enemy) =>
        {
            enemy.rarity = MeltdownEnemies.GetValueOrDefault(enemy.enemyType.enemyName).rarity;
            return true;
        }).ToList();
}
