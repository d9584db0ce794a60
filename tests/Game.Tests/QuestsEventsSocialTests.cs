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
        var screen = GameHost.Screen();
        Assert.Contains("\"0/3\"", screen);
        Assert.DoesNotContain("buttonClaim", screen); // no claim while the quest runs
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
    // point, by the game's date. With param_WeeklyEventsUnlockStars (6) earned and the time request answering
    // with a date in an event's active part, the event's button comes onto the map's right quests panel; a tap
    // opens WeeklyEventMenu, which asks the weekly-events server (unreachable) for its leaderboard. Nobody is
    // signed in, so the menu shows the leaderboard login in place of the start buttons, and its tap only warns:
    // no event battle starts.
    [Fact]
    public void WeeklyEventFollowsItsScheduleAndTheUnreachableServer() => TestGame.Fresh(WeeklyEvent);

    static void WeeklyEvent()
    {
        var manager = WeeklyEventManager.Instance;
        OpenTheWeeklyEventMenuByItsButton();

        var data = manager.EventData;
        var elapsed = ConfigAndDateLoader.Instance.NTPBasedDate - EventsStart;
        int cycle = (int)(elapsed.Ticks / Week.Ticks);
        var themes = new[] { WeeklyEventManager.EventTypes.CornFarm, WeeklyEventManager.EventTypes.WallMart, WeeklyEventManager.EventTypes.Rage };
        Assert.Equal(cycle, data.CurrentEventId);
        Assert.Equal(themes[cycle % 3], data.EventType);
        Assert.Equal(WeeklyEventData.EventStates.Active, data.EventState);
        Assert.Equal(100, WeeklyEventManager.EventRewards.GetReward(10).Currencies[InGameCurrencies.Coins]);
        Assert.Null(WeeklyEventManager.EventRewards.GetReward(11));

        TestGame.RunUntil(() => manager.AllCommandsExecuted, 900, "the weekly-events server to fail");
        var screen = GameHost.Screen();
        Assert.Contains("gameCenterLoginSwitcher/gameCenterLoginButton", screen);
        Assert.DoesNotContain("StartButton", screen);
        Assert.True(GameHost.Tap("gameCenterLoginSwitcher/gameCenterLoginButton"));
        Assert.Contains("WarningMessageManager/message/message \"Sign in to Google Play Games first.\"", GameHost.Screen());
        Assert.True(manager.AllCommandsExecuted);
        Assert.IsType(Type.GetType("WeeklyEventMenu, Game", true), MenuManager.Instance.CurrentMenu);
        Assert.Equal("Map", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        GameHost.Stop();
    }

    static readonly DateTime EventsStart = new DateTime(2017, 6, 23, 1, 0, 0);
    static readonly TimeSpan Week = TimeSpan.FromDays(7);
    const string WeeklyEventButton = "rightQuestsPanel/scrollRect/Viewport/Content/weeklyEventQuestButtonPrefab(Clone)/button";

    // From a new save: 6 stars, then the time request answers with a date an hour into the active part of the
    // cycle after next (as NTP's answer sets NTP.Date, which ConfigAndDateLoader follows); the event's button
    // appears on the map and a tap on it opens WeeklyEventMenu. The unreachable server's errors show in the phone's
    // dialog, one after another; a tap on its OK closes each.
    static void OpenTheWeeklyEventMenuByItsButton()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        MissionsStorage.Instance.AddMissionWin(FirstMissionId, 3, 100);
        MissionsStorage.Instance.AddMissionWin(FirstMissionId + 1, 3, 100);
        Assert.True(WeeklyEventManager.Instance.IsFeatureAvailable);

        long cycle = (ConfigAndDateLoader.Instance.NTPBasedDate - EventsStart).Ticks / Week.Ticks + 2;
        var date = EventsStart + TimeSpan.FromTicks(Week.Ticks * cycle) + TimeSpan.FromHours(1);
        typeof(NTP).GetProperty("Date").SetValue(NTP.Instance, date);
        TestGame.RunUntil(() => GameHost.Screen().Contains(WeeklyEventButton), 300, "the event's button");
        Assert.True(GameHost.Tap(WeeklyEventButton));
        Assert.IsType(Type.GetType("WeeklyEventMenu, Game", true), MenuManager.Instance.CurrentMenu);
        TestGame.RunUntil(() => WeeklyEventManager.Instance.AllCommandsExecuted, 900, "the weekly-events server to fail");
        while (GameHost.Screen().Contains("dialog: \"Unknown error"))
            Assert.True(GameHost.Tap("dialog/positive"));
    }

    // Job 19: a profile that had won a mission before the book held anything gets its mission's
    // creatures registered on load; the bottom panel's zombiepedia button opens the book at the spread
    // showing it and marks it visited, and its page shows its description; a drag of the right page to the
    // left turns to the next spread, and the left arrow turns back to the first page, which shows it again. No
    // text is missing from the localization meanwhile.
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
        TestGame.CloseTheOffer();
        TestGame.RunUntil(() => MenuManager.Instance != null && MenuManager.Instance.BottomButtonsPanel.gameObject.activeInHierarchy, 300, "the bottom panel to show");
        GameHost.Run(90);
        var book = ZombiepediaManager.Instance;
        Assert.True(book.UnitsUnlockedCount > 0);
        var unit = book.NotVisitedUnits.First();
        Assert.Equal(0, book.LastPage);
        Assert.True(book.FirstPageReached());
        var untranslated = new System.Collections.Generic.List<string>();
        UnityEngine.Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("translation not found")) untranslated.Add(text); };

        // The first spread shows the new creature, which opening the book marks visited.
        Assert.True(GameHost.Tap("bottomButtonsPanel/zombiepediaButton"));
        Assert.IsType<ZombiepediaMenu>(MenuManager.Instance.CurrentMenu);
        Assert.Contains(book.CreaturesAtPages(), p => p.UnitType == unit);
        Assert.DoesNotContain(unit, book.NotVisitedUnits);
        var menu = (ZombiepediaMenu)MenuManager.Instance.CurrentMenu;
        var description = "/Renderer_3 \"" + LocalizationManager.Instance.Get("zombiepedia.unit.descr." + unit) + "\"";
        TestGame.RunUntil(() => !menu.Rendering, 150, "the pages to render");
        Assert.Contains(description, GameHost.Screen());
        Assert.DoesNotContain("leftButton", GameHost.Screen());
        var right = GameHost.ScreenPoint(GameHost.Find("pointerEventsRight"));
        Assert.True(GameHost.Drag("pointerEventsRight", right.x - 300, right.y));
        TestGame.RunUntil(() => book.LastPage == 2, 150, "the page to turn");
        Assert.True(book.LastPageReached());

        GameHost.Run(60);
        Assert.True(GameHost.Tap("leftButton"));
        TestGame.RunUntil(() => book.LastPage == 0 && !menu.Rendering, 150, "the page to turn back");
        Assert.True(book.FirstPageReached());
        Assert.Contains(description, GameHost.Screen());
        Assert.Empty(untranslated);
        GameHost.Stop();
    }

    // Job 19: in mission 2 (mission 1 won, its tutorials passed) the first zombie new to the book shows the battle's
    // new-unit button; its tap opens NewUnitFotoMenu with that unit's name and description (no raw key) and marks the
    // unit visited; the menu's OK closes it. Nothing throws meanwhile.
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
        var screen = GameHost.Screen();
        Assert.Contains("NewUnitFotoMenu(Clone)/zombieNameLabel \"" + LocalizationManager.Instance.Get("zombiepedia.unit.name." + unit) + "\"", screen);
        Assert.DoesNotContain("\"zombiepedia.unit.", screen);
        Assert.DoesNotContain(unit, ZombiepediaManager.Instance.NotVisitedUnits);
        Assert.False(GameController.Instance.NewUnitBattleButton.gameObject.activeSelf);

        Assert.True(GameHost.Tap("NewUnitFotoMenu(Clone)/buttonOk"));
        Assert.Null(MenuManager.Instance.CurrentMenu);
        Assert.DoesNotContain("NewUnitFotoMenu", GameHost.Screen());
        Assert.Empty(exceptions);
        GameHost.Stop();
    }

    // Job 32: nobody is signed in, so PvP stays unavailable and the map shows no PvP button (leaderBoardButton);
    // opponents come only from the PvP server (not reachable here). A player's taps show the bus (its parts take
    // their slots); then the opponent comes as the server serves one (the deck and bus SendDeck sends, here the
    // player's own), read by PVPManager.ParseEnemy, and the battle loads as PVPMenu's fight loads it. The units fight
    // until PVPBattleJudge finds a side empty, EndPVPBattleMenu shows the result and its OK returns to the map.
    [Fact]
    public void PvpBattleFromAnOpponentsDeckIsJudged() => TestGame.Fresh(Pvp);

    static void Pvp()
    {
        var exceptions = new System.Collections.Generic.List<string>();
        UnityEngine.Application.logMessageReceivedThreaded += (text, stack, type) => { if (type == UnityEngine.LogType.Exception) lock (exceptions) exceptions.Add(text + " " + stack); };
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        Assert.Equal(PVPManager.PVPAvailability.Unavailable, PVPManager.Instance.PVPAvailabilityState);
        Assert.DoesNotContain("leaderBoardButton", GameHost.Screen());
        Assert.True(GameHost.Tap("bottomButtonsPanel/busUpgradeButton"));
        Assert.True(GameHost.Tap("BusUpgradeMenu(Clone)/buttonClose"));

        var deck = UnitsManager.Instance.UnitsSelectedForBattle.Select((type, slot) => new PVPUnit(type, (byte)slot)).ToList();
        var sent = PVPUnitsSerializer.Serialize(deck, PVPUnitsSerializer.PVPUnitsSerializerOptions.WithUpgradeRates);
        var served = new JObject { ["userId"] = "opponent", ["nick"] = "Opponent",
            ["deck"] = Convert.ToBase64String(sent.Select(t => (byte)(int)t).ToArray()), ["bus"] = BusManager.Instance.GetBusInfoForPVPServer() };
        var enemy = (PVPEnemy)typeof(PVPManager).GetMethod("ParseEnemy", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { served });
        Assert.Equal(deck.Select(u => u.CreatureType), enemy.Deck.Select(u => u.CreatureType));
        MapController.Instance.LoadPvP(new PVPBattleSettings(PVPBattleSettings.BattleMode.User, deck, new[] { enemy }.ToList(), 0, PVPManager.Instance.LastKnownLeague));
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the PvP battle to load");
        Assert.Equal(GameController.Mode.PvP, GameController.Settings.Mode);
        Assert.Equal(deck.Count, GameController.Instance.UnitRegister.RightUnits.Count());

        int coins = MoneyManager.Instance.Coins;
        TestGame.RunUntil(() => GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress, 1500, "the judge");
        bool won = GameController.Instance.BattleState == GameController.BattleStateEnum.LeftTeamWon;
        Assert.Empty(won ? GameController.Instance.UnitRegister.RightUnits : GameController.Instance.UnitRegister.LeftUnits);
        TestGame.RunUntil(() => GameHost.Find("EndPVPBattleMenu(Clone)/buttonOk") != null, 150, "EndPVPBattleMenu's OK");
        Assert.Contains(won ? "mainText \"Victory!\"" : "defeateText \"Defeat\"", GameHost.Screen());
        Assert.Equal(won ? coins + 10 : coins, MoneyManager.Instance.Coins);
        Assert.True(GameHost.Tap("EndPVPBattleMenu(Clone)/buttonOk"));
        TestGame.RunUntil(() => MapController.Instance != null, 300, "the map");
        GameHost.Run(60);
        Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        GameHost.Stop();
    }

    // Job 33: nobody is signed in to Facebook. The weekly event menu's login button (opened from its quest
    // button; its FB login here does nothing) leaves the player logged out, with no token, no friend list,
    // nothing given and the menu as it was; after the menu closes the map has no inbox quest button.
    [Fact]
    public void FacebookFollowsTheNotSignedInAnswer() => TestGame.Fresh(Facebook);

    static void Facebook()
    {
        OpenTheWeeklyEventMenuByItsButton();
        var menuType = Type.GetType("WeeklyEventMenu, Game", true);
        int coins = MoneyManager.Instance.Coins;
        const string LoginButton = "faceBookLoginSwitcher/faceBookLoginButton \"Friends' results:\" \"Log in\"";
        Assert.Contains(LoginButton, GameHost.Screen());

        Assert.True(GameHost.Tap("faceBookLoginSwitcher/faceBookLoginButton"));
        GameHost.Run(10);
        var login = FacebookManager.FbLogin;
        Assert.Equal(FbLogin.LoginState.LoggedOut, login.State);
        Assert.Equal(string.Empty, login.AccessToken);
        Assert.IsType(menuType, MenuManager.Instance.CurrentMenu);
        Assert.Contains(LoginButton, GameHost.Screen());
        Assert.Equal(coins, MoneyManager.Instance.Coins);
        Assert.False(FacebookManager.FbFriends.HasFriendList);
        Assert.True(GameHost.Tap("WeeklyEventMenu(Clone)/buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 60, "the menu to close");
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<BaseQuestButton>(), b => b.Type == BaseQuestButton.QuestType.Inbox);
        GameHost.Stop();
    }

    // Job 36: the set-discussion deep links come from the config; the Android build opens one through KTPlay:
    // its object is made and, nobody being signed in to Play Games (which has no login view), the open waits for
    // the SDK, which the stand-in never makes available, until it is quit. With param_KTPlayUnlockStars earned
    // the map's bottom panel shows the KTPlay button; a tap asks the stand-in to show, so no rewards are dispatched.
    [Fact]
    public void KTPlayDeepLinkFromConfigWaitsForTheSdk()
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
        GameHost.Run(30);
        Assert.True(ktplay.ObjectInstantiated);
        Assert.True(process.IsProcessing(KTPlayDeeplink.ProcessingStage.WaitingKTPlayAvailable));
        ktplay.Deeplink.ForceQuit();
        Assert.Equal(KTPlayDeeplink.FailedReason.ForceQuit, process.Failure);
        Assert.False(KTPlayDeeplink.Instance.HasOpeningProcess);

        TestGame.RunUntil(() => MissionsStorage.Instance.MissionIdToGiveReward == 0, 300, "the win's reward");
        GameHost.Run(30);
        int coins = MoneyManager.Instance.Coins;
        Assert.True(GameHost.Tap("bottomButtonsPanel/ktplayButton"));
        Assert.True(TutorialStorage.Instance.IsTutorialPassed("tutorialKTPlay"));
        Assert.Equal(coins, MoneyManager.Instance.Coins);
        GameHost.Stop();
    }
}
