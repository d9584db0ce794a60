// Jobs 28-31, 34, 35, 37, 38, 43: notifications, language, settings and pause, tutorial, analytics,
// achievements, privacy, rate the game, links. Each start runs in a fresh AppDomain (TestGame.Fresh).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Amazon.KinesisFirehose;
using UnityEngine;
using Xunit;

public class ServicesSettingsTests
{
    /// Quits as a phone does: the game goes to the background first, where it saves (SaveGameService
    /// saves on Game.ApplicationPaused), then the engine quits.
    static void SaveAndQuit()
    {
        EngineLoop.Pause(true);
        GameHost.Stop();
    }

    static List<string> CaptureLog()
    {
        var lines = new List<string>();
        Application.logMessageReceived += (text, stack, type) => { lock (lines) lines.Add(text); };
        return lines;
    }

    // Job 28: going to the background (Game.OnApplicationPause -> NotificationManager) schedules the
    // reminders the state calls for: spent fuel gives a "fuel full" reminder due when the fuel refills.
    // With notifications switched off (ProfileMenu's toggle handler) all reminders are cleared instead.
    [Fact]
    public void PauseSchedulesTheFuelReminderUnlessNotificationsAreOff() => TestGame.Fresh(PauseSchedulesTheFuelReminder_);

    static void PauseSchedulesTheFuelReminder_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var log = CaptureLog();
        StaminaManager.Instance.Remove(10);
        var due = StaminaManager.Instance.GetTimeUntilStaminaFill();
        Assert.True(due > TimeSpan.FromSeconds(1));

        EngineLoop.Pause(true);
        var scheduled = log.Where(l => l.StartsWith("Scheduling notification")).ToList();
        var fuel = Assert.Single(scheduled, l => l.Contains("{\"id\":\"StaminaFull\"}"));
        var fireAfter = double.Parse(fuel.Substring(fuel.IndexOf("FireAfter: ") + 11).Split('s')[0]);
        Assert.InRange(fireAfter, due.TotalSeconds - 5, due.TotalSeconds);

