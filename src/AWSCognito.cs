/*
 * Keeps a string key/value store in a local SQLite dataset and synchronizes it with Amazon Cognito
 * Sync, under an identity obtained from Game Center, Facebook or Google logins, through a single
 * shared instance. Init builds the credentials and remote storage once, and InitialOpenDataset
 * restores cached ids and opens the local dataset. Synchronize then runs one sync at a time,
 * tracked by a Context whose presence is what IsSyncInProgress reports. Control passes from
 * CheckLogins/UpdateLogins through GetIdentityIdAsync, OnIdentityIdReceived and
 * DoSynchronizeDataset to the dataset's events. The success, failure and identity-lookup-failure
 * paths end in RaiseSyncFinishedCallback. Identity change events from the credentials are
 * marshalled onto the main thread while the raising thread blocks.
 */
using SaveGame;
using Newtonsoft.Json.Linq;
using Utils;
using Amazon;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Amazon.Util;
using Amazon.CognitoSync.SyncManager;
using UnityEngine;
using Amazon.CognitoSync.SyncManager.Internal;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using System.Threading;
using Amazon.CognitoSync;
using Amazon.Runtime.Internal;
using Amazon.Runtime.Internal.Util;
using Crypt;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Logger = Amazon.Runtime.Internal.Util.Logger;

public class AWSCognito : IDisposable, ISaveable
{
    /// <summary>
    /// Per-sync state, created by Synchronize and dropped by RaiseSyncFinishedCallback; its flags
    /// feed the reload decision in OnSyncSuccess and the single retry in OnSyncFailure.
    /// </summary>
    private class Context
    {
        public Context(SyncRequestInfo syncRequestInfo)
        {
            SyncRequestInfo = syncRequestInfo;
        }

        public SyncRequestInfo SyncRequestInfo { get; private set; }

        /// <summary>
        /// Set by either conflict handler; it only matters together with ConflictsChangedLocalData
        /// when OnSyncSuccess decides whether a reload is needed.
        /// </summary>
        public bool HasConflicts { get; set; }
        public bool ConflictsChangedLocalData { get; set; }
        /// <summary>
        /// Allows OnSyncFailure one ResourceNotFoundException retry; OnIdentityIdReceived resets it
        /// to false.
        /// </summary>
        public bool DidRetry { get; set; }

        /// <summary>
        /// Set by OnIdentityChanging when a real identity switch is detected; it forces
        /// SuccessWithReloadNeeded.
        /// </summary>
        public bool IsSwitchingIdentity { get; set; }
    }

    public delegate void SwitchingIdentityCallback();

    public delegate void IdentityIdReceivedCallback();

    /// <summary>
    /// The returned bool is handed back unchanged to the dataset by OnRemoteRecordsReceived.
    /// </summary>
    public delegate bool RemoteRecordsReceivedCallback(List<Record> remoteRecords);

    /// <summary>
    /// continueSync is forwarded to the dataset; localDataChanged only counts when continueSync is
    /// true.
    /// </summary>
    public delegate void OnDelayedSyncConflictResolved(bool continueSync, bool localDataChanged);

    public delegate void OnDelayedSyncConflictCallback(MyDataset dataset, List<SyncConflict> conflicts, OnDelayedSyncConflictResolved onConflictResolved);

    public delegate void ConflictCallback(MyDataset dataset, List<SyncConflict> conflicts);

    public delegate void SyncFinishedCallback(SyncResultObject result, JObject newAccSyncData);

    /// <summary>
    /// Success is split by whether conflicts changed local data, the identity switched, or remote
    /// records updated anything.
    /// </summary>
    public enum SyncResult
    {
        Failed,
        SuccessWithReloadNeeded,
        SuccessNoReloadNeeded
    }

    /// <summary>
    /// Snapshot of a finished sync: its result, the identity id at that moment, and the provider
    /// ids of the request.
    /// </summary>
    public class SyncResultObject
    {
        public SyncResultObject(SyncResult state, string cognitoId, string gameCenterId, string facebookId, string googleId)
        {
            State = state;
            CognitoId = cognitoId;
            GameCenterId = gameCenterId;
            FacebookId = facebookId;
            GoogleId = googleId;
        }

        public SyncResult State { get; private set; }
        public string CognitoId { get; private set; }
        public string GameCenterId { get; private set; }
        public string FacebookId { get; private set; }
        public string GoogleId { get; private set; }

        public string PrimaryLoginProviderId
        {
            // Google id on Android and Game Center id elsewhere, matching which provider
            // CheckLogins checks per platform.
            get { return Platform.IsAndroid ? GoogleId : GameCenterId; }
        }

        public override bool Equals(object obj)
        {
            SyncResultObject x = obj as SyncResultObject;
            if (x == null)
            {
                return false;
            }

            // State must match exactly and each id ignoring case; two null ids are equal, but null
            // and an empty string are not.
            return State == x.State && string.Equals(CognitoId, x.CognitoId, StringComparison.OrdinalIgnoreCase) && string.Equals(GameCenterId, x.GameCenterId, StringComparison.OrdinalIgnoreCase) && string.Equals(FacebookId, x.FacebookId, StringComparison.OrdinalIgnoreCase) && string.Equals(GoogleId, x.GoogleId, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // A constant hash stays consistent with the case-insensitive Equals, at the cost that
            // every instance falls in the same bucket of a hashed collection.
            return 0;
        }
    }

