/*
 * Holds one save file's difficulty as config entries bound under that file's own section, and
 * fills them from a preset. GameSetup creates one per slot at startup and reads the values when
 * the host loads that save. Choose overwrites the entries with a preset's values, except for
 * Custom, which keeps whatever is set.
 */
using BepInEx.Configuration;

namespace GarneBex
{
    // The difficulty settings of one save file
    internal sealed class SlotSetup
    {
        internal readonly ConfigEntry<Difficulty> Preset;
        internal readonly ConfigEntry<int> Credits;
        internal readonly ConfigEntry<int> Quota;
        internal readonly ConfigEntry<int> GrowthPercent;
        internal readonly ConfigEntry<int> DaysPerQuota;
        internal readonly ConfigEntry<int> DayLengthPercent;
        internal readonly ConfigEntry<int> ScrapAmountPercent;
        internal readonly ConfigEntry<int> ScrapValuePercent;
        internal readonly ConfigEntry<int> EnemyPercent;

        internal SlotSetup(ConfigFile file, int slot)
        {
            // Sections are numbered from 1 while slots start at 0, so slot 0 is stored under "File
            // 1".
            var section = $"File {slot + 1}";
            // Binding returns the value already saved in the file when there is one; the default
            // given here applies only to new entries.
            Preset = file.Bind(section, "Difficulty", Difficulty.Normal, "Easy, Normal, Hard or Custom. Normal leaves the game's values alone.");
            Credits = file.Bind(section, "Starting credits", GameSetup.NormalCredits, "Credits on a new save.");
            Quota = file.Bind(section, "Starting quota", GameSetup.NormalQuota, "First quota on a new save.");
            GrowthPercent = file.Bind(section, "Quota growth percent", 100, "How fast the quota grows. 100 is the game's speed.");
            DaysPerQuota = file.Bind(section, "Days per quota", GameSetup.NormalDays, "Days the crew gets to reach each quota.");
            // GameSetup scales the clock by 100/(100 + this value), so 20 gives a day 1.2 times as
            // long.
            DayLengthPercent = file.Bind(section, "Day length percent", 0, "How much longer or shorter each day is. 0 is the game's length, 20 is 20% longer, -20 is 20% shorter.");
            ScrapAmountPercent = file.Bind(section, "Scrap amount percent", 100, "How much scrap spawns, on top of weather bonuses. 100 is normal.");
            ScrapValuePercent = file.Bind(section, "Scrap value percent", 100, "What scrap sells for, on top of weather bonuses. 100 is normal.");
            EnemyPercent = file.Bind(section, "Enemies percent", 100, "How many enemies a moon can hold at once. 100 is normal.");
        }

        internal void Choose(Difficulty preset)
        {
            Preset.Value = preset;
            // Custom has no case, so only Preset changes and the hand-set values stay.
            switch (preset)
            {
                case Difficulty.Easy:
                    // Easy: 150 credits, a quota of 100, 75% growth, 4 days, days 20% longer and
                    // 75% enemy caps.
                    Set(150, 100, 75, 4, 20, 75);
                    break;
                case Difficulty.Normal:
                    Set(GameSetup.NormalCredits, GameSetup.NormalQuota, 100, GameSetup.NormalDays, 0, 100);
                    break;
                case Difficulty.Hard:
                    // Hard: 30 credits, a quota of 200, 150% growth, 3 days, days 10% shorter and
                    // 125% enemy caps.
                    Set(30, 200, 150, 3, -10, 125);
                    break;
            }
        }

        private void Set(int credits, int quota, int growthPercent, int days, int dayLengthPercent, int enemyPercent)
        {
            Credits.Value = credits;
            Quota.Value = quota;
            GrowthPercent.Value = growthPercent;
            DaysPerQuota.Value = days;
            DayLengthPercent.Value = dayLengthPercent;
            // Every preset resets both scrap percents to 100; only Custom leaves them as set.
            ScrapAmountPercent.Value = 100;
            ScrapValuePercent.Value = 100;
            EnemyPercent.Value = enemyPercent;
        }
    }
}
