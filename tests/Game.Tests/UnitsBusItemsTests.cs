using System;
using System.Collections.Generic;
using System.Linq;
using Billing;
using UnityEngine;
using Xunit;
using Unit = CreatureTemplate.CreatureType;

// Jobs 8, 9, 10, 11, 20, 27: units, upgrades, the bus, items, the trader, run by the player's taps.
public class UnitsBusItemsTests
{
    /// Starts to the map; a first start also empties the default purse, so prices show in the balance.
    static void Start(string dir)
    {
        TestGame.StartToMap(dir);
        if (SaveGame.SaveGameService.Instance.IsFirstLaunch) MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, Coins);
    }

    /// The player leaves the game (it saves on pause), then the engine quits.
    static void SaveAndQuit()
    {
        EngineLoop.Pause(true);
        GameHost.Stop();
    }

    static string Names<T>(IEnumerable<T> values) { return string.Join(" ", values.Select(v => v.ToString()).ToArray()); }

    static int Coins { get { return MoneyManager.Instance.Coins; } }

    static void GiveCoins(int amount) { MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, amount); }

    static CollectableItem Item(string id) { return ItemStorage.Instance.GetAbstractItem(id); }

    /// The unit card's upgrade section (UnitUpgradeContent's bottom section for an upgradable unit) and its button.
    const string Upgradable = "sectionSelectorBottomParts/upgradable";
    const string UpgradeButton = "CardMenu(Clone)/currentContent/" + Upgradable + "/buttonUpgrade";

    /// The team menu's battle deck button of that unit.
    static GameObject DeckButton(Unit unit)
    {
        return UnityEngine.Object.FindObjectsOfType<UnitButton>()
            .Single(b => b.UnitId == unit && b.GetComponentInParent<TeamMenuPanelDefenders>() != null).transform.Find("button").gameObject;
    }

    static int InInventory(string id)
    {
        return ItemStorage.Instance.InventoryWithReservedItems.Where(i => i.Item.Id == id).Sum(i => i.Count);
    }

    // Job 8: a locked unit is hired for its price, joins the battle deck (its button there opens its card), and stays
    // hired after a restart.
    [Fact]
    public void HiredUnitIsPaidJoinsTheDeckAndIsSaved()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(HireFirstRun);
        TestGame.Fresh(HireSecondRun);
    }

    static void HireFirstRun()
    {
        Start(TestGame.SharedSaveDir);
        Assert.True(UnitsManager.Instance.GetUnitUnlockInfo(Unit.h_farmer).IsLocked);
        GiveCoins(70);
        TestGame.CloseTheOfferedBattle();

        // The team menu's collection shows the farmer; its card's hire button buys him for 50 coins.
        Assert.True(GameHost.Tap("bottomButtonsPanel/teamButton"));
        Assert.True(GameHost.Tap("teamMenuPanelCollection/gridButtons/prefabUnitButton(Clone)/button"));
        Assert.Contains("menus: CardMenu", GameHost.Screen());
        // A locked unit's card shows the hire button, not the upgrade section (its slots and upgrade button).
        Assert.DoesNotContain("currentContent/" + Upgradable, GameHost.Screen());
        Assert.False(GameHost.Tap(UpgradeButton));
        Assert.True(GameHost.Tap("CardMenu(Clone)/currentContent/buttonHire"));

        Assert.Equal(20, Coins);
        Assert.Contains("coinsBar \"20\" \"-50\"", GameHost.Screen()); // the coins bar shows the amount taken
        Assert.Equal(UnitsManager.UnitUnlockState.Unlocked, UnitsManager.Instance.GetUnitUnlockInfo(Unit.h_farmer).State);
        Assert.Equal("h_naked h_farmer", Names(UnitsManager.Instance.UnitsSelectedForBattle));
        Assert.DoesNotContain("currentContent/buttonHire", GameHost.Screen());
        // The deck's second unit's button, by the name the screen lists it by, opens the farmer's card.
        Assert.True(GameHost.Tap("CardMenu(Clone)/buttonClose"));
        const string second = "teamMenuPanelDefenders/groupButtons/prefabUnitButton(Clone)[2]/button";
        Assert.Contains(second, GameHost.Screen());
        Assert.True(GameHost.Tap(second));
        Assert.Equal(Unit.h_farmer, UnityEngine.Object.FindObjectOfType<CardMenu>().UnitId);
        SaveAndQuit();
    }

    static void HireSecondRun()
    {
        Start(TestGame.SharedSaveDir);
        Assert.Equal(20, Coins);
        Assert.False(UnitsManager.Instance.GetUnitUnlockInfo(Unit.h_farmer).IsLocked);
        Assert.Contains(Unit.h_farmer, UnitsManager.Instance.UnitsSelectedForBattle);
        GameHost.Stop();
    }

    // Jobs 9 and 27: mission 1's first win (the tutorial, by taps) gives its reward items (the config's rewardItems:
    // one for each of h_naked's slots) and its coins; the team menu counts the items; after the barrel's upgrade in
    // the same session, on the unit's card each empty slot's button lists them in PutItemMenu, a tap puts one in, and
    // the upgrade button takes the price (mission 1's coins) and the items and adds the items' stats.
    [Fact]
    public void UnitUpgradeWithItemsEarnedByPlayTakesCostAndRaisesStats() => TestGame.Fresh(UnitUpgrade);

    static void UnitUpgrade()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var naked = UnitsManager.Instance.GetCreature(Unit.h_naked);
        string[] slotItems = { "item_bread", "item_tablets", "item_brush" };   // health, melee, fortune
        TestGame.RunUntil(() => GameHost.OpenMenus().Any(m => m is EnterTheBattleMenu), 600, "the first battle to be offered");
        Assert.True(GameHost.Tap("buttonOK"));
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        BattleTests.FollowTutorialAndHire();
        TestGame.RunUntil(() => GameHost.Find("VictoryMenu(Clone)/buttonOk") != null, 3600, "the victory menu's OK");
        TestGame.RunUntil(() => GameHost.Screen().Contains("itemsRow/textItems \"3\""), 300, "the reward's items");
        Assert.True(GameHost.Tap("VictoryMenu(Clone)/buttonOk"));
        TestGame.RunUntil(() => MapController.Instance != null && slotItems.All(id => InInventory(id) == 1), 900, "the map to give the mission's items");
        TestGame.CloseTheOffer();
        RankStorage.Instance.AddXP(40);   // rank 2 (as missions 2 and 3 give): the barrel and the rank's 50 coins
        TestGame.RunUntil(() => GameHost.Tap("RankGainedMenu(Clone)/buttonOk"), 300, "the rank menu's button");
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null && GameHost.Tap("bottomButtonsPanel/teamButton"), 600, "the team button");
        Assert.Contains("TeamMenu(Clone)/itemsCountText \"3\"", GameHost.Screen());

        // The barrel's upgrade (50 coins) comes first; the card the unit's button opens next still offers its own.
        Assert.True(GameHost.Tap(DeckButton(Unit.item_barrel)));
        Assert.True(GameHost.Tap(UpgradeButton));
        TestGame.RunUntil(() => BattleItemUpgradeManager.Instance.GetCurrentLevel(Unit.item_barrel) == 1, 300, "the barrel's upgrade");
        Assert.True(GameHost.Tap("CardMenu(Clone)/currentContent/closeButton"));

        // The battle deck's unit opens its card; each empty slot's button lists the items, a tap puts one in.
        Assert.True(GameHost.Tap(DeckButton(Unit.h_naked)));
        Assert.Contains("menus: CardMenu", GameHost.Screen());
        for (int slot = 0; slot < 3; slot++)
        {
            Assert.True(GameHost.Tap("CardMenu(Clone)/currentContent/" + Upgradable + "/upgradeSlotsHolder/itemsGroup/upgradeItemSlotPrefab(Clone)/sectionSelectorButtons/buttonEmpty"));
            Assert.IsType<PutItemMenu>(MenuManager.Instance.CurrentMenu);
            Assert.True(GameHost.Tap("itemPanelsParent/prefab(Clone)/button"));
        }
        Assert.Equal(3, ItemStorage.Instance.UnitReservedItems.GetItemsCount(Unit.h_naked));
        Assert.Equal(30, Coins);
        Assert.True(GameHost.Tap(UpgradeButton));
        TestGame.RunUntil(() => UnitUpgradeManager.Instance.GetRecord(Unit.h_naked).CurrentRank == 1, 300, "the upgrade");

        Assert.Equal(0, Coins);
        Assert.Equal(naked.GetUpgradeableValue(UnitUpgradeManager.UpgradeType.Health) + 1,
            UnitUpgradeManager.Instance.GetRankValue(naked, UnitUpgradeManager.UpgradeType.Health));
        var bonus = UnitUpgradeManager.Instance.GetBonusBattle(Unit.h_naked);
        Assert.Equal(new[] { 1, 1, 3 }, new[] { bonus.Health, bonus.MeleeDamage, bonus.Agility });
        Assert.All(slotItems, id => Assert.Equal(0, InInventory(id)));
        GameHost.Stop();
    }

    // Job 10: at rank 2 the barrel joins the battle deck; its card (the deck's barrel button) shows its parameters,
    // and the upgrade button (OnUpgradeItemButtonClicked, then the animation's completion) takes the cost and moves
    // them to the next level. The item may not pass the bus level: the button then gives way to the bus's note.
    [Fact]
    public void BattleItemUpgradeTakesCostAndRaisesItsParameters() => TestGame.Fresh(BattleItemUpgrade);

    static void BattleItemUpgrade()
    {
        Start(TestGame.NewSaveDir());
        var items = BattleItemUpgradeManager.Instance;
        TestGame.CloseTheOfferedBattle();
        Assert.True(UnitsManager.Instance.GetUnitUnlockInfo(Unit.item_barrel).IsLocked);   // rank 2 item
        RankStorage.Instance.AddXP(100);
        TestGame.RunUntil(() => GameHost.Find("RankGainedMenu(Clone)/buttonOk") != null, 300, "the rank menu's button");
        Assert.True(GameHost.Tap("RankGainedMenu(Clone)/buttonOk"));   // the rank's 50 coins
        GiveCoins(30);

        Assert.True(GameHost.Tap("bottomButtonsPanel/teamButton"));
        Assert.True(GameHost.Tap(DeckButton(Unit.item_barrel)));
        var screen = GameHost.Screen();
        Assert.Contains("menus: CardMenu", screen);
        Assert.Contains("currentContent/characteristicPanelsGroup/characteristicPanelPrefab(Clone)[1]/currentValue \"100\"", screen);   // HitPoints
        Assert.True(GameHost.Tap(UpgradeButton));
        TestGame.RunUntil(() => items.GetCurrentLevel(Unit.item_barrel) == 1, 300, "the upgrade");

        Assert.Equal(30, Coins);
        Assert.Equal(150f, items.GetParameterValue(Unit.item_barrel, BattleItemUpgradeManager.UpgradeType.HitPoints));
        TestGame.RunUntil(() => GameHost.Screen().Contains("currentContent/lvlText \"1\""), 60, "the card's new level");
        screen = GameHost.Screen();
        Assert.Contains("currentContent/characteristicPanelsGroup/characteristicPanelPrefab(Clone)[1]/currentValue \"150\"", screen);
        // Item level 1 at bus level 1: the next upgrade waits for the bus even with the coins.
        GiveCoins(500);
        Assert.True(items.NeedNewBusLevelToUpgrade(Unit.item_barrel));
        Assert.False(items.HasResourcesForBattleItemUpgrade(Unit.item_barrel));
        Assert.DoesNotContain("currentContent/" + Upgradable, GameHost.Screen());
        Assert.Contains("currentContent/sectionSelectorBottomParts/needBusLevel/textNeedBusLevel", GameHost.Screen());
        GameHost.Stop();
    }

    // Job 11: from the map, the bottom panel's bus button opens BusUpgradeMenu; its upgrade button takes the
    // price, raises durability and damage and opens the step slot; a tap on the empty slot opens PutItemMenu,
    // a tap on the owned part puts it on the bus; both stay after a restart.
    [Fact]
    public void BusUpgradeAndAPartPutOnTheBusByTapsAreSaved()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(BusFirstRun);
        TestGame.Fresh(BusSecondRun);
    }

    static void BusFirstRun()
    {
        Start(TestGame.SharedSaveDir);
        var bus = BusManager.Instance;
        int partsDurability = bus.GetFeatureValue(BusManager.Feature.Durability, BusManager.FeatureSource.PlacedParts);
        GiveCoins(300);
        RankStorage.Instance.AddXP(100);
        CarPartsManager.Instance.AddOwnedPart(CarPartId.Step1);
        TestGame.CloseTheOfferedBattle();

        Assert.True(GameHost.Tap("bottomButtonsPanel/busUpgradeButton"));
        Assert.IsType<BusUpgradeMenu>(MenuManager.Instance.CurrentMenu);
        Assert.False(bus.GetSlot("Step1").IsUnlocked);
        Assert.True(GameHost.Tap("BusUpgradeMenu(Clone)/buttonUpgrade"));
        Assert.Equal(2, bus.Level);
        Assert.Equal(100, Coins);
        Assert.Equal(20, bus.GetFeatureValue(BusManager.Feature.Damage, BusManager.FeatureSource.BusLevel));
        Assert.Equal(200 + partsDurability, bus.GetFeatureValue(BusManager.Feature.Durability));

        // The step slot shows now, empty: its button lists the owned part, a tap on it puts it on the bus.
        Assert.True(GameHost.Tap("sectionSelectorButtons/buttonEmpty"));
        Assert.IsType<PutItemMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Contains("\"Door step\"", GameHost.Screen());
        Assert.True(GameHost.Tap("itemPanelsParent/prefab(Clone)/button"));
        Assert.IsType<BusUpgradeMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Equal(CarPartId.Step1, CarPartsManager.Instance.GetPartInPosition(bus.CurrentBus, 10).Id);
        Assert.Equal(210 + partsDurability, bus.GetFeatureValue(BusManager.Feature.Durability));
        Assert.Contains("sectionSelectorButtons/buttonWithItem", GameHost.Screen());
        // The paint slot's button lists the bus's paint by its name.
        Assert.True(GameHost.Tap("slotBtnNoEmptyState(Clone)[1]/sectionSelectorButtons/buttonWithItem"));
        Assert.Contains("itemNameText \"Yellow\"", GameHost.Screen());
        SaveAndQuit();
    }

    static void BusSecondRun()
    {
        Start(TestGame.SharedSaveDir);
        Assert.Equal(2, BusManager.Instance.Level);
        Assert.Equal(CarPartId.Step1, CarPartsManager.Instance.GetPartInPosition(BusManager.Instance.CurrentBus, 10).Id);
        GameHost.Stop();
    }

    // Job 27: items are added and removed; the trader's craft slot button opens PutItemMenu with the free
    // items, and a tap on one puts it in the slot. The inventory stays after a restart.
    // The trader opens through the call its quest button makes (QuestsPanel: Present<TraderMenu>(Init(false))).
    [Fact]
    public void ItemsAddRemoveAndPutIntoSlotsAreSaved()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(ItemsFirstRun);
        TestGame.Fresh(ItemsSecondRun);
    }

    static void ItemsFirstRun()
    {
        Start(TestGame.SharedSaveDir);
        var storage = ItemStorage.Instance;
        storage.AddItem("item_bread", 2);
        storage.AddItem("item_tablets");
        Assert.Equal(3, storage.AvailableItemsCount);
        storage.RemoveItem("item_tablets");
        Assert.Equal(0, InInventory("item_tablets"));

        TestGame.CloseTheOfferedBattle();
        for (int mission = 1; !SellerManager.Instance.IsSellerUnlocked; mission++) MissionsStorage.Instance.AddMissionWin(mission, 3, 60);
        MenuManager.Instance.Present<TraderMenu>(m => m.Init(false));
        GameHost.Run(15);
        Assert.True(GameHost.Tap("sectionSelectorButtons/buttonEmpty"));
        Assert.IsType<PutItemMenu>(MenuManager.Instance.CurrentMenu);
        var screen = GameHost.Screen();
        Assert.Contains("itemNameText \"Bread\"", screen);
        Assert.Contains("itemsCount \"x 2\"", screen);
        Assert.DoesNotContain("Tablets", screen);
        Assert.True(GameHost.Tap("itemPanelsParent/prefab(Clone)/button"));
        Assert.IsType<TraderMenu>(MenuManager.Instance.CurrentMenu);
        GameHost.Run(10);   // the item's flight to the slot
        Assert.Contains("slotsGroup/prefabItemSlot(Clone)[3]/sectionSelectorButtons/buttonWithItem", GameHost.Screen());

        // The next slot's list holds the one bread left free (a single item shows no count).
        Assert.True(GameHost.Tap("sectionSelectorButtons/buttonEmpty"));
        screen = GameHost.Screen();
        Assert.Contains("itemNameText \"Bread\"", screen);
        Assert.DoesNotContain("itemsCount \"x 2\"", screen);
        SaveAndQuit();
    }

    static void ItemsSecondRun()
    {
        Start(TestGame.SharedSaveDir);
        Assert.Equal(2, InInventory("item_bread"));
        Assert.Equal(0, InInventory("item_tablets"));
        GameHost.Stop();
    }

    // Job 20: the trader's sell button opens the sell menu, whose sell button sells one bread a tap for the
    // trader's price, which drops with each sale of the same item, until the day's limit closes the menu;
    // the craft panel's slots and craft button make three items into a rarer one for the craft cost.
    // The trader opens through the call its quest button makes (QuestsPanel: Present<TraderMenu>(Init(false))).
    [Fact]
    public void TraderBuysWithinItsLimitsAndCraftingTakesItsCost() => TestGame.Fresh(TraderAndCrafting);

    static void TraderAndCrafting()
    {
        Start(TestGame.NewSaveDir());
        var seller = SellerManager.Instance;
        TestGame.CloseTheOfferedBattle();
        ItemStorage.Instance.AddItem("item_bread", 4);
        for (int mission = 1; !seller.IsSellerUnlocked; mission++) MissionsStorage.Instance.AddMissionWin(mission, 3, 60);
        MenuManager.Instance.Present<TraderMenu>(m => m.Init(false));
        GameHost.Run(15);

        Assert.True(GameHost.Tap("sellButton"));
        Assert.IsType<SellMenu>(MenuManager.Instance.CurrentMenu);
        var screen = GameHost.Screen();
        Assert.Contains("buttonSell \"+10\"", screen);   // buyPrice 10
        Assert.Contains("itemsCount \"x 4\"", screen);
        Assert.Contains("textCoins \"100\"", screen);    // the trader's money
        Assert.True(GameHost.Tap("buttonSell"));
        Assert.Contains("buttonSell \"+9\"", GameHost.Screen()); // 10% less per repeat
        Assert.True(GameHost.Tap("buttonSell"));
        Assert.True(GameHost.Tap("buttonSell"));
        // 3 a day at rank 1: the third sale closes the sell menu, back to the trader.
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu is TraderMenu, 60, "the sell menu to close");
        Assert.Equal(27, Coins);
        Assert.Equal(1, InInventory("item_bread"));
        Assert.Equal(100 - 27, seller.MoneyLeft);

        // The craft panel: each empty slot's button opens the item list, whose panel puts that item in the
        // slot; the craft button takes the cost (30) and the three items and gives a rarer one.
        ItemStorage.Instance.AddItem("item_stew");
        ItemStorage.Instance.AddItem("item_radio");
        GiveCoins(3);
        for (int slot = 0; slot < 3; slot++)
        {
            Assert.True(GameHost.Tap("sectionSelectorButtons/buttonEmpty"));
            Assert.IsType<PutItemMenu>(MenuManager.Instance.CurrentMenu);
            Assert.True(GameHost.Tap("itemPanelsParent/prefab(Clone)/button"));
        }
        Assert.Contains("craftCost/text \"30\"", GameHost.Screen());
        Assert.True(GameHost.Tap("buttonCraft"));
        TestGame.RunUntil(() => InInventory("item_fizzy") == 1, 300, "the craft");

        Assert.Equal(0, Coins);
        Assert.All(new[] { "item_bread", "item_stew", "item_radio" }, id => Assert.Equal(0, InInventory(id)));
        Assert.Equal(1, InInventory("item_fizzy"));   // the only rare health item
        GameHost.Stop();
    }
}