    /// <summary>
    /// Created eagerly, but credentials and remote stay null until Init is called.
    /// </summary>
    private static AWSCognito instance = new AWSCognito();

    /// <summary>
    /// Raised by OpenDataset with IdentityId, which may be empty even though the dataset itself is
    /// opened under "unknown"; the empty delegate lets it be invoked without a null check.
    /// </summary>
    public event System.Action<string> DatasetOpened = delegate { };

    /// <summary>
    /// The only dataset this class opens; OnDatasetMerged skips merged datasets of any other name.
    /// </summary>
    private const string DatasetName = "prilevio";

    /// <summary>
    /// Login key for the Google id token; CheckLogins compares the stored token under it with the
    /// request token.
    /// </summary>
    private const string GooglePlayProviderName = "accounts.google.com";

    /// <summary>
    /// Replaced on every Synchronize call, as are the identity, remote-records, conflict and finish
    /// callbacks below.
    /// </summary>
    private SwitchingIdentityCallback switchingIdentityCallback;

    private IdentityIdReceivedCallback identityIdReceivedCallback;

    private RemoteRecordsReceivedCallback remoteRecordsReceivedCallback;

    /// <summary>
    /// Set only by EnableConflictResolutionByUser and kept across syncs; when non-null,
    /// DoSynchronizeDataset uses the delayed conflict path instead of OnSyncConflict.
    /// </summary>
    private OnDelayedSyncConflictCallback promptUserToResolveConflictCallback;
    
    private ConflictCallback conflictCallback;

    private SyncFinishedCallback syncFinishedCallback;

    private MyCognitoAWSCredentials credentials;

    private MyDataset dataset;

    /// <summary>
    /// Provider ids of the last successful sync, written only by RaiseSyncFinishedCallback and
    /// persisted by OnSave/OnLoad; all three empty marks the next sync as a first sync.
    /// </summary>
    private string syncedGameCenterPlayerId;

    private string syncedFacebookUserId;

    private string syncedGooglePlayerId;

    private Logger logger;

    /// <summary>
    /// Keeps Dispose from releasing resources twice.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Remote store shared by every MyDataset that OpenOrCreateDataset builds.
    /// </summary>
    private MyCognitoSyncStorage remote;

    private Context context;

    public static AWSCognito Instance
    {
        get { return instance; }
    }

    // CognitoSyncManager includes SQLiteLocalStorage, which needs to be initialized when setting Unity UI components, so we initialize it lazily to delay initialization.
    private SQLiteLocalStorage Local { get; set; }

    public IDictionary<string, string> Values
    {
        get
        {
            // Needs an opened dataset; reading before InitialOpenDataset dereferences a null
            // field.
            IDictionary<string, string> records = dataset.ActiveRecords;
            return records;
        }

        set
        {
            // The setter diffs against the current records instead of replacing them.
            SetDatasetValues(value);
        }
    }

    /// <summary>
    /// Loaded from the local save in OnLoad and updated by OnIdentityChanged.
    /// </summary>
    public string IdentityId { get; private set; }

    public string DeveloperProviderName { get; private set; }

    public bool IsSyncInProgress
    {
        // True from the moment Synchronize creates the context until RaiseSyncFinishedCallback
        // clears it.
        get { return context != null; }
    }

    public static string GetIdentityId(MyCognitoAWSCredentials credentials)
    {
        // Returns "unknown" when the credentials hold no cached id, for example before the first
        // identity lookup.
        return (string.IsNullOrEmpty(credentials.GetCachedIdentityId()) == false) ? credentials.GetCachedIdentityId() : "unknown";
    }

