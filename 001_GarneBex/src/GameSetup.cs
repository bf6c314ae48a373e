/*
 * Applies a per-save difficulty when the host loads a save, and shows a panel on the host screen
 * for choosing it. TimeOfDay.Awake reads the chosen slot's settings into the quota variables and
 * into static factors that later patches use. Scrap multipliers are scaled only for the duration
 * of SpawnScrapInLevel, and enemy power caps are scaled after each enemy list refresh. Clients
 * don't apply the rules themselves: the host's day speed reaches them as a named message, and the
 * deadline and buying rate arrive through the game's own sync RPCs.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace GarneBex
{
    // Per-save difficulty: starting credits and quota, quota growth, days per quota and day speed.
    // A hard day is short in real time; easy is the reverse. The host sends its day speed to the clients.
    // Scrap amount and value scale the game's own multipliers while scrap is placed.
    // Enemy cap scales the moon's current indoor and outdoor power caps together.
    [HarmonyPatch]
    internal static class GameSetup
    {
        /// <summary>
        /// There is one setup per save file; ForSlot returns null for any index outside 0 to 2.
        /// </summary>
        private static readonly SlotSetup[] Slots = new SlotSetup[3];
        private static bool _rulesActive, _dayLengthChanged;
        private static int _daysPerQuota;
        private static float _nextSend;
        private const string DaySpeedMessage = "GarneBex.DaySpeed";
        private const float MinDaySpeed = 0.2f, MaxDaySpeed = 4f, SendInterval = 5f;
        private static float _enemyFactor = 1f;
        internal static float ScrapAmountFactor { get; private set; } = 1f;
        internal static float ScrapValueFactor { get; private set; } = 1f;
        internal const int NormalCredits = 60, NormalQuota = 130, NormalDays = 3;
        internal const int NormalDaySeconds = 700;

        internal static void Apply(Harmony h)
        {
            var cfg = new ConfigFile(Path.Combine(Paths.ConfigPath, "garnebex.gamesetup.cfg"), true);
            for (var i = 0; i < Slots.Length; i++) Slots[i] = new SlotSetup(cfg, i);
            h.PatchAll(typeof(GameSetup));
        }

        internal static SlotSetup? ForSlot(int slot) => slot >= 0 && slot < Slots.Length ? Slots[slot] : null;

        [HarmonyPostfix, HarmonyPatch(typeof(TimeOfDay), "Awake")]
        private static void ApplyRules(TimeOfDay __instance)
        {
            // Every session starts from vanilla factors, so a previous save's rules never carry
            // over, on clients as well.
            _rulesActive = _dayLengthChanged = false; ScrapValueFactor = ScrapAmountFactor = _enemyFactor = 1f;
            var net = GameNetworkManager.Instance;
            // Only the host reads a slot; clients, and saves set to Normal, keep the reset values.
            var s = net != null && net.isHostingGame ? ForSlot(net.saveFileNum) : null;
            var cfg = __instance.quotaVariables;
            if (s == null || cfg == null || s.Preset.Value == Difficulty.Normal) return;

            cfg.startingCredits = s.Credits.Value;
            cfg.startingQuota = s.Quota.Value;
            // Growth scales the game's base increase: at 150, a base increase of 100 becomes 150.
            cfg.baseIncrease *= s.GrowthPercent.Value / 100f;
            cfg.deadlineDaysAmount = s.DaysPerQuota.Value;
            _daysPerQuota = s.DaysPerQuota.Value;
            _dayLengthChanged = s.DayLengthPercent.Value != 0;
            // x speed ends a day in 700/x seconds; change the multiplier directly so 0 is a true vanilla no-op
            __instance.globalTimeSpeedMultiplier *= 100f / (100 + s.DayLengthPercent.Value);
            ScrapAmountFactor = s.ScrapAmountPercent.Value / 100f;
            ScrapValueFactor = s.ScrapValuePercent.Value / 100f;
            _enemyFactor = s.EnemyPercent.Value / 100f;
            _rulesActive = true;
            Plugin.Log.LogInfo($"GameSetup: {s.Preset.Value} on file {net.saveFileNum + 1}: {cfg.startingCredits} credits, {cfg.startingQuota} quota, {s.GrowthPercent.Value}% growth, {cfg.deadlineDaysAmount} days, day length {s.DayLengthPercent.Value:+0;-0;0}% (clock speed {__instance.globalTimeSpeedMultiplier:0.###}), scrap {s.ScrapAmountPercent.Value}% amount {s.ScrapValuePercent.Value}% value, enemies {s.EnemyPercent.Value}%");
        }

        /// <summary>
        /// Running last among prefixes means whatever other mods set is scaled too, and the postfix
        /// below restores the saved values so the factors don't compound across rounds. Example: an
        /// amount of 1.0 with a factor of 1.5 is 1.5 while scrap spawns, then 1.0 again.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(RoundManager), "SpawnScrapInLevel"), HarmonyPriority(Priority.Last)]
        private static void ApplyScrapRules(RoundManager __instance, out Vector2 __state)
        {
            __state = new Vector2(__instance.scrapAmountMultiplier, __instance.scrapValueMultiplier);
            __instance.scrapAmountMultiplier *= ScrapAmountFactor;
            __instance.scrapValueMultiplier *= ScrapValueFactor;
        }
        /// <summary>
        /// Running first among postfixes hands later postfixes the multipliers as they were before
        /// scaling.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(RoundManager), "SpawnScrapInLevel"), HarmonyPriority(Priority.First)]
        private static void RestoreScrapRules(RoundManager __instance, Vector2 __state) { __instance.scrapAmountMultiplier = __state.x; __instance.scrapValueMultiplier = __state.y; }
        /// <summary>
        /// Both caps are multiplied after each RefreshEnemiesList call, on the server only; at
        /// 125%, a cap of 8 becomes 10.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(RoundManager), "RefreshEnemiesList"), HarmonyPriority(Priority.Last)]
        private static void ApplyEnemyRules(RoundManager __instance) { if (_rulesActive && __instance.IsServer) { __instance.currentMaxInsidePower *= _enemyFactor; __instance.currentMaxOutsidePower *= _enemyFactor; } }

        [HarmonyPostfix, HarmonyPatch(typeof(TimeOfDay), "Start")]
        private static void ListenForDaySpeed() => NetworkManager.Singleton?.CustomMessagingManager?.RegisterNamedMessageHandler(DaySpeedMessage, ReceiveDaySpeed);

        [HarmonyPostfix, HarmonyPatch(typeof(TimeOfDay), "SyncTimeClientRpc")]
        private static void SendDaySpeed(TimeOfDay __instance)
        {
            // The speed is sent only by the host, only when day length was changed, and at most
            // once per SendInterval of unscaled time, even if the sync RPC fires more often.
            if (!_dayLengthChanged || !__instance.IsServer || Time.unscaledTime < _nextSend) return;
            _nextSend = Time.unscaledTime + SendInterval;
            var speed = __instance.globalTimeSpeedMultiplier;
            using var writer = new FastBufferWriter(sizeof(float), Unity.Collections.Allocator.Temp);
            writer.WriteValueSafe(speed);
            // Unreliable delivery is used because the value is sent again on a later sync.
            NetworkManager.Singleton.CustomMessagingManager.SendNamedMessageToAll(DaySpeedMessage, writer, NetworkDelivery.Unreliable);
        }

        private static void ReceiveDaySpeed(ulong sender, FastBufferReader message)
        {
            message.ReadValueSafe(out float speed);
            var time = TimeOfDay.Instance;
            // The host ignores its own message, and clients clamp the speed between MinDaySpeed
            // and MaxDaySpeed before applying it.
            if (time != null && !time.IsServer) time.globalTimeSpeedMultiplier = Mathf.Clamp(speed, MinDaySpeed, MaxDaySpeed);
        }

        // The host resends the time sync with the deadline for its own days per quota
        [HarmonyPostfix, HarmonyPatch(typeof(TimeOfDay), "SetNewProfitQuota")]
        private static void SyncDeadline(TimeOfDay __instance)
        {
            // The deadline is totalTime times the host's days per quota, truncated: a totalTime of
            // 700 with 4 days sends 2800.
            if (_rulesActive && __instance.IsServer) __instance.SyncTimeClientRpc(__instance.globalTime, (int)(__instance.totalTime * _daysPerQuota));
        }

        [HarmonyPostfix, HarmonyPatch(typeof(TimeOfDay), "SetBuyingRateForDay")]
        private static void SyncBuyingRate(TimeOfDay __instance)
        {
            var round = StartOfRound.Instance;
            // The buying rate is resent only on the host, and only once StartOfRound is spawned on
            // the network.
            if (_rulesActive && round != null && __instance.IsServer && round.IsSpawned) round.SyncCompanyBuyingRateClientRpc(round.companyBuyingRate);
        }

        // The panel lives on the host screen, which is already built when the save is chosen
        [HarmonyPostfix, HarmonyPatch(typeof(MenuManager), "Start")]
        private static void BuildPanel(MenuManager __instance) => GameSetupPanel.Build(__instance);

        /// <summary>
        /// Pressing host closes the panel; choosing a save file opens it again.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(MenuManager), "ClickHostButton")]
        private static void RefreshOnHostScreen() => GameSetupPanel.Close();

        [HarmonyPostfix, HarmonyPatch(typeof(SaveFileUISlot), "SetFileToThis")]
        private static void OpenOnFileChosen() => GameSetupPanel.Open();
    }
}
