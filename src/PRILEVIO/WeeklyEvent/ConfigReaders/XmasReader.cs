/*
 * Loads the Xmas weekly event's wave names, box-drop limits, waves and personal reward tiers from
 * a config dictionary. LoadItems checks the strings, then the integers, then the wave_N list, then
 * the personalReward_N list, and returns false at the first missing or malformed item. Both lists
 * must end up non-empty for the load to succeed. WaveData and RangedPersonalReward build each list
 * entry from its nested dictionary.
 */
using System.Collections.Generic;

namespace PRILEVIO.WeeklyEvent.ConfigReaders
{
    public class XmasReader : CommonReader
    {
        public XmasReader() : base("weeklyEvent_xmas_")
        {
        }

        public string StartWave { get; private set; }
        public string FinalWave { get; private set; }
        public int MaxBoxesPerBattle { get; private set; }
        public int BoxDropChance { get; private set; }
        public List<WaveData> Waves { get; private set; }
        public List<RangedPersonalReward> PersonalRewards { get; private set; }

        public override bool LoadItems(Dictionary<string, object> dict)
        {
            StartWave = GetPrefixedValue(dict, "startWave", null, true)?.ToString();
            if (string.IsNullOrEmpty(StartWave))
                return false;

            FinalWave = GetPrefixedValue(dict, "finalWave", null, true)?.ToString();
            if (string.IsNullOrEmpty(FinalWave))
                return false;

            MaxBoxesPerBattle = GetPrefixedIntValue(dict, "maxBoxesPerBattle", -1, true);
            if (MaxBoxesPerBattle == -1)
                return false;
            
            BoxDropChance = GetPrefixedIntValue(dict, "boxDropChance", -1, true);
            if (BoxDropChance == -1)
                return false;

            Waves = new List<WaveData>();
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
            
            // This check runs before rewards are scanned, so a config without waves fails even if
            // its reward tiers are valid.
            if(Waves.Count <= 0)
                return false;

            PersonalRewards = new List<RangedPersonalReward>();
            // Reward tiers use the same contiguous numbering as waves: personalReward_0,
            // personalReward_1 and onward, ending at the first gap. Tiers stay in index order and
            // are not sorted by Score.
            for (int i = 0; ; ++i)
            {
                var rewardDict = GetPrefixedValue(dict, "personalReward_" + i, null, false) as Dictionary<string, object>;
                if (rewardDict == null)
                    break;
                
                var rewardData = RangedPersonalReward.Create(rewardDict);
                if (rewardData == null)
                    return false;
                PersonalRewards.Add(rewardData);
            }

            return PersonalRewards.Count > 0;
        }

        public override void ClearLoadedItems()
        {
            StartWave = null;
            FinalWave = null;
            MaxBoxesPerBattle = -1;
            BoxDropChance = -1;
            Waves = null;
            PersonalRewards = null;
        }
    }
}
