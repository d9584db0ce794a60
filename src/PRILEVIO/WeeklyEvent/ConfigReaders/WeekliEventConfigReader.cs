/*
 * Reads weekly-event settings out of a config dictionary. GeneralReader.LoadItems builds its own
 * event data first, then a fresh CornFarm, Rage, WallMart and Xmas reader over the same
 * dictionary. It runs every reader even after an earlier one fails, and succeeds only if all of
 * them succeed. CornFarmReader reads a loot-box score and then consecutive numbered
 * barricade-level entries, and Create turns each entry into a BarricadeLevelData. ClearLoadedItems
 * drops what a load produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRILEVIO.WeeklyEvent.ConfigReaders
{
    public class CornFarmReader: CommonReader
    {
        /// <summary>
        /// Keyed by each entry's own Level value, not by the position it was read at, and kept in
        /// ascending key order. Null before loading and after ClearLoadedItems.
        /// </summary>
        public SortedDictionary<int, BarricadeLevelData> BarricadeLevels { get; private set; }

        /// <summary>
        /// -1 means unset: ClearLoadedItems stores it, and LoadItems treats it as failure.
        /// </summary>
        public int PersonalScoreForLootBox { get; private set; }

        public CornFarmReader(): base(itemPrefix: "weeklyEvent_cornFarm_")
        {}

        public class BarricadeLevelData
        {
            public string Reward { get; private set; }
            public string Wave { get; private set; }
            public int BarricadeHP { get; private set; }
            public int BanditBillCooldown { get; private set; }
            public int BanditBillDamage { get; private set; }
            public int BanditBillShootingDuration { get; private set; }

            /// <summary>
            /// Returns a default pair (key 0, null value) as soon as any of the seven fields is
            /// absent, and callers detect that by comparing with default. Numbers go through
            /// Convert.ToInt32, so a Level of "2" or 2.0 becomes key 2. A value that cannot be
            /// converted throws instead of returning the default.
            /// </summary>
            public static KeyValuePair<int, BarricadeLevelData> Create(Dictionary<string, object> dict)
            {
                object dictLevel = null;
                object dictReward = null;
                object dictWave = null;
                object dictBarricadeHP = null;
                object dictBanditBillCooldown = null;
                object dictBanditBillDamage = null;
                object dictBanditBillShootingDuration = null;

                var defaultLevelData = new KeyValuePair<int, BarricadeLevelData>();
                if (!dict.TryGetValue("Level", out dictLevel)) return defaultLevelData;
                if (!dict.TryGetValue("Reward", out dictReward)) return defaultLevelData;
                if (!dict.TryGetValue("Wave", out dictWave)) return defaultLevelData;
                if (!dict.TryGetValue("BarricadeHP", out dictBarricadeHP)) return defaultLevelData;
                if (!dict.TryGetValue("BanditBillCooldown", out dictBanditBillCooldown)) return defaultLevelData;
                if (!dict.TryGetValue("BanditBillDamage", out dictBanditBillDamage)) return defaultLevelData;
                if (!dict.TryGetValue("BanditBillShootingDuration", out dictBanditBillShootingDuration)) return defaultLevelData;

                var value = new BarricadeLevelData
                {
                    Reward = dictReward.ToString(),
                    Wave = dictWave.ToString(),
                    BarricadeHP = Convert.ToInt32(dictBarricadeHP),
                    BanditBillCooldown = Convert.ToInt32(dictBanditBillCooldown),
                    BanditBillDamage = Convert.ToInt32(dictBanditBillDamage),
                    BanditBillShootingDuration = Convert.ToInt32(dictBanditBillShootingDuration)
                };

                int key = Convert.ToInt32(dictLevel);
                var levelData = new KeyValuePair<int, BarricadeLevelData>(key, value);
                return levelData;
            }
        }

        /// <summary>
        /// Fails at once if the score is -1. Levels are then read from barricadeLevel_0,
        /// barricadeLevel_1 and so on until the first missing or incomplete entry, so a gap ends
        /// the list: with entries 0, 1 and 3, only 0 and 1 are loaded. At least one level must load
        /// for this to succeed.
        /// </summary>
        public override bool LoadItems(Dictionary<string, object> dict)
        {
            PersonalScoreForLootBox = GetPrefixedIntValue(dict, "personalScoreForLootBox", -1, true);
            if (PersonalScoreForLootBox == -1)
                return false;

            BarricadeLevels = new SortedDictionary<int, BarricadeLevelData>();
            int nLevel = 0;
            while (true)
            {
                var barricadeLevel = GetPrefixedValue(dict, "barricadeLevel_" + nLevel, null) as Dictionary<string, object>;
                if (barricadeLevel == null)
                    break;

                var levelData = BarricadeLevelData.Create(barricadeLevel);
                // A pair built from a complete entry always has a non-null value, so only Create's
                // early-out default matches here.
                if (levelData.Equals(default(KeyValuePair<int, BarricadeLevelData>)))
                    break;

                // Add throws if two entries carry the same Level value.
                BarricadeLevels.Add(levelData.Key, levelData.Value);
                ++nLevel;
            }

            return nLevel > 0;
        }

        public override void ClearLoadedItems()
        {
            BarricadeLevels = null;
            PersonalScoreForLootBox = -1;
        }
    }

    public class GeneralReader: CommonReader
    {
        public CornFarmReader CornFarm { get; private set; }
        public RageReader Rage { get; private set; }
        public WallMartReader WallMart { get; private set; }
        public XmasReader Xmas { get; private set; }
        public WeeklyEventData EventData { get; private set; }

        public GeneralReader(): base(itemPrefix: "weeklyEvent_")
        { }

        /// <summary>
        /// Results are gathered in a list rather than combined with &amp;&amp;, so every reader is
        /// created and loaded even when an earlier one fails.
        /// </summary>
        public override bool LoadItems(Dictionary<string, object> dict)
        {
            var results = new List<bool>();
            results.Add(LoadItemsInternal(dict));

            CornFarm = new CornFarmReader();
            results.Add(CornFarm.LoadItems(dict));

            Rage = new RageReader();
            results.Add(Rage.LoadItems(dict));

            WallMart = new WallMartReader();
            results.Add(WallMart.LoadItems(dict));

            Xmas = new XmasReader();
            results.Add(Xmas.LoadItems(dict));

            return results.All(r => r);
        }

        /// <summary>
        /// EventData is created and its event handler subscribed even when the instance entry is
        /// missing or is not a dictionary; only the return value reports that case.
        /// </summary>
        bool LoadItemsInternal(Dictionary<string, object> dict)
        {
            var dictInstance = GetPrefixedValue(dict, "instance", null, true) as Dictionary<string, object>;
            
            EventData = new WeeklyEventData(dictInstance);
            EventData.EventStateChanged += WeeklyEventManager.Instance.OnEventStateChanged;

            return dictInstance != null;
        }

        /// <summary>
        /// EventData is disposed before it is dropped; the other readers are only released.
        /// </summary>
        public override void ClearLoadedItems()
        {
            CornFarm = null;
            Rage = null;
            WallMart = null;
            Xmas = null;
            EventData?.Dispose();
            EventData = null;

        }
    }
}