    public void Init(string poolId, RegionEndpoint region, string developerProviderName, string developerProviderBackendUrl)
    {
        Debug.Log("AWSCognito.Init");

        // Init runs only once; a second call throws because credentials are already set.
        if (credentials != null)
        {
            throw new System.InvalidOperationException();
        }

        DeveloperProviderName = developerProviderName;

        // Configure the AWSSDK logging.
        LoggingConfig LogConfig = Amazon.AWSConfigs.LoggingConfig;
        // Turn it ON
        LogConfig.LogTo = LoggingOptions.UnityLogger;
        LogConfig.LogMetricsFormat = LogMetricsFormatOption.JSON;
        // If you want the SDK to log the metrics of your requests to Unity log
        if (DebugDefines.EnableAWSSDKLogging)
        {
            // You can log to the Unity Console using Debug.Log by setting LogTo to UnityLogger           
            LogConfig.LogMetrics = true;
            LogConfig.LogResponses = ResponseLoggingOption.Always;
            LogConfig.LogResponsesSizeLimit = 4096; // Size in bytes
        }
        else
        {
            LogConfig.LogMetrics = false;
            LogConfig.LogResponses = ResponseLoggingOption.OnError;
            LogConfig.LogResponsesSizeLimit = 1024; // Size in bytes
        }

        AmazonCognitoSyncConfig config = new AmazonCognitoSyncConfig
        {
            RegionEndpoint = region
        };

        // Android uses plain Cognito credentials with Google logins; other platforms use
        // developer-authenticated credentials backed by the given URL and provider name.
        if (Platform.IsAndroid)
        {
            credentials = new MyCognitoAWSCredentials(poolId, region);
        }
        else
        {
            credentials = new DeveloperAuthenticatedCredentials(poolId, region, developerProviderName, developerProviderBackendUrl);
        }           

        // NTP updates are turned into the SDK's manual clock correction.
        NTP.DateChanged += NTP_DateChanged;

        // Remote storage takes the credentials, so they must exist first.
        remote = new MyCognitoSyncStorage(credentials, config);

        // These handlers keep IdentityId and the local datasets in step with the identity the
        // credentials report.
        credentials.IdentityChangingEvent += OnIdentityChanging;
        credentials.IdentityChangedEvent += OnIdentityChanged;

        // The logger is only used by Wipe.
        logger = Logger.GetLogger(GetType());
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        // Only the disposing path unsubscribes and releases SQLite, and only it marks the object
        // disposed.
        if (disposing)
        {
            NTP.DateChanged -= NTP_DateChanged;

            if (credentials != null)
            {
                credentials.IdentityChangingEvent -= OnIdentityChanging;
                credentials.IdentityChangedEvent -= OnIdentityChanged;
                credentials = null;
            }
            if (Local != null)
            {
                Local.Dispose();
                Local = null;
            }

            disposed = true;
        }
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // We cache the id since IdentityId property is not reliable till dataset is open
        saverLocal.SaveItem("AWSCognito.IdentityId", IdentityId);

        // Android persists the Google id, other platforms the Game Center id, matching the
        // provider ids CheckLogins compares per platform.
        if (!Platform.IsAndroid)
        {
            saverLocal.SaveItem("AWSCognito.syncedGameCenterPlayerId", syncedGameCenterPlayerId);
        }
        else
        {
            saverLocal.SaveItem("AWSCognito.syncedGooglePlayerId", syncedGooglePlayerId);
        }

        // The Facebook id is only tracked off Android.
        if (!Platform.IsAndroid)
        {
            saverLocal.SaveItem("AWSCognito.syncedFacebookUserId", syncedFacebookUserId);
        }

        ((ISaveable)credentials).OnSave(saverLocal, saverServer);
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        ((ISaveable)credentials).CleanupBeforeOnLoad();
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // We cache the id since IdentityId property is not reliable till dataset is open
        IdentityId = loaderLocal.LoadItem("AWSCognito.IdentityId", string.Empty);

        // Missing items load as empty strings, which CheckLogins treats as never synced.
        if (!Platform.IsAndroid)
        {
            syncedGameCenterPlayerId = loaderLocal.LoadItem("AWSCognito.syncedGameCenterPlayerId", string.Empty);
        }
        else
        {
            syncedGooglePlayerId = loaderLocal.LoadItem("AWSCognito.syncedGooglePlayerId", string.Empty);
        }

        if (!Platform.IsAndroid)
        {
            syncedFacebookUserId = loaderLocal.LoadItem("AWSCognito.syncedFacebookUserId", string.Empty);
        }

        ((ISaveable)credentials).OnLoad(loaderLocal, loaderServer);
    }

    private SQLiteLocalStorage GetLocal()
    {
        // SQLite storage is created on first use; ListDatasets, Wipe and the identity handlers
        // read Local directly and so expect a dataset to have been opened first.
        if (Local == null)
        {
            Local = new SQLiteLocalStorage();
        }
        return Local;
    }

    public void InitialOpenDataset(ILoader loaderLocal)
    {
        // A no-op once a dataset exists, so repeated calls keep the first dataset.
        if (dataset == null)
        {
            Debug.Log("InitialOpenDataset");
            // Loading first restores IdentityId, so the dataset opens under the saved identity
            // instead of "unknown".
            if (loaderLocal != null)
            {
                ((ISaveable)this).CleanupBeforeOnLoad();

                ((ISaveable)this).OnLoad(loaderLocal, null);
            }

            OpenDataset();
        }
    }

    private void OpenDataset()
    {
        Debug.Log("AWSCognito.OpenDataset");
        // Also called from OnIdentityChanged, so the field is replaced and the handlers below are
        // attached to each new instance.
        dataset = OpenOrCreateDataset(IdentityId);

        dataset.CompareStringsOnConflict = false;

        dataset.OnSyncSuccess += OnSyncSuccess;
        dataset.OnSyncFailure += OnSyncFailure;
        dataset.OnDatasetMerged += OnDatasetMerged;
        dataset.OnDatasetDeleted += OnDatasetDeleted;
        dataset.OnRemoteRecordsReceived += OnRemoteRecordsReceived;

        DatasetOpened(IdentityId);
    }

