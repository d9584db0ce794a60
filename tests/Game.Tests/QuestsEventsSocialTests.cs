using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;

public class QuestsEventsSocialTests
{
    // DailyQuestManager is internal to the game's assembly: its public members are reached by name.
    static object DailyQuests => Type.GetType("DailyQuestManager, Game", true).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
    static T Daily<T>(string property) => (T)DailyQuests.GetType().GetProperty(property).GetValue(DailyQuests);

    static int FirstMissionId => MissionsStorage.Instance.FirstMission.Id;

    // The quest buttons of the map's quests panels, by the quest's button prefab.
    const string QuestButton = "questButtonPrefab(Clone)/button";

    // Job 16: the bundled config's quest_1 (win 3 missions, reward "coins 50") is picked by the daily timer and
    // its button shows on the map's left quests panel; a tap shows its progress; each mission win counts, and
    // the reward is claimed once from the quest's menu, after which the button goes.
    [Fact]
    public void DailyQuestCountsWinsAndItsRewardIsClaimedOnce() => TestGame.Fresh(DailyQuest);

    static void DailyQuest()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        TestGame.RunUntil(() => Daily<bool>("HasQuest"), 300, "the daily quest to be picked");
        GameHost.Run(30);
        Assert.Contains("leftQuestsPanel/", GameHost.Screen());
        Assert.Contains(QuestButton, GameHost.Screen());
        int coins = MoneyManager.Instance.Coins;

        Assert.True(GameHost.Tap(QuestButton));
        Assert.IsType<QuestUnitMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Contains("\"0/3\"", GameHost.Screen());
        Assert.True(GameHost.Tap("buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 120, "the menu to close");

        // Three won battles, as VictoryMenu records them.
        MissionsStorage.Instance.AddMissionWin(FirstMissionId, 1, 100);
        MissionsStorage.Instance.AddMissionWin(FirstMissionId, 2, 100);
        MissionsStorage.Instance.AddMissionWin(FirstMissionId, 2, 100);
        Assert.True(Daily<bool>("IsComplete"));

        Assert.True(GameHost.Tap(QuestButton));
        Assert.True(GameHost.Tap("buttonClaim"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 120, "the menu to close");
        Assert.Equal(coins + 50, MoneyManager.Instance.Coins);
        Assert.False(Daily<bool>("HasQuest"));
        GameHost.Run(30);
        Assert.DoesNotContain(QuestButton, GameHost.Screen());
        GameHost.Tap(QuestButton);
        Assert.Null(MenuManager.Instance.CurrentMenu);
        Assert.Equal(coins + 50, MoneyManager.Instance.Coins);
    }

    // Job 16: a fuel reward goes through StaminaManager (held in the stash while the reward flies, so the
    // bar shows it later); a reward is given once.
    [Fact]
    public void QuestRewardGivesFuelThroughStaminaManagerOnce() => TestGame.Fresh(FuelReward);

    static void FuelReward()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        int fuel = StaminaManager.Instance.Stamina;
        int coins = MoneyManager.Instance.Coins;

        var reward = QuestReward.Parse("stamina 5;coins 7");
        reward.Give(true, true, DropManager.RandomSeed.Common);

        Assert.Equal(fuel + 5, StaminaManager.Instance.Stamina);
        Assert.Equal(fuel, StaminaManager.Instance.StaminaVisual);
        Assert.Equal(coins + 7, MoneyManager.Instance.Coins);
        Assert.Throws<InvalidOperationException>(() => reward.Give(true, true, DropManager.RandomSeed.Common));
        Assert.Equal(fuel + 5, StaminaManager.Instance.Stamina);
    }

    // Job 17: the ad stand-in offers no ad, so after a 3-star win (param_VideoUnlockStars) the video quests
    // put no button on the map's quests panel and nothing waits to be claimed; the coins bar's video offer
    // (BarButton -> YAds) asks the SDK, whose answer never comes, so no coins are given.
    [Fact]
    public void VideoQuestGivesNothingWithoutAFinishedVideo() => TestGame.Fresh(VideoQuests);

    static void VideoQuests()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        MissionsStorage.Instance.AddMissionWin(FirstMissionId, 3, 100);
        // The map's start-up routine hands out the win's due reward; the ad checks start after it.
        TestGame.RunUntil(() => MissionsStorage.Instance.MissionIdToGiveReward == 0, 300, "the win's reward");
        GameHost.Run(60);
        int coins = MoneyManager.Instance.Coins;

        Assert.False(AdManager.Instance.IsAdAvailable(AdManager.Zone.CoinsQuest));
        Assert.Contains(QuestButton, GameHost.Screen()); // the daily quest's
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<BaseQuestButton>(),
            b => b.Type == BaseQuestButton.QuestType.CoinsVideo || b.Type == BaseQuestButton.QuestType.StaminaVideo);
        Assert.False(SpecialQuestManager.Instance.CoinsVideo.IsWaitingForClaim);

