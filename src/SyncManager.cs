/*
 * Keeps the local save profile in step with a cloud dataset. It decides when a sync may run,
 * builds the request from the signed-in providers, and reacts to the staged callbacks the
 * AWSCognito wrapper fires during a run. Synchronize is entered from provider sign-in changes, the
 * iOS background event, the throttle coroutine, the Google token refresh and its own retry path.
 * OnSyncFinished ends every run: it lifts UI and server-save blocking, then either reloads the Map
 * scene with the downloaded profile or starts a queued retry. Conflicts go either to a choice
 * between local and remote copies or, with auto merge on, to a merge against the data stored at
 * the last sync of the identity. The server profile is one "json" record, encrypted with a xor key
 * in production.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Amazon.CognitoSync.SyncManager;
using Crypt;
using Facebook.Unity;
using Leaderboards;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugins;
using SaveGame;
using UnityEngine;
using Utils;

/// <summary>
/// Central class for sync management between cognito service and local game profile.
/// </summary>
public class SyncManager : ISaveable
{
    /// <summary>
    /// None is only the starting value of lastProviderState, so the first read of
    /// LoginProvidersState always logs.
    /// </summary>
    public enum LoginProviderState
    {
        None = 0,
        LoggedOut,
        LoggingIn,
        LoggedIn,
    }
    /// <summary>
    /// Stage1 is raised when a request is sent, Stage2 when the identity id arrives and Stage3 once
    /// remote records are accepted. OnSyncFinished then raises Ok or Failed.
    /// </summary>
    public enum SyncState
    {
        Idle,
        Stage1,
        Stage2,
        Stage3,
        Ok,
        Failed,
        // Final state like Failed: the sign-in has to be renewed before syncing again.
        NeedToLogBackin
    }

    /// <summary>
    /// Minimum gap between non-forced syncs. It is measured from lastSyncTime, which OnSyncFinished
    /// sets after both success and failure.
    /// </summary>
    private readonly TimeSpan syncTimeInterval = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Key of the saver version in the server profile. It is read back on load and compared against
    /// 26100 in downloaded records.
    /// </summary>
    private const string SaverVersionKey = "saver.version";
    /// <summary>
    /// While false, non-production builds upload plain JSON. GetJsonRoot and
    /// CreateServerProfileLoader recognise such values by a leading '{'.
    /// </summary>
    private static readonly bool EncryptJsonInDebug = false;
    /// <summary>
    /// Used by CryptUtils both to encrypt uploaded profiles and to decrypt downloaded records.
    /// </summary>
    public const uint CognitoXorKey = 0xB060EDDD;

    /// <summary>
    /// Eagerly created singleton; the constructor is private, so Instance is the only way in.
    /// </summary>
    static SyncManager instance = new SyncManager();

    /// <summary>
    /// Stored per identity by SetLastSyncAccData after each successful sync. OnConflict uses it as
    /// the merge base, and it is persisted locally only while auto merge is enabled.
    /// </summary>
    JObject lastSyncAccDataList = new JObject(); // key: identityId, value: previous local accumulative data
    int loadedSaveGameVersion;
    string loadedAppVersion;
    string userId;
    /// <summary>
    /// Tracked so that UIBlockRequested fires only when the blocked state actually changes.
    /// </summary>
    bool isUIBlocked;

    AWSCognito cognito;
    /// <summary>
    /// Set by the first OnSwitchingIdentity of a run and cleared at the start of each Synchronize.
    /// It stops the server-only snapshot from repeating and makes OnRemoteRecordsReceived skip its
    /// own snapshot.
    /// </summary>
    bool isSwitchingIdentity;
    /// <summary>
    /// MinValue makes the first non-forced sync run at once: remainTime is then hugely negative, so
    /// the throttle check fails.
    /// </summary>
    DateTime lastSyncTime = DateTime.MinValue;
    /// <summary>
    /// Handle of the pending delayed sync. At most one is queued; a real sync start stops it.
    /// </summary>
    Coroutine coEnqueueSync;
    /// <summary>
    /// Set when a forced sync is requested during a running one. Synchronize drops every call while
    /// it is set, until OnSyncFinished consumes it with one forced retry.
    /// </summary>
    bool needRetrySync;
    /// <summary>
    /// True while a Google ID token is being fetched; Synchronize ignores calls until the token
    /// callback clears it.
    /// </summary>
    bool isRefreshingGoogleIdToken;

    IOSMyAppController iosMyAppController;
    IOSBackgroundTasks iosBackgroundTasks;
    /// <summary>
    /// Id of the iOS background task that keeps the app running while syncing; null when none is
    /// open.
    /// </summary>
    uint? syncBackgroundTaskId;
    bool inIOSBackground;

    private bool isAutoMergeEnabled;
    private LoginProviderState lastProviderState = LoginProviderState.None;
    private bool isLoggedInAndSynced;
    private bool isLoadingFbInboxPermitted;
    /// <summary>
    /// Leaderboard player id recorded when a sync finished for that same player. Authentication
    /// changes compare against it to restore or drop IsLoggedInAndSynced.
    /// </summary>
    private string syncedPrimaryProviderPlayerId;

    /// <summary>
    /// The events start with empty delegates, so they are invoked without null checks.
    /// </summary>
    public event Action<bool> UIBlockRequested = delegate { };
    public event Action<SyncState> SyncStateChanged = delegate { };
    public event Action<bool> IsLoadingFbInboxPermittedChanged = delegate { };
    public event Action<bool> IsLoggedInAndSyncedChanged = delegate { };

    private SyncManager()
    {
        // Sync is disabled until a caller sets IsAllowedToWriteLocalOnSync; Synchronize and the
        // conflict handlers bail out while it is false.
        IsAllowedToWriteLocalOnSync = false;
    }

    public static SyncManager Instance { get { return instance; } }
    public int LoadedSaveGameVersion { get { return loadedSaveGameVersion; } }
    public string LoadedAppVersion { get { return loadedAppVersion; } }
    public string UserId { get { return userId; } }
    public bool IsAllowedToWriteLocalOnSync { get; set; }
    public SyncState State { get; private set; }
    public bool DidFullSyncAtLeastOnce { get; private set; }

    public string GameCenterId { get; private set; }
    public string GoogleSub { get; private set; }


    /// <summary>
    /// The change event fires only on a real change, so repeated assignments from the auth and sync
    /// handlers stay silent.
    /// </summary>
    public bool IsLoggedInAndSynced
    {
        get { return this.isLoggedInAndSynced; }
        set
        {
            if (this.isLoggedInAndSynced == value)
            {
                return;
            }

            this.isLoggedInAndSynced = value;
            this.IsLoggedInAndSyncedChanged(value);
        }
    }

    public bool IsLoadingFbInboxPermitted
    {
        get { return this.isLoadingFbInboxPermitted; }
        set
        {
            if (this.isLoadingFbInboxPermitted == value)
            {
                return;
            }

            this.isLoadingFbInboxPermitted = value;
            this.IsLoadingFbInboxPermittedChanged(value);
        }
    }

    /// <summary>
    /// Recomputed on every read; only transitions are logged, and lastProviderState exists solely
    /// for that comparison.
    /// </summary>
    public LoginProviderState LoginProvidersState
    {
        get
        {
            var state = this.GetLoginProvidersState();
            
            if (state != this.lastProviderState)
            {
                IOSLogger.Log("LoginProvidersState changed to " + state);
                this.lastProviderState = state;
            }

            return state;
        }
    }

    /// <returns>Return object never equal to null</returns>
    static JObject GetJObjectFromJsonString(string json)
    {
        JObject obj = null;

        // Parse errors are logged and swallowed. Null, empty or malformed input yields an empty
        // JObject, so callers may read keys without null checks.
        if (!string.IsNullOrEmpty(json))
        {
            try
            {
                obj = JObject.Parse(json);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
        if (obj == null)
            obj = new JObject();

        return obj;
    }

    /// <summary>
    /// A non-production value starting with '{' is taken as plain JSON. Anything else, and every
    /// value in production, is decrypted first. For example, in a dev build "{\"a\":1}" goes
    /// straight to the parser.
    /// </summary>
    static JObject GetJsonRoot(Record record)
    {
        string json;
        if (!Game.IsProduction && record.Value[0] == '{')
            json = record.Value;
        else
            json = CryptUtils.DecryptString(record.Value, CognitoXorKey);
        JObject root = GetJObjectFromJsonString(json);
        return root;
    }

    /// <summary>
    /// Only integer tokens count. For {"forceDownload":"1"} the token is a string, so value becomes
    /// the default 0 and the method returns false.
    /// </summary>
    static bool TryGetJsonValue(JObject root, string key, out int value, int defaultValue)
    {
        if (root.TryGetValue(key, out JToken token) && token.Type == JTokenType.Integer)
        {
            value = (int)token;
            return true;
        }

        value = defaultValue;
        return false;
    }

    /// <summary>
    /// The callback ignores which button was pressed: it always opens the download page and quits
    /// the game.
    /// </summary>
    static void ShowGameUpdateRequiredMessage(int remoteVersion)
    {
        NativeAlertCallback cb = b =>
        {
            Application.OpenURL(PlatformConstants.DownloadDAZW);
            Game.Quit();
        };
        NativeAlert.Instance.Show(
            string.Format(LocalizationManager.Instance.Get("sync.gameUpdateRequired"), remoteVersion),
            cb, null, null, false);
    }

    #region Initialization and event handlers

    /// <summary>
    /// Init throws without a leaderboard because sync requests and readiness checks read
    /// LeaderboardService's player id. Provider events are hooked only in OnGameLoaded, so no
    /// auth-driven sync starts before config loading finishes.
    /// </summary>
    public void Init()
    {
        if (LeaderboardService.Instance.Leaderboard == null)
            throw new Exception("Leaderboard is null");

        Game.Instance.ApplicationQuitting += OnApplicationQuitting;

        this.iosMyAppController = Game.Instance.IOSMyAppController;
        this.iosMyAppController.ApplicationDidEnterBackground += this.OnIosApplicationDidEnterBackground;
        // Clearing the flag stops TryBeginBackgroundTask from opening new background tasks once
        // the app is active again.
        this.iosMyAppController.ApplicationDidBecomeActive += () =>
        {
            this.inIOSBackground = false;
            Debug.Log("SyncManager.IOSBackground set inIOSBackground false");
        };
        this.iosBackgroundTasks = Game.Instance.IOSBackgroundTasks;

        // InitCognito runs before the save-game subscription because OnSave and OnLoad forward to
        // cognito first.
        InitCognito();
        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
        ConfigAndDateLoader.Instance.Loaded += OnGameLoaded;
    }

    void OnSaveGameLoaded()
    {
        // A profile without the stored version loads the current version as its default, so it
        // logs no update event.
        if (!Game.ApplicationVersionShort.Equals(loadedAppVersion) && !string.IsNullOrEmpty(loadedAppVersion))
        {
            Analytics.Instance.LogEventGameUpdated(loadedAppVersion);
        }
    }

    void OnGameLoaded()
    {
        LeaderboardService.Instance.AuthenticationChanged += OnGameCenterOrGoogleAuthenticationChanged;
        // Called once directly so that an authentication state reached before subscribing is still
        // handled.
        OnGameCenterOrGoogleAuthenticationChanged();

        if (this.IsUsingFacebookForSync())
        {
            FacebookManager.FbLogin.SessionStateChanged += OnFbSessionStateChanged;
            OnFbSessionStateChanged(FacebookManager.FbLogin.State);
        }
    }

    /// <summary>
    /// The cognito wrapper saves first. The server profile then gets the saver version, app version
    /// and user id, plus either the Game Center id or the Google sub, depending on the leaderboard
    /// type.
    /// </summary>
    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        ((ISaveable)cognito).OnSave(saverLocal, saverServer);

        if (isAutoMergeEnabled)
            saverLocal.SaveItem("SyncManager.lastSyncAccDataList", lastSyncAccDataList);

        // Save information to server save profile
        saverServer.SaveItem(SaverVersionKey, saverServer.SaverVersion);
        saverServer.SaveItem("Application.version", Game.ApplicationVersionShort);

        saverServer.SaveItem("SyncManager.userId", userId);

        if (LeaderboardService.Instance.IsGameCenter)
        {
            saverServer.SaveItem("SyncManager.GameCenterId", GameCenterId);
        }
        else if (LeaderboardService.Instance.IsGooglePlayGames)
        {
            saverServer.SaveItem("SyncManager.GoogleSub", GoogleSub);
        }
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        ((ISaveable)cognito).CleanupBeforeOnLoad();

        // Cleared so that a loaded profile without these keys does not keep the previous profile's
        // ids.
        GameCenterId = string.Empty;
        GoogleSub = string.Empty;
    }

    /// <summary>
    /// A missing saver version loads as 26100. An empty user id is taken from the pre-110 migration
    /// value only if no 110 cognito save exists, and that value is then cleared so it is used once.
    /// Otherwise a new GUID is created.
    /// </summary>
    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        ((ISaveable)cognito).OnLoad(loaderLocal, loaderServer);

        if (isAutoMergeEnabled)
        {
            lastSyncAccDataList = loaderLocal.LoadItem("SyncManager.lastSyncAccDataList", new JObject());
        }

        // Load information from server save profile
        loadedSaveGameVersion = loaderServer.LoadItem(SaverVersionKey, 26100);
        loadedAppVersion = loaderServer.LoadItem("Application.version", Game.ApplicationVersionShort);

        userId = loaderServer.LoadItem("SyncManager.userId", string.Empty);
        if (string.IsNullOrEmpty(userId))
        {
            if (!Migration.Instance.IsCognitoSave110Exists && !string.IsNullOrEmpty(Migration.Instance.UserIdPre110))
            {
                userId = Migration.Instance.UserIdPre110;
                Migration.Instance.ClearUserIdPre110();
            }
            else
            {
                userId = Guid.NewGuid().ToString();
            }
        }

        if (LeaderboardService.Instance.IsGameCenter)
        {
            GameCenterId = loaderServer.LoadItem("SyncManager.GameCenterId", string.Empty);
        }
        else if (LeaderboardService.Instance.IsGooglePlayGames)
        {
            GoogleSub = loaderServer.LoadItem("SyncManager.GoogleSub", string.Empty);
        }
    }

    private void OnApplicationQuitting()
    {
        // Disposes the shared cognito wrapper when the application quits.
        cognito.Dispose();
    }

    private void OnIosApplicationDidEnterBackground()
    {
        // Set before Synchronize so that TryBeginBackgroundTask, called inside it, opens an iOS
        // background task for this sync.
        this.inIOSBackground = true;
        Debug.Log("SyncManager.IOSBackground: Set inIOSBackground true");
        this.Synchronize(true);
    }

    void EndSyncIosBackgroundTask()
    {
        // Value throws when no task is open, so the finish paths check HasValue before calling.
        this.iosBackgroundTasks.EndBackgroundTask(this.syncBackgroundTaskId.Value);
        this.syncBackgroundTaskId = null;
        Debug.Log("SyncManager.IOSBackground: Synchronization was ended");
    }

    /// <summary>
    /// Refreshes the stored provider ids, then decides IsLoggedInAndSynced. It stays true only if
    /// the authenticated player matches the last synced one (case-insensitive). A different player
    /// clears the record, and signing out sets it false. It always ends with a forced sync.
    /// </summary>
    void OnGameCenterOrGoogleAuthenticationChanged()
    {
        if (LeaderboardService.Instance.IsAuthenticated)
        {
            this.UpdateGameCenterIdOrGoogleSub();

            if (string.IsNullOrEmpty(this.syncedPrimaryProviderPlayerId))
            {
            }
            else
            {
                var currentPrimaryProviderPlayerId = LeaderboardService.Instance.PlayerId;

                if (this.syncedPrimaryProviderPlayerId.Equals(currentPrimaryProviderPlayerId, StringComparison.OrdinalIgnoreCase))
                {
                    this.IsLoggedInAndSynced = true;
                }
                else
                {
                    this.syncedPrimaryProviderPlayerId = null;
                    this.IsLoggedInAndSynced = false;
                }
            }
        }
        else
        {
            this.IsLoggedInAndSynced = false;
        }

        // Without Facebook, inbox loading is allowed at once when signed out. When signed in, it
        // waits until OnSyncFinished grants it.
        if (!this.IsUsingFacebookForSync())
        {
            if (LeaderboardService.Instance.IsAuthenticated)
            {
                this.IsLoadingFbInboxPermitted = false;
            }
            else
            {
                this.IsLoadingFbInboxPermitted = true;
            }
        }

        Synchronize(true);
    }

    void OnFbSessionStateChanged(FbLogin.LoginState state)
    {
        // Inbox loading is revoked until the next sync finishes. No sync is forced while Facebook
        // is still logging in, because AllLoginProvidersReady would refuse it anyway.
        this.IsLoadingFbInboxPermitted = false;

        if (state != FbLogin.LoginState.LoggingIn)
        {
            Synchronize(true);
        }
    }

    #endregion

    #region State controlling
    /// <summary>
    /// Runs a chain of gates, each returning without side effects: crash or WSA, pending retry or
    /// token refresh, local writes disallowed, save not loaded, providers not ready, sync turned
    /// off in settings. force skips only the throttle and turns an overlapping call into a queued
    /// retry.
    /// </summary>
    public void Synchronize(bool force = false)
    {
        if (Game.Instance.IsCrashed || Platform.IsWSA)
        {
            return;
        }

        if (needRetrySync || isRefreshingGoogleIdToken)
        {
            return;
        }

        if (!IsAllowedToWriteLocalOnSync)
        {
            Debug.Log("SyncManager.Synchronize, !IsAllowedToWriteLocalOnSync");
            return;
        }

        if (!SaveGameService.Instance.IsLoaded)
        {
            Debug.Log("SyncManager.Synchronize, SaveGameService is not loaded yet");
            return;
        }

        if (!AllLoginProvidersReady())
        {
            return;
        }

        if (!Settings.Instance.LocalSave.IsSyncOn)
        {
            Debug.Log("SyncManager.Synchronize, disabled by Settings.IsSyncOn");
            return;
        }

        // On Android devices a Google ID token is required. If none is cached, one is requested
        // and this call returns. The callback either reports a Failed result through
        // OnSyncFinished or re-enters with force.
        string idToken = string.Empty;
        if (Platform.IsAndroid && !Application.isEditor)
        {
            if (!LeaderboardService.Instance.IsAuthenticated)
            {
                // On Android, AllLoginProvidersReady has already required a player id, so an
                // unauthenticated leaderboard here throws instead of syncing.
                throw new Exception("see AllLoginProvidersReady");
            }

            var gpg = LeaderboardService.Instance.Leaderboard as Leaderboards.GooglePlayGames;
            idToken = gpg.CachedLocalPlayerIdToken;

            if (string.IsNullOrEmpty(idToken))
            {
                isRefreshingGoogleIdToken = true;
                gpg.GetIdToken(token =>
                {
                    isRefreshingGoogleIdToken = false;

                    if (string.IsNullOrEmpty(token))
                    {
                        OnSyncFinished(new AWSCognito.SyncResultObject(AWSCognito.SyncResult.Failed, AWSCognito.Instance.IdentityId, null, null, ((ILeaderboard)gpg).LocalPlayerId), null);
                    }
                    else
                    {
                        Synchronize(true);
                    }
                });

                return;
            }
        }

        // While a sync runs, a forced request becomes a single retry and a normal one is dropped.
        // A background task is still opened so iOS keeps the running sync alive.
        if (cognito.IsSyncInProgress)
        {
            if (force)
            {
                Debug.Log("SyncManager.Synchronize, will retry sync after current sync completes");
                needRetrySync = true;
            }
            else
            {
                Debug.Log("SyncManager.Synchronize, skipped because sync is in progress");
            }

            this.TryBeginBackgroundTask();
            return;
        }


        if (!force)
        {
            var currentTime = DateTime.UtcNow;
            // Example: the last sync was 4 s ago, so remainTime is 6 s and a sync is queued in 6.1
            // s. If lastSyncTime lies ahead of the clock, remainTime exceeds the interval and the
            // sync runs immediately.
            var remainTime = syncTimeInterval - (currentTime - lastSyncTime);

            if (remainTime > TimeSpan.Zero && remainTime <= syncTimeInterval)
            {
                Debug.LogFormat("SyncManager.Synchronize throttled, {0} sec remaining", remainTime.TotalSeconds);

                if (coEnqueueSync == null)
                {
                    coEnqueueSync = Game.Instance.StartCoroutine(CoEnqueueSync((float)remainTime.TotalSeconds + 0.1f));
                }
                return;
            }
        }

        Debug.Log("SyncManager.Synchronize");

        if (coEnqueueSync != null)
        {
            // A sync starting now replaces any queued delayed one.
            Game.Instance.StopCoroutine(coEnqueueSync);
            coEnqueueSync = null;
        }

        RaiseStateChanged(SyncState.Stage1);

        isSwitchingIdentity = false;

        SyncRequestInfo info;

        // Android requests carry the Google player id and token. Elsewhere the request carries the
        // leaderboard player id plus the Facebook id and token, which are empty where Facebook is
        // not used.
        if (Platform.IsAndroid)
            info = SyncRequestInfo.CreateForAndroid(LeaderboardService.Instance.PlayerId, idToken);
        else
        {
            var fbId = !this.IsUsingFacebookForSync()
                ? string.Empty
                : FacebookManager.FbLogin.UserId;
            var fbToken = !this.IsUsingFacebookForSync()
                ? string.Empty
                : FacebookManager.FbLogin.AccessToken;
            info = SyncRequestInfo.CreateForIOS(LeaderboardService.Instance.PlayerId, fbId, fbToken);
        }

        this.TryBeginBackgroundTask();

        // Through these callbacks the wrapper reports identity switching, identity arrival
        // (Stage2), remote records (Stage3 or refusal), conflicts and completion; every run ends
        // in OnSyncFinished.
        cognito.Synchronize(
            info,
            new AWSCognito.SwitchingIdentityCallback(OnSwitchingIdentity),
            new AWSCognito.IdentityIdReceivedCallback(OnIdentityIdReceived),
            new AWSCognito.RemoteRecordsReceivedCallback(OnRemoteRecordsReceived),
            new AWSCognito.ConflictCallback(OnConflict),
            new AWSCognito.SyncFinishedCallback(OnSyncFinished));
    }

    private void TryBeginBackgroundTask()
    {
        // Opens a task only in the background and only if none is open. The expiry handler ends
        // the task when iOS's time limit runs out.
        if (this.inIOSBackground && !this.syncBackgroundTaskId.HasValue)
        {
            this.syncBackgroundTaskId = this.iosBackgroundTasks.BeginBackgroundTask(id =>
            {
                Debug.Log("SyncManager.IOSBackground: Time limit is over. Forced end.");
                this.EndSyncIosBackgroundTask();
            });
            Debug.Log("SyncManager.IOSBackground: Start background task with id=" + this.syncBackgroundTaskId.Value);
        }
        else
        {
            Debug.Log(string.Format("SyncManager.IOSBackground: Start background task failed, inIOSBackground={0}, syncBackgroundTaskId.HasValue={1}", this.inIOSBackground, this.syncBackgroundTaskId.HasValue));
        }
    }

    IEnumerator CoEnqueueSync(float delay)
    {
        yield return new WaitForSeconds(delay);
        // The handle is cleared before the call, so a still-throttled non-forced Synchronize can
        // queue a fresh coroutine.
        coEnqueueSync = null;
        Synchronize();
    }

    /// <summary>
    /// Answers through onConflictResolved: (false, false) when it declines, (true, false) when
    /// local records are kept and (true, true) when remote ones are taken. Only the "json" record
    /// drives the choice; all conflicting records follow it.
    /// </summary>
    void OnConflictResolutionByUser(MyDataset dataset, List<SyncConflict> conflicts, AWSCognito.OnDelayedSyncConflictResolved onConflictResolved)
    {
        // While a background sync is running, no dialog is shown and the conflict is declined.
        if (this.inIOSBackground && this.syncBackgroundTaskId.HasValue)
        {
            // During background execution the user is not bothered with any dialog.
            onConflictResolved(false, false);
            return;
        }

        var conflictJsonConflict = conflicts.Find(c => "json".Equals(c.Key, StringComparison.OrdinalIgnoreCase));

        JObject remoteRoot = null;
        bool isIgnoreConflict = false;

        if (conflictJsonConflict != null)
        {
            var remoteVersion = 0;
            remoteRoot = GetJsonRoot(conflictJsonConflict.RemoteRecord);
            // A remote saver version above 26100 either shows the update-required alert and
            // declines, or, if the user chose to ignore required updates, continues while forcing
            // the dialog instead of any automatic download.
            if (TryGetJsonValue(remoteRoot, SaverVersionKey, out remoteVersion, 0))
            {
                if (remoteVersion > 26100)
                {
                    if (Settings.Instance.LocalSave.IgnoreRequiredUpdate)
                    {
                        isIgnoreConflict = true;
                    }
                    else
                    {
                        ShowGameUpdateRequiredMessage(remoteVersion);
                        onConflictResolved(false, false);
                        return;
                    }
                }
            }
        }

        // With local writes disallowed the conflict is declined; no record is resolved.
        if (!IsAllowedToWriteLocalOnSync)
        {
            Debug.Log("SyncManager.OnConflictResolutionByUser, !IsAllowedToWriteLocalOnSync");
            onConflictResolved(false, false);
            return;
        }

        Debug.Log("SyncManager.OnConflictResolutionByUser");

        // Reached only when no "json" conflict was found above; the other conflicting records are
        // then resolved with their local values.
        if (remoteRoot == null)
        {
            dataset.Resolve(conflicts.Select(c => c.ResolveWithLocalRecord()).ToList());
            onConflictResolved(true, false);
            return;
        }

        // Check the value of forceDownload - if equal 1, the remote save is downloaded
        TryGetJsonValue(remoteRoot, "forceDownload", out int forceDownload, 0);

        bool shouldDownloadJustBecausewasRequestedByServer = false;

        // Only the integer 1 triggers this; a missing key, another number or a non-integer token
        // reads as 0 or is ignored.
        if (forceDownload == 1)
        {
            Debug.Log(string.Format("SyncManager.OnConflictResolutionByUser, downloading because forceDownload == 1"));
            shouldDownloadJustBecausewasRequestedByServer = true;
        }

        // Example: a local profile with 6 earned stars takes the remote copy without asking, while
        // 7 stars leads to the dialog.
        if (!shouldDownloadJustBecausewasRequestedByServer)
        {
            // Check stars locla save
            int stars = MissionsStorage.Instance.GetTotalEarnedStars();
            if (stars <= 6)
            {
                // NOTE: not uploading save with just 6 stars to avoid users thinking they lost their progress
                Debug.Log(string.Format("SyncManager.OnConflictResolutionByUser, downloading because having low stars"));
                shouldDownloadJustBecausewasRequestedByServer = true;
            }
        }

        // Local functions to download and upload
        var download = new Action(() =>
        {
            // Every conflicting record takes its remote value, and the second flag true tells the
            // wrapper that the remote side won.
            dataset.Resolve(conflicts.Select(c => c.ResolveWithRemoteRecord()).ToList());
            onConflictResolved(true, true);
        });

        var upload = new Action(() =>
        {
            // Every conflicting record keeps its local value; the second flag stays false.
            dataset.Resolve(conflicts.Select(c => c.ResolveWithLocalRecord()).ToList());
            onConflictResolved(true, false);
        });

        // Shortcut to quick resolve without user asking to choose which save to use
        if (shouldDownloadJustBecausewasRequestedByServer && !isIgnoreConflict)
        {
            // Skipped when a too-new remote version was ignored, so that case always asks the
            // user.
            download();
            return;
        }

        // Callbaks from the dialog window
        var onButtonClicked = new Action<bool>((bool useLocal) =>
        {
            Debug.Log("SyncManager.OnConflictResolutionByUser, resolving with " + (useLocal ? "local" : "remote"));
            if (useLocal)
                upload();
            else
                download();
        });

        // Open dialog to choose between the two conflicting saves
        var savedataLocal = new SaveData(GetJsonRoot(conflictJsonConflict.LocalRecord));
        // conflictJsonConflict is non-null here because remoteRoot was built from it. The menu
        // also receives onConflictResolved alongside the button callback that resolves the
        // records.
        var savedataRemote = new SaveData(GetJsonRoot(conflictJsonConflict.RemoteRecord));
        MenuManager.Instance.Present<ConflictSaveMenu>(
            menu => menu.Init(savedataLocal, savedataRemote, onButtonClicked, onConflictResolved),
            MenuManager.PresentMenuOptions.HighPriority);
    }

    /// <summary>
    /// A logged-in Facebook session is enough on its own, while a Facebook login in progress
    /// blocks. Otherwise a non-empty leaderboard player id is required.
    /// </summary>
    bool AllLoginProvidersReady()
    {
        if (IsUsingFacebookForSync())
        {
            if (FacebookManager.FbLogin.State == FbLogin.LoginState.LoggingIn)
            {
                Debug.Log("SyncManager.AllLoginProvidersReady, FbLogin is logging in");
                return false;
            }
            if (FacebookManager.FbLogin.State == FbLogin.LoginState.LoggedIn)
            {
                return true;
            }
        }

        if (string.IsNullOrEmpty(LeaderboardService.Instance.PlayerId))
        {
            Debug.Log("SyncManager.AllLoginProvidersReady, no login providers");
            return false;
        }

        return true;
    }

    #endregion

    #region Cognito service

    /// <summary>
    /// Picks the identity pool and region by platform and build type; iOS also passes a Game Center
    /// identifier and login endpoint. A second call throws. The dialog-based conflict handler is
    /// registered only without auto merge, while OnConflict is passed with every sync request.
    /// </summary>
    void InitCognito()
    {
        string cognitoPoolId;
        Amazon.RegionEndpoint cognitoRegion;

        string identifier = string.Empty;
        string endpointUrl = string.Empty;
        if (Platform.IsAndroid)
        {
            if (!Game.IsProduction)
            {
                cognitoPoolId = "us-east-1:ANDROID_DEV_IDENTITY_POOL_ID";
                cognitoRegion = Amazon.RegionEndpoint.USEast1;
            }
            else
            {
                cognitoPoolId = "us-east-1:ANDROID_PROD_IDENTITY_POOL_ID";
                cognitoRegion = Amazon.RegionEndpoint.USEast1;
            }

        }
        else
        {
            if (!Game.IsProduction)
            {
                cognitoPoolId = "eu-west-1:IOS_DEV_IDENTITY_POOL_ID";
                cognitoRegion = Amazon.RegionEndpoint.EUWest1;

                identifier = "gamecenter.torralio.prilevio";
                endpointUrl = "https://gamecenter-login.example/dev/gamecenter/login";
            }
            else
            {
                cognitoPoolId = "us-east-1:IOS_PROD_IDENTITY_POOL_ID";
                cognitoRegion = Amazon.RegionEndpoint.USEast1;

                identifier = "gamecenter.torralio.prilevio";
                endpointUrl = "https://gamecenter-login.example/prod/gamecenter/login";
            }
        }

        if (cognito != null)
        {
            throw new InvalidOperationException();
        }

        cognito = AWSCognito.Instance;
        cognito.Init(cognitoPoolId, cognitoRegion, identifier, endpointUrl);

        if (!this.isAutoMergeEnabled)
        cognito.EnableConflictResolutionByUser(OnConflictResolutionByUser);
    }

    /// <summary>
    /// Builds the server profile by running every saveable's OnSave against a fresh JSON saver; the
    /// local side goes to the default savers. The output is indented only in sync-debug builds.
    /// </summary>
    public string GetJsonForServerProfile()
    {
        var saverServer = new SaveGameJsonSaver();
        SaveGameService.Instance.Saveables.ForEach(s =>
        {
            s.OnSave(SaveGameSavers.Default, saverServer);
        });
        string json = saverServer.JsonObject.ToString(
            DebugDefines.IsSyncDebug ? Formatting.Indented : Formatting.None);

        return json;
    }

    /// <summary>
    /// Replaces the whole cognito value set with a single "json" entry, encrypted in production and
    /// plain in other builds unless EncryptJsonInDebug is set. The log always shows the unencrypted
    /// JSON.
    /// </summary>
    public void SaveToDataset(JObject json)
    {
        string rawJson = json.ToString(Formatting.None);
        string encryptedJson;

        if (Game.IsProduction)
            encryptedJson = CryptUtils.EncryptString(rawJson, CognitoXorKey);
        else
            encryptedJson = EncryptJsonInDebug ? CryptUtils.EncryptString(rawJson, CognitoXorKey) : rawJson;

        Debug.Log("SyncManager, set value to Cognito: " + rawJson);

        cognito.Values = new Dictionary<string, string>
        {
            {"json", encryptedJson}
        };
    }

    /// <summary>
    /// The first call per run blocks the UI and snapshots the current profile to the server side
    /// only. It then blocks further server-mode saves until OnSyncFinished or the map reload clears
    /// the flag.
    /// </summary>
    void OnSwitchingIdentity()
    {
        if (isSwitchingIdentity)
            return;

        Debug.Log("SyncManager.OnSwitchingIdentity");

        isSwitchingIdentity = true;
        SetUIBlocked(true);
        SaveGameService.Instance.SaveUserData("SyncManager.OnSwitchingIdentity", SaveGameService.SaveMode.OnlyServer, reportToServer: false);
        SaveGameService.Instance.IsServerModeSaveBlocked = true;
    }

    void OnIdentityIdReceived()
    {
        RaiseStateChanged(SyncState.Stage2);
    }

    /// <summary>
    /// Returns false to refuse the records when the remote "json" carries a saver version above
    /// 26100 that is not ignored, or when local writes are disallowed. Both checks apply only to a
    /// non-empty list. On acceptance it raises Stage3 and, unless an identity switch already did
    /// so, snapshots the server profile.
    /// </summary>
    bool OnRemoteRecordsReceived(List<Record> remoteRecords)
    {
        if (remoteRecords.Count > 0)
        {
            var jsonRecord = remoteRecords.Find(r => "json".Equals(r.Key, StringComparison.OrdinalIgnoreCase));
            if (jsonRecord != null)
            {
                var root = GetJsonRoot(jsonRecord);
                var version = 0;
                if (TryGetJsonValue(root, SaverVersionKey, out version, 0))
                {
                    if (version > 26100)
                    {
                        if (!Settings.Instance.LocalSave.IgnoreRequiredUpdate)
                        {
                            ShowGameUpdateRequiredMessage(version);
                            return false;
                        }
                    }
                }
            }

            if (!IsAllowedToWriteLocalOnSync)
            {
                return false;
            }
        }

        RaiseStateChanged(SyncState.Stage3);

        if (!isSwitchingIdentity)
        {
            SaveGameService.Instance.SaveUserData("SyncManager.OnRemoteRecordsReceived", SaveGameService.SaveMode.OnlyServer, reportToServer: false);

            // Server saves and the UI are blocked only when records were received, because only
            // then can the profile be replaced.
            if (remoteRecords.Count > 0)
            {
                SaveGameService.Instance.IsServerModeSaveBlocked = true;
                SetUIBlocked(true);
            }
        }

        return true;
    }

    void SetUIBlocked(bool blocked, bool raiseEvent = true)
    {
        // raiseEvent false changes the stored state without notifying listeners; OnSyncFinished
        // uses this when a scene reload follows.
        if (isUIBlocked != blocked)
        {
            isUIBlocked = blocked;
            if (raiseEvent)
                UIBlockRequested(blocked);
        }
    }

    /// <summary>
    /// Must run on the main thread. It stamps lastSyncTime for the throttle, unblocks the UI and
    /// raises Ok or Failed. Successful results store the accumulative data for the identity and
    /// save locally. A reload result switches to Map and returns early, leaving the retry, flags
    /// and inbox permission to ActionBeforeLoadMapScene and later events.
    /// </summary>
    void OnSyncFinished(AWSCognito.SyncResultObject result, JObject newSyncAccData)
    {
        if (!Amazon.UnityInitializer.IsMainThread())
            throw new Exception("OnSyncFinished must be called from the main thread");

        IOSLogger.Log(string.Format("SyncManager.OnSyncFinished result={0}", result.State));

        lastSyncTime = DateTime.UtcNow;
        SetUIBlocked(false, result.State != AWSCognito.SyncResult.SuccessWithReloadNeeded);

        RaiseStateChanged(result.State == AWSCognito.SyncResult.Failed ? SyncState.Failed : SyncState.Ok);

        if (result.State != AWSCognito.SyncResult.Failed)
        {
            SetLastSyncAccData(cognito.IdentityId, newSyncAccData);
            SaveGameService.Instance.SaveUserData("SyncManager.OnSyncFinished " + result.ToString(), SaveGameService.SaveMode.OnlyLocal, reportToServer: false);

            if (result.State == AWSCognito.SyncResult.SuccessWithReloadNeeded)
            {
                SceneSwitcher.Instance.LoadScene("Map", () =>
                {
                    ActionBeforeLoadMapScene(result);
                }, true);
                if (this.syncBackgroundTaskId.HasValue)
                {
                    this.EndSyncIosBackgroundTask();
                }
                return;
            }
        }

        // for other results
        Analytics.Instance.LogEventProgressSync(result);

        // Failed runs reach this point too, so they also lift the server-save block, consume a
        // pending retry and can set DidFullSyncAtLeastOnce.
        SaveGameService.Instance.IsServerModeSaveBlocked = false;
        if (needRetrySync)
        {
            IOSLogger.Log("SyncManager.OnSyncFinished retrying sync");

            needRetrySync = false;
            Synchronize(true);

            return;
        }

        if (!DidFullSyncAtLeastOnce)
        {
            IOSLogger.Log("SyncManager.DidFullSyncAtLeastOnce = true");
            DidFullSyncAtLeastOnce = true;
        }

        // The result's primary provider id is remembered only if it matches the current
        // leaderboard player, so OnGameCenterOrGoogleAuthenticationChanged can later restore
        // IsLoggedInAndSynced.
        if (LeaderboardService.Instance.IsAuthenticated && LeaderboardService.Instance.PlayerId.Equals(result.PrimaryLoginProviderId, StringComparison.OrdinalIgnoreCase))
        {
            this.syncedPrimaryProviderPlayerId = result.PrimaryLoginProviderId;
            this.IsLoggedInAndSynced = true;
        }

        if (!this.IsUsingFacebookForSync())
        {
            this.IsLoadingFbInboxPermitted = true;
        }
        else if (FacebookManager.FbLogin.State == FbLogin.LoginState.LoggedIn)
        {
            this.IsLoadingFbInboxPermitted = true;
        }

        if (this.syncBackgroundTaskId.HasValue)
        {
            this.EndSyncIosBackgroundTask();
        }
    }

    /// <summary>
    /// Runs as the scene-switch callback. It drops any queued retry, lifts the server-save block
    /// and reloads every saveable from the freshly downloaded server profile, with no local loader.
    /// </summary>
    private void ActionBeforeLoadMapScene(AWSCognito.SyncResultObject syncResult)
    {
        NotificationManager.Instance.ClearNotifications();
        needRetrySync = false;
        SaveGameService.Instance.IsServerModeSaveBlocked = false;
        var serverLoader = CreateServerProfileLoader(null);
        SaveGameService.Instance.LoadWithCustomServerLoader(SaveGameService.Instance.Saveables, serverLoader);
        Analytics.Instance.LogEventProgressSync(syncResult);
        IOSLogger.Log("SceneManager.LoadScene Map");
    }

    /// <summary>
    /// Opens the dataset and decodes its "json" value. An empty value gives an empty profile, and a
    /// non-production value starting with '{' is used as is. A decryption failure marks the game
    /// crashed, which stops further Synchronize calls, shows a quitting alert and leaves json null,
    /// so the loader gets an empty object.
    /// </summary>
    public ILoader CreateServerProfileLoader(ILoader localLoader)
    {
        cognito.InitialOpenDataset(localLoader);
        var records = cognito.Values;
        string encryptedJson;
        records.TryGetValue("json", out encryptedJson);

        // Old save data is xor ciphered, only new Json save data contains '{' char
        string json = null;
        if (string.IsNullOrEmpty(encryptedJson))
        {
            json = string.Empty;
        }
        else if (!Game.IsProduction && encryptedJson[0] == '{')
        {
            json = encryptedJson;
        }
        else
        {
            try
            {
                json = CryptUtils.DecryptString(encryptedJson, CognitoXorKey);
            }
            catch (Exception e)
            {
                Game.Instance.IsCrashed = true;
                NativeAlert.Instance.Show(
                    "Save data is incompatible. Reinstall the game. " + e.Message,
                    b => Game.Quit(),
                    null, null, false);
            }
        }

        Debug.Log("SyncManager, read value from Cognito: " + json);

        var saverServer = SaveGameJsonLoader.FromJsonObject(GetJObjectFromJsonString(json));
        return saverServer;
    }

    /// <summary>
    /// Merges each conflicting record through ConflictResolver, using the accumulative data last
    /// synced for this identity (empty if none) and the save defaults. All results are resolved in
    /// one call.
    /// </summary>
    void OnConflict(MyDataset dataset, List<SyncConflict> conflicts)
    {
        // resolve by merge

        var resolvedRecords = new List<Record>();
        var lastSyncAccData = GetLastSyncAccData(cognito.IdentityId);
        var defaultData = SaveGameService.Instance.Defaults;
        var resolver = new ConflictResolver(lastSyncAccData, defaultData);

        foreach (var conflict in conflicts)
        {
            Debug.Log(string.Format("Conflict: local {0}, remote {1}", conflict.LocalRecord.Value, conflict.RemoteRecord.Value));

            var resolvedRecord = resolver.ResolveConflict(conflict);
            resolvedRecords.Add(resolvedRecord);
        }

        dataset.Resolve(resolvedRecords);
    }

    #endregion

    #region Accumulative data for auto merge

    /// <summary>
    /// An unknown identity yields a fresh empty object; stored entries are cast back to JObject.
    /// </summary>
    JObject GetLastSyncAccData(string identityId)
    {
        JToken data;
        if (lastSyncAccDataList.TryGetValue(identityId, out data))
        {
            return (JObject)data;
        }

        return new JObject();
    }

    void SetLastSyncAccData(string identityId, JObject data)
    {
        // Overwrites any previous entry for the identity.
        lastSyncAccDataList[identityId] = data;
    }

    #endregion

    #region Utilities

    public void RaiseStateChanged(SyncState state)
    {
        if (State == state)
            return;

        // Assigns State before invoking the event, so listeners read the new state; repeated
        // states are not raised.
        SyncStateChanged(State = state);
    }

    private bool IsUsingFacebookForSync()
    {
        // Facebook is used on every platform except Android and WSA.
        return !Platform.IsAndroid && !Platform.IsWSA;
    }

    private LoginProviderState GetLoginProvidersState()
    {
        // Facebook's logging-in or logged-in state takes precedence; otherwise leaderboard
        // authentication decides between LoggedIn and LoggedOut.
        if (this.IsUsingFacebookForSync())
        {
            if (FacebookManager.FbLogin.State == FbLogin.LoginState.LoggingIn)
            {
                return LoginProviderState.LoggingIn;
            }
            else if (FacebookManager.FbLogin.State == FbLogin.LoginState.LoggedIn)
            {
                return LoginProviderState.LoggedIn;
            }
        }

        if (LeaderboardService.Instance.IsAuthenticated)
        {
            return LoginProviderState.LoggedIn;
        }

        return LoginProviderState.LoggedOut;
    }

    /// <summary>
    /// An empty id or sub from the provider never overwrites a stored value.
    /// </summary>
    private void UpdateGameCenterIdOrGoogleSub()
    {
        if (LeaderboardService.Instance.IsGameCenter)
        {
            var id = LeaderboardService.Instance.PlayerId;
            if (!string.IsNullOrEmpty(id))
            {
                GameCenterId = id;
            }
        }
        else if (LeaderboardService.Instance.IsGooglePlayGames)
        {
            var sub = LeaderboardService.Instance.GoogleSub;
            if (!string.IsNullOrEmpty(sub))
            {
                GoogleSub = sub;
            }
        }
    }
    #endregion
}