    //----------------------------------------------------------------------
    public void Synchronize(SyncRequestInfo syncRequestInfo, SwitchingIdentityCallback switchingIdentityCallback, IdentityIdReceivedCallback identityIdReceivedCallback, RemoteRecordsReceivedCallback remoteRecordsReceivedCallback, ConflictCallback conflictCallback, SyncFinishedCallback syncFinishedCallback)
    {
        Debug.LogFormat("AWSCognito.Synchronize providers: GC: {0}, FB: {1}, GG: {2}", syncRequestInfo.GameCenterPlayerId, syncRequestInfo.FacebookUserId, syncRequestInfo.GooglePlayerId);

        // At least one provider id is required; for example, a request carrying only a Facebook id
        // passes.
        if (string.IsNullOrEmpty(syncRequestInfo.GameCenterPlayerId) && string.IsNullOrEmpty(syncRequestInfo.FacebookUserId) && string.IsNullOrEmpty(syncRequestInfo.GooglePlayerId))
        {
            throw new System.InvalidOperationException("missing any user id");
        }

        // Only one sync may run at a time; the check comes before the context is replaced.
        if (IsSyncInProgress)
        {
            throw new System.InvalidOperationException("AWSCognito.Synchronize, IsSyncInProgress is true");
        }

        // The context must exist before CheckLogins and UpdateLogins, because UpdateLogins reads
        // the request from it.
        context = new Context(syncRequestInfo);

        this.switchingIdentityCallback = switchingIdentityCallback;
        this.identityIdReceivedCallback = identityIdReceivedCallback;
        this.remoteRecordsReceivedCallback = remoteRecordsReceivedCallback;
        this.conflictCallback = conflictCallback;
        this.syncFinishedCallback = syncFinishedCallback;

        bool needUpdateLogins;
        bool needLockScreen;
        CheckLogins(syncRequestInfo, out needUpdateLogins, out needLockScreen);

        if (needLockScreen)
        {
            // Called synchronously, before any network work, when the change of provider ids may
            // lead to a different identity.
            switchingIdentityCallback();
        }

        if (needUpdateLogins)
        {
            UpdateLogins();
        }

        Stopwatch sw = Stopwatch.StartNew();

        // The result is judged only by whether a non-empty id came back; an exception alone is
        // logged, and an empty id finishes the sync as Failed.
        credentials.GetIdentityIdAsync(result =>
        {
            sw.Stop();
            Debug.Log(string.Format("AWSCognito.Synchronize, GetIdentityIdAsync done in {0} ms, id: <{1}>", sw.ElapsedMilliseconds, result.Response));
            if (result.Exception != null)
            {
                Debug.LogError(result.Exception);
            }
            if (!string.IsNullOrEmpty(result.Response))
            {
                OnIdentityIdReceived();
            }
            else
            {
                RaiseSyncFinishedCallback(SyncResult.Failed, null);
            }
        }, null);
    }

