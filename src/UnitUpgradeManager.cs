/*
 * Tracks each human unit's upgrade rank and per-rank stat bonuses, loads per-level coin costs from
 * config, and saves and restores the per-unit records as text. The config-reader pass fills
 * requirements (ClearLoadedItems, then LoadItems, then PostLoadItems checks the lengths), and a
 * save-game load fills infos (CleanupBeforeOnLoad, then OnLoad). Upgrades append one bonus per
 * stat to a UnitUpgradeRecord, and UpdateBonus then turns the record's totals into the cached
 * BonusBattle read in battle. Golden-category units are not paid for: they are raised to the bus
 * level whenever a save loads or unit locking changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SaveGame;
using UnityEngine;

public class UnitUpgradeManager : CommonReader, ISaveable
{
    /// <summary>
    /// Values below Count index the five per-stat arrays and lists; Count is 5 and sizes them.
    /// Durability (6) is past those arrays, and the last three names share the values of Ranged,
    /// Melee and Fortune, so they are the same members.
    /// </summary>
    public enum UpgradeType : byte
    {
        Health = (byte)0,
        Melee = (byte)1,
        Ranged = (byte)2,
        Speed = (byte)3,
        Fortune = (byte)4,
        Count,
        // Shown on the car parts' panels only.
        Durability,
        // The unit card's panels' names for the slot types: the card finds a slot's panel by
        // its type, so each is the type it shows.
        WeaponDamage = Ranged,
        Damage = Melee,
        AttackCooldown = Fortune,
    }

    /// <summary>
    /// One config row: the coin cost of reaching UpgradeLevel, which starts at 1.
    /// </summary>
    public class UnitUpgradeRequirement
    {
        public UnitUpgradeRequirement(int upgLevel, int cost)
        {
            this.UpgradeLevel = upgLevel;
            this.UpgradeCost = cost;
        }

        public int UpgradeLevel { get; private set; }
        public int UpgradeCost { get; private set; }
    }

    /// <summary>
    /// Per-unit state held in infos: the saved record and the battle bonus computed from it.
    /// </summary>
    private class UpgradeInfo
    {
        public UpgradeInfo(CreatureTemplate.CreatureType unitId)
        {
            UnitId = unitId;
            UpgradeRecord = new UnitUpgradeRecord();
            this.BonusBattle = new BonusBattle();
        }

        public CreatureTemplate.CreatureType UnitId { get; private set; }
        public UnitUpgradeRecord UpgradeRecord { get; set; }
        public BonusBattle BonusBattle { get; set; }

        /// <summary>
        /// Must run after the record changes, or BonusBattle keeps the old totals.
        /// </summary>
        public void UpdateBonusBattle()
        {
            this.BonusBattle.SetFromUpgradeRecord(UpgradeRecord);
        }
    }

    /// <summary>
    /// Per-stat bonus totals indexed by the byte value of UpgradeType, so only types below Count
    /// are valid; a larger type such as Durability falls outside the five-slot array.
    /// </summary>
    public class BonusTotal
    {
        //health, melee, ranged, speed, fortune
        private int[] bonuses = new int[5];
        public static readonly int GoldenUpgradeBonus = 3;
        public int GetValue(UpgradeType type)
        {
            return bonuses[(byte)type];
        }

        public void SetValue(UpgradeType type, int value)
        {
            bonuses[(byte)type] = value;
        }

        public void Clear()
        {
            for(int i = 0; i < bonuses.Length; ++i)
            {
                bonuses[i] = 0;
            }
        }

        /// <summary>
        /// Adds each item stat into the slot of the matching type: health 0, melee 1, ranged 2,
        /// speed 3, fortune 4.
        /// </summary>
        public void AddItemBonus(CollectableItem item)
        {
           bonuses[0] += item.HealthPoints;
           bonuses[1] += item.Damage;
           bonuses[2] += item.BulletDamage;
           bonuses[3] += item.MoveSpeed;
           bonuses[4] += item.Fortune;
        }
    }

    /// <summary>
    /// Per unit, upgrades holds one list per stat with one entry per rank gained, and the stat's
    /// total is the sum of its list.
    /// </summary>
    public class UnitUpgradeRecord
    {
        public int CurrentRank { get; private set; }
        private List<int>[] upgrades = new List<int>[(int)UpgradeType.Count];
        /// <summary>
        /// Extra per-stat amounts from debug tools; they are counted only while the debug setting
        /// is on, and they are never saved.
        /// </summary>
        private int[] debugUpgrades = new int[(int)UpgradeType.Count];
        public UnitUpgradeRecord()
        {
            for (int i = 0; i < this.upgrades.GetLength(0); ++i)
                this.upgrades[i] = new List<int>();
        }

        /// <summary>
        /// Reads the text SaveToString writes: rank, then the health list, then the attack list,
        /// then the fortune list, each CurrentRank long. For "2 3 1 2 2 1 3": rank 2, health [3,1],
        /// melee or ranged [2,2], fortune [1,3]. Every value is clamped to 1..3, so 5 becomes 3 and
        /// 0 becomes 1. The length check only needs the token count after the rank to be a multiple
        /// of three.
        /// </summary>
        public static UnitUpgradeRecord Parse(string s, bool isMelee, int saverVersion)
        {
            UnitUpgradeRecord record = new UnitUpgradeRecord();

            var ss = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            record.CurrentRank = Convert.ToInt32(ss[0]);

            if ((ss.Length - 1) % 3 != 0) //3 types per unit
            {
                throw new InvalidOperationException(string.Format("UnitUpgradeRecord.Parse length mismatch, got {0} for version {1}, s: {2}", ss.Length, saverVersion, s));
            }

            Func<string, int> convertAndClamp = value => Mathf.Clamp(Convert.ToInt32(value), 1, 3);
            record.upgrades[0] = ss.Skip(1).Take(record.CurrentRank).Select(item => convertAndClamp(item)).ToList();

            // A melee unit's attack list goes to Melee, any other unit's to Ranged; the other
            // attack list and Speed stay empty.
            if (isMelee)
                record.upgrades[(int) UpgradeType.Melee] = ss.Skip(record.CurrentRank + 1).Take(record.CurrentRank).Select(item => convertAndClamp(item)).ToList();
            else
                record.upgrades[(int) UpgradeType.Ranged] = ss.Skip(record.CurrentRank + 1).Take(record.CurrentRank).Select(item => convertAndClamp(item)).ToList();

            record.upgrades[(int) UpgradeType.Fortune] = ss.Skip(record.CurrentRank*2 + 1).Take(record.CurrentRank).Select(item => convertAndClamp(item)).ToList();
            return record;
        }

        /// <summary>
        /// Reads the older layout: a rank followed by exactly one value per stat, six tokens in
        /// all. UnitUpgradeInfoConverter turns the attack, health and fortune values into per-rank
        /// entries.
        /// </summary>
        public static UnitUpgradeRecord ParseOldUpgradeSystem(string s, bool isMelee, int saverVersion)
        {
            UnitUpgradeRecord record = new UnitUpgradeRecord();

            var ss = s.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);

            record.CurrentRank = Convert.ToInt32(ss[0]);

            if (ss.Length != (int) UpgradeType.Count + 1)
            {
                throw new InvalidOperationException(string.Format("UnitUpgradeRecord.ParseOldUpgradeSystem length mismatch, expected 6 but got {0} for version {1}, s: {2}", ss.Length, saverVersion, s));
            }

            //Load upgrade values with the old system, convert to the new one and recreate the record
            int[] values = new int[(int) UpgradeType.Count];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Convert.ToInt32(ss[i + 1]);
            }

            int meleeDamage = values[1];
            int rangedDamage = values[2];
            int health = values[0];
            int quick = values[4];

            var convertedUpgradeRecord = UnitUpgradeInfoConverter.Convert(isMelee ? meleeDamage : rangedDamage, health, quick, record.CurrentRank);

            // Rows of the converted array as used here: 1 is health, 0 is the unit's attack type,
            // 2 is fortune, and there is one column per rank.
            record.upgrades[0] = Enumerable.Range(0, record.CurrentRank).Select(i => convertedUpgradeRecord[1, i]).ToList();
            record.upgrades[isMelee ? (int) UpgradeType.Melee : (int) UpgradeType.Ranged] = Enumerable.Range(0, record.CurrentRank).Select(i => convertedUpgradeRecord[0, i]).ToList();
            record.upgrades[isMelee ? (int) UpgradeType.Ranged : (int) UpgradeType.Melee] = new List<int>(0);
            record.upgrades[(int) UpgradeType.Speed] = new List<int>(0);
            record.upgrades[(int) UpgradeType.Fortune] = Enumerable.Range(0, record.CurrentRank).Select(i => convertedUpgradeRecord[2, i]).ToList();
            return record;
        }

        /// <summary>
        /// Sums the stat's per-rank entries and adds the debug amount only while debug unit stats
        /// are enabled; an empty list gives 0.
        /// </summary>
        public int GetTotalUpgrade(UpgradeType type)
        {
            int debugUpgrade = 0;
            if (Settings.Instance.LocalSave.DebugUnitStatsEnabled)
            {
                debugUpgrade = debugUpgrades[(byte) type];
            }

            return upgrades[(byte)type].Sum() + debugUpgrade;
        }

        /// <summary>
        /// level is 1-based; a level outside the list is rethrown with the level in the message.
        /// </summary>
        public int GetUpgrade(UpgradeType type, int level)
        {
            try {
                return upgrades[(byte)type][level - 1];
            } catch (ArgumentOutOfRangeException e) {
                throw new Exception(string.Format("level is {0}", level), e);
            }
        }

        public void SetUpgrade(UpgradeType type, int level, int value)
        {
            upgrades[(byte)type][level - 1] = value;
        }

        /// <summary>
        /// Returns the record to rank 0 with every list empty; debug amounts are kept.
        /// </summary>
        public void ResetUpgrade()
        {
            CurrentRank = 0;
            for(int i = 0; i < this.upgrades.GetLength(0); ++i)
            {
                upgrades[i].Clear();
            }
        }

        /// <summary>
        /// Raises the rank by one and appends each positive bonus to its stat's list; a stat whose
        /// bonus is 0 or less gets no entry for this rank.
        /// </summary>
        public void GainNextRank(BonusTotal bonusTotal)
        {
            ++CurrentRank;
            for(int i = 0; i < upgrades.GetLength(0); ++i)
            {
                var bonus = bonusTotal.GetValue((UpgradeType)i);
                if (bonus > 0)
                {
                    upgrades[i].Add(bonus);
                }
            }
        }

        /// <summary>
        /// Writes the rank and then each non-empty list in type order, separated by spaces. Rank 2
        /// with health [3,1], ranged [2,2] and fortune [1,3] gives "2 3 1 2 2 1 3", the form Parse
        /// reads.
        /// </summary>
        public string SaveToString()
        {
            string result = CurrentRank.ToString();
            foreach(var l in upgrades)
            {
                if (l.Count > 0)
                    result += " " + string.Join(" ", l.Select((elem) => elem.ToString()).ToArray());
            }
            return result;
        }

        /// <summary>
        /// A decrease is ignored once the debug amount is 0 or less; a decrease from a positive
        /// amount is applied whole.
        /// </summary>
        public void DebugChangeStat(UpgradeType upgradeType, int change)
        {
            if (debugUpgrades[(byte) upgradeType] <= 0 && change < 0)
            {
                return;
            }

            debugUpgrades[(byte) upgradeType] += change;
        }
    }

    /// <summary>
    /// Battle-side bonuses derived from the totals of one record.
    /// </summary>
    public class BonusBattle
    {
        public BonusBattle()
        {
        }

        public int Health { get; set; }
        public int MeleeDamage { get; set; }
        public int RangedDamage { get; set; }
        public int MoveSpeedVisual { get; set; }
        public int Agility { get; set; }
        public float MeleeDamageCritChance { get; set; }

        /// <summary>
        /// Fortune drives two values. A fortune total of 4 gives Agility 12 and a crit chance of
        /// 0.04.
        /// </summary>
        public void SetFromUpgradeRecord(UnitUpgradeRecord record)
        {
            Health = record.GetTotalUpgrade(UpgradeType.Health);
            MeleeDamage = record.GetTotalUpgrade(UpgradeType.Melee);
            RangedDamage = record.GetTotalUpgrade(UpgradeType.Ranged);
            MoveSpeedVisual = record.GetTotalUpgrade(UpgradeType.Speed);
            Agility = record.GetTotalUpgrade(UpgradeType.Fortune)*3;
            MeleeDamageCritChance = record.GetTotalUpgrade(UpgradeType.Fortune)*0.01f;
        }
    }

    public const int UpgradeSlotCount = 3;

    /// <summary>
    /// Returned by GetBonusBattle for any unit without an entry; every such call gets this same
    /// instance.
    /// </summary>
    private static readonly BonusBattle EmptyBonusBattle = new BonusBattle();

    /// <summary>
    /// Filled by the config pass: per-unit requirement lists whose levels run from 1 upward.
    /// </summary>
    private Dictionary<CreatureTemplate.CreatureType, List<UnitUpgradeRequirement>> requirements;
    /// <summary>
    /// Filled on save-game load; after OnLoad, every human unit has an entry.
    /// </summary>
    private Dictionary<CreatureTemplate.CreatureType, UpgradeInfo> infos;

    private static UnitUpgradeManager instance = new UnitUpgradeManager();
    public static UnitUpgradeManager Instance { get { return instance; } }

    /// <summary>
    /// Returns true for every type.
    /// </summary>
    public static bool UpgradeTypeBiggerIsBetter(UpgradeType type)
    {
        return true;
    }

    /// <summary>
    /// Sprite name per stat. Alias names resolve through their shared values, and Count, or any
    /// value without a case, throws.
    /// </summary>
    public static string GetUpgradeIconSpriteName(UpgradeType upgradeType)
    {
        switch (upgradeType)
        {
            case UpgradeType.Health:
            // A car part's durability shows the health icon, as the bus's durability does (UnitParamPanel).
            case UpgradeType.Durability:
                return "icon_health";
            case UpgradeType.Melee:
                return "icon_melee";
            case UpgradeType.Ranged:
                return "icon_ranged";
            case UpgradeType.Speed:
                return "icon_speed";
            case UpgradeType.Fortune:
                return "icon_fortune";
            default:
                throw new ArgumentException(upgradeType.ToString());
        }
    }

    /// <summary>
    /// Slot 0 is health, slot 1 is the attack stat (Melee when the creature has no weapon,
    /// otherwise Ranged), and slot 2 is fortune; any other index throws.
    /// </summary>
    public static UpgradeType GetUpgradeTypeForSlot(int slotIndex, CreatureTemplate creature)
    {
        switch (slotIndex)
        {
            case 0:
                return UpgradeType.Health;

            case 1:
                return creature.Weapon == null ? UpgradeType.Melee : UpgradeType.Ranged;

            case 2:
                return UpgradeType.Fortune;

            default:
                throw new ArgumentException("slotIndex is " + slotIndex);
        }
    }

    /// <summary>
    /// Hooks the save-load and unit-locking handlers; each further call adds another subscription.
    /// </summary>
    public void Init()
    {
        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
        UnitsManager.Instance.UnitLockingChanged += OnUnitLockingChanged;
    }

    /// <summary>
    /// Must run before LoadItems, which adds into this dictionary.
    /// </summary>
    public override void ClearLoadedItems()
    {
        requirements = new Dictionary<CreatureTemplate.CreatureType, List<UnitUpgradeRequirement>>();
    }

    /// <summary>
    /// For each human unit, reads key "upgCost_" plus the unit id as comma-separated integers. Cost
    /// i is for level i+1, so "100,250" gives level 1 cost 100 and level 2 cost 250. A missing key
    /// or a non-integer value throws, and so does a unit id seen twice (Dictionary.Add).
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        foreach (var unitId in UnitsManager.Instance.HumanPeople.Select(t => t.UnitId))
        {
            var list = new List<UnitUpgradeRequirement>();
            requirements.Add(unitId, list);

            var entry = (string) GetValue(dict, "upgCost_" + unitId, null, true);
            if (entry == null)
            {
                throw new InvalidOperationException("Missing webconfig key upgCost_" + unitId);
            }
            var levelRequirements = ((string) entry).Split(',');

            var upgradeCosts = Array.ConvertAll(levelRequirements, int.Parse);
            for (int i = 0; i < upgradeCosts.Length; i++)
            {
                list.Add(new UnitUpgradeRequirement(i + 1, upgradeCosts[i]));
            }
        }
        return true;
    }

    /// <summary>
    /// Requires every unit to have exactly one cost per player level up to MaxPlayerLevel.
    /// </summary>
    public override void PostLoadItems()
    {
        int requiredLength = RankStorage.Instance.MaxPlayerLevel;

        foreach (var upgradeCostList in requirements.Values)
        {
            if (upgradeCostList.Count != requiredLength)
            {
                throw new InvalidOperationException("unit upgrade costs length must be equal to " + requiredLength);
            }
        }
    }

    /// <summary>
    /// Starts with an empty delegate, so raising the event needs no null check.
    /// </summary>
    public event UnitUpgradedEventHandler UnitUpgraded = delegate { };

    /// <summary>
    /// Writes only to the server saver. Keys and records come from the same dictionary, so the i-th
    /// key matches the i-th record, and records are joined by '|' because each record contains
    /// spaces.
    /// </summary>
    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        var keys = string.Join(" ", infos.Keys.Select(k => k.ToString()).ToArray());
        var records = string.Join("|", infos.Values.Select(ui => ui.UpgradeRecord.SaveToString()).ToArray());

        saverServer.SaveItem("UnitUpgradeManager.recordsKeysV2", keys);
        saverServer.SaveItem("UnitUpgradeManager.recordsValuesV2", records);
    }

    /// <summary>
    /// Must run before OnLoad, which adds into the new dictionary.
    /// </summary>
    public void CleanupBeforeOnLoad()
    {
        infos = new Dictionary<CreatureTemplate.CreatureType, UpgradeInfo>();
    }

    /// <summary>
    /// A non-empty V2 key list selects the new format. Otherwise the older keys are read with the
    /// old-format parser, and if those are empty too nothing is parsed. Then every human unit still
    /// missing gets an empty rank-0 entry.
    /// </summary>
    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        var unitIds = loaderServer.LoadItem("UnitUpgradeManager.recordsKeysV2", string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (unitIds.Length > 0) //New system save
        {
            var records = loaderServer.LoadItem("UnitUpgradeManager.recordsValuesV2", string.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            ParseSave(unitIds, records, UnitUpgradeRecord.Parse);
        }
        else //Old system save
        {
            var oldUnitIds = loaderServer.LoadItem("UnitUpgradeManager.recordsKeys", string.Empty).Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            var oldRecords = loaderServer.LoadItem("UnitUpgradeManager.recordsValues", string.Empty).Split(new char[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
            ParseSave(oldUnitIds, oldRecords, UnitUpgradeRecord.ParseOldUpgradeSystem);
        }

        foreach (var creature in UnitsManager.Instance.HumanPeople)
        {
            if (!infos.ContainsKey(creature.UnitId))
            {
                infos.Add(creature.UnitId, new UpgradeInfo(creature.UnitId));
            }
        }
    }

    /// <summary>
    /// Pairs unitIds[i] with recs[i]. Ids that fail to parse or are not human persons are skipped,
    /// and a bad record or a repeated id throws. The creature's IsMeleeUnit decides which attack
    /// list a record fills.
    /// </summary>
    private void ParseSave(string[] unitIds, string[] recs, Func<string, bool, int, UnitUpgradeRecord> parseFunc)
    {
        for (int i = 0; i < unitIds.Length; i++)
        {
            CreatureTemplate.CreatureType creatureType;
            bool parsed = CreatureTemplate.ParseUnit(unitIds[i], out creatureType, true);
            if (!parsed)
            {
                continue;
            }

            if (!UnitsManager.IsHumanPerson(creatureType))
            {
                continue;
            }

            var creature = UnitsManager.Instance.GetCreature(creatureType);
            UpgradeInfo creatureInfo = new UpgradeInfo(creatureType);
            creatureInfo.UpgradeRecord = parseFunc(recs[i], creature.IsMeleeUnit, SyncManager.Instance.LoadedSaveGameVersion);
            infos.Add(creatureType, creatureInfo);
        }
    }

    /// <summary>
    /// Bonuses are computed for every unit first; the golden re-upgrade then refreshes only the
    /// units it raises.
    /// </summary>
    private void OnSaveGameLoaded()
    {
        UpdateBonuses();
        ReUpgradeSpecialUpgradableUnit();
    }

    private void OnUnitLockingChanged()
    {
        UpgradeSpecialUpgradableUnit();
    }

    public UnitUpgradeRecord GetRecord(CreatureTemplate.CreatureType unitId)
    {
        if (!infos.ContainsKey(unitId))
        {
            return null;
        }
        return infos[unitId].UpgradeRecord;
    }

    /// <summary>
    /// True when no requirement has level CurrentRank+1; with levels 1..5 and rank 5 that holds. A
    /// unit with no record counts as maxed.
    /// </summary>
    public bool IsMaxLevelReached(CreatureTemplate.CreatureType unitId)
    {
        var rec = GetRecord(unitId);
        if (rec == null)
        {
            return true;
        }
        return requirements[unitId].All(requirement => requirement.UpgradeLevel != (rec.CurrentRank + 1));
    }

    /// <summary>
    /// First throws if the unit has no requirement at that level.
    /// </summary>
    public UnitUpgradeRequirement GetRequirement(CreatureTemplate.CreatureType unitId, int level)
    {
        return requirements[unitId].First(i => i.UpgradeLevel == level);
    }

    /// <summary>
    /// The requirement for the next rank; it throws at max rank, so check IsMaxLevelReached first.
    /// </summary>
    public UnitUpgradeRequirement GetRequirement(CreatureTemplate.CreatureType unitId)
    {
        var rec = GetRecord(unitId);
        return requirements[unitId].First(i => i.UpgradeLevel == (rec.CurrentRank + 1));
    }

    /// <summary>
    /// Returns null when there is no level CurrentRank+2, that is, when the next upgrade is the
    /// last one.
    /// </summary>
    public UnitUpgradeRequirement GetNextRequirement(CreatureTemplate.CreatureType unitId)
    {
        var rec = GetRecord(unitId);
        return requirements[unitId].FirstOrDefault(i => i.UpgradeLevel == (rec.CurrentRank + 2));
    }

    /// <summary>
    /// Raises at most one rank per call, using a debug bonus total, with no coin or item cost.
    /// </summary>
    public void DebugUpgrade(CreatureTemplate.CreatureType unitId, int targetLevel, int itemsBonus)
    {
        var rec = GetRecord(unitId);
        if (rec.CurrentRank >= targetLevel)
            return;
        BonusTotal bonusTotal  = UnitReservedItems.GetDebugBonus(unitId, itemsBonus);
        rec.GainNextRank(bonusTotal);
        UpdateBonus(infos[unitId]);
        TutorialStorage.Instance.UpdateTutorial("tutorialUnitsUpgrade", 0);
        PVPManager.Instance.NeedSendDeck = true;
    }

    /// <summary>
    /// Golden units are reset to rank 0 and then raised again to the bus level, so their per-rank
    /// entries are rebuilt from the current bonus.
    /// </summary>
    public void ReUpgradeSpecialUpgradableUnit()
    {
        foreach (var creature in UnitsManager.Instance.AvailableUnits)
        {
            if (UnitsManager.IsHumanPerson(creature.UnitId) && creature.UpgradeCategory == CreatureTemplate.CreatureUpgradeCategory.Golden)
            {
                ResetUpgradeState(creature.UnitId);
            }
        }
        UpgradeSpecialUpgradableUnit();
    }

    /// <summary>
    /// Only human units have records here; others are ignored.
    /// </summary>
    public void ResetUpgradeState(CreatureTemplate.CreatureType unitId)
    {
        if (!UnitsManager.IsHumanPerson(unitId))
            return;
        var rec = GetRecord(unitId);
        rec.ResetUpgrade();
    }

    /// <summary>
    /// Upgrade returns early for units that are not golden or are already at the target, so only
    /// the remaining golden units change.
    /// </summary>
    public void UpgradeSpecialUpgradableUnit()
    {
        foreach (var creature in UnitsManager.Instance.AvailableUnits)
        {
            if (UnitsManager.IsHumanPerson(creature.UnitId))
            {
                Upgrade(creature.UnitId, creature.UpgradeCategory, BusManager.Instance.Level);
            }
        }
    }

    /// <summary>
    /// The paid upgrade. It does no checks of its own; HasResourcesForPersonUpgrade holds the rank,
    /// bus-level, coin and item tests. First throws at max rank.
    /// </summary>
    public void Upgrade(CreatureTemplate.CreatureType unitId, UnitReservedItems reservedItems)
    {
        var rec = GetRecord(unitId);

        var requirement = requirements[unitId].First(i => i.UpgradeLevel == (rec.CurrentRank + 1));


        // The items and their bonus total are read before RemoveItems clears the reservation;
        // after that they can no longer be read from it.
        var items = reservedItems.GetItems(unitId).ToList();


        int cost = requirement.UpgradeCost;
        BonusTotal bonusTotal = reservedItems.GetReservedItemsBonusTotal(unitId);
         
        //change record
        rec.GainNextRank(bonusTotal);
        reservedItems.RemoveItems(unitId);

        //remove here
        foreach (var item in items.Where(i => i != null))
        {
            // Each reserved item, skipping empty slots, also leaves storage one at a time.
            ItemStorage.Instance.RemoveItem(item.Id, 1);
        }

        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, cost);

        UpdateBonus(infos[unitId]);
        Analytics.Instance.LogEventUnitUpgraded(unitId, rec.CurrentRank, cost);
        TutorialStorage.Instance.UpdateTutorial("tutorialUnitsUpgrade", 0);
        PVPManager.Instance.NeedSendDeck = true;
        AchievementService.Instance.Post(Achievement.FirstUpgrade, 1);

        UnitUpgradedEventArgs args = new UnitUpgradedEventArgs(unitId, rec.CurrentRank);
        UnitUpgraded(this, args);
    }

    /// <summary>
    /// Golden units only. For example, rank 2 with target 5 runs GainNextRank three times with the
    /// same bonus total, ending at rank 5. A rank at or above the target returns without raising
    /// the event.
    /// </summary>
    public void Upgrade(CreatureTemplate.CreatureType unitId, CreatureTemplate.CreatureUpgradeCategory upgradeCategory, int targetLevel)
    {
        var rec = GetRecord(unitId);
        if (rec.CurrentRank >= targetLevel) return;

        if (upgradeCategory != CreatureTemplate.CreatureUpgradeCategory.Golden) return;

        var bonusTotal = ItemStorage.Instance.UnitReservedItems.GetBonus(unitId, BonusTotal.GoldenUpgradeBonus);

        for (int i = rec.CurrentRank; i < targetLevel; ++i)
        {
            rec.GainNextRank(bonusTotal);
        }

        UpdateBonus(infos[unitId]);
        PVPManager.Instance.NeedSendDeck = true;

        UnitUpgradedEventArgs args = new UnitUpgradedEventArgs(unitId, rec.CurrentRank);
        UnitUpgraded(this, args);
    }

    private void UpdateBonuses()
    {
        foreach(var i in infos)
        {
            UpdateBonus(i.Value);
        }
    }

    private void UpdateBonus(UpgradeInfo info)
    {
        info.UpdateBonusBattle();
    }

    /// <summary>
    /// Base value plus the record's total; a unit without a record gets the base value alone.
    /// </summary>
    public int GetRankValue(CreatureTemplate creature, UpgradeType upgradeType)
    {
        int baseValue = creature.GetUpgradeableValue(upgradeType);
        var rec = GetRecord(creature.UnitId);
        int upgrade = 0;
        if (rec != null)
        {
            upgrade = rec.GetTotalUpgrade(upgradeType);
        }

        return baseValue + upgrade;
    }

    public BonusBattle GetBonusBattle(CreatureTemplate.CreatureType creatureType)
    {
        UpgradeInfo info;
        if (infos.TryGetValue(creatureType, out info))
        {
            return info.BonusBattle;
        }

        return EmptyBonusBattle;
    }

    /// <summary>
    /// NewLevel is the rank after the upgrade.
    /// </summary>
    public class UnitUpgradedEventArgs : EventArgs
    {
        public UnitUpgradedEventArgs(CreatureTemplate.CreatureType unitId, int newLevel)
        {
            UnitId = unitId;
            NewLevel = newLevel;
        }

        public CreatureTemplate.CreatureType UnitId { get; private set;  }
        public int NewLevel { get; private set; } 
    }

    public delegate void UnitUpgradedEventHandler(object sender, UnitUpgradedEventArgs e);

    /// <summary>
    /// Throws if the unit has no entry; the bonus is refreshed so the debug change shows at once.
    /// </summary>
    public void DebugChangeStat(CreatureTemplate.CreatureType unitId, UpgradeType upgradeType, int change)
    {
        var info = infos[unitId];
        info.UpgradeRecord.DebugChangeStat(upgradeType, change);

        UpdateBonus(info);
    }

    /// <summary>
    /// Each of the three slots passes if any inventory item has a nonzero value for that slot's
    /// stat, or if an item is already reserved in that slot. For a weaponless unit, slot 1 needs an
    /// item with Melee. One item can satisfy several slots.
    /// </summary>
    public bool HasItemsForLevelUp(CreatureTemplate.CreatureType unitId, ItemStorage itemStorage)
    {
        var items = itemStorage.AvailableInventory.ToList();
        var creature = UnitsManager.Instance.GetCreature(unitId);

        for (int i = 0; i < UpgradeSlotCount; ++i)
        {
            UpgradeType upgradeType = UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature);
            bool anyItem = items.Any(
                item => item.Item.GetValue(upgradeType) != 0);

            if (!anyItem && itemStorage.UnitReservedItems.GetItem(unitId, i) == null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// The tests run in this order: not at max rank, bus level at least the next level, enough
    /// coins for its cost, then items for every slot.
    /// </summary>
    public bool HasResourcesForPersonUpgrade(CreatureTemplate.CreatureType unitId)
    {
        bool maxLevelReached = IsMaxLevelReached(unitId);
        if (maxLevelReached)
            return false;

        UnitUpgradeRequirement requirement = GetRequirement(unitId);
        bool  notEnoughBuilding = BusManager.Instance.Level < requirement.UpgradeLevel;
        if (notEnoughBuilding)
            return false;

        bool notEnoughCoins = MoneyManager.Instance.Coins < requirement.UpgradeCost;
        if (notEnoughCoins)
            return false;

        bool notEnoughItems = !HasItemsForLevelUp(unitId, ItemStorage.Instance);
        if (notEnoughItems)
            return false;

        return true;
    }
}
