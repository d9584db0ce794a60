/*
 * Keeps the per-item upgrade config read from a web config, and each battle item's upgrade level
 * as saved on the server. LoadItems fills the config for every human item from an "upgCost_<id>"
 * cost list and an "itemUpg_<id>" group of parameter lists. It writes into the dictionary that
 * ClearLoadedItems creates. PostLoadItems then checks every list length against the bus max level.
 * Levels come from the server save, and any human item missing from it starts at 0. Cost, stat and
 * level queries all index the config lists by the current level. Upgrade, IncrementLvl and
 * ResetStats change a level and raise BattleItemUpgraded with the new value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class BattleItemUpgradeManager: CommonReader, SaveGame.ISaveable
{
    public enum UpgradeType: byte
    {
        HitPoints,
        Healing,
        SpawnSpeed,
        Damage,
        Explosive,
        FireDamage,
        Duration,
        LifeTime,
        FireDuration,
        // Parsed by name from the config, so the order carries no meaning.
        Health,
        TickHeal,
        ManaGenValue,
        Shots,
        ExplosionDamageIn,
        ExplosionDamageOut,
        ExplosionRadius,
        TickDamageOut,
        FreezeDuration,
        Item_FreezeGrenade_Time,
        medkit_hpLimit,
        TurretDamage,
        TurretAmmo,
        TurretHealth,
        GeneratorWaterInterval,
        GeneratorAttackDamage,
    }


    /// <summary>
    /// Costs[i] is the price to go from level i to level i+1. Each parameter list holds one value
    /// per level from 0 to the max level.
    /// </summary>
    class WebConfigEntry
    {
        public List<int> Costs { get; private set; }
        public Dictionary<UpgradeType, List<float>> Parameters { get; private set; }

        public WebConfigEntry (List<int> costs, Dictionary<UpgradeType, List<float>> parameters)
        {
            this.Costs = costs;
            this.Parameters = parameters;
        }
    }

    /// <summary>
    /// Starts as an empty delegate, so raising it with no subscribers does not throw.
    /// </summary>
    public event UnitUpgradeManager.UnitUpgradedEventHandler BattleItemUpgraded = delegate { };

    Dictionary<CreatureTemplate.CreatureType, WebConfigEntry> webconfig;

    Dictionary<CreatureTemplate.CreatureType, int> levels;

    private static BattleItemUpgradeManager instance = new BattleItemUpgradeManager();
    public static BattleItemUpgradeManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Only SpawnSpeed counts as better when lower. Every other type counts as better when higher.
    /// </summary>
    public static bool UpgradeTypeBiggerIsBetter(BattleItemUpgradeManager.UpgradeType upgradeType)
    {
        switch (upgradeType)
        {
            case UpgradeType.SpawnSpeed:
                return false;
                
        }

        return true;
    }

    #region Temp Manager methods

    public override void ClearLoadedItems()
    {
        // Creates the dictionary that LoadItems adds to, so this must run before LoadItems.
        this.webconfig = new Dictionary<CreatureTemplate.CreatureType, WebConfigEntry>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        var humenItems = UnitsManager.Instance.HumanItems;

        foreach (var itemId in humenItems.Select(t => t.UnitId))
        {
            var costsConfig = (string)this.GetValue(dict, "upgCost_" + itemId, null, true);
            if (costsConfig == null)
            {
                throw new InvalidOperationException("Missing webconfig key upgCost_" + itemId);
            }
            // Example: "100,250,500" becomes [100, 250, 500]. Any entry that is not an integer
            // makes int.Parse throw and stops the whole load.
            var splitted = costsConfig.Split(',');
            var costs = splitted.Select(int.Parse).ToList();

            var parameters = new Dictionary<UpgradeType, List<float>>();
            var params_ = GetValues(dict, "itemUpg_" + itemId, true);
            if (params_ == null)
            {
                throw new InvalidOperationException("Missing webconfig key itemUpg_" + itemId);
            }
            foreach (var param in params_)
            {
                UpgradeType type;
                // A parameter name that is not an UpgradeType is logged and skipped instead of
                // failing the load.
                try
                {
                    type = (UpgradeType)Enum.Parse(typeof(UpgradeType), param.Key);
                }
                catch (Exception)
                {
                    UnityEngine.Debug.LogWarning("Failed to parse BattleItemUpgradeManager.UpgradeType: " + param.Key);
                    continue;
                }
                // Floats are parsed with the invariant culture, so "1.5" means one and a half on
                // every device locale.
                parameters.Add(type, ((string)param.Value).Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList());
            }
            
            // An item whose parameter names were all skipped or absent makes the load fail.
            if (parameters.Count == 0)
            {
                throw new InvalidOperationException("parameters.Count == 0");
            }

            // Add throws if an item id shows up twice among the human items.
            webconfig.Add(itemId, new WebConfigEntry(costs, parameters));
        }



        return true;
    }

    public override void PostLoadItems()
    {
        // Check Costs Lengths
        var maxLevel = BusManager.Instance.MaxLevel;
        foreach (var item in this.webconfig)
        {
            var entry = item.Value;
            if (entry.Costs.Count != maxLevel)
            {
                throw new InvalidOperationException(string.Format("item upgrade costs length must be equal to {0}, unit {1}", maxLevel, item.Key));
            }
            foreach (var param in entry.Parameters.Values)
            {
                // One value per level from 0 to maxLevel gives maxLevel+1 values. Costs need only
                // maxLevel entries, because no upgrade starts from the max level.
                if (param.Count != maxLevel + 1)
                {
                    throw new InvalidOperationException(string.Format("item upgrade parameters length must be equal {0}, unit {1}", maxLevel + 1, item.Key));
                }
            }
        }
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Levels are written only to the server saver. The local saver is not used.
        saverServer.SaveItem("BattleItemUpgradeManager.levels", JObject.FromObject(this.levels));        
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        this.levels = new Dictionary<CreatureTemplate.CreatureType, int>();
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // A missing save item loads as an empty object and becomes an empty dictionary, which the
        // loop below then fills.
        var o = loaderServer.LoadItem("BattleItemUpgradeManager.levels", new JObject());
        this.levels = o.ToObject<Dictionary<CreatureTemplate.CreatureType, int>>();
        
        var humenItems = UnitsManager.Instance.HumanItems;
        foreach (var itemId in humenItems.Select(t => t.UnitId))
        {
            if (!this.levels.ContainsKey(itemId))
            {
                // Every human item gets a level, so GetCurrentLevel does not throw for any of them
                // after a load.
                this.levels.Add(itemId, 0);
            }
        }
    }


    public int GetCurrentLevel(CreatureTemplate.CreatureType itemId)
    {
        // Throws KeyNotFoundException for an id that has no saved or default level.
        return this.levels[itemId];
    }

    #endregion

    public bool HasResourcesForBattleItemUpgrade(CreatureTemplate.CreatureType itemId)
    {
      // The checks run in this order: max level, then bus level, then coins. GetUpgradeCost throws
      // at max level, so it is reached only below the max.
      var maxLevel = this.IsMaxLevelReached(itemId);
      if (maxLevel)
      {
        return false;
      }

      var notEnoughLevelToUpgrade = this.NeedNewBusLevelToUpgrade(itemId);
      if (notEnoughLevelToUpgrade)
      {
        return false;
      }

      var notEnoughCoinsToUpgrage = MoneyManager.Instance.Coins < this.GetUpgradeCost(itemId);
      if (notEnoughCoinsToUpgrage)
      {
        return false;
      }

      return true;
    }

    public bool IsMaxLevelReached(CreatureTemplate.CreatureType itemId)
    {
        return this.GetCurrentLevel(itemId) >= BusManager.Instance.MaxLevel;
    }

    public int GetUpgradeCost(CreatureTemplate.CreatureType itemId)
    {
        if (this.IsMaxLevelReached(itemId))
        {
            // Stops Costs from being indexed at the max level, where the list has no entry.
            throw new InvalidOperationException("max level reached");
        }
        var current = this.GetCurrentLevel(itemId);
        // Example: with a max level of 3, costs [100, 200, 400] and current level 1, the cost is
        // 200.
        var cost = this.webconfig[itemId].Costs[current];
        return cost;
    }

    public bool NeedNewBusLevelToUpgrade(CreatureTemplate.CreatureType itemId)
    {
        var currentBattleItemLevel = this.GetCurrentLevel(itemId);
        // True when the item is below the max but not below the bus level. Example: bus level 2
        // and item level 2 gives true. Item level 1 gives false, so an item may upgrade only up to
        // the bus level.
        return currentBattleItemLevel < BusManager.Instance.MaxLevel && currentBattleItemLevel >= BusManager.Instance.Level;
    }

    public void Upgrade(CreatureTemplate.CreatureType itemId)
    {
        // The cost is read before the level changes, so analytics gets the price actually paid. At
        // the max level this throws before any coins are removed.
        var cost = this.GetUpgradeCost(itemId);
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, cost);
        this.IncrementLvl(itemId);

        // Logs the level after the increment.
        Analytics.Instance.LogEventUnitUpgraded(itemId, this.GetCurrentLevel(itemId), cost);
    }

    public void IncrementLvl(CreatureTemplate.CreatureType itemId)
    {
        this.levels[itemId] += 1;
        var e = new UnitUpgradeManager.UnitUpgradedEventArgs(itemId, this.levels[itemId]);
        this.BattleItemUpgraded(this, e);
    }
    public void ResetStats(CreatureTemplate.CreatureType itemId)
    {
        // Sets the level straight back to 0 and raises the same event with level 0.
        this.levels[itemId] = 0;
        var e = new UnitUpgradeManager.UnitUpgradedEventArgs(itemId, this.levels[itemId]);
        this.BattleItemUpgraded(this, e);
    }
    
    public float GetParameterValue(CreatureTemplate.CreatureType itemId, BattleItemUpgradeManager.UpgradeType type)
    {
        var cnt = this.GetCurrentLevel(itemId);
        return this.GetParameterValue(itemId, type, cnt);
    }

    public float GetNextParameterValue(CreatureTemplate.CreatureType itemId, BattleItemUpgradeManager.UpgradeType type)
    {
        if (this.IsMaxLevelReached(itemId))
        {
          // At the max level there is no next value, so the current one is returned.
          return this.GetParameterValue(itemId, type);
        }

        // Level + 1 is at most maxLevel here, which PostLoadItems guarantees is a valid index.
        return this.GetParameterValue(itemId, type, this.GetCurrentLevel(itemId) + 1);
    }

    public float GetParameterValue(CreatureTemplate.CreatureType itemId, BattleItemUpgradeManager.UpgradeType type, int itemLevel)
    {
        var entry = this.webconfig[itemId];
        if (!entry.Parameters.ContainsKey(type))
        {
            UnityEngine.Debug.LogWarning(itemId + " " + type);
        }
        var result = entry.Parameters[type][itemLevel];
        return result;
    }
}