    private void CheckLogins(SyncRequestInfo syncRequestInfo, out bool needUpdateLogins, out bool needLockScreen)
    {
        // Only the stored token values are read here, to detect token changes.
        Dictionary<string, string> logins = credentials.CloneLogins;

        bool isSyncedGameCenterEmpty = string.IsNullOrEmpty(syncedGameCenterPlayerId);
        bool isGameCenterEmpty = string.IsNullOrEmpty(syncRequestInfo.GameCenterPlayerId);
        bool isChangedGameCenter = !string.Equals(syncedGameCenterPlayerId, syncRequestInfo.GameCenterPlayerId, StringComparison.OrdinalIgnoreCase);

        bool isSyncedFacebookEmpty = string.IsNullOrEmpty(syncedFacebookUserId);
        bool isFacebookEmpty = string.IsNullOrEmpty(syncRequestInfo.FacebookUserId);
        bool isChangedFacebook = !string.Equals(syncedFacebookUserId, syncRequestInfo.FacebookUserId, StringComparison.OrdinalIgnoreCase);
        // A token counts as changed only if a Facebook login is already stored and the request
        // carries a non-empty token that differs from it.
        bool isChangedFacebookToken = logins.ContainsKey("graph.facebook.com") && !string.IsNullOrEmpty(syncRequestInfo.FacebookAccessToken) && !string.Equals(logins["graph.facebook.com"], syncRequestInfo.FacebookAccessToken, StringComparison.OrdinalIgnoreCase);

        bool isSyncedGoogleEmpty = string.IsNullOrEmpty(syncedGooglePlayerId);
        bool isGoogleEmpty = string.IsNullOrEmpty(syncRequestInfo.GooglePlayerId);
        bool isChangedGoogle = !string.Equals(syncedGooglePlayerId, syncRequestInfo.GooglePlayerId, StringComparison.OrdinalIgnoreCase);
        bool isChangedGoogleToken = logins.ContainsKey(GooglePlayProviderName) && !string.IsNullOrEmpty(syncRequestInfo.GoogleIdToken) && !string.Equals(logins[GooglePlayProviderName], syncRequestInfo.GoogleIdToken, StringComparison.OrdinalIgnoreCase);
        // For example, with GC "A" synced and FB empty, a request with GC "A" and FB "F" sets
        // isChangedFacebook and changes FB emptiness, so both outputs are true; a request with GC
        // "B" and FB empty flips only the GC id between two non-empty values, and that also sets
        // both.
        bool isFirstSync = string.IsNullOrEmpty(syncedGameCenterPlayerId) && string.IsNullOrEmpty(syncedFacebookUserId) && string.IsNullOrEmpty(syncedGooglePlayerId);

        // With nothing synced yet, logins are always rebuilt and the switching callback always
        // runs, whatever the platform.
        if (isFirstSync)
        {
            Debug.Log("AWSCognito.Synchronize, first sync");
            needUpdateLogins = true;
            needLockScreen = true;
        }
        else
        {
            if (Platform.IsAndroid == false)
            {
                needUpdateLogins = isChangedGameCenter || isChangedFacebook || isChangedFacebookToken;

                needLockScreen = (isSyncedGameCenterEmpty != isGameCenterEmpty) || (isSyncedFacebookEmpty != isFacebookEmpty) || (isChangedGameCenter && !isSyncedGameCenterEmpty && !isGameCenterEmpty) || (isChangedFacebook && !isSyncedFacebookEmpty && !isFacebookEmpty);

                Debug.LogFormat("AWSCognito.CheckLogins gc_empty {0}>{1} idChg:{2}. fbEmpty {3}>{4} idChg:{5} tkChg:{6}. updateLogins:{7} lockScreen:{8}", 
                    isSyncedGameCenterEmpty, isGameCenterEmpty, isChangedGameCenter,
                    isSyncedFacebookEmpty, isFacebookEmpty, isChangedFacebook, isChangedFacebookToken,
                    needUpdateLogins, needLockScreen);
            }
            else
            {
                // On Android, a token change alone rebuilds the logins; the switching callback
                // runs only when one non-empty Google id replaces another.
                needUpdateLogins = isChangedGoogle || isChangedGoogleToken;
                needLockScreen = isChangedGoogle && !isSyncedGoogleEmpty && !isGoogleEmpty;

                Debug.LogFormat("AWSCognito.CheckLogins gg_empty {0}>{1} idChg:{2} tkChg:{3}. updateLogins:{4} lockScreen:{5}",
                    isSyncedGoogleEmpty, isGoogleEmpty, isChangedGoogle, isChangedGoogleToken,
                    needUpdateLogins, needLockScreen);
            }
        }
    }

    private void UpdateLogins()
    {
        Debug.Log(string.Format("AWSCognito.UpdateLogins"));

        // Logins are rebuilt from scratch from the request in the context; this is called from
        // Synchronize and from the retry in OnSyncFailure.
        credentials.Clear();

        SyncRequestInfo syncRequestInfo = context.SyncRequestInfo;

        if (Platform.IsAndroid)
        {
            if (!string.IsNullOrEmpty(syncRequestInfo.GoogleIdToken))
            {
                credentials.AddLogin(GooglePlayProviderName, syncRequestInfo.GoogleIdToken);
            }
        }
        else
        {
            ((DeveloperAuthenticatedCredentials)credentials).GameCenterPlayerId = syncRequestInfo.GameCenterPlayerId;
            if (!string.IsNullOrEmpty(syncRequestInfo.FacebookAccessToken))
            {
                credentials.AddLogin("graph.facebook.com", syncRequestInfo.FacebookAccessToken);
            }
        }
    }

    private void OnIdentityIdReceived()
    {
        identityIdReceivedCallback();

        // Each identity lookup gets a fresh single retry.
        context.DidRetry = false;

        DoSynchronizeDataset();
    }

    //----------------------------------------------------------------------
    private void SetDatasetValues(IDictionary<string, string> values)
    {
        // Example: old {a:1, b:x} and new {b:X, c:2} remove a, leave b alone because "x" equals
        // "X" ignoring case, and put c.
        IDictionary<string, string> oldValues = dataset.ActiveRecords;

        IEnumerable<string> removedKeys = oldValues.Keys.Except(values.Keys);
        IEnumerable<string> sameKeys = values.Keys.Intersect(oldValues.Keys);
        IEnumerable<string> addedKeys = values.Keys.Except(oldValues.Keys);

        foreach (string key in removedKeys)
        {
            Debug.Log(string.Format("AWSCognito.SetDatasetValues, removing {0}:{1}", key, oldValues[key]));
            dataset.Remove(key);
        }

        foreach (string key in sameKeys)
        {
            string oldValue = oldValues[key];
            string newValue = values[key];

            if (!oldValue.Equals(newValue, StringComparison.OrdinalIgnoreCase))
            {
                Debug.Log(string.Format("AWSCognito.SetDatasetValues, changing {0}:{1} -> {2}", key, oldValue, newValue));
                dataset.Put(key, newValue);
            }
        }

        foreach (string key in addedKeys)
        {
            Debug.Log(string.Format("AWSCognito.SetDatasetValues, putting {0}:{1}", key, values[key]));
            dataset.Put(key, values[key]);
        }
    }

