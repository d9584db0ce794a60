// Jobs 12-15, 21, 23-25: the shop, real-money purchases, time boxes, roulette, discounts, currencies,
// player rank and sets, each run from the game's start through the calls the menus' handlers make.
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

    // Job 12: AssistantPackShopMenu's box pack card (ShopCardRefresher.OnBuyPackForCurrencyButtonClicked,
    // behind ButtonBuyBig) takes the pack's price and gives the pack; opening the case
    // (OpenCasesSection -> AssistantPackOpenMenu.CoAnimateChestPlace) uses the pack up and gives its
    // content; the result is saved.
    [Fact]
    public void BuyingABoxPackForCoinsTakesThePriceAndOpeningItGivesItsContent()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(BuyAndOpenBox_);
        TestGame.Fresh(BoxBoughtReloads_);
    }

    static void BuyAndOpenBox_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var packs = Shop.Instance.BoxPacksForCurrency;
        var price = packs.GetCostByIndex(0);
        Assert.Equal(InGameCurrencies.Coins, price.CurrencyType);
        Assert.Equal(100, price.CurrencyAmount);

        // Not enough coins: nothing is taken, nothing given.
        Assert.False(ShopUtils.TrySpendCurrency(price, false));
        Assert.Equal(0, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.Shop_Box1));

        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 150);
        // The handler's own steps.
        Assert.True(ShopUtils.TrySpendCurrency(price));
        packs.GetRewardByIndex(0).Clone().Give();
        Assert.Equal(50, Coins);
        Assert.Equal(1, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.Shop_Box1));
        // The config's price is not used up by the purchase.
        Assert.Equal(100, packs.GetCostByIndex(0).CurrencyAmount);

        // Opening the case, as AssistantPackOpenMenu does: one pack used, its chests' rewards given.
        Shop.Instance.AddUnopenedPack(Shop.Box.Shop_Box1, -1);
        var boxRewards = Shop.Instance.GetBoxRewards(Shop.Box.Shop_Box1);
        var generated = boxRewards.GenerateList(Shop.Instance.GetChestCountInBoxPack(Shop.Box.Shop_Box1), DropManager.RandomSeed.Common);
        foreach (var reward in boxRewards.Resolve(generated, DropManager.RandomSeed.Common))
            reward.Give(true, true, DropManager.RandomSeed.Common);
        Assert.Equal(0, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.Shop_Box1));
        Assert.Equal(70, Coins); // shopReward_shop_box1_1: coins 20
        LeaveAndStop();
    }

    static void BoxBoughtReloads_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(70, Coins);
        Assert.Equal(0, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.Shop_Box1));
        Assert.True(Shop.Instance.IsTutorialCompleted);
        GameHost.Stop();
    }

    // Job 13: the real-money button (ShopCardRefresher.OnRealCurrencyButtonClicked behind
    // ButtonBuyRealCurrency) asks StoreService for the payment; the store stand-in can't take payments,
    // so the player is told and nothing is given.
    [Fact]
    public void ARealMoneyPurchaseIsAnsweredUnpaidAndGivesNothing() => TestGame.Fresh(RealMoney_);

    static void RealMoney_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var product = ShopUtils.CoinPacksInfo.GetProductId(0);
        var received = new List<ProductId>();
        StoreService.Instance.PurchaseReceived += received.Add;
        int coinsBefore = Coins;
        StoreService.Instance.RequestPayment(product);
        GameHost.Run(100);
        Assert.Empty(received);
        Assert.Equal(coinsBefore, Coins);
        Assert.Equal(0, StoreService.Instance.BoughtIAPCount);

        // Asked directly, the store (AndroidStore -> NativeBilling) answers the payment as failed.
        var failures = new List<IStore.StoreError>();
        StoreService.Instance.Store.PaymentFailed += (id, transaction, error) => failures.Add(error);
        StoreService.Instance.Store.RequestPayment(StoreService.Instance.GetInAppById(product).ShopProductId);
        GameHost.Run(5);
        Assert.Equal(IStore.StoreError.UNAVAILABLE, Assert.Single(failures));
        Assert.Empty(received);
        Assert.Equal(coinsBefore, Coins);
        GameHost.Stop();
    }

    // Job 14: the tutorial box opens when its time is up and its claim gives its reward; then the
    // regular boxes start; clocks (Spins) buy shop boxes.
    [Fact]
    public void ATimeBoxOpensWhenItsTimeIsUpAndGivesItsReward() => TestGame.Fresh(TimeBox_);

    static void TimeBox_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var boxes = TimeBoxes.Instance;
        Assert.False(boxes.IsTutorialDone);
        // TimeBoxesMenu.Init: the first show starts the tutorial box.
        boxes.TimeBoxesMenuShowed();
        var box = boxes.GetBoxInfo(0);
        Assert.True(box.IsTutorial);
        Assert.Equal(TimeBoxes.BoxState.Opening, box.State);
        Assert.Null(box.ClaimRewardWithAnimating());

        // timeBox1_tut lasts 0.01 h (36 s): a 40 s frame passes its time.
        UnityEngine.EngineLoop.Frame(40f);
        Assert.Equal(TimeBoxes.BoxState.ReadyToClaim, box.State);
        Assert.True(boxes.CanClaim);
        int coins = Coins;
        var reward = box.ClaimRewardWithAnimating();
        Assert.Equal(10, reward.Currencies[InGameCurrencies.Coins]); // timeBoxReward1_tut_1 (rank 1)
        Assert.Equal(coins + 10, Coins);
        // Claimed once: the tutorial is over, the regular boxes start now and are opening.
        Assert.True(boxes.IsTutorialDone);
        GameHost.Run(1);
        Assert.False(boxes.CanClaim);
        Assert.Equal(2, boxes.BoxInfos.Count());
        Assert.All(boxes.BoxInfos, b => Assert.Equal(TimeBoxes.BoxState.Opening, b.State));
        Assert.Null(boxes.GetBoxInfo(0).ClaimRewardWithAnimating());

        // Clocks (the box currency) buy boxes: the legendary first (99), then common ones (98).
        MoneyManager.Instance.AddCurrency(TimeBoxes.BoxCompleteCurrency, 99 + 98 + 5);
        var bought = boxes.ProcessClockReward();
        Assert.Equal(1, bought.Packs[Shop.Box.LegBox]);
        Assert.Equal(1, bought.Packs[Shop.Box.Shop_Box1]);
        Assert.Equal(5, MoneyManager.Instance.CurrencyAmount(TimeBoxes.BoxCompleteCurrency));
        Assert.Equal(1, Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.LegBox));
        Assert.Null(boxes.ProcessClockReward());
        GameHost.Stop();
    }

    // Job 15: RouletteMenu's lever (OnLeverSnappedManual) selects the next reward by the config's
    // weights; its claim (TryClaim -> RouletteController.GiveCentralReward) gives the reward of that
    // segment and clears the selection.
    [Fact]
    public void ARouletteSpinSelectsByTheConfigsWeightsAndGivesTheReward() => TestGame.Fresh(Roulette_);

    static void Roulette_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var roulette = RouletteManager.Instance;
        Assert.Equal(12, roulette.RewardsConfig.Count);

        // A config whose weights pick only segments 3 and 9, the latter three times as often.
        var config = new Dictionary<string, object>();
        for (int i = 1; i <= 12; i++)
            config["rouletteReward_" + i] = new Dictionary<string, object> { { "Reward", "coins " + i }, { "Weight", i == 3 ? 1 : i == 9 ? 3 : 0 } };
        roulette.ClearLoadedItems();
        roulette.LoadItems(config);
        var counts = new Dictionary<int, int>();
        for (int n = 0; n < 400; n++)
        {
            roulette.SelectNextReward();
            counts[roulette.NextWinRewardID] = counts.TryGetValue(roulette.NextWinRewardID, out int c) ? c + 1 : 1;
        }
        Assert.Equal(new[] { 3, 9 }, counts.Keys.OrderBy(k => k));
        Assert.InRange(counts[9], 250, 350);

        // The spin and its claim.
        roulette.SelectNextReward();
        roulette.SetLastLaunchNow();
        int id = roulette.NextWinRewardID;
        int coins = Coins;
        roulette.RewardsConfig.RewardAt(roulette.NextRewardIDToSegmentIndex()).Reward.Give();
        roulette.ClearNextReward();
        Assert.Equal(coins + id, Coins);
        Assert.Equal(RouletteManager.UndefinedID, roulette.NextWinRewardID);
        Assert.NotNull(roulette.LastLaunchDate);
        GameHost.Stop();
    }

    // Job 21: with one shop bundle offer in the config, the map's load starts it (MapLoader ->
    // ProcessDiscounts) for its duration; it ends at its end, and after its cooldown comes back.
    [Fact]
    public void AnOfferAppearsOnItsScheduleAndEnds() => TestGame.Fresh(Offer_);

    static void Offer_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var service = DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle];
        TestGame.RunUntil(() => service.Current != null, 300, "MapLoader.Start to process the discounts");
        Assert.Equal(Shop.ShopBundleType.Starter, Shop.Instance.ActiveShopBundle);
        Assert.Equal(50, DiscountsManager.Instance.GetDiscountPercent(Discount.ServiceTypes.ShopBundle));
        var left = DiscountsManager.Instance.GetTimeLeft(Discount.ServiceTypes.ShopBundle, Shop.ShopBundleType.Starter);
        Assert.InRange(left, TimeSpan.FromMinutes(59), TimeSpan.FromHours(1));
        var end = service.Current.ExpectedEnd;

        // Before its end it stays; at its end it goes, and the cooldown (1 h) keeps the next one away.
        service.Process(Discount.ProcessReasons.MapLoader, end.AddMinutes(-1));
        Assert.Equal(Shop.ShopBundleType.Starter, Shop.Instance.ActiveShopBundle);
        service.Process(Discount.ProcessReasons.MapLoader, end.AddSeconds(1));
        Assert.Equal(Shop.ShopBundleType.None, Shop.Instance.ActiveShopBundle);
        Assert.Equal(TimeSpan.Zero, DiscountsManager.Instance.GetTimeLeft(Discount.ServiceTypes.ShopBundle));
        service.Process(Discount.ProcessReasons.MapLoader, end.AddMinutes(30));
        Assert.Null(service.Current);
        service.Process(Discount.ProcessReasons.MapLoader, end.AddHours(1).AddSeconds(1));
        Assert.Equal(Shop.ShopBundleType.Starter, Shop.Instance.ActiveShopBundle);
        Assert.Equal(end.AddHours(2).AddSeconds(1), service.Current.ExpectedEnd);
        GameHost.Stop();
    }

    // Job 23: adding and removing keep the balance; a removal beyond it is refused and changes
    // nothing; rewards given with animation are stashed and shown once the scene changes; saved.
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
        var money = MoneyManager.Instance;
        int changes = 0;
        money.CurrencyChanged[InGameCurrencies.Coins] += (current, delta) => changes += delta;
        money.AddCurrency(InGameCurrencies.Coins, 120);
        money.RemoveCurrency(InGameCurrencies.Coins, 20);
        Assert.Equal(100, Coins);
        Assert.Equal(100, changes);
        Assert.Throws<InvalidOperationException>(() => money.RemoveCurrency(InGameCurrencies.Coins, 101));
        Assert.Throws<InvalidOperationException>(() => money.AddCurrency(InGameCurrencies.Coins, -5));
        Assert.Equal(100, Coins);
        Assert.False(ShopUtils.TrySpendCurrency(QuestReward.Parse("coins 101"), false));
        Assert.Equal(100, Coins);

        // A reward given with animation is stashed: counted, not yet shown; the next scene shows it.
        QuestReward.Parse("coins 30").Give();
        Assert.Equal(130, Coins);
        Assert.Equal(100, money.CoinsVisual);
        var oldMap = MapController.Instance;
        SceneSwitcher.Instance.ReloadScene();
        TestGame.RunUntil(() => MapController.Instance != null && MapController.Instance != oldMap, 600, "the map to load again");
        Assert.Equal(130, money.CoinsVisual);
        LeaveAndStop();
    }

    static void CurrenciesReload_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(130, Coins);
        Assert.Equal(130, MoneyManager.Instance.CoinsVisual);
        GameHost.Stop();
    }

    // Job 24: XP raises the rank; a tap on RankGainedMenu's OK takes the rank's reward once; saved. The
    // map shows that menu from MapLoader.CoShowRankGainedMenu, which waits for the map's unlockables to
    // finish (never here: MapLoader's counter starts at Int32.MinValue), so the test presents it as
    // that coroutine does.
    [Fact]
    public void XpRaisesTheRankAndItsRewardIsTakenOnce()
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
        rank.AddXP(60);
        Assert.Equal(1, rank.PlayerLevel);
        Assert.Equal(0.6f, rank.PlayerExpPercentToNextRank, 3);
        rank.AddXP(60);
        Assert.Equal(2, rank.PlayerLevel); // rank_2 needs 100 XP
        Assert.True(rank.NeedTakeReward);

        int coins = Coins;
        TestGame.RunUntil(() => MenuManager.Instance != null && MenuManager.Instance.BottomButtonsPanel.gameObject.activeInHierarchy, 300, "the bottom panel to show");
        GameHost.Run(90); // a first start's map offers the first battle, which hides other menus
        MenuManager.Instance.Present<RankGainedMenu>();
        TestGame.RunUntil(() => GameHost.Find("RankGainedMenu(Clone)/buttonOk") != null, 200, "the OK button to show");
        Assert.Contains("rankNumber \"2\"", GameHost.Screen());
        Assert.True(GameHost.Tap("RankGainedMenu(Clone)/buttonOk"));
        Assert.Equal(coins + 50, Coins); // rank_2: coins 50
        Assert.False(rank.NeedTakeReward);
        Assert.Throws<InvalidOperationException>(() => rank.TakeReward());

        // The top rank gains no more XP.
        rank.AddXP(500);
        Assert.Equal(120, rank.XP);
        LeaveAndStop();
    }

    static void RankReload_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(2, RankStorage.Instance.PlayerLevel);
        Assert.Equal(120, RankStorage.Instance.XP);
        Assert.False(RankStorage.Instance.NeedTakeReward);
        GameHost.Stop();
    }

    // Job 25: stars from won missions unlock the next set; a set's reward (SetSelectCard's
    // OnClaimRewardClick) is claimed once, when all its stars are earned; saved.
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
        var sets = SetManager.Instance;
        Assert.True(sets.IsSetUnlocked(1));
        Assert.False(sets.IsSetUnlocked(2));
        // Set 1 holds missions 1-4 (12 stars); set 2 needs 10.
        for (int mission = 1; mission <= 3; mission++)
            MissionsStorage.Instance.AddMissionWin(mission, 3, 100);
        Assert.False(sets.IsSetUnlocked(2));
        Assert.False(sets.IsHaveRewardForClaimNow(1));
        MissionsStorage.Instance.AddMissionWin(4, 2, 100);
        Assert.True(sets.IsSetUnlocked(2));
        Assert.False(sets.IsSetUnlocked(3));
        Assert.Equal(2, sets.GetMaxUnlockedSet());
        Assert.False(sets.IsHaveRewardForClaimNow(1));
        MissionsStorage.Instance.AddMissionWin(4, 3, 100);
        Assert.True(sets.IsHaveRewardForClaimNow(1));

        int coins = Coins;
        var reward = sets.ExtractReward(1);
        reward.Give(true, true, DropManager.RandomSeed.Common);
        sets.ClaimReward(1);
        Assert.Equal(coins + 10, Coins); // set_1: coins 10
        Assert.False(sets.IsHaveRewardForClaimNow(1));
        Assert.ThrowsAny<Exception>(() => sets.ClaimReward(1));
        LeaveAndStop();
    }

    static void SetsReload_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.True(SetManager.Instance.IsSetUnlocked(2));
        Assert.True(SetManager.Instance.IsSetRewardClaimed(1));
        Assert.False(SetManager.Instance.IsHaveRewardForClaimNow(1));
        GameHost.Stop();
    }
}
