// Jobs 39 (time keeping), 40 (crash and log reports), 41 (debug menu), each from the game's start.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;
using Xunit;

public class ServiceTests
{
    // Job 39: the game's date comes from the time request (NTPOperation; in the first commit it answers with
    // the device clock), then runs on with the frames' unscaled time, and stands still while the game is paused.
    [Fact]
    public void GameDateComesFromTheTimeRequestAndRunsOnlyWhileNotPaused() => TestGame.Fresh(Time_);

    static void Time_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        var loader = ConfigAndDateLoader.Instance;
        Assert.True(NTP.Instance.IsSuccess);
        Assert.Equal(ConfigAndDateLoader.LoadOperation.Success, loader.DateLoadStatus);
        Assert.InRange(loader.NTPBasedDate, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

        var before = loader.NTPBasedDate;
        GameHost.Run(30);
        Assert.InRange((loader.NTPBasedDate - before).TotalSeconds, 0.9, 1.1);

        EngineLoop.Pause(true);
        Assert.True(loader.IsDatePaused);
        var paused = loader.NTPBasedDate;
        GameHost.Run(30);
        Assert.Equal(paused, loader.NTPBasedDate);
        GameHost.Stop();
    }

    // Job 40: once the crash handler is set up (Game.Awake does so only for a verified package signature,
    // which no stand-in gives, so the test makes that call), an error thrown in the frame loop is caught: the
    // game is marked crashed, the error is kept for the next launch, and progress is no longer saved over.
    // The log upload answers that nothing is logged in an App Store build.
    [Fact]
    public void UnhandledErrorIsCaughtAndStopsSaving() => TestGame.Fresh(Crash_);

    static IEnumerator Throws()
    {
        yield return null;
        throw new InvalidOperationException("boom in a coroutine");
    }

    static void Crash_()
    {
        var dir = TestGame.NewSaveDir();
        TestGame.StartToMap(dir);
        CrashHandler.Instance.Init();
        var sav = Path.Combine(dir, "26100.sav");
        SaveGameService.Instance.SaveUserData("before");
        var saved = File.ReadAllText(sav);

        Game.Instance.StartCoroutine(Throws());
        GameHost.Run(5);
        Assert.True(Game.Instance.IsCrashed);
        Assert.Contains("boom in a coroutine", File.ReadAllText(Path.Combine(dir, "LastLaunchException.txt")));

        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 50);
        SaveGameService.Instance.SaveUserData("after the crash");
        Assert.Equal(saved, File.ReadAllText(sav));

        // DebugMenu.OnUploadLogsButtonClicked's call
        string answer = null;
        LogCollector.Instance.Upload(message => answer = message);
        Assert.Equal("Error: not logging", answer);
        GameHost.Stop();
    }

    // Job 41: the debug menu's actions by taps: its currency panel's "add many" gives 1000 coins, "add rank" reaches
    // the top rank, whose experience bar reads full, "open progress" (reload the map, then unlock every unit) leaves
    // every human unit claimed in the player's profile. This production build hides the profile menu's debug button
    // (Game.IsAppStore), so the menu opens by the call that button makes.
    [Fact]
    public void DebugActionsAddCoinsAndUnlockEveryUnit() => TestGame.Fresh(Debug_);

    static int ClaimedUnits() =>
        ((string)JObject.Parse(SyncManager.Instance.GetJsonForServerProfile())["UnitsManager.ClaimedUnits"])
            .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;

    static void Debug_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        TestGame.RunUntil(() => MenuManager.Instance != null && MenuManager.Instance.BottomButtonsPanel.gameObject.activeInHierarchy, 300, "the bottom panel to show");
        GameHost.Run(90);
        int humans = UnitsManager.Instance.HumanUnits.Count();
        Assert.True(ClaimedUnits() < humans);
        int coins = MoneyManager.Instance.Coins;
        MenuManager.Instance.Present<DebugMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus);
        GameHost.Run(30);

        Assert.True(GameHost.Tap("currencyPanel/currencyAddMany"));
        Assert.Equal(coins + 1000, MoneyManager.Instance.Coins);
        Assert.Contains("currencyCount \"" + (coins + 1000) + "\"", GameHost.Screen());

        // "Add rank" gives the XP that the next rank lacks (each rank's menu taken by its OK); at the top rank, with
        // just its XP, the bar reads full.
        var rank = RankStorage.Instance;
        for (int taps = 0; rank.PlayerLevel < rank.MaxPlayerLevel; taps++)
        {
            Assert.True(taps < rank.MaxPlayerLevel, "the top rank");
            Assert.True(GameHost.Tap("DebugMenu(Clone)/buttonAddRank"));
            TestGame.RunUntil(() => GameHost.Find("RankGainedMenu(Clone)/buttonOk") != null, 300, "the rank menu's OK");
            Assert.True(GameHost.Tap("RankGainedMenu(Clone)/buttonOk"));
        }
        Assert.Equal(rank.MaxXP, rank.XP);
        Assert.Equal(1f, rank.PlayerExpPercentToNextRank);

        Assert.True(GameHost.Tap("DebugMenu(Clone)/openProgress"));
        TestGame.RunUntil(() => GameHost.LoadedScenes.Count(s => s == "Map") == 2 && MapController.Instance != null, 900, "the map to reload");
        GameHost.Run(30);
        Assert.Equal(humans, ClaimedUnits());
        GameHost.Stop();
    }
}
