/*
 * Awards in-battle loot during campaign battles through two paths. Kills of right-team units may
 * spawn a pickup effect, chosen either as a timed water drop or from a weighted pool parsed from
 * the mission's reward string. Separately, each attack that leaves its target dead may credit
 * coins directly when the dealer is the configured creature type, within a capped count and a
 * percent chance. The constructor subscribes to unit events, and Dispose must be called to
 * unsubscribe them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleLoot : IDisposable
{
    public enum InBattleItemType
    {
        Fuel,
        Coins,
        Water,
        Rage,
        XmasBox
    }

    /// <summary>
    /// Weighted pool of drop types with per-type remaining counts, filled once from the mission
    /// settings in the constructor.
    /// </summary>
    private InBattleItemsPool inBattleItemsPool = new InBattleItemsPool();
    /// <summary>
    /// Single reused instance returned for every water drop; its fields are overwritten each time,
    /// so callers must read it right away.
    /// </summary>
    private InBattleItem tempWaterItem = new InBattleItem();

    /// <summary>
    /// Number of water drops given so far, used to pace water against battle time.
    /// </summary>
    private int waterDropCount;

    private LootByUnit lootByAustin = new LootByUnit();

    public BattleLoot(string inBattleRewardString)
    {
        inBattleItemsPool.Init(GameController.Settings.Mission.InBattleReward);

        lootByAustin.Init(CreatureTemplate.CreatureType.h_austin, BattleParams.Instance.AustinBattleLoot);
        Events.Instance.UnitKilled += OnUnitKilled;
        GameController.Instance.UnitRegister.UnitWasAttacked += OnUnitWasAttacked;
    }

    public MissionsStorage.ActualMissionReward ActualMissionItemsReward { get; private set; }

    public void Dispose()
    {
        Events.Instance.UnitKilled -= OnUnitKilled;
        // The null check lets Dispose run when no GameController instance exists; Events.Instance
        // is used without a check.
        if (GameController.Instance != null)
        {
            GameController.Instance.UnitRegister.UnitWasAttacked -= OnUnitWasAttacked;
        }
    }

    private void OnUnitKilled(CommonUnitBehaviour unit)
    {
        if (GameController.Settings.Mode == GameController.Mode.Campaign
            && unit.Team == UnitTeam.Right)
        {
            SpawnBattleLoot(unit);
        }
    }

    private void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        if (GameController.Settings.Mode != GameController.Mode.Campaign)
        {
            return;
        }
        // Runs on every attack in campaign mode, but loot is only considered once the attacked
        // unit is dead. Coins go straight to MoneyManager rather than into a pickup, and
        // AmountPerDrop holds the value TryMakeLoot just rolled.
        if (attacked.IsDead && lootByAustin.TryMakeLoot(dealer))
        {
            int lootAmount = lootByAustin.AmountPerDrop;

            MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, lootAmount);
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.DoLoot());
            
            var anim = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxEarnedResourceText);
            // Random.Range with ints excludes its max, so the text appears at x offsets of -8 to 7
            // and z offsets of -18 to -11 around the victim, 50 units up.
            anim.transform.position = attacked.XYZ + new Vector3(UnityEngine.Random.Range(-8, 8), 50, UnityEngine.Random.Range(-8, 0) - 10);
            anim.ResourceCount = lootAmount;
            anim.ResourceType = InBattleItemType.Coins;
        }
    }

    public void CalcActualMissionReward(MissionInfo mission)
    {
        ActualMissionItemsReward = MissionsStorage.Instance.CalcActualMissionReward(mission);
    }

    private void SpawnBattleLoot(CommonUnitBehaviour unit)
    {
        var gameController = GameController.Instance;

        if (gameController.BattleState != GameController.BattleStates.Running)
        {
            return;
        }

        InBattleItem inBattleItem = GetRandomInBattleItem(unit);
        if (inBattleItem == null)
        {
            return;
        }

        SpawnFxLoot(unit, inBattleItem.Type, inBattleItem.AmountPerDrop);
    }

    private void SpawnFxLoot(ICommonBehaviour unit, InBattleItemType itemType, int amountPerDrop)
    {
        FxLoot fxLoot = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxLoot);
        fxLoot.Init(itemType, amountPerDrop);
        fxLoot.transform.position = unit.XYZ + new Vector3(UnityEngine.Random.Range(-8, 8), 0, UnityEngine.Random.Range(-8, 8));
    }

    private InBattleItem GetRandomInBattleItem(CommonUnitBehaviour unit)
    {
        // Range(0, 100) yields 0 to 99, so loot is considered on 25 of 100 kills; the rest return
        // null.
        if (UnityEngine.Random.Range(0, 100) >= 25)
        {
            return null;
        }

        var mission = GameController.Settings.Mission;
        int time = (int)GameController.Instance.BattleDuration;

        // Water is paced by elapsed seconds over WaterDropInterval. With an interval of 30, the
        // first drop can happen at once, the second needs 30 s and the third 60 s. Missed
        // intervals catch up: at 100 s with one drop given, 100/30 = 3 allows drops until the
        // count reaches 4. Units outside the clickable zone never drop water and fall through to
        // the pool.
        if (unit.InClickableZone && (time / mission.WaterDropInterval >= waterDropCount))
        {
            waterDropCount++;

            tempWaterItem.Type = InBattleItemType.Water;
            tempWaterItem.AmountPerDrop = mission.WaterPerDrop;
            return tempWaterItem;
        }

        // Pool selection may itself return null when every entry is exhausted.
        return inBattleItemsPool.GetItem();
    }

    public class InBattleItem
    {
        public InBattleItemType Type { get; set; }
        /// <summary>
        /// Decremented by GetItem on each pick; entries at zero are no longer chosen.
        /// </summary>
        public int RemainingDropCount { get; set; }
        public int AmountPerDrop { get; set; }
        public int ChanceWeight { get; set; }
    }

    public class InBattleItemsPool
    {
        private List<InBattleItem> pool = new List<InBattleItem>();

        /// <summary>
        /// Parses entries separated by ';', each holding four space-separated fields: type,
        /// remaining drop count, amount per drop and chance weight, e.g. 'coins 5 10 3;stamina 2 1
        /// 1'. Type names are case-insensitive and stamina maps to Fuel. Entries with another name,
        /// the wrong field count or a non-integer field are logged and skipped. Rage and XmasBox
        /// cannot be produced here.
        /// </summary>
        public void Init(string inBattleRewardString)
        {
            pool.Clear();
            string[] rewards = inBattleRewardString.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var reward in rewards)
            {
                var data = reward.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (data.Length != 4)
                {
                    Debug.LogWarning("in battle reward parsing failed: " + reward);
                    continue;
                }

                InBattleItem item = new InBattleItem();
                if (data[0].Equals("stamina", System.StringComparison.OrdinalIgnoreCase))
                {
                    item.Type = InBattleItemType.Fuel;
                }
                else if (data[0].Equals("coins", System.StringComparison.OrdinalIgnoreCase))
                {
                    item.Type = InBattleItemType.Coins;
                }
                else if (data[0].Equals("water", System.StringComparison.OrdinalIgnoreCase))
                {
                    item.Type = InBattleItemType.Water;
                }
                else
                {
                    Debug.LogWarning("in battle reward, unknown item: " + data[0]);
                    continue;
                }

                int remainDropCount;
                if (!int.TryParse(data[1], out remainDropCount))
                {
                    Debug.LogWarning("in battle reward parsing failed: " + reward);
                    continue;
                }

                int amountPerDrop;
                if (!int.TryParse(data[2], out amountPerDrop))
                {
                    Debug.LogWarning("in battle reward parsing failed: " + reward);
                    continue;
                }

                int chanceWeight;
                if (!int.TryParse(data[3], out chanceWeight))
                {
                    Debug.LogWarning("in battle reward parsing failed: " + reward);
                    continue;
                }

                item.RemainingDropCount = remainDropCount;
                item.AmountPerDrop = amountPerDrop;
                item.ChanceWeight = chanceWeight;

                pool.Add(item);
            }
        }
        
        public void Clear()
        {
            pool.Clear();
        }

        public InBattleItem GetItem()
        {
            // Only entries with drops left take part. The lazy query is enumerated twice, and
            // nothing changes between the two passes, so both see the same items.
            var items = pool.Where(i => i.RemainingDropCount > 0);

            int sumWeight = 0;
            foreach (var weightInfo in items)
            {
                sumWeight += weightInfo.ChanceWeight;
            }

            // Weighted pick: with coins weighted 3 and stamina weighted 1 the sum is 4, so a rand
            // of 0 to 2 selects coins and 3 selects stamina.
            int rand = UnityEngine.Random.Range(0, sumWeight);
            int currentSumWeight = 0;
            foreach (var i in items)
            {
                currentSumWeight += i.ChanceWeight;
                if (rand < currentSumWeight)
                {
                    --i.RemainingDropCount;
                    return i;
                }
            }

            // Reached when no entry has drops left or all remaining weights are zero, because
            // Range(0, 0) returns 0 and 0 < 0 never holds.
            return null;
        }
    }

    private class LootByUnit
    {
        private int minAmountPerDrop;
        private int maxAmountPerDrop;
        
        private CreatureTemplate.CreatureType CreatureType { get; set; }
        private int SpawnedLootCount { get; set; }
        public int AmountPerDrop { get; private set; }
        private int MaxLootCount { get; set; }
        private int LootDropChance { get; set; }

        public void Init(CreatureTemplate.CreatureType creatureType, string config)
        {
            CreatureType = creatureType;

            // Config is four integers: max loot count, min and max amount per drop, and drop
            // chance in percent. For example, '3 5 10 20' allows up to three drops of 5 to 10
            // coins, with a 20% chance on each kill.
            var nums = config.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (nums.Length != 4)
            {
                FailInit("Invalid tokens count: " + nums.Length + " expected " + 4);
                return;
            }
            int maxLootCount = 0;
            if (!int.TryParse(nums[0], out maxLootCount))
            {
                FailInit("Failed to parse maxLootCount");
                return;
            }
            int minAmountPerDrop = 0;
            if (!int.TryParse(nums[1], out minAmountPerDrop))
            {
                FailInit("Failed to parse minAmountPerDrop");
                return;
            }
            int maxAmountPerDrop = 0;
            if (!int.TryParse(nums[2], out maxAmountPerDrop))
            {
                FailInit("Failed to parse maxAmountPerDrop");
                return;
            }
            int lootDropChance = 0;
            if (!int.TryParse(nums[3], out lootDropChance))
            {
                FailInit("Failed to parse lootDropChance");
                return;
            }

            SpawnedLootCount = 0;
            this.minAmountPerDrop = minAmountPerDrop;
            this.maxAmountPerDrop = maxAmountPerDrop;
            AmountPerDrop = 0;
            MaxLootCount = maxLootCount;
            LootDropChance = lootDropChance;
        }

        private void FailInit(string reason)
        {
            // Zeroing MaxLootCount makes every later TryMakeLoot call fail, so a bad config turns
            // this loot off.
            minAmountPerDrop = 0;
            maxAmountPerDrop = 0;
            SpawnedLootCount = 0;
            AmountPerDrop = 0;
            MaxLootCount = 0;
            LootDropChance = 0;
            Debug.LogWarning(string.Format(
                "Failed to parse LootByUnit from config. CreatureType: {0}, reason: {1}",
                CreatureType, reason));
        }

        public bool TryMakeLoot(ICommonBehaviour dealer)
        {
            // Conditions short-circuit left to right, so the random roll only happens for the
            // matching creature type while under the cap.
            if (dealer == null || dealer.CreatureType != CreatureType ||
                SpawnedLootCount >= MaxLootCount ||
                UnityEngine.Random.Range(0, 100) >= LootDropChance)
            {
                return false;
            }

            // The int overload excludes its max, so adding one makes maxAmountPerDrop reachable.
            AmountPerDrop = UnityEngine.Random.Range(minAmountPerDrop, maxAmountPerDrop + 1);
            SpawnedLootCount++;
            return true;
        }
    }
}
