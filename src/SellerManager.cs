/*
 * Runs a daily trader with a fixed number of reward slots the player can buy from, and tracks
 * trades in both directions. Repeat trades are repriced by configured percent steps. Init builds
 * the reward pool, and LoadItems then reads config values. GenerateSellSlots fills the slots from
 * the pool and resets every counter. It runs again whenever the stored day differs from the
 * network-based date. Count and money limits come from the current rank limit. All state goes
 * through the server saver, and loading regenerates when the saved version, day or slot count no
 * longer fits. Events report new slots, trade changes and the "new" flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

using SaveGame;

public class SellerManager : CommonReader, ISaveable
{
    public const int StaminaCost = 20;

    #region Singleton
    /// <summary>
    /// Created eagerly through the private constructor. Init must run before LoadItems,
    /// ClearLoadedItems or SlotsToGenerate, because they all use possibleRewards.
    /// </summary>
    private static SellerManager instance = new SellerManager();

    public static SellerManager Instance
    {
        get { return instance; }
    }
    #endregion

    /// <summary>
    /// The events start with empty handlers, so they can be raised without a null check.
    /// </summary>
    public event Action ItemsChanged = () => { };
    public event Action<bool> IsNewStateChanged = (_) => { };
    public event Action TradesChanged = () => { };

    #region Properities

    /// <summary>
    /// Кол-во звезд до мини-миссии
    /// </summary>
    public int StarsToUnlock { get; private set; }

    /// <summary>
    /// Reward pool that fills the slots; its Count also fixes how many slots exist.
    /// </summary>
    private PossibleRewards possibleRewards;

    /// <summary>
    /// Percent change applied per earlier trade of the same slot or item; 0 keeps prices flat.
    /// </summary>
    private int buyPercentStep = 0;
    private int sellPercentStep = 0;
    private int packCoinsCost = 0;
    public int PackCoinsCost { get { return packCoinsCost; } }

    public int SlotsToGenerate
    {
        get { return possibleRewards.Count; }
    }

    /// <summary>
    /// Per-slot counts of sales to the player, indexed by slot id and sized to SlotsToGenerate.
    /// </summary>
    private int[] sellCounts;
    private int moneySpent = 0;
    private int moneyGained = 0;
    /// <summary>
    /// Purchases from the player keyed by item name; the sum of the values is checked against the
    /// rank's count limit.
    /// </summary>
    private SortedDictionary<string, int> buyCounts;

    private QuestReward[] sellSlots;

    public int MoneyLeft
    {
        get
        {
            var rankLimit = SellerLimits.Instance.GetCurrentRankLimit();
            // For example, CoinsForBuy 1000, spent 700 and gained 200 give 500; a negative result
            // is clamped to 0.
            var money = rankLimit.CoinsForBuy - moneySpent + moneyGained;
            money = money < 0 ? 0 : money;
            return money;
        }
    }

    /// <summary>
    /// Date of the last generation, compared against the network-based date to detect a new day.
    /// </summary>
    private DateTime today;

    public bool IsNew { get; private set; }

    public bool DidAppearOnQuestsPanel { get; set; }

    public bool IsSellerUnlocked
    {
        get
        {
            return MissionsStorage.Instance.GetTotalEarnedStars() >= StarsToUnlock;
        }
    }

    public IEnumerable<InventoryItem> ItemsForSellToSeller
    {
        get
        {
            var items = ItemStorage.Instance.AvailableInventory;
            return items;
        }
    }

    public IDictionary<CarPartId, int> CarPartsForSellToSeller
    {
        get
        {
            var parts = CarPartsManager.Instance.GetStackFreeParts();
            return parts;
        }
    }

    public bool HaveTargetsForPlayerSell
    {
        get
        {
            return ItemsForSellToSeller.Count() > 0 || CarPartsForSellToSeller.Count > 0;
        }
    }

    public bool AllTargetsToPlayerSellLockedByLimit
    {
        get
        {
            // One item still affordable is enough to return false; the base BuyPrice is checked,
            // not the discounted GetBuyPrice.
            if (ItemsForSellToSeller.Any(item => !IsBuyLimitReachedForPrice(item.Item.BuyPrice)))
            {
                return false;
            }
            // Parts are looked up lazily, only if no inventory item passed.
            var partsInfo =
                CarPartsForSellToSeller.
                Select(part => CarPartsManager.Instance.GetCarPartInfo(part.Key, true));

            if (partsInfo.Any(part => !IsBuyLimitReachedForPrice(part.BuyPrice)))
            {
                return false;
            }
            // This is also true when there is nothing to sell, which is why PlayerCanSellSomething
            // checks HaveTargetsForPlayerSell first.
            return true;
        }
    }


    public bool PlayerCanSellSomething
    {
        get
        {
            if (!IsSellerUnlocked)
            {
                return false;
            }

            if (!HaveTargetsForPlayerSell)
            {
                return false;
            }
            return !AllTargetsToPlayerSellLockedByLimit;
        }
    }

    public TimeSpan TimeRemainingUntilItemsRefresh
    {
        get
        {
            // This local shadows the field. The result is the time to the next midnight, so 22:30
            // gives 1:30.
            var today = ConfigAndDateLoader.Instance.NTPBasedDate;
            var tommorow = today.Date.AddDays(1);
            return tommorow - today;
        }
    }
    #endregion

    public bool PlayerCanBuyCurrencyFromSeller(InGameCurrencies currency)
    {
        if (currency == InGameCurrencies.None)
        {
            return false;
        }

        if (!IsSellerUnlocked)
        {
            return false;
        }

        // Slots are paired with their index so the per-slot sell limit can be checked. A slot
        // qualifies only if it is present, holds a nonzero amount of the currency and is under its
        // limit.
        if (sellSlots.Select((reward, index) => new { reward, index }).Any(x => x.reward != null && x.reward.Currencies[currency] != 0 && !IsSellsLimitReached(x.index)))
        {
            return true;
        }

        return false;
    }

    private SellerManager() : base("seller_")
    {
    }

    public void Init()
    {
        possibleRewards = new PossibleRewards("seller_drop");
        possibleRewards.Init(PossibleRewards.LoadMode.SimpleList);
        possibleRewards.Generator = new PossibleRewards.StashRewardGenerator();

        var resolver = new PossibleRewards.SimpleResolver();
        resolver.ExcludeItems = true;
        possibleRewards.Resolver = resolver;
    }

    public override void ClearLoadedItems()
    {
        possibleRewards.ClearLoadedItems();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        possibleRewards.LoadItems(dict);
        // A missing key defaults to int.MaxValue, which keeps the seller locked; the other
        // settings default to 0.
        StarsToUnlock = Convert.ToInt32(GetPrefixedValue(dict, "starsToUnlock", int.MaxValue, true));
        buyPercentStep = Convert.ToInt32(GetPrefixedValue(dict, "buyPercentStep", 0, true));
        sellPercentStep = Convert.ToInt32(GetPrefixedValue(dict, "sellPercentStep", 0, true));
        packCoinsCost = Convert.ToInt32(GetPrefixedValue(dict, "militaryKit", 0, true));
        return true;
    }

    #region load-save Members

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem("Seller.Today", today.ToBinary());
        // Deleted slots are saved as nulls so that indexes still line up with sellCounts on load.
        saverServer.SaveItem("Seller.SellSlotsV2",
            JArray.FromObject(sellSlots.Select(i => i != null ? QuestRewardSaveToString.SaveToString(i) : null).ToArray()));
        saverServer.SaveItem("Seller.IsNew", IsNew);
        saverServer.SaveItem("Seller.DidAppearOnQuestsPanel", DidAppearOnQuestsPanel);
        saverServer.SaveItem("Seller.SellCounts", JArray.FromObject(sellCounts));
        saverServer.SaveItem("Seller.BuyCounts", JObject.FromObject(buyCounts));
        saverServer.SaveItem("Seller.MoneySpent", moneySpent);
        saverServer.SaveItem("Seller.MoneyGained", moneyGained);
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        IsNew = loaderServer.LoadItem("Seller.IsNew", true);
        // A seller that is no longer new is always treated as already shown on the quests panel.
        DidAppearOnQuestsPanel = !IsNew || loaderServer.LoadItem("Seller.DidAppearOnQuestsPanel", false);

        var reallyToday = ConfigAndDateLoader.Instance.NTPBasedDate;
        // Saves older than version 12000 discard their trade state and regenerate.
        if (SyncManager.Instance.LoadedSaveGameVersion < 12000)
        {
            GenerateSellSlots(reallyToday);
            return;
        }

        today = loaderServer.LoadItem("Seller.Today", DateTime.MinValue);
        // A different day regenerates the slots, which also resets all counts and money.
        if (today != reallyToday.Date)
        {
            GenerateSellSlots(reallyToday);
            return;
        }

        var sellSlotsArray = loaderServer.LoadItem("Seller.SellSlotsV2", new JArray());
        if (sellSlotsArray.Count != SlotsToGenerate) // level item count changed
        {
            GenerateSellSlots(reallyToday);
            return;
        }

        // Null tokens restore deleted slots as null.
        sellSlots = sellSlotsArray.Select(token => token.Type == JTokenType.Null ? null : QuestReward.Parse((string)token, null)).ToArray();

        var sellCountsArray = loaderServer.LoadItem("Seller.SellCounts", new JArray());
        // A count array of the wrong size resets the counts to zero but keeps the loaded slots.
        if (sellCountsArray.Count == SlotsToGenerate)
        {
            sellCounts = sellCountsArray.ToObject<int[]>();
        }
        else
        {
            sellCounts = new int[SlotsToGenerate];
        }

        var buyCountsObject = loaderServer.LoadItem("Seller.BuyCounts", new JObject());
        // A missing entry loads as an empty object, giving an empty dictionary.
        buyCounts = buyCountsObject.ToObject<SortedDictionary<string, int>>();


        moneySpent = loaderServer.LoadItem("Seller.MoneySpent", 0);
        moneyGained = loaderServer.LoadItem("Seller.MoneyGained", 0);
    }

    #endregion

    /// <summary>
    /// There is no bounds check; an out-of-range id throws, and a deleted slot returns null.
    /// </summary>
    public QuestReward GetSellSlotInfo(int id)
    {
        return sellSlots[id];
    }

    /// <summary>
    /// Resetting moneySpent and moneyGained restores the full coin budget from the rank limit.
    /// </summary>
    void ClearTradesAndSellSlots()
    {
        sellCounts = new int[SlotsToGenerate];
        buyCounts = new SortedDictionary<string, int>();
        sellSlots = new QuestReward[SlotsToGenerate];
        moneySpent = 0;
        moneyGained = 0;
    }

    /// <summary>
    /// Deleting an already empty slot throws. After deletion the slot is skipped by HasRewardToSell
    /// and PlayerCanBuyCurrencyFromSeller.
    /// </summary>
    public void DeleteSellSlot(int slotId)
    {
        if (sellSlots[slotId] == null)
        {
            throw new InvalidOperationException(string.Format("sell slot {0} is null", slotId));
        }

        sellSlots[slotId] = null;
    }

    /// <summary>
    /// Throws unless the config is loaded. Steps run in order: set the day, clear all state,
    /// generate and resolve SlotsToGenerate rewards, copy them in, mark the seller as new and raise
    /// ItemsChanged. The resolved list must hold at least SlotsToGenerate entries.
    /// </summary>
    public void GenerateSellSlots(DateTime ntpBasedDate)
    {
        if (!ConfigAndDateLoader.Instance.IsConfigLoaded)
        {
            throw new Exception("SellerManager.GenerateSellSlots: config is not loaded");
        }

        today = ntpBasedDate.Date;
        ClearTradesAndSellSlots();
        var rewardList = possibleRewards.GenerateList(SlotsToGenerate, DropManager.RandomSeed.Common);
        var resolvedList = possibleRewards.Resolve(rewardList, DropManager.RandomSeed.Common);
        for (int i = 0; i < SlotsToGenerate; i++)
        {
            sellSlots[i] = resolvedList[i];
        }

        SetIsNewState(true);

        ItemsChanged();
    }

    /// <summary>
    /// Returns true only when a new day caused regeneration.
    /// </summary>
    public bool CheckDateForGenerateSlots(DateTime ntpBasedDate)
    {
        if (today != ntpBasedDate.Date)
        {
            GenerateSellSlots(ntpBasedDate);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The event is raised only on an actual change.
    /// </summary>
    public void SetIsNewState(bool state)
    {
        if (IsNew == state)
        {
            return;
        }

        IsNew = state;
        IsNewStateChanged(state);
    }

    /// <summary>
    /// Three checks run in order: a count limit of 0 or less blocks everything; next, total
    /// purchases across all item names are checked against the limit; last, the price is checked
    /// against the remaining budget. With a limit of 5 and 3 purchases, only the money check can
    /// still block.
    /// </summary>
    public bool IsBuyLimitReachedForPrice(int price)
    {
        var rankLimit = SellerLimits.Instance.GetCurrentRankLimit();
        var countLimit = rankLimit.CountItemsForBuy;
        if (countLimit <= 0)
        {
            return true;
        }

        var buyCount = buyCounts.Sum(c => c.Value);
        if (buyCount >= countLimit)
        {
            return true;
        }

        if (MoneyLeft < price)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A limit of 0 or less blocks every slot; otherwise each slot is compared with its own count.
    /// </summary>
    public bool IsSellsLimitReached(int slotId)
    {
        var rankLimit = SellerLimits.Instance.GetCurrentRankLimit();
        var countLimit = rankLimit.CountItemsForSell;
        if (countLimit <= 0)
        {
            return true;
        }

        return sellCounts[slotId] >= countLimit;
    }

    public void AddSellCount(int slotId)
    {
        sellCounts[slotId]++;
        TradesChanged();
    }

    /// <summary>
    /// Passing false lets a caller change money without notifying listeners, for example before a
    /// call that raises the event itself.
    /// </summary>
    public void GiveMoneyToSeller(int gained, bool raiseTradesChanged = true)
    {
        moneyGained += gained;
        if (raiseTradesChanged)
        {
            TradesChanged();
        }
    }

    /// <summary>
    /// TryGetValue leaves count at 0 for a new name, so a first purchase stores 1.
    /// </summary>
    public void AddSellerPurchase(string itemName, int price)
    {
        int count;
        buyCounts.TryGetValue(itemName, out count);
        buyCounts[itemName] = count + 1;
        moneySpent += price;
        TradesChanged();
    }

    /// <summary>
    /// The markup compounds and rounds up at each step. A price of 100 with a 10 percent step and
    /// two earlier sales goes to 110, then 121.
    /// </summary>
    public int GetSellPrice(int slotId, int currentPrice)
    {
        var count = sellCounts[slotId];
        var price = currentPrice;
        for (int i = 1; i <= count; i++)
        {
            price += Mathf.CeilToInt(price * (float)sellPercentStep / 100f);
        }

        return price;
    }

    /// <summary>
    /// The discount compounds, and each reduction rounds up. A price of 100 with a 10 percent step
    /// and two earlier purchases goes to 90, then 81; a 100 percent step drops it to 0.
    /// </summary>
    public int GetBuyPrice(string itemName, int currentPrice)
    {
        int count;
        buyCounts.TryGetValue(itemName, out count);
        var price = currentPrice;
        for (int i = 1; i <= count; i++)
        {
            price -= Mathf.CeilToInt(price * (float)buyPercentStep / 100f);
        }
        return price;
    }

    /// <summary>
    /// Limited or deleted slots are skipped. A null predicate is ignored, and the whole-reward test
    /// runs before the per-item test.
    /// </summary>
    public bool HasRewardToSell(Predicate<CollectableItem> isItemNeeded, Predicate<QuestReward> isRewardSuitable)
    {
        for (var id = 0; id < sellSlots.Length; id++)
        {
            if (IsSellsLimitReached(id))
            {
                continue;
            }

            var slot = sellSlots[id];

            if (slot == null)
            {
                continue;
            }

            if (isRewardSuitable != null && isRewardSuitable(slot))
            {
                return true;
            }

            if (isItemNeeded != null && slot.ItemsList.Any(c => isItemNeeded(c)))
            {
                return true;
            }
        }

        return false;
    }
}