    private void DoSynchronizeDataset()
    {
        Debug.Log("AWSCognito, DoSynchronizeDataset");

        // The delayed callback lets the user decide asynchronously; otherwise OnSyncConflict
        // reports the conflicts and always returns true.
        if (promptUserToResolveConflictCallback != null)
        {
            dataset.SetDelayedSyncConflictCallback(OnPromptUserToResolveConflictCallback);
        }
        else
        {
            // using -= += to not add multiple event handlers
            dataset.OnSyncConflict -= OnSyncConflict;
            dataset.OnSyncConflict += OnSyncConflict;
        }

        // Its result arrives through OnSyncSuccess, OnSyncFailure and the other handlers attached
        // in OpenDataset.
        dataset.SynchronizeAsync(null);
    }

    private void OnSyncSuccess(object sender, MySyncSuccessEventArgs e)
    {
        MyDataset dataset = (MyDataset)sender;
        
        IDictionary<string, string> values = dataset.ActiveRecords;
        Debug.Log("AWSCognito.OnSyncSuccess " + string.Join(" ", values.Select(p => p.ToString()).ToArray()));
        
        // && binds tighter than ||; for example, no conflicts, no switch and 3 updated records
        // give WithReloadNeeded, while conflicts resolved without local changes and 0 updated
        // records give NoReloadNeeded.
        bool reloadNeeded = context.HasConflicts && context.ConflictsChangedLocalData || context.IsSwitchingIdentity || e.UpdatedRecords.Count > 0;

        SyncResult result = reloadNeeded ? SyncResult.SuccessWithReloadNeeded : SyncResult.SuccessNoReloadNeeded;

        JObject newAccSyncData = CollectNewSyncAccData(dataset);
        RaiseSyncFinishedCallback(result, newAccSyncData);
    }

    private JObject CollectNewSyncAccData(MyDataset dataset)
    {
        // Returns only the top-level properties of the "json" record whose names end in "_acc"; a
        // missing or empty record gives an empty object.
        string encryptedJson = dataset.Get("json");
        if (string.IsNullOrEmpty(encryptedJson))
        {
            return new JObject();
        }
        
        string json;
        // Outside production, a value starting with '{' is taken as plain JSON; the index is safe
        // because empty values returned above.
        if (Game.IsProduction == false && encryptedJson[0] == '{')
        {
            // Skip decryption in development.
            json = encryptedJson;
        }
        else
        {
            json = CryptUtils.DecryptString(encryptedJson, 2959142365ul);
        }

        // Invalid JSON makes Parse throw out of OnSyncSuccess before the finish callback is
        // raised.
        JObject saveFile = JObject.Parse(json);
        JObject accountsData = new JObject();
        
        foreach(var kvp in saveFile)
        {
            if (kvp.Key.EndsWith("_acc"))
            {
                accountsData.Add(kvp.Key, kvp.Value);
            }
        }

        return accountsData;
    }

    private void ExecuteOnMainThread(System.Action action)
    {
        // Runs inline on the main thread, so the identity handlers that wait afterwards find their
        // event already set and do not block forever.
        if (UnityInitializer.IsMainThread())
        {
            action();
        }
        else
        {
            UnityRequestQueue.Instance.ExecuteOnMainThread(action);
        }
    }

    private void OnSyncFailure(object sender, MySyncFailureEventArgs e)
    {
        // Reads and clears the shared context, so it is confined to the main thread.
        if (!UnityInitializer.IsMainThread())
        {
            throw new System.InvalidOperationException("OnSyncFailure must be called from the main thread");
        }

        MyDataset dataset = sender as MyDataset;
        if (dataset.Metadata != null)
            UnityEngine.Debug.LogError("Sync failed for dataset : " + dataset.Metadata.DatasetName + " " + e.Exception);
        else
            UnityEngine.Debug.LogError("Sync failed." + e.Exception);

        bool handled = false;

        // Only a ResourceNotFoundException, compared ignoring case, and only on the first failure,
        // leads to rebuilt logins and a second sync; anything else finishes as Failed.
        if (context.DidRetry == false && e.Exception is AmazonServiceException)
        {
            AmazonServiceException awsException = (AmazonServiceException)e.Exception;
            if ("ResourceNotFoundException".Equals(awsException.ErrorCode, StringComparison.OrdinalIgnoreCase))
            {
                Debug.Log("OnSyncFailure, clearing credentials and retrying");

                UpdateLogins();

                context.DidRetry = true;

                DoSynchronizeDataset();

                handled = true;
            }
        }
        
        if (!handled)
        {
            RaiseSyncFinishedCallback(SyncResult.Failed, null);
        }
    }

    private void RaiseSyncFinishedCallback(SyncResult result, JObject newAccSyncData)
    {
        // Reads the context, so this must run while a sync is active.
        SyncResultObject resultObject = new SyncResultObject(result, IdentityId, context.SyncRequestInfo.GameCenterPlayerId, context.SyncRequestInfo.FacebookUserId, context.SyncRequestInfo.GooglePlayerId);
        // Provider ids are recorded only on success, so a failed sync is compared against the old
        // ids again next time.
        if (result != SyncResult.Failed)
        {
            syncedGameCenterPlayerId = context.SyncRequestInfo.GameCenterPlayerId;
            syncedFacebookUserId = context.SyncRequestInfo.FacebookUserId;
            syncedGooglePlayerId = context.SyncRequestInfo.GooglePlayerId;
        }

        // Cleared before the callback, so the callback itself may start a new Synchronize without
        // hitting the in-progress check.
        context = null;

        syncFinishedCallback(resultObject, newAccSyncData);
    }

