// Jobs 2 (save and load), 3 (remote config and A/B test), 4 (cloud save sync): each start runs in a fresh
// domain, as a new process would; a second start reads what the first left in the shared save folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.CognitoIdentity;
using Amazon.CognitoSync;
using Amazon.CognitoSync.SyncManager.Internal;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;
using Xunit;

public class SaveConfigSyncTests
{
    static string Shared(string name) => Environment.GetEnvironmentVariable("GAME_TEST_" + name);
    static void Share(string name, object value) => Environment.SetEnvironmentVariable("GAME_TEST_" + name, value.ToString());

    // ---- Job 2: save and load ------------------------------------------------------------------------

    // A first launch loads every registered saveable from its defaults; coins added and the music switched off just
    // before the player's input ends (the host then leaves the game as a phone does: paused, where it saves, then
    // quit) are loaded back by a fresh start, no longer as a first launch. The bus shown on the first launch puts its
    // wheels on (CarPartsManager.EquipPartsWithoutPosition); the level-1 bus's slots keep them on at the next
    // start, whose bus menu shows the bus with no exception.
    [Fact]
    public void ProgressSavedOnQuitIsLoadedByAFreshStart()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(FirstLaunchChangesCoins_);
        TestGame.Fresh(SecondLaunchHasThem_);
    }

    static void FirstLaunchChangesCoins_()
    {
        TestGame.StartToMap(TestGame.SharedSaveDir);
        var save = SaveGameService.Instance;
        Assert.True(save.IsFirstLaunch);
        Assert.Equal((int)save.Defaults["MoneyManager.coins_acc"], MoneyManager.Instance.Coins);
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 321);
        Share("COINS", MoneyManager.Instance.Coins);
        TestGame.CloseTheOfferedBattle();
        GameHost.Play(new StringReader("tap bottomButtonsPanel/busUpgradeButton\ntap BusUpgradeMenu(Clone)/buttonClose\ntap rankBtn\ntap musicToggle/prefab(Clone)\n"));
    }

    static void SecondLaunchHasThem_()
    {
        int exceptions = 0;
        Application.logMessageReceived += (m, t, type) => { if (type == LogType.Exception) exceptions++; };
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.False(SaveGameService.Instance.IsFirstLaunch);
        Assert.Equal(int.Parse(Shared("COINS")), MoneyManager.Instance.Coins);
        Assert.False(Settings.Instance.LocalSave.IsMusicOn);
        Assert.Contains(CarPartsManager.Instance.GetEquippedParts(CarId.Bus1), p => p.PositionID == 13); // slot Wheel1
        TestGame.CloseTheOfferedBattle();
        Assert.True(GameHost.Tap("bottomButtonsPanel/busUpgradeButton"));
        Assert.Contains(GameHost.OpenMenus(), m => m is BusUpgradeMenu);
        Assert.Equal(0, exceptions);
        GameHost.Stop();
    }

    // Migration of a save from before 1.10: the old sync cache's user id becomes the player's user id, and
    // a user found there but not on the bundled packs list is owed one pack.
    [Fact]
    public void SaveFromBefore110KeepsItsUserIdAndIsOwedAPack() => TestGame.Fresh(OldCacheMigrates_);

    static void OldCacheMigrates_()
    {
        var dir = TestGame.NewSaveDir();
        using (var old = new SQLiteLocalStorage(Path.Combine(dir, "aws_cognito_cache.db")))
        {
            old.CreateDataset("unknown", "prilevio");
            old.PutValue("unknown", "prilevio", "json", "{\"SyncManager.userId\":\"old-player-7\"}");
        }
        GameHost.Start(dir);
        TestGame.RunUntil(() => SaveGameService.Instance.IsLoaded, 600, "the save to load");
        Assert.Equal("old-player-7", SyncManager.Instance.UserId);
        Assert.Null(Migration.Instance.UserIdPre110);
        Assert.Equal(1, Migration.Instance.PacksToRefund);
        Assert.False(Migration.Instance.IsPayingUser);
        GameHost.Stop();
    }

    // A profile saved by a newer save format than this build reads (saver.version above 26100) is not
    // loaded: the game counts as crashed and never saves over it.
    [Fact]
    public void NewerSaveVersionIsNotLoadedNorOverwritten() => TestGame.Fresh(NewerVersion_);

    static void NewerVersion_()
    {
        var dir = TestGame.NewSaveDir();
        var profile = Utils.CryptUtils.EncryptString("{\"saver.version\":26200,\"MoneyManager.coins_acc\":5}", SyncManager.CognitoXorKey);
        using (var cache = new SQLiteLocalStorage(Path.Combine(dir, SQLiteLocalStorage.DatabaseFileName)))
        {
            cache.CreateDataset("unknown", "prilevio");
            cache.PutValue("unknown", "prilevio", "json", profile);
        }
        GameHost.Start(dir);
        TestGame.RunUntil(() => Game.Instance != null && Game.Instance.IsCrashed, 600, "the newer save to be refused");
        GameHost.Run(30);
        Assert.False(SaveGameService.Instance.IsLoaded);
        GameHost.Stop();
        Assert.Empty(Directory.GetFiles(dir, "*.sav"));
        using (var cache = new SQLiteLocalStorage(Path.Combine(dir, SQLiteLocalStorage.DatabaseFileName)))
            Assert.Equal(profile, cache.GetValue("unknown", "prilevio", "json"));
    }

    // ---- Job 3: remote config, its crypted backup, A/B test ------------------------------------------

    static List<string> CollectLog()
    {
        var log = new List<string>();
        Application.logMessageReceivedThreaded += (text, stack, type) => { lock (log) log.Add(text); };
        return log;
    }

    static string BackupPath(string dir, string suffix = "") =>
        Path.Combine(dir, "primarydata." + Game.ApplicationVersionShort + suffix + ".cfg");

    // The first start takes the config from the web and writes it, still crypted, as the backup; a second
    // start whose server answers 404 for the config applies that backup (a production build has no
    // bundled config to fall back to).
    [Fact]
    public void OnlineConfigIsBackedUpAndTheBackupAppliesWhenTheServerHasNone()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(OnlineConfig_);
        TestGame.Fresh(BackupConfig_);
    }

    static void OnlineConfig_()
    {
        var log = CollectLog();
        TestGame.StartToMap(TestGame.SharedSaveDir);
        Assert.Contains("Applied ONLINE config", log);
        var backup = File.ReadAllBytes(BackupPath(TestGame.SharedSaveDir));
        Assert.NotEqual((byte)'{', backup[0]); // crypted, not plain JSON
        GameHost.Stop();
    }

    static void BackupConfig_()
    {
        var log = CollectLog();
        GameHost.Start(TestGame.SharedSaveDir);
        GameHost.Server.Put(GameHost.ConfigPath, null);
        TestGame.RunUntil(() => MapController.Instance != null && ConfigAndDateLoader.Instance.IsConfigLoaded, 1500, "the map with the backup config");
        Assert.Contains("Failed to retrieve online config", log);
        Assert.Contains("Applied BACKUP config", log);
        Assert.NotNull(MissionsStorage.Instance.FirstMission);
        GameHost.Stop();
    }

    // A player the A/B backend put into a test group (kept in the local save for this app version) gets
    // the config from the group's address, not the primary one, and its backup is kept under the group's name.
    [Fact]
    public void ABTestGroupTakesItsConfigFromItsOwnAddress()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(OnlineConfig_);
        TestGame.Fresh(ABConfig_);
    }

    static void ABConfig_()
    {
        var dir = TestGame.SharedSaveDir;
        var sav = Path.Combine(dir, "26100.sav");
        var local = JObject.Parse(File.ReadAllText(sav));
        local["WebConfigABTest.LastCheckedAppVersion"] = Game.ApplicationVersionShort;
        local["WebConfigABTest.Url"] = "http://" + GameHost.ConfigHost + "/DAZW/Android/ab-group-b.cfg";
        local["WebConfigABTest.ConfigName"] = "B";
        File.WriteAllText(sav, local.ToString());
        var log = CollectLog();

        GameHost.Start(dir);
        GameHost.Server.Put("/DAZW/Android/ab-group-b.cfg", File.ReadAllBytes(BackupPath(dir)));
        GameHost.Server.Put(GameHost.ConfigPath, null);
        TestGame.RunUntil(() => MapController.Instance != null && ConfigAndDateLoader.Instance.IsConfigLoaded, 1500, "the map with the A/B config");
        Assert.True(WebConfigABTest.Instance.IsABTestingActive);
        Assert.Contains("Applied AB testing config", log);
        Assert.Equal(File.ReadAllBytes(BackupPath(dir)), File.ReadAllBytes(BackupPath(dir, "(B)")));
        GameHost.Stop();
    }

    // ---- Job 4: cloud save sync --------------------------------------------------------------------

    // Device A saves its progress into the Cognito dataset and syncs it to the (stand-in) sync service under
    // the identity the test assigns; device B, a fresh install with the same identity, syncs, gets the
    // profile back as remote records, and its server profile loader reads A's coins.
    [Fact]
    public void ProfileGoesToTheDatasetAndComesBackOnAnotherDevice()
    {
        TestGame.NewSharedSaveDir();
        TestGame.Fresh(DeviceAUploads_);
        TestGame.Fresh(DeviceBDownloads_);
    }

    static AWSCognito.SyncResult SyncAs(string player, Func<List<Amazon.CognitoSync.SyncManager.Record>, bool> onRemote = null)
    {
        AmazonCognitoIdentityClient.AssignedIdentityId = "us-east-1:" + player;
        AmazonCognitoSyncClient.RemoteStoreFilePath = Path.Combine(TestGame.SharedSaveDir, "cognito_sync_remote.json");
        AWSCognito.SyncResult? result = null;
        AWSCognito.Instance.Synchronize(SyncRequestInfo.CreateForIOS(string.Empty, player, string.Empty),
            () => { }, () => { }, records => onRemote == null || onRemote(records),
            (dataset, conflicts) => { throw new Exception("no conflict expected"); },
            (r, acc) => result = r.State);
        TestGame.RunUntil(() => result.HasValue, 600, "the sync to finish");
        return result.Value;
    }

    static void DeviceAUploads_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 777);
        Share("COINS", MoneyManager.Instance.Coins);
        SaveGameService.Instance.SaveUserData("test");
        Assert.Equal(MoneyManager.Instance.Coins, SyncManager.Instance.CreateServerProfileLoader(null).LoadItem("MoneyManager.coins_acc", 0));
        Assert.Equal(AWSCognito.SyncResult.SuccessNoReloadNeeded, SyncAs("player-1"));
        GameHost.Stop();
    }

    static void DeviceBDownloads_()
    {
        TestGame.StartToMap(TestGame.NewSaveDir());
        int remoteRecords = 0;
        Assert.Equal(AWSCognito.SyncResult.SuccessWithReloadNeeded, SyncAs("player-1", r => { remoteRecords = r.Count; return true; }));
        Assert.Equal(1, remoteRecords);
        Assert.Equal(int.Parse(Shared("COINS")), SyncManager.Instance.CreateServerProfileLoader(null).LoadItem("MoneyManager.coins_acc", 0));
        GameHost.Stop();
    }

    // With nobody signed in (the sign-in stand-ins answer so), a sync request stops before the service:
    // no identity is asked for and nothing reaches the sync service.
    [Fact]
    public void SyncWithNobodySignedInReachesNoService() => TestGame.Fresh(NoSignIn_);

    static void NoSignIn_()
    {
        var dir = TestGame.NewSaveDir();
        TestGame.StartToMap(dir);
        SyncManager.Instance.Synchronize(true);
        GameHost.Run(30);
        Assert.Equal(SyncManager.LoginProviderState.LoggedOut, SyncManager.Instance.LoginProvidersState);
        Assert.Equal(SyncManager.SyncState.Idle, SyncManager.Instance.State);
        Assert.False(AWSCognito.Instance.IsSyncInProgress);
        Assert.False(File.Exists(AmazonCognitoSyncClient.RemoteStoreFilePath));
        GameHost.Stop();
    }
}