        EngineLoop.Pause(false);
        log.Clear();
        Settings.Instance.LocalSave.IsNotificationsEnabled = false;
        Assert.False(NotificationManager.Instance.CanSendNotifications);
        EngineLoop.Pause(true);
        Assert.DoesNotContain(log, l => l.StartsWith("Scheduling notification"));
        Assert.Contains("IOSUIApplication.CancelAllLocalNotifications", log);
        GameHost.Stop();
    }

    // Job 28: the inbox, opened as its quest button does (QuestsPanel: Present<InboxMenu>()), lists the Facebook
    // requests it holds: with nobody signed in there are none, so it shows no entry; accept-all with a full
    // tank warns that the fuel is full; the close button closes it.
    [Fact]
    public void TheInboxListsItsEntriesNoneWhileSignedOut() => TestGame.Fresh(Inbox_);

    static void Inbox_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        var log = CaptureLog();
        MenuManager.Instance.Present<InboxMenu>();
        GameHost.Run(15);
        var screen = GameHost.Screen();
        Assert.Contains("menus: InboxMenu", screen);
        Assert.Contains("caption \"Inbox\"", screen);
        Assert.Contains("buttonAcceptAll \"Accept all\"", screen);
        Assert.DoesNotContain("scrollContent/", screen);
        Assert.Empty(FacebookManager.FbRequests.Inbox);
        Assert.Contains("DoLoadInbox, friend list not loaded", log);

        Assert.True(GameHost.Tap("buttonAcceptAll"));
        Assert.Contains("WarningMessageManager.ShowMessage 'Your fuel tank is full.'", log);
        Assert.True(GameHost.Tap("InboxMenu(Clone)/buttonClose"));
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 60, "the inbox to close");
        GameHost.Stop();
    }

    // Job 29: the language chosen in the language menu (LanguageSelectMenu sets
    // LocalizationManager.CurrentLanguage) gives that language's texts and fonts, and comes back after a
    // restart. A first launch takes the device's language, zh when the device's one is not offered.
    [Fact]
    public void ChosenLanguageIsShownAndSaved()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(ChooseLanguage_);
        TestGame.Fresh(LanguageReloaded_);
    }

    static void ChooseLanguage_()
    {
        EngineLoop.SystemLanguage = SystemLanguage.Japanese;
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(LocalizationManager.Language.Chinese, LocalizationManager.Instance.CurrentLanguage);
        Assert.Equal(FontsController.FontsLibraryType.Asian, Game.Instance.FontsController.CurrentLibrary);

        LocalizationManager.Instance.CurrentLanguage = LocalizationManager.Language.French;
        Assert.Equal("Chargement...", LocalizationManager.Instance.Get("gui.loadingBarText"));
        Assert.Equal(FontsController.FontsLibraryType.Eu, Game.Instance.FontsController.CurrentLibrary);
        // A key without a French text shows the key itself.
        Assert.Equal("tip.loading.1", LocalizationManager.Instance.Get("tip.loading.1"));
        SaveAndQuit();
    }

    static void LanguageReloaded_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(LocalizationManager.Language.French, LocalizationManager.Instance.CurrentLanguage);
        Assert.Equal("Chargement...", LocalizationManager.Instance.Get("gui.loadingBarText"));
        GameHost.Stop();
    }

    // Job 30: the settings changed by tapping the profile menu's toggles (the rank bar's button opens it), and the
    // player's name typed into the device keyboard that its edit button opens (ProfileMenu.CoEditName: an empty name
    // keeps the old one), are saved and come back after a restart, in the settings and in the menu. The phone's back
    // key on the map asks whether to quit.
    [Fact]
    public void ChangedSettingsAreSaved()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(ChangeSettings_);
        TestGame.Fresh(SettingsReloaded_);
    }

    static void ToMapScreen()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.CloseTheOfferedBattle(); // a map without a won battle offers the first battle, which covers the map
    }

    static UnityEngine.UI.Toggle Toggle(string name) { return GameHost.Find(name + "/prefab(Clone)").GetComponent<UnityEngine.UI.Toggle>(); }

    static void ChangeSettings_()
    {
        ToMapScreen();
        GameHost.Back();
        Assert.IsType<QuitConfirmMenu>(MenuManager.Instance.CurrentMenu);
        Assert.True(GameHost.Tap("buttonNo"));
        Assert.Null(MenuManager.Instance.CurrentMenu);
        var local = Settings.Instance.LocalSave;
        Assert.True(local.IsMusicOn && local.IsTipsEnabled && local.IsSoundOn);
        Assert.True(GameHost.Tap("rankBtn"));
        Assert.IsType<ProfileMenu>(MenuManager.Instance.CurrentMenu);
        Assert.True(GameHost.Tap("musicToggle/prefab(Clone)"));
        Assert.True(GameHost.Tap("tipsToggle/prefab(Clone)"));
        Assert.False(local.IsMusicOn);
        Assert.False(local.IsTipsEnabled);
        Assert.True(GameHost.Tap("buttonEdit"));
        Assert.True(GameHost.KeyboardType("Zed"));
        Assert.True(GameHost.KeyboardDone());
        Assert.Contains("playerName \"Zed\"", GameHost.Screen());
        Assert.True(GameHost.Tap("buttonEdit"));
        Assert.True(GameHost.KeyboardType(""));
        Assert.True(GameHost.KeyboardDone());
        Assert.Equal("Zed", Settings.Instance.PlayerName);
        Assert.True(GameHost.Tap("buttonClose"));
        SaveAndQuit();
    }

    static void SettingsReloaded_()
    {
        ToMapScreen();
        var local = Settings.Instance.LocalSave;
        Assert.False(local.IsMusicOn);
        Assert.False(local.IsTipsEnabled);
        Assert.True(local.IsSoundOn);
        Assert.True(GameHost.Tap("rankBtn"));
        Assert.False(Toggle("musicToggle").isOn);
        Assert.False(Toggle("tipsToggle").isOn);
        Assert.True(Toggle("soundToggle").isOn);
        Assert.Contains("playerName \"Zed\"", GameHost.Screen());
        GameHost.Stop();
    }

    // Job 30: the battle HUD's pause button (wired in the scene to MenuManager.PresentPauseMenu), or the phone's
    // back key, pauses the battle under PauseMenu, and no fixed steps run; its resume button goes on at the battle
    // speed; its stamina retry takes the mission's fuel and plays it again; with too little fuel no retry shows (the video retry needs an ad, and the
    // ad stand-in has none); its menu button records the exit and leaves to the map.
    [Fact]
    public void PauseStopsTheBattle()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(MapBattleTests.WinFirst_);
        TestGame.Fresh(PauseStopsTheBattle_);
    }

    static void PauseStopsTheBattle_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.RunUntil(() => MapController.Instance.MapGenerator.AreAllTilesInitialized, 600, "the map's tiles");
        MapController.Instance.LoadBattle(MissionsStorage.Instance.Missions[2]);
        TestGame.RunUntil(() => GameController.Instance != null, 300, "the battle scene");
        int steps = 0;
        GameController.Instance.FixedUpdateEvent += () => steps++;
        TestGame.RunUntil(() => steps > 0, 300, "the battle's fixed steps");

        Assert.True(GameHost.Tap("pauseButton"));
        Assert.IsType<PauseMenu>(GameHost.OpenMenus().Single());
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("PauseMenu(Clone)/textLevelName \"Mission 2\"", GameHost.Screen());
        steps = 0;
        GameHost.Run(30);
        Assert.Equal(0, steps);

        Assert.True(GameHost.Tap("buttonResume"));
        Assert.Empty(GameHost.OpenMenus());
        Assert.Equal(GameController.Instance.BattleSpeed, Time.timeScale);
        Assert.True(steps > 0);
        GameHost.Back();
        Assert.IsType<PauseMenu>(GameHost.OpenMenus().Single());
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameHost.Tap("buttonResume"));

        int fuel = StaminaManager.Instance.Stamina;
        var first = GameController.Instance;
        Assert.True(GameHost.Tap("pauseButton"));
        Assert.True(GameHost.Tap("PauseMenu(Clone)/retryStaminaButtonHolder/prefab(Clone)/buttonRetry"));
        TestGame.RunUntil(() => GameController.Instance != null && !ReferenceEquals(GameController.Instance, first), 300, "the battle to restart");
        Assert.Equal(fuel - WebConfigParams.Instance.StaminaSpendBattle, StaminaManager.Instance.Stamina);
        Assert.False(GameController.Instance.IsBattlePaused);

        StaminaManager.Instance.Remove(StaminaManager.Instance.Stamina);
        Assert.True(GameHost.Tap("pauseButton"));
        var screen = GameHost.Screen();
        Assert.DoesNotContain("buttonRetry", screen);
        Assert.DoesNotContain("buttonVideo", screen);
        Assert.True(GameHost.Tap("buttonMenu"));
        TestGame.RunUntil(() => MapController.Instance != null, 300, "the map");
        Assert.Equal(MissionsStorage.MissionResult.Exit, MissionsStorage.Instance.LastMissionResult);
        Assert.Equal(0, StaminaManager.Instance.Stamina);
        GameHost.Stop();
    }

    // Job 31: the start-mission tutorial advances only on its missions in their order (1, 102, 103;
    // a win of mission 1 reports to it through MissionsStorage.AddMissionWin), is passed once, and
    // passed tutorials are remembered after a restart.
    [Fact]
    public void TutorialStepsRunInOrderAndAreRemembered()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(PassTutorial_);
        TestGame.Fresh(TutorialReloaded_);
    }

    static void PassTutorial_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var storage = TutorialStorage.Instance;
        var startMission = (TutorialStartMission)storage.GetTutorialWithCounter(TutorialStorage.TutorialStartMissionKey);
        var passed = new List<string>();
        storage.TutorialPassed += passed.Add;
        Assert.Equal(1, startMission.WaitingMission);

        storage.UpdateTutorial(TutorialStorage.TutorialStartMissionKey, 102); // out of order: no step
        Assert.Equal(0, startMission.Current);
        MissionsStorage.Instance.AddMissionWin(MissionsStorage.Instance.FirstMission.Id, 3, 100);
        Assert.Equal(1, startMission.Current);
        storage.UpdateTutorial(TutorialStorage.TutorialStartMissionKey, 103);
        Assert.Equal(1, startMission.Current);
        storage.UpdateTutorial(TutorialStorage.TutorialStartMissionKey, 102);
        storage.UpdateTutorial(TutorialStorage.TutorialStartMissionKey, 103);
        Assert.True(storage.IsTutorialPassed(TutorialStorage.TutorialStartMissionKey));

        Assert.False(storage.IsTutorialPassed(TutorialStorage.TutorialBuyUnit));
        storage.UpdateTutorial(TutorialStorage.TutorialBuyUnit);
        storage.UpdateTutorial(TutorialStorage.TutorialBuyUnit);
        Assert.Equal(new[] { TutorialStorage.TutorialStartMissionKey, TutorialStorage.TutorialBuyUnit }, passed);
        SaveAndQuit();
    }

    static void TutorialReloaded_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var storage = TutorialStorage.Instance;
        Assert.True(storage.IsTutorialPassed(TutorialStorage.TutorialStartMissionKey));
        Assert.True(storage.IsTutorialPassed(TutorialStorage.TutorialBuyUnit));
        Assert.False(storage.IsTutorialPassed(TutorialStorage.TutorialUnitsUpgrade));
        Assert.Equal(0, storage.GetTutorialWithCounter(TutorialStorage.TutorialStaminaTile).Current);
        GameHost.Stop();
    }

    static List<string> ReceivedRecords()
    {
        lock (AmazonKinesisFirehoseClient.ReceivedRecords)
            return AmazonKinesisFirehoseClient.ReceivedRecords.Select(r => Encoding.UTF8.GetString(r.Data)).ToList();
    }

    // Job 34: the package signature can't be verified here (AndroidSignChecker answers "not verified"),
    // so the game counts as modified and Analytics.Init turns analytics off: no Firehose is made and
    // events go nowhere.
    [Fact]
    public void AnalyticsIsOffWhileTheSignatureIsUnverified() => TestGame.Fresh(AnalyticsOff_);

    static void AnalyticsOff_()
    {
        var dir = TestGame.NewSaveDir();
        TestGame.StartToMap(dir);
        Assert.True(Game.IsModified);
        Analytics.Instance.LogEventCompletedTutorial(1, 2);
        GameHost.Run(30);
        Assert.Empty(ReceivedRecords());
        Assert.False(Directory.Exists(Path.Combine(dir, "firehose")));
        GameHost.Stop();
    }

    // Job 34: the Firehose queue Analytics writes to (AWSKinesisFirehose): the first record goes to the
    // stream at once; a record within the next minute waits in the queue file; a forced record takes
    // the queue with it as one newline-separated record, in order.
    [Fact]
    public void FirehoseSendsQueuedRecordsInBatches() => TestGame.Fresh(FirehoseBatches_);

    static void FirehoseBatches_()
    {
        var dir = TestGame.NewSaveDir();
        TestGame.StartToMap(dir); // runs the frames that hand the stream's answers to the main thread
        var firehose = new AWSKinesisFirehose("key", "secret", "TestStream", Amazon.RegionEndpoint.USEast1);
        try
        {
            var queue = Path.Combine(dir, "firehose", "TestStream.log");
            firehose.PutRecord("{\"event\":\"first\"}");
            TestGame.RunUntil(() => ReceivedRecords().Count == 1, 100, "the first record");
            Assert.Equal("{\"event\":\"first\"}\n", ReceivedRecords()[0]);

            firehose.PutRecord("{\"event\":\"second\"}");
            firehose.PutRecord("");
            // The worker thread holds the queue file open while it appends, so a read may meet it and is tried again.
            TestGame.RunUntil(() => { try { return File.Exists(queue) && File.ReadAllText(queue).Contains("second"); } catch (IOException) { return false; } }, 100, "the queued record");
            GameHost.Run(10);
            Assert.Single(ReceivedRecords());

            firehose.PutRecord("{\"event\":\"third\"}", force: true);
            TestGame.RunUntil(() => ReceivedRecords().Count == 2, 100, "the forced batch");
            Assert.Equal("{\"event\":\"second\"}\n{\"event\":\"third\"}\n", ReceivedRecords()[1]);
            Assert.All(AmazonKinesisFirehoseClient.ReceivedRecords, r => Assert.Equal("TestStream", r.DeliveryStreamName));
        }
        finally
        {
            firehose.Dispose();
        }
        GameHost.Stop();
    }

    // Job 37: consent withdrawn (the privacy menu's withdraw button, then Yes) and given again (the toggle,
    // then OK) by taps is saved with the player's data, and a withdrawal saved is still withdrawn at the
    // next start (a first start, with nothing saved, begins accepted). The profile menu hides its privacy
    // button in this build (ProfileMenu.Awake), so the privacy menu opens by the call that button makes.
    [Fact]
    public void ConsentIsWithdrawnGivenAndSaved()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(WithdrawConsent_);
        TestGame.Fresh(ConsentReloaded_);
    }

    static void WithdrawConsent_()
    {
        ToMapScreen();
        var log = CaptureLog();
        var privacy = PrivacyManager.Instance;
        Assert.Equal(PrivacyManager.State.AcceptedByUser, privacy.PrivacyState);
        int accepted = 0;
        privacy.Accepted += () => accepted++;
        MenuManager.Instance.Present<PrivacyAcceptMenu>(m => m.Init(PrivacyAcceptMenu.Mode.AlreadyAccepted), MenuManager.PresentMenuOptions.HideTopMenu);
        GameHost.Run(30);

        Assert.True(GameHost.Tap("buttonWithdraw"));
        Assert.IsType<PrivacyWithdrawMenu>(MenuManager.Instance.CurrentMenu);
        Assert.True(GameHost.Tap("buttonYes"));
        Assert.Equal(PrivacyManager.State.NeedAccept, privacy.PrivacyState);
        Assert.IsType<PrivacyAcceptMenu>(MenuManager.Instance.CurrentMenu);
        Assert.True(GameHost.Tap("buttonOk")); // the toggle is off: OK is grey and does nothing
        Assert.Equal(PrivacyManager.State.NeedAccept, privacy.PrivacyState);
        Assert.True(GameHost.Tap("prefabInstanceToggle/prefab(Clone)"));
        Assert.True(GameHost.Tap("buttonOk"));
        Assert.Equal(1, accepted);
        Assert.Equal(PrivacyManager.State.AcceptedByUser, privacy.PrivacyState);
        Assert.Null(MenuManager.Instance.CurrentMenu);

        MenuManager.Instance.Present<PrivacyAcceptMenu>(m => m.Init(PrivacyAcceptMenu.Mode.AlreadyAccepted), MenuManager.PresentMenuOptions.HideTopMenu);
        GameHost.Run(30);
        Assert.True(GameHost.Tap("buttonWithdraw"));
        Assert.True(GameHost.Tap("buttonYes"));
        SaveAndQuit();
        Assert.Contains(log, l => l.StartsWith("SyncManager, set value to Cognito:") && l.Contains("\"Privacy.IsAccepted\":0"));
    }

    static void ConsentReloaded_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Equal(PrivacyManager.State.NeedAccept, PrivacyManager.Instance.PrivacyState);
        GameHost.Stop();
    }

    // Job 35: the Android build's leaderboard is Google Play Games, where nobody is signed in: the profile
    // menu's achievements button (AuthenticateAndExecuteActionOrShowWarning) shows the warning instead of the
    // achievements, and a three-star win posts nothing.
    [Fact]
    public void AchievementsFollowTheNotSignedInLeaderboard() => TestGame.Fresh(AchievementsNotSignedIn_);

    static void AchievementsNotSignedIn_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var log = CaptureLog();
        // LeaderboardService is internal to the game's assembly: reached by reflection.
        var type = typeof(Game).Assembly.GetType("Leaderboards.LeaderboardService");
        var service = type.GetProperty("Instance").GetValue(null);
        Func<string, bool> flag = name => (bool)type.GetProperty(name).GetValue(service);
        Assert.True(flag("IsGooglePlayGames"));
        Assert.False(flag("IsAuthenticated"));

        bool shown = false;
        Action showAchievements = () => shown = AchievementService.Instance.Show();
        type.GetMethod("AuthenticateAndExecuteActionOrShowWarning").Invoke(service, new object[] { showAchievements });
        Assert.False(shown);
        Assert.Contains("WarningMessageManager.ShowMessage 'Sign in to Google Play Games first.'", log);

        MissionsStorage.Instance.AddMissionWin(MissionsStorage.Instance.FirstMission.Id, 3, 100);
        Assert.DoesNotContain(log, l => l.StartsWith("Posting achs"));
        GameHost.Stop();
    }

    // Job 38: wins count toward the rate prompt and are saved; the tenth win puts the rate quest's button on the
    // map's left quests panel; a tap opens RateGameMenu, whose "later" starts the count again and whose "rate"
    // opens the store's review page (Application.OpenURL) and ends the asking.
    [Fact]
    public void RatePromptShowsAfterTenWinsAndRemembersTheAnswer()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(NineWins_);
        TestGame.Fresh(TenthWinAsks_);
    }

    static void Win(int times)
    {
        for (int i = 0; i < times; i++)
            MissionsStorage.Instance.AddMissionWin(MissionsStorage.Instance.FirstMission.Id, 1, 100);
    }

    // The rate quest's button, told from the other quest buttons by its look.
    static GameObject RateButton => UnityEngine.Object.FindObjectsOfType<BaseQuestButton>()
        .Where(b => b.Type == BaseQuestButton.QuestType.RateGame && b.IsInteractable).Select(b => b.Button.gameObject).FirstOrDefault();

    static void NineWins_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Win(9);
        GameHost.Run(30);
        Assert.Null(RateButton);
        SaveAndQuit();
    }

    static void TenthWinAsks_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        TestGame.CloseTheOffer();
        GameHost.Run(30);
        Win(1);
        GameHost.Run(30);
        Assert.True(GameHost.Tap(RateButton));
        Assert.IsType<RateGameMenu>(MenuManager.Instance.CurrentMenu);
        Assert.True(GameHost.Tap("buttonClose")); // later
        TestGame.RunUntil(() => MenuManager.Instance.CurrentMenu == null, 120, "the menu to close");
        GameHost.Run(30);
        Assert.Null(RateButton);
        Win(9);
        GameHost.Run(30);
        Assert.Null(RateButton);
        Win(1);
        GameHost.Run(30);

        Assert.True(GameHost.Tap(RateButton));
        Assert.True(GameHost.Tap("buttonRate"));
        Assert.Equal(new[] { PlatformConstants.WriteReviewAddress }, EngineLoop.OpenedUrls);
        Assert.True(RateGame.Instance.DidRate);
        Win(10);
        GameHost.Run(30);
        Assert.Null(RateButton);
        GameHost.Stop();
    }

    // Job 43: the cross-promotion menu's download button opens the other game's store page where it can't
    // be opened directly, once the menu has hidden, and showing the menu starts the cooldown before it may
    // appear again; the privacy menu's link opens the privacy policy. The cross-promo menu opens from its quest
    // button; the privacy menu by the call the profile menu's privacy button makes (hidden here).
    [Fact]
    public void CrossPromoLinkOpensTheStorePage() => TestGame.Fresh(CrossPromoLinksOpen_);

    static void CrossPromoLinksOpen_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.CloseTheOfferedBattle();
        var quest = SpecialQuestManager.Instance.CrossPromoQuestDA;
        Assert.False(DeeplinksManager.Instance.CanOpenDeadahead);

        // The cross-promo quest's button shows on the quests panel once the stars (config: 10) are earned and the fuel
        // runs out; its tap opens the menu.
        foreach (var id in new[] { 1, 2, 3, 4 }) MissionsStorage.Instance.AddMissionWin(id, 3, 100);
        StaminaManager.Instance.Remove(StaminaManager.Instance.Stamina);
        GameHost.Run(30);
        var button = UnityEngine.Object.FindObjectsOfType<BaseQuestButton>().Single(b => b.Type == BaseQuestButton.QuestType.DownloadDA);
        Assert.True(GameHost.Tap(button.Button.gameObject));
        Assert.IsType<CrossPromoMenu>(MenuManager.Instance.CurrentMenu);
        GameHost.Run(30);
        Assert.False(quest.IsNeedOnPanel());
        Assert.True(GameHost.Tap("buttonOpenLink"));
        TestGame.RunUntil(() => EngineLoop.OpenedUrls.Count > 0, 120, "the link to open");
        Assert.Equal(new[] { PlatformConstants.DownloadDA }, EngineLoop.OpenedUrls);
        Assert.StartsWith("https://play.google.com/store/apps/details?id=", EngineLoop.OpenedUrls[0]);
        Assert.Null(MenuManager.Instance.CurrentMenu);

        MenuManager.Instance.Present<PrivacyAcceptMenu>(m => m.Init(PrivacyAcceptMenu.Mode.AlreadyAccepted), MenuManager.PresentMenuOptions.HideTopMenu);
        GameHost.Run(30);
        Assert.True(GameHost.Tap("PrivacyAcceptMenu(Clone)/linkButton"));
        Assert.Equal(PlatformConstants.PrivacyPolicy, EngineLoop.OpenedUrls.Last());
        GameHost.Stop();
    }
}
