// Jobs 12-15, 21, 23-25: the shop, real-money purchases, time boxes, roulette, discounts, currencies,
// player rank and sets, each run from the game's start; jobs 12, 13, 14, 15, 21, 23 and 25 by the player's taps, the
// others through the calls the menus' handlers make.
using System;
using System.Collections.Generic;
using System.Linq;
using Billing;
using Xunit;

public class ShopEconomyTests
{
    static int Coins => MoneyManager.Instance.Coins;

    /// The player leaves the game (it saves on pause), then it quits.
    static void LeaveAndStop()
    {
        UnityEngine.EngineLoop.Pause(true);
        GameHost.Stop();
    }

    /// A first start: the offered first battle closed, the first mission won (as a battle won
    /// records it), then the player leaves; the next start's map opens the tiles around it.
    static void WinTheFirstMission_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.CloseTheOfferedBattle();
        MissionsStorage.Instance.AddMissionWin(MissionsStorage.Instance.FirstMission.Id, 3, 100);
        LeaveAndStop();
    }

    /// Once the map has shown the won mission (its reward given), with the stamina spent, a tap on
    /// a tile next to it opens StaminaMenu; its military case link opens the shop.
    static void OpenTheShopFromTheStaminaMenu()
    {
        TestGame.RunUntil(() => MissionsStorage.Instance.MissionIdToGiveReward == 0, 300, "the map to show the won mission");
        StaminaManager.Instance.Remove(StaminaManager.Instance.Stamina);
        Assert.True(GameHost.Tap("Cell 2 1"));
        Assert.IsType<StaminaMenu>(MenuManager.Instance.CurrentMenu);
        Assert.True(GameHost.Tap("LinksMenuPanel_MilitaryCasePack/button"));
        Assert.IsType<AssistantPackShopMenu>(MenuManager.Instance.CurrentMenu);
    }

    // Job 12: the shop (StaminaMenu's military case link) is AssistantPackShopMenu; a case panel's open
    // button, with an unopened box pack, opens AssistantPackOpenMenu, which uses the pack up and gives its content in chests;
    // the chest tapped, a tap closes the menu; the result is saved. (No card of this shop sells box packs for
    // coins: its cards are real-money ones, so the pack is given here as earned elsewhere.)
    [Fact]
    public void OpeningABoxPackInTheShopGivesItsContent()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(WinTheFirstMission_);
        TestGame.Fresh(OpenBox_);
        TestGame.Fresh(BoxOpenedReloads_);
    }

    static void OpenBox_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Shop.Instance.AddUnopenedPack(Shop.Box.Shop_Box1, 1);
        TestGame.CloseTheOffer();
        // The map gives the won mission's reward (coins 30); it flies to the coins bar, which then shows the balance.
        TestGame.RunUntil(() => GameHost.Screen().Contains("menuManager/coinsBar \"30\""), 300, "the coins bar to show the reward");
        Assert.Equal(30, Coins);
        OpenTheShopFromTheStaminaMenu();
        int coins = Coins;
        Assert.Contains("leftCasePanelInstance/prefab(Clone)/textPacksCount \"1\"", GameHost.Screen());
        Assert.True(GameHost.Tap("leftCasePanelInstance/prefab(Clone)/buttonOpen"));
        Assert.IsType<AssistantPackOpenMenu>(MenuManager.Instance.CurrentMenu);
        // The case falls and opens (its animation's end event), then the chests come: one pack used, its content given.
        TestGame.RunUntil(() => GameHost.Find("chestPrefab(Clone)") != null, 120, "the chests");
        Assert.Equal(0, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.Shop_Box1));
        Assert.Equal(coins + 20, Coins); // shopReward_shop_box1_1: coins 20

        Assert.True(GameHost.Tap("chestPrefab(Clone)"));
        Assert.True(GameHost.Tap("AssistantPackOpenMenu(Clone)/FullscreenCloseButton"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu is AssistantPackShopMenu, 120, "the open menu to close");
        Assert.Equal(coins + 20, Coins);
        LeaveAndStop();
    }

    static void BoxOpenedReloads_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(30 + 20, Coins); // the first mission's reward and the box's
        Assert.Equal(0, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.Shop_Box1));
        GameHost.Stop();
    }

    // Job 13: in the shop (StaminaMenu's military case link), a card's real-money button
    // (ButtonBuyRealCurrency) asks StoreService for the payment; the store stand-in can't take payments, so the player is told
    // (the phone's dialog, over the game until its OK is tapped) and nothing is given.
    [Fact]
    public void ARealMoneyPurchaseIsAnsweredUnpaidAndGivesNothing()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(WinTheFirstMission_);
        TestGame.Fresh(RealMoney_);
    }

    static void RealMoney_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var received = new List<ProductId>();
        StoreService.Instance.PurchaseReceived += received.Add;
        TestGame.CloseTheOffer();
        OpenTheShopFromTheStaminaMenu();
        int coinsBefore = Coins;
        Assert.True(GameHost.Tap("hugeBtnBuyRealCurrency/buttonBuy"));
        GameHost.Run(60);
        Assert.Contains("dialog: \"Payments are not available.\"\n  dialog/positive \"OK\"", GameHost.Screen());
        Assert.False(GameHost.Tap("buttonClose"));
        Assert.True(GameHost.Tap("dialog/positive"));
        Assert.DoesNotContain("dialog:", GameHost.Screen());
        Assert.Empty(received);
        Assert.Equal(coinsBefore, Coins);
        Assert.Equal(0, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.LegBox));
        Assert.Equal(0, StoreService.Instance.BoughtIAPCount);
        Assert.IsType<AssistantPackShopMenu>(MenuManager.Instance.CurrentMenu);
        GameHost.Stop();
    }

    // Job 14: the stars of a won mission (param_TimeBoxesUnlockStars) put the time boxes' button on the map's
    // right quests panel; a tap opens TimeBoxesMenu, whose first show starts the tutorial box and shows its time
    // left; when its time is up the box's claim button gives its reward and starts the regular boxes, and the
    // clocks (the box currency) buy shop boxes. A box found on an opened tile is claimed by the tile reward
    // menu's OK button (MapViewer: Present<TileRewardMenu>(Init(cell))).
    [Fact]
    public void ATimeBoxOpensWhenItsTimeIsUpAndGivesItsReward() => TestGame.Fresh(TimeBox_);

    static void TimeBox_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        var boxes = TimeBoxes.Instance;
        Assert.False(boxes.IsTutorialDone);
        Assert.DoesNotContain("timeBoxesQuestButtonPrefab", GameHost.Screen());
        MissionsStorage.Instance.AddMissionWin(MissionsStorage.Instance.FirstMission.Id, 3, 100);
        GameHost.Run(30);
        Assert.True(GameHost.Tap("timeBoxesQuestButtonPrefab(Clone)/button"));
        var screen = GameHost.Screen();
        Assert.Contains("menus: TimeBoxesMenu", screen);
        Assert.Contains("textsTimeLeft0 \"00:00:3", screen); // timeBox1_tut lasts 0.01 h (36 s)
        Assert.DoesNotContain("buttonsClaim", screen);

        // A 40 s frame passes its time: the claim button shows.
        UnityEngine.EngineLoop.Frame(40f);
        GameHost.Run(1);
        Assert.True(boxes.CanClaim);
        // Clocks: the legendary box costs 99, then the common ones 98.
        MoneyManager.Instance.AddCurrency(TimeBoxes.BoxCompleteCurrency, 99 + 98 + 5);
        int coins = Coins;
        Assert.True(GameHost.Tap("TimeBoxesMenu(Clone)/buttonsClaim0"));
        Assert.Equal(coins + 10, Coins); // timeBoxReward1_tut_1 (rank 1)
        Assert.True(boxes.IsTutorialDone);
        Assert.False(boxes.CanClaim);
        Assert.Equal(1, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.LegBox));
        Assert.Equal(1, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.Shop_Box1));
        Assert.Equal(5, MoneyManager.Instance.CurrencyAmount(TimeBoxes.BoxCompleteCurrency));
        // The regular boxes open: 1 h and 4 h.
        screen = GameHost.Screen();
        Assert.Contains("textsTimeLeft0 \"00:59:", screen);
        Assert.Contains("textsTimeLeft1 \"03:59:", screen);
        Assert.True(GameHost.Tap("TimeBoxesMenu(Clone)/buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 60, "the menu to close");

        // Set 1's reward tile, opened: its menu shows the reward, OK gives it once.
        var cell = TilesStorage.Instance.CellCollection.MainTiles.Single(c => c.CellReward != null);
        TilesStorage.Instance.CellCollection.MakeCellCompleted(cell);
        Assert.Equal(Cell.Color.Green, cell.CellColor);
        Assert.Equal(Cell.Reward.Waiting, cell.RewardStatus);
        MenuManager.Instance.Present<TileRewardMenu>(m => m.Init(cell), MenuManager.PresentMenuOptions.None);
        GameHost.Run(15);
        screen = GameHost.Screen();
        Assert.Contains("textCaption \"Resources found!\"", screen);
        Assert.Contains("textCoins \"10\"", screen);
        coins = Coins;
        Assert.True(GameHost.Tap("TileRewardMenu(Clone)/buttonOK"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 60, "the menu to close");
        Assert.Equal(coins + 10, Coins);
        Assert.Equal(Cell.Reward.Collected, cell.RewardStatus);
        GameHost.Stop();
    }

    // Job 15: at 6 stars the roulette's quest button comes onto the map's left quests panel; its tap opens the
    // quest's menu, whose OK button opens RouletteMenu. It spins when the player pulls its lever down: the spin
    // selects the reward by the config's weights and gives it; the claim button closes the menu.
    [Fact]
    public void ARouletteSpinByTheLeverSelectsByTheConfigsWeightsAndGivesTheReward() => TestGame.Fresh(Roulette_);

    static void Roulette_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        var roulette = RouletteManager.Instance;
        Assert.Equal(12, roulette.RewardsConfig.Count);
        // The roulette opens at 6 stars; a config whose weights pick only segment 9.
        foreach (var mission in MissionsStorage.Instance.Missions.Keys.Take(2).ToList())
            MissionsStorage.Instance.AddMissionWin(mission, 3, 100);
        var config = new Dictionary<string, object>();
        for (int i = 1; i <= 12; i++)
            config["rouletteReward_" + i] = new Dictionary<string, object> { { "Reward", "coins " + i }, { "Weight", i == 9 ? 1 : 0 } };
        roulette.ClearLoadedItems();
        roulette.LoadItems(config);
        Assert.True(roulette.IsFeatureAvailable);
        // The button takes taps once it has moved from the panel's queue into its content and the panel's
        // animations are over.
        BaseQuestButton button = null;
        TestGame.RunUntil(() => (button = UnityEngine.Object.FindObjectsOfType<BaseQuestButton>().FirstOrDefault(b =>
            b.Type == BaseQuestButton.QuestType.Roulette && GameHost.PathOf(b.gameObject).Contains("/Content/") && b.Button.IsInteractable())) != null,
            300, "the roulette's button");
        Assert.True(GameHost.Tap(button.Button.gameObject));
        Assert.IsType<QuestUnitMenu>(MenuManager.Instance.CurrentMenu);
        Assert.True(GameHost.Tap("QuestUnitMenu(Clone)/sectionSelectorButtons/buttonOk"));
        Assert.IsType<RouletteMenu>(MenuManager.Instance.CurrentMenu);
        int coins = Coins;
        var lever = GameHost.ScreenPoint(GameHost.Find("leverPointerEvents"));
        Assert.True(GameHost.Drag("leverPointerEvents", lever.x, lever.y - 2000));
        TestGame.RunUntil(() => Coins == coins + 9, 300, "the spin's reward");
        Assert.NotNull(roulette.LastLaunchDate);
        Assert.False(roulette.IsFeatureAvailable); // one spin a day

        Assert.True(GameHost.Tap("RouletteMenu(Clone)/buttonClaim"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 120, "the menu to close");
        Assert.Equal(RouletteManager.UndefinedID, roulette.NextWinRewardID);
        Assert.Equal(coins + 9, Coins);
        GameHost.Stop();
    }

    // Job 21: with one shop bundle offer in the config, the map's load starts it (MapLoader ->
    // ProcessDiscounts) for its duration; the map shown after a battle won by taps presents its offer menu
    // (MapLoader.CoShowOfferMenu: the new offer asks for its banner); its buy button goes to the store, which
    // answers unpaid in the phone's dialog, tapped away; while it runs, the right quests panel's offers button
    // (after the close, and after a restart) opens it again; at its end (the game's date past it, the map shown
    // again) the offer and its button go, and after its cooldown the offer comes back.
    [Fact]
    public void AnOfferAppearsOnItsScheduleAndEnds()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(Offer_);
        TestGame.Fresh(OfferAfterRestart_);
    }

    const string OffersButton = "rightQuestsPanel/scrollRect/Viewport/Content/offersButtonPrefab(Clone)/button";

    /// The offers button shows on the map, and its tap opens the offer; its close closes it.
    static void ReopenTheOfferByItsButton()
    {
        TestGame.RunUntil(() => GameHost.Screen().Contains(OffersButton), 300, "the offers button");
        Assert.True(GameHost.Tap(OffersButton));
        Assert.IsType<OfferMenu>(MenuManager.Instance.CurrentMenu);
        Assert.True(GameHost.Tap("OfferMenu(Clone)/buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 60, "the offer to close");
    }

    static void Offer_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var service = DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle];
        TestGame.RunUntil(() => service.Current != null, 300, "MapLoader.Start to process the discounts");
        Assert.Equal(Shop.ShopBundleType.Starter, Shop.Instance.ActiveShopBundle);
        Assert.Equal(50, DiscountsManager.Instance.GetDiscountPercent(Discount.ServiceTypes.ShopBundle));
        var left = DiscountsManager.Instance.GetTimeLeft(Discount.ServiceTypes.ShopBundle, Shop.ShopBundleType.Starter);
        Assert.InRange(left, TimeSpan.FromMinutes(59), TimeSpan.FromHours(1));

        BattleTests.WinByTaps(1);
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu is OfferMenu, 900, "the offer after the battle");
        GameHost.Run(15);
        var screen = GameHost.Screen();
        Assert.Contains("menus: OfferMenu", screen);
        Assert.Contains("saleLabel \"-50%\"", screen);
        Assert.Contains("titleLabel \"Starter pack\"", screen);
        Assert.Matches("timer \"Ends in 5\\dm", screen);
        int coins = Coins;
        Assert.True(GameHost.Tap("OfferMenu(Clone)/buttonBuy"));
        Assert.Contains("dialog: \"Payments are not available.\"\n  dialog/positive \"OK\"", GameHost.Screen());
        Assert.True(GameHost.Tap("dialog/positive"));
        Assert.DoesNotContain("dialog:", GameHost.Screen());
        Assert.False(Shop.Instance.IsShopBundleBought(Shop.ShopBundleType.Starter));
        Assert.Equal(coins, Coins);
        Assert.True(GameHost.Tap("OfferMenu(Clone)/buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 60, "the offer to close");
        ReopenTheOfferByItsButton();
        LeaveAndStop();
    }

    static void OfferAfterRestart_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        ReopenTheOfferByItsButton();
        var service = DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle];
        var end = service.Current.ExpectedEnd;

        // The game's date (the time request's answer, which DiscountsManager.Now follows) passes its end; the
        // discounts' processing that a map's load makes ends it, and its button goes (a map loaded again asks the
        // device's clock anew); the cooldown (1 h) keeps the next one away.
        typeof(NTP).GetProperty("Date").SetValue(NTP.Instance, end.AddSeconds(1));
        DiscountsManager.Instance.ProcessDiscounts(Discount.ProcessReasons.MapLoader);
        Assert.Equal(Shop.ShopBundleType.None, Shop.Instance.ActiveShopBundle);
        TestGame.RunUntil(() => !GameHost.Screen().Contains("offersButtonPrefab"), 120, "the offers button to go");
        service.Process(Discount.ProcessReasons.MapLoader, end.AddMinutes(30));
        Assert.Null(service.Current);
        service.Process(Discount.ProcessReasons.MapLoader, end.AddHours(1).AddSeconds(1));
        Assert.Equal(Shop.ShopBundleType.Starter, Shop.Instance.ActiveShopBundle);
        Assert.Equal(end.AddHours(2).AddSeconds(1), service.Current.ExpectedEnd);
        GameHost.Stop();
    }

    // Job 23: a price above the balance is refused and opens CurrenciesMenu (BusUpgradeMenu's upgrade button);
    // its currency-pack button asks the ad stand-in for a video, which is not available, so nothing is
    // given; its one close closes it; once the balance covers it the price is taken; the balance never goes below
    // zero and is saved.
    [Fact]
    public void CurrenciesKeepTheirBalanceNeverBelowZeroAndAreSaved()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(Currencies_);
        TestGame.Fresh(CurrenciesReload_);
    }

    static void Currencies_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        RankStorage.Instance.AddXP(100);
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 150 - Coins);
        TestGame.CloseTheOfferedBattle();

        Assert.True(GameHost.Tap("bottomButtonsPanel/busUpgradeButton"));
        Assert.True(GameHost.Tap("BusUpgradeMenu(Clone)/buttonUpgrade")); // costs 200
        Assert.IsType<CurrenciesMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Equal(150, Coins);
        Assert.Equal(1, BusManager.Instance.Level);
        Assert.Contains("coinsBar \"150\"", GameHost.Screen());

        Assert.True(GameHost.Tap("LinksMenuPanel_currencyPack/button"));
        GameHost.Run(30);
        Assert.Equal(150, Coins);
        Assert.Single(GameHost.Screen().Split('\n'), l => l.EndsWith("/buttonClose"));
        Assert.True(GameHost.Tap("linksMenuContentInstance/prefab(Clone)/buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu is BusUpgradeMenu, 120, "the currencies menu to close");

        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 60);
        Assert.True(GameHost.Tap("BusUpgradeMenu(Clone)/buttonUpgrade"));
        Assert.Equal(2, BusManager.Instance.Level);
        Assert.Equal(10, Coins);
        LeaveAndStop();
    }

    static void CurrenciesReload_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(10, Coins);
        Assert.Equal(10, MoneyManager.Instance.CoinsVisual);
        GameHost.Stop();
    }

    // Job 24: XP from missions won by taps (mission 1's tutorial, mission 2's barrel tutorial, mission 3) raises the
    // rank to 2 (rank_2: 60 XP, three first wins); the map then shows RankGainedMenu (MapLoader.OnLevelGained), whose
    // OK takes the rank's reward once; saved.
    [Fact]
    public void XpFromMissionsWonRaisesTheRankAndItsRewardIsTakenOnce()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(Rank_);
        TestGame.Fresh(RankReload_);
    }

    static void Rank_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var rank = RankStorage.Instance;
        Assert.Equal(1, rank.PlayerLevel);
        Assert.False(rank.NeedTakeReward);
        BattleTests.WinByTaps(1);
        TestGame.CloseTheOffer();
        foreach (var mission in new[] { 2, 3 }) BattleTests.WinByTaps(mission);
        TestGame.RunUntil(() => rank.PlayerLevel == 2, 900, "mission 3's XP on the map");
        Assert.True(rank.NeedTakeReward);

        TestGame.RunUntil(() => GameHost.Find("RankGainedMenu(Clone)/buttonOk") != null, 900, "the rank menu's OK");
        Assert.Contains("rankNumber \"2\"", GameHost.Screen());
        int coins = Coins;
        Assert.True(GameHost.Tap("RankGainedMenu(Clone)/buttonOk"));
        Assert.Equal(coins + 50, Coins); // rank_2: coins 50
        Assert.False(rank.NeedTakeReward);
        Assert.Throws<InvalidOperationException>(() => rank.TakeReward());
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 300, "the rank menu to close");
        LeaveAndStop();
    }

    static void RankReload_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(2, RankStorage.Instance.PlayerLevel);
        Assert.InRange(RankStorage.Instance.XP, 60, 199);
        Assert.False(RankStorage.Instance.NeedTakeReward);
        GameHost.Stop();
    }

    // Job 25: stars from won missions unlock the next set; a set's reward, claimed by its card's
    // claim button in the set menu, is given once, when all its stars are earned; set 2's card
    // chooses set 2; saved.
    [Fact]
    public void ASetUnlocksByStarsAndItsRewardIsClaimedOnce()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(Sets_);
        TestGame.Fresh(SetsReload_);
    }

    static void Sets_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.CloseTheOfferedBattle();
        var sets = SetManager.Instance;
        Assert.True(sets.IsSetUnlocked(1));
        Assert.False(sets.IsSetUnlocked(2));
        // Set 1 holds missions 1-4 (12 stars); set 2 needs 8, 2 for each of them.
        for (int mission = 1; mission <= 3; mission++)
            MissionsStorage.Instance.AddMissionWin(mission, 2, 100);
        Assert.False(sets.IsSetUnlocked(2));
        Assert.False(sets.IsHaveRewardForClaimNow(1));
        MissionsStorage.Instance.AddMissionWin(4, 2, 100);
        Assert.True(sets.IsSetUnlocked(2));
        Assert.False(sets.IsSetUnlocked(3));
        Assert.Equal(2, sets.GetMaxUnlockedSet());
        Assert.False(sets.IsHaveRewardForClaimNow(1));
        for (int mission = 1; mission <= 4; mission++)
            MissionsStorage.Instance.AddMissionWin(mission, 3, 100);
        Assert.True(sets.IsHaveRewardForClaimNow(1));

        Assert.True(GameHost.Tap("setChangeButton/smallButton"));
        Assert.IsType<SetSelectMenu_v2>(GameHost.OpenMenus().First());
        int coins = Coins;
        Assert.True(GameHost.Tap(TestGame.SetCardButton(1, "claimButton/prefab(Clone)")));
        Assert.Equal(coins + 10, Coins); // set_1: coins 10
        Assert.False(sets.IsHaveRewardForClaimNow(1));
        Assert.False(TestGame.SetCardButton(1, "claimButton/prefab(Clone)").activeInHierarchy);
        Assert.True(GameHost.Tap(TestGame.SetCardButton(2, "bigEnterButton")));
        TestGame.RunUntil(() => sets.ActiveSet == 2, 300, "set 2 chosen");
        Assert.Equal(coins + 10, Coins);
        LeaveAndStop();
    }

    static void SetsReload_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.True(SetManager.Instance.IsSetUnlocked(2));
        Assert.True(SetManager.Instance.IsSetRewardClaimed(1));
        Assert.False(SetManager.Instance.IsHaveRewardForClaimNow(1));
        Assert.Equal(2, SetManager.Instance.ActiveSet);
        GameHost.Stop();
    }

    // Job 25 by play: from a new save, set 1's missions 1 to 4 are won by taps, and those that gave fewer than 2 stars
    // are won again (the map then shows mission 4, a boss mission, with its skull and stars); their stars open set 2,
    // chosen from the set change button's menu, whose mission 5 opens its menu from its tile and is won by taps too.
    [Fact]
    public void Set1sMissionsWonByTapsOpenSet2WhoseMissionIsWonToo() => TestGame.Fresh(SetsByPlay_);

    static void SetsByPlay_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var missions = MissionsStorage.Instance;
        BattleTests.WinByTaps(1);
        TestGame.CloseTheOffer();
        foreach (var mission in new[] { 2, 3 }) BattleTests.WinByTaps(mission);
        TestGame.RunUntil(() => GameHost.Find("RankGainedMenu(Clone)/buttonOk") != null, 900, "the rank menu's OK");
        Assert.True(GameHost.Tap("RankGainedMenu(Clone)/buttonOk"));
        BattleTests.WinByTaps(4);
        for (int mission = 1, replays = 0; mission <= 4; mission++)
            while (missions.GetMissionData(mission).Stars < 2)
            {
                Assert.True(++replays <= 4, "mission " + mission + " won with 2 stars");
                BattleTests.WinByTaps(mission);
            }
        Assert.True(SetManager.Instance.IsSetUnlocked(2));

        TestGame.RunUntil(() => MapLoader.Instance != null && MapLoader.Instance.IsShowUnlockablesFinished && MenuManager.Instance.CurrentMenu == null, 900, "the map");
        Assert.True(GameHost.Tap("setChangeButton/smallButton"));
        Assert.True(GameHost.Tap(TestGame.SetCardButton(2, "bigEnterButton")));
        TestGame.RunUntil(() => SetManager.Instance.ActiveSet == 2 && MapController.Instance.MapGenerator.AreAllTilesInitialized, 300, "set 2's map");
        MapBattleTests.AssertOpensMissionMenu("Cell 1 1", 5);
        Assert.True(GameHost.Tap("buttonOK"));
        BattleTests.WinByTaps(5, true);
        Assert.True(missions.IsMissionCompleted(5));
        LeaveAndStop();
    }

    // Job 25's rules over the bundled config (set_N.Stars) and the sets' files (Resources/Sets/N/missions): each set
    // opens with no more stars than 2 for each mission of the sets before it, as a player who wins each with 2 has.
    [Fact]
    public void EachSetOpensWithTwoStarsForEachMissionOfTheSetsBeforeIt() => TestGame.Fresh(SetStars_);

    static void SetStars_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        int missionsBefore = 0;
        foreach (var set in SetManager.Instance.AllVisibleSetsIds)
        {
            Assert.True(SetManager.Instance.GetStarsNeeded(set) <= 2 * missionsBefore,
                "set " + set + " needs " + SetManager.Instance.GetStarsNeeded(set) + " stars, more than 2 for each of " + missionsBefore + " missions");
            missionsBefore += TilesStorage.Instance.GetMissions(set).Count();
        }
        GameHost.Stop();
    }
}