    public void EnableConflictResolutionByUser(OnDelayedSyncConflictCallback promptUserToResolveConflictCallback)
    {
        // Applies from the next DoSynchronizeDataset on; passing null returns to the
        // OnSyncConflict path.
        this.promptUserToResolveConflictCallback = promptUserToResolveConflictCallback;
    }

    private void OnPromptUserToResolveConflictCallback(MyDataset dataset, List<SyncConflict> conflicts, System.Action<bool> onConflictResolved)
    {
        context.HasConflicts = true;
        promptUserToResolveConflictCallback(dataset, conflicts, (continueSync, localDataChanged) =>
        {
            // Declining to continue counts as leaving local data unchanged.
            context.ConflictsChangedLocalData = continueSync ? localDataChanged : false;
            onConflictResolved(continueSync);
        });
    }

    private bool OnSyncConflict(MyDataset dataset, List<SyncConflict> conflicts)
    {
        UnityEngine.Debug.LogWarning("Sync conflict " + (dataset.Metadata == null ? string.Empty : dataset.Metadata.DatasetName));
        // Marks conflicts without setting ConflictsChangedLocalData, so on its own this never
        // forces a reload.
        context.HasConflicts = true;
        conflictCallback(dataset, conflicts);
        return true;
    }

    private bool OnDatasetMerged(MyDataset localDataset, List<string> mergedDatasetNames)
    {
        UnityEngine.Debug.LogWarning("OnDatasetMerged");

        foreach (string datasetName in mergedDatasetNames)
        {
            // Only merged datasets with this class's name are processed; the rest are logged and
            // skipped.
            if (!DatasetName.Equals(datasetName, StringComparison.OrdinalIgnoreCase))
            {
                UnityEngine.Debug.LogWarning("OnDatasetMerged, skipping dataset " + datasetName);
                continue;
            }

            // A second MyDataset over the same local and remote storage is synced first, so the
            // merged data lands locally.
            MyDataset mergedDataset = OpenOrCreateDataset(IdentityId);

            mergedDataset.CompareStringsOnConflict = false;

            // Declared null first so the handler can unsubscribe itself; after the first success
            // the merged dataset is deleted and synced again, and the success of that sync resyncs
            // the local dataset.
            EventHandler<MySyncSuccessEventArgs> lambda = null;
            lambda = (object sender, MySyncSuccessEventArgs e) =>
            {
                mergedDataset.Delete();
                mergedDataset.OnSyncSuccess -= lambda;
                EventHandler<MySyncSuccessEventArgs> lambda2 = (object s2, MySyncSuccessEventArgs e2) =>
                {
                    localDataset.SynchronizeAsync(null);
                };

                mergedDataset.OnSyncSuccess += lambda2;
                mergedDataset.SynchronizeAsync(null);
            };

            mergedDataset.OnSyncSuccess += lambda;
            mergedDataset.SynchronizeAsync(null);
        }

        return false;
    }

    private bool OnDatasetDeleted(MyDataset dataset)
    {
        // Returns true to the dataset after logging.
        UnityEngine.Debug.Log(dataset.Metadata.DatasetName + " Dataset has been deleted");

        return true;
    }

    private bool OnRemoteRecordsReceived(List<Record> remoteRecords)
    {
        UnityEngine.Debug.Log("AWSCognito.OnRemoteRecordsReceived remoteRecords.Count=" + remoteRecords.Count);
        // The caller's callback from the current Synchronize decides the returned value.
        bool value = remoteRecordsReceivedCallback(remoteRecords);
        return value;
    }

    public void Wipe()
    {
        Debug.Log("AWSCognito.Wipe");
        // Clears all local SQLite data and the credentials' logins.
        Local.WipeData();
        credentials.Clear();
        logger.InfoFormat("All datasets and records have been wiped");
    }

    private MyDataset OpenOrCreateDataset(string identityId)
    {
        // Empty ids map to "unknown", so an identity not yet loaded shares one local dataset.
        if(string.IsNullOrEmpty(identityId))
        {
            identityId = "unknown";
        }

        DatasetUtils.ValidateDatasetName(DatasetName);
        Debug.Log("AWSCognito.OpenOrCreateDataset IdentityId " + identityId);
        // The local row is created before the MyDataset is built over the shared Local and remote
        // stores.
        GetLocal().CreateDataset(identityId, DatasetName);

        return new MyDataset(DatasetName, identityId, Local, remote);
    }

    public List<DatasetMetadata> ListDatasets(string identityId)
    {
        // A dataset exists for an identity when this list is non-empty, which is what
        // IsIdentityIdExists checks.
        return Local.GetDatasetMetadata(identityId);
    }

