// Stand-in for the game's TimeOfDay, QuotaSettings and StartOfRound (Assembly-CSharp); only what GarneBex uses.
using System.IO;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public class QuotaSettings
{
    public int startingCredits = 60, startingQuota = 130, deadlineDaysAmount = 3;
    public float baseIncrease = 200f;
}

public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance;
    public QuotaSettings quotaVariables = new();
    // A day is 8 hours of 100 seconds.
    public float globalTimeSpeedMultiplier = 1f, totalTime = 800f, globalTime, timeUntilDeadline;
    public int profitQuota;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => Instance = this;

    // A new save (no save file yet) takes its first quota, deadline and credits from quotaVariables.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        if (File.Exists(Path.Combine(Application.persistentDataPath, GameNetworkManager.Instance.currentSaveFileName))) return;
        profitQuota = quotaVariables.startingQuota;
        timeUntilDeadline = totalTime * quotaVariables.deadlineDaysAmount;
        var terminal = FindObjectOfType<Terminal>();
        if (terminal != null) terminal.groupCredits = quotaVariables.startingCredits;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncTimeClientRpc(float time, int deadline)
    {
        globalTime = time;
        timeUntilDeadline = deadline;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetNewProfitQuota()
    {
        profitQuota += (int)quotaVariables.baseIncrease;
        timeUntilDeadline = totalTime * quotaVariables.deadlineDaysAmount;
    }

    // The fewer days left, the more the company pays: 3 of 3 days left gives 0.25, none left gives 1.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetBuyingRateForDay()
    {
        int daysUntilDeadline = (int)(timeUntilDeadline / totalTime);
        StartOfRound.Instance.companyBuyingRate = 1f - daysUntilDeadline / (quotaVariables.deadlineDaysAmount + 1f);
    }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public SelectableLevel[] levels;
    public SelectableLevel currentLevel;
    public float companyBuyingRate = 0.3f;
    public ManualCameraRenderer mapScreen;
    public UnlockablesList unlockablesList;
    public Transform elevatorTransform;
    public int currentShipItemCount;

    public void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncCompanyBuyingRateClientRpc(float buyingRate) => companyBuyingRate = buyingRate;
}
