/*
 * Loads the WallMart weekly event's coin-drop, loot-box score and wave settings from a config
 * dictionary. It checks three integers first, then the start and final wave names, then the
 * numbered waves. LoadItems returns false at the first missing value. ClearLoadedItems puts every
 * property back to its unloaded marker: -1 for numbers and null for the strings and the wave list.
 */
using System.Collections.Generic;

namespace PRILEVIO.WeeklyEvent.ConfigReaders
{
    public class WallMartReader : CommonReader
    {
        public WallMartReader() : base("weeklyEvent_wallMart_")
        {
        }

        public int OnHumanRunAwayCoinsDropChance { get; private set; }
        public int OnHumanRunAwayCoinsCount { get; private set; }
        public string StartWave { get; private set; }
        public string FinalWave { get; private set; }
        public int PersonalScoreForLootBox { get; private set; }
        public List<WaveData> Waves { get; private set; }

        public override bool LoadItems(Dictionary<string, object> dict)
        {
            OnHumanRunAwayCoinsDropChance = GetPrefixedIntValue(dict, "onHumanRunAwayCoinsDropChance", -1, true);
            if (OnHumanRunAwayCoinsDropChance == -1)
                return false;

            OnHumanRunAwayCoinsCount = GetPrefixedIntValue(dict, "onHumanRunAwayCoinsCount", -1, true);
            if (OnHumanRunAwayCoinsCount == -1)
                return false;

            PersonalScoreForLootBox = GetPrefixedIntValue(dict, "personalScoreForLootBox", -1, true);
            if (PersonalScoreForLootBox == -1)
                return false;

            // The null-conditional ToString leaves StartWave null when the lookup yields null, and
            // the IsNullOrEmpty check that follows rejects that as well as an empty string.
            StartWave = GetPrefixedValue(dict, "startWave", null, true)?.ToString();
            if (string.IsNullOrEmpty(StartWave))
                return false;

            FinalWave = GetPrefixedValue(dict, "finalWave", null, true)?.ToString();
            if (string.IsNullOrEmpty(FinalWave))
                return false;

            Waves = new List<WaveData>();
            
            // Stops at the first missing or non-dictionary wave_N and fails on a malformed one;
            // the load needs at least one wave to succeed.
            for (int i = 0; ; ++i)
            {
                var waveDict = GetPrefixedValue(dict, "wave_" + i, null, false) as Dictionary<string, object>;
                if (waveDict == null)
                    break;
                
                var waveData = WaveData.Create(waveDict);
                if (waveData == null)
                    return false;
                Waves.Add(waveData);
            }
            
            return Waves.Count > 0;
        }

        public override void ClearLoadedItems()
        {
            OnHumanRunAwayCoinsDropChance = -1;
            OnHumanRunAwayCoinsCount = -1;
            StartWave = null;
            FinalWave = null;
            PersonalScoreForLootBox = -1;
            Waves = null;
        }
    }
}