    private bool IsIdentityIdExists(string identityId)
    {
        return ListDatasets(identityId).Count > 0;
    }

    private void NTP_DateChanged(DateTime newDate)
    {
        // Example: if NTP reports a time five seconds ahead of local UTC, the SDK clock is offset
        // by +5 seconds.
        AWSConfigs.ManualClockCorrection = newDate - DateTime.UtcNow;
    }

    private void OnIdentityChanging(object sender, MyCognitoAWSCredentials.IdentityChangingArgs args)
    {
        string oldIdentity = args.OldIdentityId, newIdentity = args.NewIdentityId;
        Debug.Log(string.Format("AWSCognito.OnIdentityChanging from {0} to {1} {2}", oldIdentity, newIdentity, Environment.StackTrace));

        // Events with an empty new id are ignored.
        if (string.IsNullOrEmpty(newIdentity))
        {
            return;
        }

        // The raising thread waits until the main-thread work finishes; Set sits in finally, so
        // early returns and exceptions still release it.
        AutoResetEvent autoReset = new AutoResetEvent(false);

        ExecuteOnMainThread(() =>
        {
            try
            {
                if (!IsSyncInProgress)
                {
                    UnityEngine.Debug.LogWarning("AWSCognito.OnIdentityChanging, not syncing");
                    return;
                }

                // LocalStorage.CreateDataset() creates a new dataset with the current identity.
                // To change the identity, we must change or delete all datasets (they're stored in SQLlite).

                bool isSwitching = !string.IsNullOrEmpty(IdentityId) && !IdentityId.Equals(newIdentity, StringComparison.OrdinalIgnoreCase);

                if (!isSwitching)
                {
                    isSwitching = string.IsNullOrEmpty(IdentityId) && IsIdentityIdExists(DatasetUtils.UNKNOWN_IDENTITY_ID) && IsIdentityIdExists(newIdentity);
                }

                Debug.Log(string.Format("AWSCognito.OnIdentityChanging, IdentityId {0}, unknown exists {1}, new exists {2}, isSwitching {3}", IdentityId, IsIdentityIdExists(DatasetUtils.UNKNOWN_IDENTITY_ID), IsIdentityIdExists(newIdentity), isSwitching));

                if (isSwitching)
                {
                    // This makes OnSyncSuccess report SuccessWithReloadNeeded.
                    context.IsSwitchingIdentity = true;

                    switchingIdentityCallback();
                }
            }
            finally
            {
                autoReset.Set();
            }
        });

        autoReset.WaitOne();
    }

    private void OnIdentityChanged(object sender, MyCognitoAWSCredentials.IdentityChangedArgs args)
    {
        string oldIdentity = args.OldIdentityId, newIdentity = args.NewIdentityId;
        UnityEngine.Debug.Log(string.Format("AWSCognito.OnIdentityChanged from {0} to {1} {2}", oldIdentity, newIdentity, Environment.StackTrace));

        if (string.IsNullOrEmpty(newIdentity))
        {
            return;
        }

        AutoResetEvent autoReset = new AutoResetEvent(false);

        ExecuteOnMainThread(() =>
        {
            try
            {
                // The id is updated even when no sync is running.
                IdentityId = newIdentity;

                if (!IsSyncInProgress)
                {
                    UnityEngine.Debug.LogWarning("AWSCognito.OnIdentityChanged, not syncing");
                    return;
                }

                // LocalStorage.CreateDataset() creates a new dataset with the current identity.
                // To change the identity, we must change or delete all datasets (they're stored in SQLlite).

                if (string.IsNullOrEmpty(oldIdentity) && IsIdentityIdExists(DatasetUtils.UNKNOWN_IDENTITY_ID))
                {
                    if (!IsIdentityIdExists(newIdentity))
                    {
                        Debug.Log("AWSCognito.OnIdentityChanged, changing identity ID from 'unknown' to " + newIdentity);
                        Local.ChangeIdentityId(DatasetUtils.UNKNOWN_IDENTITY_ID, newIdentity);

                        if (IsIdentityIdExists(DatasetUtils.UNKNOWN_IDENTITY_ID))
                        {
                            throw new InvalidOperationException("AWSCognito.OnIdentityChanged, failed to change 'unknown' identity");
                        }

                        if (!IsIdentityIdExists(newIdentity))
                        {
                            throw new InvalidOperationException("AWSCognito.OnIdentityChanged, failed to change to identity " + newIdentity);
                        }
                    }
                    else
                    {
                        // The new id already has local data, so the "unknown" data is left in
                        // place and the dataset reopens under the new id.
                        UnityEngine.Debug.Log("AWSCognito.OnIdentityChanged, discarding 'unknown' identity, changing to " + newIdentity);
                    }
                }

                // The dataset is reopened under the new IdentityId, with fresh handlers attached.
                OpenDataset();
            }
            finally
            {
                autoReset.Set();
            }
        });

        // Blocks the raising thread until the reopen is done, so the credentials continue only
        // after local state matches the new identity.
        autoReset.WaitOne();
    }
}
