/*
 * Loads bus stats per level from config into a shared store keyed by level number. LoadItems reads
 * blocks named BusUpgrade_1, BusUpgrade_2 and so on until one is missing, and PostLoadItems then
 * checks that the number of levels matches the player's max level.
 */
using System;
using System.Collections.Generic;

public class BusCharacteristicsStorage : CommonReader
{
    private SortedList<int, BusCharacteristics> levels;

    public BusCharacteristicsStorage() : base(string.Empty)
    {
        levels = new SortedList<int, BusCharacteristics>();
    }

    private static BusCharacteristicsStorage instance = new BusCharacteristicsStorage();

    public static BusCharacteristicsStorage Instance
    {
        get { return instance; }
    }

    public BusCharacteristics GetCharacteristics(int level)
    {
        // Levels start at 1; any level that was not loaded throws.
        if (levels.ContainsKey(level))
            return levels[level];
        throw new Exception("Not found bus characteristics for level: " + level);
    }

    public override void ClearLoadedItems()
    {
        levels.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        int level = 1;
        while (true)
        {
            // The third argument is true only for level 1. The first missing block ends the loop,
            // so a gap in numbering drops every level after it.
            Dictionary<string, object> busUpgradeParams = GetValues(dict, "BusUpgrade_" + level, level == 1);
            if (busUpgradeParams == null)
            {
                break;
            }

            // The durability, damage and upgradeCost keys must all be present; a missing one makes
            // the dictionary indexer throw.
            int durability = Convert.ToInt32(busUpgradeParams["durability"]);
            int damage = Convert.ToInt32(busUpgradeParams["damage"]);
            int upgradeCost = Convert.ToInt32(busUpgradeParams["upgradeCost"]);
            string[] unlockedSlots = null;

            string unlockedSlotsStr = null;
            if (busUpgradeParams.ContainsKey("SlotAdded"))
                unlockedSlotsStr = busUpgradeParams["SlotAdded"].ToString();

            if (!string.IsNullOrEmpty(unlockedSlotsStr))
                unlockedSlots = unlockedSlotsStr.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            var busCharacteristics = new BusCharacteristics(durability, damage, upgradeCost, unlockedSlots);
            levels.Add(level, busCharacteristics);

            level++;
        }

        return true;
    }

    public override void PostLoadItems()
    {
        int maxBusLevel = RankStorage.Instance.MaxPlayerLevel;
        // With max player level 20, exactly levels 1 to 20 must have been read.
        if (levels.Count != maxBusLevel)
        {
            throw new InvalidOperationException("BusUpgrade levels length must be equal to " + maxBusLevel);
        }
    }
}