        Assert.True(GameHost.Tap("menuManager/coinsBar"));
        GameHost.Run(30);
        Assert.Null(MenuManager.Instance.CurrentMenu);
        Assert.Equal(coins, MoneyManager.Instance.Coins);
        Assert.False(AdBreakManager.Instance.CanShowAd);
    }

    // Job 18: the event's id, theme and state follow the weekly cycle counted from the code's starting
    // point; the rewards table comes from the config; a finished event battle makes a reward due although
    // the weekly-events server can't be reached, and the reward menu shows once the active part is over.
    // With param_WeeklyEventsUnlockStars (6) earned, the event's button is on the map's right quests panel
    // exactly while the schedule shows it (the event running or waiting for its rewards).
    [Fact]
    public void WeeklyEventFollowsItsScheduleAndTheUnreachableServer()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(WeeklyEventStars);
        TestGame.Fresh(WeeklyEvent);
    }

    static void WeeklyEventStars()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        MissionsStorage.Instance.AddMissionWin(FirstMissionId, 3, 100);
        MissionsStorage.Instance.AddMissionWin(FirstMissionId + 1, 3, 100);
        GameHost.Stop();
    }

    static void WeeklyEvent()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var manager = WeeklyEventManager.Instance;
        var data = manager.EventData;
        GameHost.Run(30);
        Assert.True(manager.IsFeatureAvailable);
        Assert.Equal(data.EventButtonVisible, UnityEngine.Object.FindObjectsOfType<BaseQuestButton>().Any(b => b.Type == BaseQuestButton.QuestType.WeeklyEvent));

        var elapsed = ConfigAndDateLoader.Instance.NTPBasedDate - new DateTime(2017, 6, 23, 1, 0, 0);
        var week = TimeSpan.FromDays(7);
        int cycle = (int)(elapsed.Ticks / week.Ticks);
        var intoCycle = elapsed - TimeSpan.FromTicks(week.Ticks * cycle);
        var state = intoCycle < TimeSpan.FromHours(78) ? WeeklyEventData.EventStates.Active
            : intoCycle < TimeSpan.FromHours(79.5) ? WeeklyEventData.EventStates.RewardWaiting
            : intoCycle < TimeSpan.FromHours(144) ? WeeklyEventData.EventStates.Inactive
            : WeeklyEventData.EventStates.Preparation;
        var themes = new[] { WeeklyEventManager.EventTypes.CornFarm, WeeklyEventManager.EventTypes.WallMart, WeeklyEventManager.EventTypes.Rage };
        Assert.Equal(cycle, data.CurrentEventId);
        Assert.Equal(themes[cycle % 3], data.EventType);
        Assert.Equal(state, data.EventState);

        Assert.Equal(100, WeeklyEventManager.EventRewards.GetReward(10).Currencies[InGameCurrencies.Coins]);
        Assert.Null(WeeklyEventManager.EventRewards.GetReward(11));

        // WeeklyEventMenu's start buttons: nobody is signed in to the leaderboard, so no start is asked for.
        bool authorized = false;
        manager.StartEventBattleAuthorized += free => authorized = true;
        manager.RequestStartEventBattle();
        Assert.True(manager.AllCommandsExecuted);

        // CornFarmBattleMenu.Init posts the battle's score.
        bool failed = false;
        manager.ResultsSendFail += () => failed = true;
        manager.SendEventBattleResults(12);
        Assert.False(manager.AllCommandsExecuted);
        TestGame.RunUntil(() => failed, 900, "the weekly-events server to fail");
        Assert.True(manager.AllCommandsExecuted);
        Assert.False(authorized);
        bool eventOver = state == WeeklyEventData.EventStates.Inactive || state == WeeklyEventData.EventStates.Preparation;
        Assert.Equal(eventOver, manager.NeedShowRewardMenu);

        manager.WeeklyEventRewardClaimed(); // WeeklyEventRewardMenu
        Assert.False(manager.NeedShowRewardMenu);
    }

    // Job 19: a profile that had won a mission before the book held anything gets its mission's
    // creatures registered on load; the bottom panel's zombiepedia button opens the book at the spread
    // showing it and marks it visited; a drag of the right page to the left turns to the next spread, and
    // the left arrow turns back to the first page.
    [Fact]
    public void ZombiepediaUnlocksMetCreaturesAndTurnsPages()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(ZombiepediaWinMission);
        TestGame.Fresh(ZombiepediaReload);
    }

    static void ZombiepediaWinMission()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.True(ZombiepediaManager.Instance.Available);
        Assert.Equal(0, ZombiepediaManager.Instance.UnitsUnlockedCount);
        MissionsStorage.Instance.AddMissionWin(FirstMissionId, 3, 100);
        GameHost.Stop();
    }

    static void ZombiepediaReload()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.RunUntil(() => MenuManager.Instance != null && MenuManager.Instance.BottomButtonsPanel.gameObject.activeInHierarchy, 300, "the bottom panel to show");
        GameHost.Run(90);
        var book = ZombiepediaManager.Instance;
        Assert.True(book.UnitsUnlockedCount > 0);
        var unit = book.NotVisitedUnits.First();
        Assert.Equal(0, book.LastPage);
        Assert.True(book.FirstPageReached());

        // The first spread shows the new creature, which opening the book marks visited.
        Assert.True(GameHost.Tap("bottomButtonsPanel/zombiepediaButton"));
        Assert.IsType<ZombiepediaMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Contains(book.CreaturesAtPages(), p => p.UnitType == unit);
        Assert.DoesNotContain(unit, book.NotVisitedUnits);
        Assert.DoesNotContain("leftButton", GameHost.Screen());
        var right = GameHost.ScreenPoint(GameHost.Find("pointerEventsRight"));
        Assert.True(GameHost.Drag("pointerEventsRight", right.x - 300, right.y));
        TestGame.RunUntil(() => book.LastPage == 2, 150, "the page to turn");
        Assert.True(book.LastPageReached());

        GameHost.Run(60);
        Assert.True(GameHost.Tap("leftButton"));
        TestGame.RunUntil(() => book.LastPage == 0, 150, "the page to turn back");
        Assert.True(book.FirstPageReached());
        GameHost.Stop();
    }

    // Job 19: in mission 2 (mission 1 won, its tutorials passed) the first zombie new to the book shows the battle's
    // new-unit button; its tap opens NewUnitFotoMenu with that unit's name (the key: localization has no zombiepedia
    // names) and marks the unit visited; the menu's OK closes it. Nothing throws meanwhile.
    [Fact]
    public void ANewUnitInBattleIsPresentedByItsButton() => TestGame.Fresh(NewUnitFoto);

    static void NewUnitFoto()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        MissionsStorage.Instance.AddMissionWin(FirstMissionId, 3, 100);
        TutorialStorage.Instance.UpdateTutorial("TutorialStep1");
        TutorialStorage.Instance.UpdateTutorial(TutorialStorage.TutorialBarrel);
        TestGame.RunUntil(() => MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map's tiles");
        MapController.Instance.LoadBattle(MissionsStorage.Instance.Missions[2]);
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        var exceptions = new System.Collections.Generic.List<string>();
        UnityEngine.Application.logMessageReceived += (m, t, type) => { if (type == UnityEngine.LogType.Exception) exceptions.Add(m); };

        TestGame.RunUntil(() => GameHost.Find("newUnitBattleButtonPrefab(Clone)/button") != null, 600, "the new-unit button");
        var unit = ZombiepediaManager.Instance.NotVisitedUnits.Single();
        Assert.True(GameHost.Tap("newUnitBattleButtonPrefab(Clone)/button"));
        Assert.IsType<NewUnitFotoMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Contains("NewUnitFotoMenu(Clone)/zombieNameLabel \"zombiepedia.unit.name." + unit + "\"", GameHost.Screen());
        Assert.DoesNotContain(unit, ZombiepediaManager.Instance.NotVisitedUnits);
        Assert.False(GameController.Instance.NewUnitBattleButton.gameObject.activeSelf);

        Assert.True(GameHost.Tap("NewUnitFotoMenu(Clone)/buttonOk"));
        Assert.Null(MenuManager.Instance.CurrentMenu);
        Assert.DoesNotContain("NewUnitFotoMenu", GameHost.Screen());
        Assert.Empty(exceptions);
        GameHost.Stop();
    }

    // Job 32: nobody is signed in, so PvP stays unavailable and asking for opponents (server unreachable)
    // gives none; the deck goes out and an opponent's comes back in the same byte layout; a league end
    // passed by the server clock is reported once and wants its reminder until the PvP menu is opened.
    [Fact]
    public void PvpDeckLayoutAndLeagueEndWithoutTheServer() => TestGame.Fresh(Pvp);

    static void Pvp()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var pvp = PVPManager.Instance;
        Assert.Equal(PVPManager.PVPAvailability.Unavailable, pvp.PVPAvailabilityState);

        bool answered = false;
        PVPBattleSettings settings = null;
        pvp.RequestOpponents(PVPBattleSettings.BattleMode.User, new PVPManager.CancellationToken(), s => { answered = true; settings = s; });
        TestGame.RunUntil(() => answered, 900, "the PvP server to fail");
        Assert.Null(settings);

        // As PVPManager.SendDeck writes the deck and ParseEnemy reads an opponent's (here standing in the back slots).
        var deck = UnitsManager.Instance.UnitsSelectedForBattle.Select((type, slot) => new PVPUnit(type, (byte)(5 + slot))).ToList();
        Assert.NotEmpty(deck);
        JArray sent = PVPUnitsSerializer.Serialize(deck, PVPUnitsSerializer.PVPUnitsSerializerOptions.WithUpgradeRates);
        Assert.Equal(deck.Count * 6, sent.Count);
        var back = PVPUnitsSerializer.Deserialize(sent.Select(t => (byte)(int)t).ToArray(), PVPUnitsSerializer.PVPUnitsSerializerOptions.WithUpgradeRates);
        Assert.Equal(deck.Select(u => u.CreatureType), back.Select(u => u.CreatureType));
        Assert.Equal(deck.Select(u => u.Position), back.Select(u => u.Position));
        Assert.Equal(deck.Select(u => UnitUpgradeManager.Instance.GetRecord(u.CreatureType).CurrentRank), back.Select(u => u.UnitLevel));

        int ended = 0;
        PVPScheduler.Instance.LeagueEnded += () => ended++;
        PVPScheduler.Instance.SetLeagueEnd(ConfigAndDateLoader.Instance.NTPBasedDate.AddMinutes(-1));
        TestGame.RunUntil(() => PVPScheduler.Instance.NeedShowNotification, 120, "the league end");
        GameHost.Run(60);
        Assert.Equal(1, ended);
        PVPScheduler.Instance.NotificationShown();
        Assert.False(PVPScheduler.Instance.NeedShowNotification);
    }

    // Job 33: nobody is signed in to Facebook. The weekly event menu's login button (its FB login here does
    // nothing) leaves the player logged out, with no token, no friend list, nothing given and the menu as it
    // was; after the menu closes the map has no inbox quest button.
    // The menu opens through the call its quest button makes (QuestsPanel: Present<WeeklyEventMenu>()).
    [Fact]
    public void FacebookFollowsTheNotSignedInAnswer() => TestGame.Fresh(Facebook);

    static void Facebook()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        int coins = MoneyManager.Instance.Coins;
        // WeeklyEventMenu is internal to the game's assembly: it is presented by name.
        var menuType = Type.GetType("WeeklyEventMenu, Game", true);
        typeof(MenuManager).GetMethod("Present").MakeGenericMethod(menuType).Invoke(MenuManager.Instance, new object[] { null, MenuManager.PresentMenuOptions.None });
        GameHost.Run(15);
        Assert.Contains("faceBookLoginButtonText \"Log in\"", GameHost.Screen());

        Assert.True(GameHost.Tap("bottomPanel/faceBookLoginButton"));
        GameHost.Run(10);
        var login = FacebookManager.FbLogin;
        Assert.Equal(FbLogin.LoginState.LoggedOut, login.State);
        Assert.Equal(string.Empty, login.AccessToken);
        Assert.IsType(menuType, MenuManager.Instance.CurrentMenu);
        Assert.Contains("faceBookLoginButtonText \"Log in\"", GameHost.Screen());
        Assert.Equal(coins, MoneyManager.Instance.Coins);
        Assert.False(FacebookManager.FbFriends.HasFriendList);
        Assert.True(GameHost.Tap("WeeklyEventMenu(Clone)/buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 60, "the menu to close");
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<BaseQuestButton>(), b => b.Type == BaseQuestButton.QuestType.Inbox);
        GameHost.Stop();
    }

    // Job 36: the set-discussion deep links come from the config; with the stand-in (KTPlay not
    // available here) an open fails as an invalid environment at once, so the map does not wait for it.
    // With param_KTPlayUnlockStars earned the map's bottom panel shows the KTPlay button; a tap asks the
    // stand-in to show, which instantiates nothing, so no rewards are dispatched.
    [Fact]
    public void KTPlayDeepLinkFromConfigFailsOutsideItsEnvironment()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(KTPlayStars);
        TestGame.Fresh(KTPlayDeepLink);
    }

    static void KTPlayStars()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.DoesNotContain("ktplayButton", GameHost.Screen());
        MissionsStorage.Instance.AddMissionWin(FirstMissionId, 3, 100);
        GameHost.Stop();
    }

    static void KTPlayDeepLink()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var ktplay = KTPlayManager.Instance;
        Assert.Equal("1", ktplay.GameDeepLinkToKTplayID["SetDiscussion_1"]);

        var process = ktplay.Deeplink.Open(new KTPlayDeeplink.SetDiscussionOptions(1));
        Assert.Equal(KTPlayDeeplink.OpeningStatus.Failed, process.Status);
        Assert.Equal(KTPlayDeeplink.FailedReason.InvalidEnviroment, process.Failure);
        Assert.False(KTPlayDeeplink.Instance.HasOpeningProcess);

        TestGame.RunUntil(() => MissionsStorage.Instance.MissionIdToGiveReward == 0, 300, "the win's reward");
        GameHost.Run(30);
        int coins = MoneyManager.Instance.Coins;
        Assert.True(GameHost.Tap("bottomButtonsPanel/ktplayButton"));
        Assert.True(TutorialStorage.Instance.IsTutorialPassed("tutorialKTPlay"));
        Assert.False(ktplay.ObjectInstantiated);
        Assert.Equal(coins, MoneyManager.Instance.Coins);
        GameHost.Stop();
    }
}
