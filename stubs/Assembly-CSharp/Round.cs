// Stand-in for the game's RoundManager, moons (SelectableLevel), scrap and enemies (Assembly-CSharp); only what GarneBex uses.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public enum LevelWeatherType { None = -1, Stormy = 2, Foggy, Flooded, Eclipsed }

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public int levelID, minScrap, maxScrap, maxEnemyPowerCount, maxOutsideEnemyPowerCount;
    public List<SpawnableItemWithRarity> spawnableScrap = new();
    public bool spawnEnemiesAndScrap = true, planetHasTime = true;
    public float DaySpeedMultiplier = 1f, OffsetFromGlobalTime;
    public LevelWeatherType currentWeather = LevelWeatherType.None;
}

public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;
}

public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;
}

public class IntWithRarity
{
    public int id, rarity;
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
}

public class EnemyAI : NetworkBehaviour
{
    public NavMeshAgent agent;
    public EnemyType enemyType;
    public bool moveTowardsDestination;
    public Vector3 destination;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void DoAIInterval()
    {
        if (moveTowardsDestination) agent.SetDestination(destination);
    }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;
    public SelectableLevel currentLevel;
    public System.Random AnomalyRandom = new();
    public float scrapAmountMultiplier = 1f, scrapValueMultiplier = 1f, currentMaxInsidePower, currentMaxOutsidePower;
    public List<Animator> allPoweredLightsAnimators = new();
    // Keeps Assembly-CSharp's reference to DunGen, which the preloader forwards through.
    public DunGen.RuntimeDungeon dungeonGenerator;

    public void Awake() => Instance = this;

    // maxScrap is loaded right before Random.Next: other mods' transpilers insert calls after that load.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnScrapInLevel()
    {
        int count = (int)(AnomalyRandom.Next(currentLevel.minScrap, currentLevel.maxScrap) * scrapAmountMultiplier);
        var scrap = currentLevel.spawnableScrap;
        int total = 0;
        foreach (var entry in scrap) total += entry.rarity;
        for (int i = 0; i < count; i++)
        {
            int roll = AnomalyRandom.Next(total), pick = 0;
            while (roll >= scrap[pick].rarity) roll -= scrap[pick++].rarity;
            var item = scrap[pick].spawnableItem;
            var spawned = new GameObject(item.itemName, typeof(GrabbableObject));
            var grabbable = spawned.GetComponent<GrabbableObject>();
            grabbable.itemProperties = item;
            grabbable.SetScrapValue((int)(AnomalyRandom.Next(item.minValue, item.maxValue) * scrapValueMultiplier));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshEnemiesList()
    {
        currentMaxInsidePower = currentLevel.maxEnemyPowerCount;
        currentMaxOutsidePower = currentLevel.maxOutsideEnemyPowerCount;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator turnOnLights(bool on)
    {
        yield return null;
        for (int i = 0; i < allPoweredLightsAnimators.Count; i++)
        {
            allPoweredLightsAnimators[i].SetBool("on", on);
            yield return null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator FlickerPoweredLights()
    {
        yield return null;
        for (int i = 0; i < allPoweredLightsAnimators.Count; i++)
        {
            allPoweredLightsAnimators[i].SetTrigger("Flicker");
            yield return null;
        }
    }
}
