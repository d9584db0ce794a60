/*
 * Reads the rage weekly event's settings from a config dictionary into typed properties, and
 * defines the helper types that turn nested dictionaries into wave and reward entries. LoadItems
 * reads the scalar settings first and returns false at the first missing one, then collects
 * numbered waves through WaveData.Create. It succeeds only if at least one wave was read. On a
 * false result, any properties already assigned keep their values.
 */
using System.Collections.Generic;

namespace PRILEVIO.WeeklyEvent.ConfigReaders
{
    public class RageReader : CommonReader
    {
        public RageReader() : base("weeklyEvent_rage_")
        {
        }

        public string HumanWaves { get; private set; }
        public string StartWave { get; private set; }
        public int StartRageValue { get; private set; }
        public int GrenadeCooldown { get; private set; }
        public int GrenadeCost { get; private set; }
        public int GrenadeDamage { get; private set; }
        public int PersonalScoreForLootBox { get; private set; }
        public int FreeAttemptsPerDay { get; private set; }
        public int FuelStartCost { get; private set; }
        public List<WaveData> Waves { get; private set; }

        public override bool LoadItems(Dictionary<string, object> dict)
        {
            // Convert.ToString turns a null lookup result into an empty string, so the
            // IsNullOrEmpty check rejects both an absent entry and a blank one.
            HumanWaves = System.Convert.ToString(GetPrefixedValue(dict, "humanWaves", null, true));
            if (string.IsNullOrEmpty(HumanWaves))
                return false;

            StartWave = System.Convert.ToString(GetPrefixedValue(dict, "startWave", null, true));
            if (string.IsNullOrEmpty(StartWave))
                return false;

            // -1 is both the not-found default and the failure marker for every integer setting,
            // so a configured value of exactly -1 also makes the load return false.
            StartRageValue = GetPrefixedIntValue(dict, "startRageValue", -1, true);
            if (StartRageValue == -1)
                return false;

            GrenadeCooldown = GetPrefixedIntValue(dict, "grenadeCooldown", -1, true);
            if (GrenadeCooldown == -1)
                return false;

            GrenadeCost = GetPrefixedIntValue(dict, "grenadeCost", -1, true);
            if (GrenadeCost == -1)
                return false;

            GrenadeDamage = GetPrefixedIntValue(dict, "grenadeDamage", -1, true);
            if (GrenadeDamage == -1)
                return false;
            
            PersonalScoreForLootBox = GetPrefixedIntValue(dict, "personalScoreForLootBox", -1, true);
            if (PersonalScoreForLootBox == -1)
                return false;
            
            FreeAttemptsPerDay = GetPrefixedIntValue(dict, "freeAttemptsPerDay", -1, true);
            if (FreeAttemptsPerDay == -1)
                return false;
            
            FuelStartCost = GetPrefixedIntValue(dict, "fuelStartCost", -1, true);
            if (FuelStartCost == -1)
                return false;

            Waves = new List<WaveData>();

            // Scans wave_0, wave_1 and onward with no upper bound, stopping at the first index
            // that is absent or not a dictionary; with wave_0, wave_1 and wave_3 present, only two
            // waves are read.
            for (int i = 0; ; ++i)
            {
                var waveDict = GetPrefixedValue(dict, "wave_" + i, null, false) as Dictionary<string, object>;
                if (waveDict == null)
                    break;

                // A wave entry that exists but lacks IterationsCount or Wave aborts the whole load
                // instead of being skipped.
                var waveData = WaveData.Create(waveDict);
                if (waveData == null)
                    return false;
                Waves.Add(waveData);
            }

            return Waves.Count > 0;
        }

        public override void ClearLoadedItems()
        {
            HumanWaves = null;
            StartWave = null;
            StartRageValue = -1;
            GrenadeCooldown = -1;
            GrenadeCost = -1;
            GrenadeDamage = -1;
        }
    }

    public class RangedPersonalReward
    {
        public int Score { get; private set; }
        public string Reward { get; private set; }

        /// <summary>
        /// Returns null when the Score or Reward key is absent. Convert.ToInt32 throws on a
        /// non-numeric Score: "10" becomes 10, but "ten" raises FormatException. A null Reward
        /// value throws on ToString.
        /// </summary>
        public static RangedPersonalReward Create(Dictionary<string, object> dict)
        {
            object scoreObj = null;
            if (!dict.TryGetValue("Score", out scoreObj))
                return null;

            object rewardObj = null;
            if (!dict.TryGetValue("Reward", out rewardObj))
                return null;

            var result = new RangedPersonalReward();
            result.Score = System.Convert.ToInt32(scoreObj);
            result.Reward = rewardObj.ToString();

            return result;
        }
    }

    public class WaveData
    {
        public int IterationsCount { get; private set; }
        public string Wave { get; private set; }

        /// <summary>
        /// Follows the same contract as RangedPersonalReward.Create: it returns null on a missing
        /// key and throws on a non-numeric IterationsCount or a null Wave value.
        /// </summary>
        public static WaveData Create(Dictionary<string, object> dict)
        {
            object iterationsCountObj = null;
            if (!dict.TryGetValue("IterationsCount", out iterationsCountObj))
                return null;

            object waveObj = null;
            if (!dict.TryGetValue("Wave", out waveObj))
                return null;

            var result = new WaveData();
            result.Wave = waveObj.ToString();
            result.IterationsCount = System.Convert.ToInt32(iterationsCountObj);
            return result;
        }
    }
}
