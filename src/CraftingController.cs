/*
 * Turns three non-legendary items into one crafted item. It removes the inputs from storage and
 * charges coins by rarity. It then uses the crafting seed to pick one input's type and one input's
 * primary stat, and returns the stored item that has the next type and that stat, wrapped as a
 * reward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CraftingController
{
    public const int InputItemsCount = 3;

    private ItemStorage itemStorage;
    private int commonItemCost;
    private int rareItemCost;

    public CraftingController(ItemStorage itemStorage)
    {
        this.itemStorage = itemStorage;
        // Both costs are copied once here, so this controller keeps the values it read at
        // construction.
        commonItemCost = WebConfigParams.Instance.CraftCostCommonItem;
        rareItemCost = WebConfigParams.Instance.CraftCostRareItem;
    }

    public QuestReward Craft(List<CollectableItem> items)
    {
        if (items.Count != InputItemsCount)
        {
            throw new Exception("items.Count: " + items.Count);
        }

        if (items.Any(i => i.Type == ItemType.LegendaryItem))
        {
            throw new Exception("found legendary item");
        }

        foreach (var item in items)
        {
            // One unit of each input is removed, so passing the same item twice removes two units
            // of it.
            itemStorage.RemoveItem(item.Id, 1);
        }

        QuestReward craftCost = GetCraftCost(items);

        MoneyManager.Instance.RemoveCurrency(craftCost.CurrencyType, craftCost.CurrencyAmount);

        // get 1 more item type than in the input
        var itemTypes = items.Select(i => i.Type).ToList();
        var stats = items.Select(i => i.GetPrimaryStat()).ToList();
        ItemType temporaryItemType = DropManager.Instance.GenerateBySeed(
            InputItemsCount,
            i => itemTypes[i],
            i => 1, // count
            DropManager.RandomSeed.Craft
        );
        // Adds one to the picked enum value, which gives the ItemType whose value is one higher
        // than the chosen input type.
        ItemType finalItemType = temporaryItemType + 1;
        UnitUpgradeManager.UpgradeType finalStat = DropManager.Instance.GenerateBySeed(
            InputItemsCount,
            i => stats[i],
            i => 1, // count
            DropManager.RandomSeed.Craft
        );
        // First throws InvalidOperationException if storage holds no item with that type and
        // primary stat.
        var craftedItem = itemStorage.AllItems.First(i => {
            return i.Type == finalItemType && i.GetPrimaryStat() == finalStat;
        });

        Analytics.Instance.LogEventCraft(craftedItem, craftCost.CurrencyAmount);

        var reward = new QuestReward();
        reward.Items = new Dictionary<CollectableItem, int>
        {
            { craftedItem, 1 }
        };
        return reward;
    }

    public QuestReward GetCraftCost(IEnumerable<CollectableItem> items)
    {
        int commonItems = items.Count(i => i.Type == ItemType.CommonItem);
        int rareItems = items.Count(i => i.Type == ItemType.RareItem);
        // Example: with costs of 10 and 25, two common inputs and one rare input cost 2*10 + 1*25
        // = 45 coins.
        int totalCost = commonItems * commonItemCost + rareItems * rareItemCost;
        var costCurrencies = new QuestReward();
        costCurrencies.Currencies[InGameCurrencies.Coins] = totalCost;
        return costCurrencies;
    }
}
