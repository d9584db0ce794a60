/*
 * Collects gameplay, session and purchase analytics and sends each event to up to three sinks: a
 * Facebook event call, a compact JSON record for a Kinesis Firehose stream, and an AppsFlyer rich
 * event. A single shared instance hooks game, save, clock and privacy callbacks in Init, adds play
 * time every frame, and starts a new session when at least 30 seconds pass between a pause and the
 * next check. Session counters and dates go through ISaveable: the session count to the server
 * saver, everything else to the local one. Events are queued and replayed later when privacy
 * consent is still pending, or, for purchase info, when the save game has not loaded yet. The
 * firehose client is created only in Init, after the disabled check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugins;
using SaveGame;
using UnityEngine;
using Amazon;
using static AWSCognito;
using Utils;

public class Analytics : ISaveable
{
    /// <summary>
    /// Maps to the two PutRecord flags in LogToKinesis: Force sets the first flag, Delay clears the
    /// second, and Normal leaves the first clear and the second set.
    /// </summary>
    private enum LogEventOptions
    {
        Force,
        Normal,
        Delay
    };

    /// <summary>
    /// Counts hired units per creature type for one mission. BeginEventLevelAchieved creates it and
    /// EndEventLevelAchieved reads and discards it.
    /// </summary>
    public class MissionStats
    {
        public MissionStats(int missionId)
        {
            MissionId = missionId;
            HiredUnits = new Dictionary<CreatureTemplate.CreatureType, int>();
        }

        public int MissionId { get; set; }
        public Dictionary<CreatureTemplate.CreatureType, int> HiredUnits { get; private set; }

        public void AddUnit(CreatureTemplate.CreatureType type)
        {
            // TryGetValue leaves count at 0 for a type not seen yet, so the first hire stores 1
            // and a second hire of the same type stores 2.
            int count;
            HiredUnits.TryGetValue(type, out count);
            count += 1;
            HiredUnits[type] = count;
        }
    }

    /// <summary>
    /// Evaluated on every call rather than cached, so switching the local setting takes effect on
    /// the next event.
    /// </summary>
    private bool IsAnalyticsDisabled
    {
        get
        {
            return Platform.IsWSA
                || Settings.Instance.LocalSave.IsAnalyticsDisabled
                || Game.IsModified;
        }
    }             

    /// <summary>
    /// Minimum gap between the last pause and a resume check for CheckNewSession to close the
    /// current session.
    /// </summary>
    private static readonly TimeSpan SessionEndDelay = TimeSpan.FromSeconds(30.0);

    /// <summary>
    /// Created when the class is first used; Init must still be called separately to hook events
    /// and build the firehose client.
    /// </summary>
    static Analytics instance = new Analytics();

    public static Analytics Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Time of the last pause on the NTP-based clock. CheckNewSession measures the gap from here,
    /// and LogSessionEnd uses it as the end of the session.
    /// </summary>
    DateTime sessionPauseDate = DateTime.MinValue;
    DateTime sessionStartDate = DateTime.MinValue;
    /// <summary>
    /// Unpaused wall time summed in OnGameUpdated and reported in whole minutes as play_time.
    /// </summary>
    TimeSpan playTime;
    /// <summary>
    /// Result of reading the server session count in OnLoad; decides whether a finished load logs
    /// an install or only checks for a new session.
    /// </summary>
    bool saveExists;
    /// <summary>
    /// Set when the game is opened from the other app before the save has loaded, so the event can
    /// be sent once loading finishes.
    /// </summary>
    bool needLogOnSaveLoadSourceAppDA;
    /// <summary>
    /// Holds the loaded value only; OnSave writes this plus one.
    /// </summary>
    int launchCount;
    AWSKinesisFirehose kinesisFirehose;
    IOSMyAppController iosMyAppController;
    IOSBackgroundTasks iosBackgroundTasks;
    /// <summary>
    /// Id of the iOS background task started for the firehose, passed back when ending it.
    /// </summary>
    uint firehoseBackgroundTaskId;
    AWSKinesisFirehose.OnBackgroundTaskExpiring onFirehoseBackgroundTaskExpiring;
    /// <summary>
    /// Last sync result logged, compared in LogEventProgressSync to skip repeats.
    /// </summary>
    SyncResultObject lastProgressSyncResult;

    /// <summary>
    /// Deferred calls waiting for privacy consent, replayed by OnPrivacyAccepted.
    /// </summary>
    List<Action> actionsAfterPrivacyAccepted = new List<Action>();
    /// <summary>
    /// Purchase-info calls made before the save loaded, replayed by SendDelayedPurchaseInfoEvents.
    /// </summary>
    List<Action> delayedPurchaseInfoEvents = new List<Action>();

    public MissionStats CurrentMissionStats { get; set; }
    public int SessionCount { get; private set; }

    /// <summary>
    /// Throws when the store is missing even if analytics is disabled. A disabled build returns
    /// before any handler is hooked, so kinesisFirehose stays null; the log methods guard this with
    /// their own disabled check.
    /// </summary>
    public void Init()
    {
        if (Billing.StoreService.Instance.Store == null)
        {
            throw new InvalidOperationException("StoreService.Instance.Store is null");
        }

        if (IsAnalyticsDisabled)
        {
            return;
        }

        AppsFlyerManager.Instance.Init();
        MRGSManager.Instance.Init();

        // Pause and resume handlers are hooked only once config has loaded, in OnConfigLoaded;
        // pauses before that do not update sessionPauseDate.
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoadedMultiple;

        iosMyAppController = Game.Instance.IOSMyAppController;
        iosMyAppController.ApplicationDidEnterBackground += OnIosApplicationDidEnterBackground;
        
        PlatformConstants.HaveValue(PlatformConstants.Keys.SourceAppDA);

        Game.Instance.ApplicationQuitting += OnApplicationQuitting;
        ConfigAndDateLoader.Instance.NTPDateResumed += OnNTPDateResumed;
        Game.Instance.Updated += OnGameUpdated;
        PrivacyManager.Instance.Accepted += OnPrivacyAccepted;

        iosBackgroundTasks = Game.Instance.IOSBackgroundTasks;

        // Stream name depends on platform and on whether this is a store build; every non-Android
        // platform takes the second pair.
        string streamName;
        if (Platform.IsAndroid)
        {
            streamName = Game.IsAppStore ? "DAZW_Android" : "DAZW_Android_Test";
        }
        else
        {
            streamName = Game.IsAppStore ? "PRILEVIO" : "DAQTEST";
        }

        // Production builds log warnings, non-production runs in the editor log info, and other
        // non-production builds log nothing.
        AWSKinesisFirehose.LogLevel firehoseLogLevel = Game.IsProduction ? AWSKinesisFirehose.LogLevel.Warnings :
            (Application.isEditor ? AWSKinesisFirehose.LogLevel.Info : AWSKinesisFirehose.LogLevel.None);

        // Both branches build the client the same way, with platform-specific credentials and the
        // US East 1 region.
        if (Platform.IsAndroid)
        {
            string kinesisAccessKeyId = "YOUR_ANDROID_AWS_ACCESS_KEY_ID";
            string kinesisSecretKey = "YOUR_ANDROID_AWS_SECRET_KEY";
            string kinesisStreamName = streamName;
            RegionEndpoint kinesisRegion = RegionEndpoint.USEast1;
            AWSKinesisFirehose.LogLevel kinesisLogLevel = firehoseLogLevel;

            kinesisFirehose = new AWSKinesisFirehose(kinesisAccessKeyId, kinesisSecretKey,
                kinesisStreamName, kinesisRegion, kinesisLogLevel, IOSLogger.Log);
        }
        else
        {
            string kinesisAccessKeyId = "YOUR_IOS_AWS_ACCESS_KEY_ID";
            string kinesisSecretKey = "YOUR_IOS_AWS_SECRET_KEY";
            string kinesisStreamName = streamName;
            RegionEndpoint kinesisRegion = RegionEndpoint.USEast1;
            AWSKinesisFirehose.LogLevel kinesisLogLevel = firehoseLogLevel;
            kinesisFirehose = new AWSKinesisFirehose(kinesisAccessKeyId, kinesisSecretKey,
                kinesisStreamName, kinesisRegion, kinesisLogLevel, IOSLogger.Log);
        }
    }

    #region ISaveable

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // Only these local keys are written; CurrentMissionStats and the queued actions are not
        // persisted.
        saverLocal.SaveItem("Analytics.gameplayTime", playTime);
        saverLocal.SaveItem("Analytics.sessionStartDate", sessionStartDate);

        //Hack. Serializer does not see SessionPauseDate as DateTime and saves date string wrongly in case when current time is %Y-%m-%d23:59:59:999
        saverLocal.SaveItem("Analytics.sessionPauseDate", ConfigAndDateLoader.Instance.NTPBasedDateNotPausable);
        // launchCount itself never changes in memory, so every save within one launch writes the
        // same value: one more than was loaded at start.
        saverLocal.SaveItem("Analytics.launchCount", launchCount + 1);
        // The session count is the only value sent to the server saver, and OnLoad reads it back
        // from the server loader.
        saverServer.SaveItem("Analytics.sessionCount", SessionCount);
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
    }

    /// <summary>
    /// Missing dates fall back to the current NTP time, so on a fresh profile the pause gap is near
    /// zero and no session end is logged.
    /// </summary>
    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        DateTime now = ConfigAndDateLoader.Instance.NTPBasedDateNotPausable;
        playTime = loaderLocal.LoadItem("Analytics.gameplayTime", TimeSpan.Zero);
        sessionStartDate = loaderLocal.LoadItem("Analytics.sessionStartDate", now);
        sessionPauseDate = loaderLocal.LoadItem("Analytics.sessionPauseDate", now);
        launchCount = loaderLocal.LoadItem("Analytics.launchCount", 0);
        
        int value;
        // saveExists takes the loader's boolean result, not the value read, and
        // OnSaveGameLoadedMultiple uses it to choose between LogInstall and CheckNewSession.
        saveExists = loaderServer.LoadItem("Analytics.sessionCount", out value, 1);
        SessionCount = value;
    }

    #endregion

    void OnConfigLoaded()
    {
        Game.Instance.ApplicationPaused += OnApplicationPaused;
        Game.Instance.ApplicationResumed += OnApplicationResumed;
    }

    /// <summary>
    /// Runs after loading finishes, so global parameters can be built from loaded state. The
    /// pending open-from-other-app event and the delayed purchase-info events are flushed after the
    /// session or install event.
    /// </summary>
    void OnSaveGameLoadedMultiple()
    {
        if (saveExists)
        {
            CheckNewSession();
        }
        else
        {
            LogInstall();
        }

        if (needLogOnSaveLoadSourceAppDA)
        {
            // Cleared before logging so a repeated load does not send the event twice.
            needLogOnSaveLoadSourceAppDA = false;
            LogEventSourceAppDA();
        }
        SendDelayedPurchaseInfoEvents();
    }

    void SendDelayedPurchaseInfoEvents()
    {
        if (delayedPurchaseInfoEvents.Count == 0)
        {
            return;
        }
        // The list is swapped out before replay; any action that queues itself again goes into the
        // new list and is not run in this loop.
        var eventsCopy = delayedPurchaseInfoEvents;
        delayedPurchaseInfoEvents = new List<Action>();
        foreach (var action in eventsCopy)
        {
            action.Invoke();
        }
    }

    void OnApplicationPaused()
    {
        // Only records the time. The session split happens later in CheckNewSession, triggered by
        // OnNTPDateResumed.
        sessionPauseDate = ConfigAndDateLoader.Instance.NTPBasedDateNotPausable;
    }

    void OnApplicationResumed()
    {
        kinesisFirehose.OnApplicationResumed();
    }

    /// <summary>
    /// app_paused is logged only after the save has loaded, because its global parameters read
    /// saved state. The firehose is then handed begin and end callbacks for an iOS background task.
    /// </summary>
    void OnIosApplicationDidEnterBackground()
    {
        if (SaveGameService.Instance.IsLoaded)
        {
            LogAppPaused();
        }

        kinesisFirehose.OnIosApplicationDidEnterBackground(
            BeginFirehoseIosBackgroundTask,
            EndFirehoseIosBackgroundTask);
    }

    /// <summary>
    /// Keeps the firehose's expiry callback so OnFirehoseBackgroundTaskExpiring can forward to it,
    /// and stores the task id for EndFirehoseIosBackgroundTask.
    /// </summary>
    void BeginFirehoseIosBackgroundTask(AWSKinesisFirehose.OnBackgroundTaskExpiring onExpiring)
    {
        onFirehoseBackgroundTaskExpiring = onExpiring;
        firehoseBackgroundTaskId = iosBackgroundTasks.
            BeginBackgroundTask(OnFirehoseBackgroundTaskExpiring);
    }

    void EndFirehoseIosBackgroundTask()
    {
        iosBackgroundTasks.EndBackgroundTask(firehoseBackgroundTaskId);
    }

    void OnFirehoseBackgroundTaskExpiring(uint taskId)
    {
        // The callback is cleared after it runs, so it fires at most once for each
        // BeginFirehoseIosBackgroundTask.
        if (onFirehoseBackgroundTaskExpiring != null)
        {
            onFirehoseBackgroundTaskExpiring();
            onFirehoseBackgroundTaskExpiring = null;
        }
    }

    void OnApplicationQuitting()
    {
        kinesisFirehose.Dispose();
    }

    void OnNTPDateResumed()
    {
        CheckNewSession();
    }

    void OnGameUpdated()
    {
        if (!Game.Instance.IsPaused)
        {
            // Uses unscaled delta time so slow-motion or a zero time scale does not distort play
            // time; frames while the game is paused add nothing.
            playTime += TimeSpan.FromSeconds(Time.unscaledDeltaTime);
        }
    }

    void CheckNewSession()
    {
        DateTime now = ConfigAndDateLoader.Instance.NTPBasedDateNotPausable;
        // Duration gives the absolute gap, so a clock that moved backwards by 30 seconds or more
        // also ends the session.
        TimeSpan pauseLength = (now - sessionPauseDate).Duration();

        // Example: pause at 10:00:00 and check at 10:00:45 gives 45 s, which is at least 30 s, so
        // the session ends; a check at 10:00:20 gives 20 s and changes nothing.
        if (pauseLength >= SessionEndDelay)
        {
            // Logged before the dates are reset, so the event still reports the old session's
            // start and pause.
            LogSessionEnd();
            SessionCount++;
            sessionStartDate = now;
            sessionPauseDate = now;
        }
    }
        
    /// <summary>
    /// kinesisName falls back to facebookName, and null parameters become an empty dictionary. The
    /// Facebook call is skipped when facebookName is null or empty, for example for purchased, but
    /// Kinesis and AppsFlyer always receive the event.
    /// </summary>
    void LogEvent(string facebookName, string kinesisName, Dictionary<string, object> parameters, Dictionary<string, object> fbParameters,
        LogEventOptions options = LogEventOptions.Normal)
    {
        if (IsAnalyticsDisabled)
        {
            return;
        }

        PrivacyManager privacyManager = PrivacyManager.Instance;
        if (privacyManager.PrivacyState == PrivacyManager.State.NeedAccept)
        {
            // The queued call keeps the original arguments but rebuilds global parameters when it
            // replays, so they describe the moment of replay, not of the original call.
            actionsAfterPrivacyAccepted.Add(() => LogEvent(facebookName, kinesisName, parameters, fbParameters, options));
            return;
        }

        if (string.IsNullOrEmpty(kinesisName))
        {
            kinesisName = facebookName;
        }

        if (parameters == null)
        {
            parameters = new Dictionary<string, object>();
        }

        Dictionary<string, object> globalParams = GetGlobalParameters();
        if (!string.IsNullOrEmpty(facebookName))
        {
            // Facebook gets fbParameters when given, otherwise the same parameters, plus the
            // globals. Dictionary.Add throws if a parameter key equals a global key such as
            // session.
            Dictionary<string, object> fbParams = new Dictionary<string, object>(fbParameters ?? parameters);
            foreach (var kv in globalParams)
            {
                fbParams.Add(kv.Key, kv.Value);
            }
            FacebookManager.FbEvents.LogEvent(facebookName, fbParams);
        }
        LogToKinesis(kinesisName, parameters, globalParams, options);
        LogToAppsFlyer(kinesisName, parameters, globalParams);
    }

    void LogToKinesis(string name, Dictionary<string, object> parameters, Dictionary<string, object> globalParams,
        LogEventOptions options)
    {
        if (IsAnalyticsDisabled)
        {
            return;
        }

        // Checked again because several events call LogToKinesis directly. Here the queued call
        // captures globalParams as already built, unlike a call queued in LogEvent.
        PrivacyManager privacyManager = PrivacyManager.Instance;
        if (privacyManager.PrivacyState == PrivacyManager.State.NeedAccept)
        {
            actionsAfterPrivacyAccepted.Add(() => LogToKinesis(name, parameters, globalParams, options));
            return;
        }

        // The record looks like {"event":name,"params":{...},"globals":{...}}; params is left out
        // when empty and globals when null.
        JObject eventObject = new JObject();
        eventObject["event"] = name;
        if (parameters != null && parameters.Count > 0)
        {
            eventObject["params"] = JObject.FromObject(parameters);
        }
        if (globalParams != null)
        {
            eventObject["globals"] = JObject.FromObject(globalParams);
        }

        string record = eventObject.ToString(Formatting.None);
        // Force sets the first flag; Delay is the only option that clears the second flag.
        kinesisFirehose.PutRecord(record, options == LogEventOptions.Force,
            options != LogEventOptions.Delay);
    }

    void LogToAppsFlyer(string name, Dictionary<string, object> parameters, Dictionary<string, object> globalParams)
    {
        if (IsAnalyticsDisabled)
        {
            return;
        }

        // Every value is turned into text with ToString. Globals are written after parameters
        // through the indexer, so a global wins on a shared key instead of throwing.
        Dictionary<string, string> paramsStrings = new Dictionary<string, string>();
        foreach (var kv in parameters)
        {
            paramsStrings[kv.Key] = kv.Value.ToString();
        }
        foreach (var kv in globalParams)
        {
            paramsStrings[kv.Key] = kv.Value.ToString();
        }
        AppsFlyer.trackRichEvent(name, paramsStrings);
    }
        
    /// <summary>
    /// Snapshot of player state added to every event. Example: 125.9 minutes of play gives
    /// play_time 125, and a session that started 90.5 seconds ago gives session_time 90.
    /// </summary>
    public Dictionary<string, object> GetGlobalParameters()
    {
        DateTime now = ConfigAndDateLoader.Instance.NTPBasedDateNotPausable;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("app_version", Game.ApplicationVersionLong);
        parameters.Add("user_id", SyncManager.Instance.UserId);
        parameters.Add("stars", MissionsStorage.Instance.GetTotalEarnedStars());
        parameters.Add("unixtime", TimeUtils.ConvertToUnixTimestamp(now));
        parameters.Add("player_rank", RankStorage.Instance.PlayerLevel);
        parameters.Add("missions_won", MissionsStorage.Instance.GetMissionsWonCount());
        parameters.Add("coins", MoneyManager.Instance.Coins);
        parameters.Add("fuel", StaminaManager.Instance.Stamina);
        parameters.Add("play_time", (int)playTime.TotalMinutes);
        parameters.Add("session", SessionCount);
        parameters.Add("session_time", (int)(now-sessionStartDate).TotalSeconds);
        parameters.Add("le", PVPManager.Instance.LastKnownLeague);
        parameters.Add("iaps", Billing.StoreService.Instance.BoughtIAPCount);

        // ab_cfg is included only while an A/B config name is set.
        if (!string.IsNullOrEmpty(WebConfigABTest.Instance.ConfigName))
        {
            parameters.Add("ab_cfg", WebConfigABTest.Instance.ConfigName);
        }

        return parameters;
    }

    #region Events

    void LogInstall()
    {
        Debug.Log("Analytics.LogInstall");

        // Globals are captured before the advertising id request, so they reflect state when the
        // request started, even if the Android callback comes later.
        Dictionary<string, object> globalParams = GetGlobalParameters();
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("timezone", (float)TimeUtils.TimezoneOffset.TotalHours);
        parameters.Add("canOpenDeadahead", DeeplinksManager.Instance.CanOpenDeadahead);

        // Logging event after IDFA is received
        AddIDFA(parameters, () =>
        {
            // Sent only to Kinesis, with Force, with no Facebook or AppsFlyer event.
            LogToKinesis("install", parameters, globalParams, LogEventOptions.Force);
        });
    }

    public void LogEventGameUpdated(string oldAppVersion)
    {
        Debug.Log("Analytics.LogEventGameUpdated " + oldAppVersion);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("oldVersion", oldAppVersion);
        // Logging event after IDFA is received
        AddIDFA(parameters, () =>
        {
            // Unlike the install event, this goes through LogEvent, so the privacy check runs
            // after the advertising id has been added.
            LogEvent("game_update", null, parameters, null, LogEventOptions.Normal);
        });
    }

    void LogAppPaused()
    {
        Debug.Log("Analytics.LogAppPaused");
        // FB has 2 built-in events: Activate and Deactivate https://developers.facebook.com/docs/app-events/guide/ios#using
        // but they are not self-sufficient, they require deltas between them to calculate session length.
        // Since our one session may contain several Resume/ Pause cycles, session lenght would be calculated wrongly by FB.
        // To deal with it we report normal "app_paused" message with session_length param and will try to correct data for FB on data massage stage.

        // "app_paused" event delivery for some reason influences on other events. If we deliver other events after "app_paused",
        // deliver of normal @e(name, global) events start to fail, logging only @fb(name, globals) to firehose.
        // To prevent it we don't log it immediately: 
        // - if "name" is FB's system name (like "app_paused") it would not cause second PutRecord; playtime would be a bit inaccurate.
        // - else application will quit right after call of LogEvent and many events would be lost.
        // To send the event after some time (in background thread, including firehose delay between tries) to preserve other PutRecords.
        LogEvent("app_paused", null, null, null, LogEventOptions.Delay);
    }

    void LogSessionEnd()
    {
        Debug.Log("Analytics.LogSessionEnd");
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Seconds from session start to last pause. Example: start 10:00:00 and pause 10:12:00
        // gives 720. The time after the pause is not counted.
        parameters.Add("duration", (int)(sessionPauseDate - sessionStartDate).TotalSeconds);
        parameters.Add("timezone", (float)TimeUtils.TimezoneOffset.TotalHours);
        LogEvent("session_end", null, parameters, null);
    }

    public void LogEventCompletedTutorial(int tutorial, int step)
    {
        Debug.Log(string.Format("Analytics.LogEventCompletedTutorial tutorial={0} step={1}", tutorial, step));
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("tutorial", tutorial);
        parameters.Add("step", step);
        // Facebook receives its standard tutorial event name, while Kinesis and AppsFlyer receive
        // tutorial_completed.
        LogEvent("fb_mobile_tutorial_completion", "tutorial_completed", parameters, null);
    }

    public void LogEventQuestCompleted(int id)
    {
        Debug.Log(string.Format("Analytics.LogEventQuestCompleted id={0}", id));
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("id", id);
        LogEvent("quest_completed", null, parameters, null);
    }

    public void LogEventVideoWatched(string sdk, string eventType, bool shown, int number)
    {
        Debug.LogFormat("Analytics.LogEventVideoWatched sdk: {0}, eventType: {1}, shown: {2}, number: {3}", sdk, eventType, shown, number);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("sdk", sdk);
        parameters.Add("type", eventType);
        parameters.Add("shown", shown);
        parameters.Add("number", number);
        LogEvent("watch_video", null, parameters, null);
    }

    public void OnItemPurchasedIos(string productId, string price, string currency,
        string transactionId, bool isRestored, bool isSandbox, int totalIapCount)
    {
        // Restored purchases and modified games return before anything is logged, even the debug
        // line.
        if (isRestored || Game.IsModified)
        {
            return;
        }

        // Makes the decimal separator a dot, so "4,99" becomes "4.99" before it is logged and
        // parsed.
        price = price.Replace(',', '.');
        Debug.Log(string.Format("Analytics.OnItemPurchasedIos productId {0}, price {1}, currency {2}, transactionId {3}," +
            " isSandbox {4}, totalIapCount {5}", productId, price, currency, transactionId,
            isSandbox, totalIapCount));

        // Sandbox purchases are logged to the console only and never reach any sink.
        if (isSandbox)
        {
            Debug.Log("Analytics.OnItemPurchasedIos, ignoring sandbox purchase");
            return;
        }

        AppsFlyerManager.Instance.TrackIapIos(productId, price, currency, transactionId);

        // FB reports number in price.ToString() with thousands separator ','.
        // So we use . as decimal separator.
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("productId", productId);
        parameters.Add("price", price);
        parameters.Add("currency", currency);
        parameters.Add("transactionId", transactionId);
        parameters.Add("totalIapCount", totalIapCount);
        // A null Facebook name sends purchased only to Kinesis and AppsFlyer.
        LogEvent(null, "purchased", parameters, null);

        float valueAsFloat;
        if (float.TryParse(price, NumberStyles.Number, CultureInfo.InvariantCulture, out valueAsFloat))
        {
            Dictionary<string, object> globalParams = GetGlobalParameters();
            Dictionary<string, object> fbParams = new Dictionary<string, object>(parameters);
            foreach (var kv in globalParams)
            {
                fbParams.Add(kv.Key, kv.Value);
            }

            var bkpCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = bkpCulture;
        }
    }

    public void LogEventPurchaseInfo(string step, string data, bool force = false)
    {
        if (Game.IsModified)
        {
            return;
        }

        // Purchase flow is started before SaveGameService.OnLoaded is invoked.
        // We cannot get NTPBasedDate in this case, so we will send it later.
        if (!SaveGameService.Instance.IsLoaded)
        {
            delayedPurchaseInfoEvents.Add(() => LogEventPurchaseInfo(step, data, force));
            return;
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("state", step);
        parameters.Add("data", data);
        // Goes straight to Kinesis; disabled analytics and pending consent are handled inside
        // LogToKinesis.
        LogToKinesis("purchase_info", parameters, GetGlobalParameters(),
            force ? LogEventOptions.Force : LogEventOptions.Normal);
    }

    public void LogEventExplorationRewardClaimed(TimeSpan duration)
    {
        Debug.Log("Analytics.LogEventExplorationRewardClaimed duration " + duration);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("duration", (int)duration.TotalMinutes);
        LogEvent("explore_claim", null, parameters, null);
    }

    public void BeginEventLevelAchieved(int missionId)
    {
        // Replaces any unfinished stats, so a mission started again discards units hired earlier.
        CurrentMissionStats = new MissionStats(missionId);
    }

    public void EndEventLevelAchieved(MissionsStorage.MissionResult result, int humanBaseHP)
    {
        // Ends without logging when no mission was started or the stats were already used.
        if (CurrentMissionStats == null)
        {
            return;
        }
        Debug.Log("Analytics.FinishEventLevelAchieved");
        MissionsStorage.MissionData missionData = MissionsStorage.Instance.GetMissionData(CurrentMissionStats.MissionId, true);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("mission_id", CurrentMissionStats.MissionId);
        parameters.Add("result", result.ToString());
        parameters.Add("wins", missionData.Wins);
        parameters.Add("attempts", missionData.Attempts);
        parameters.Add("human_base_hp", humanBaseHP);

        // Copied before the hired_ and used_ keys are added, so Facebook receives only the five
        // base values plus globals, while Kinesis and AppsFlyer also get per-unit and per-buff
        // counts.
        Dictionary<string, object> fbParameters = new Dictionary<string, object>(parameters);
        foreach (var entry in CurrentMissionStats.HiredUnits)
        {
            string name = entry.Key.ToString();
            // Example: hiring the same creature type twice adds a hired_ key for that type with
            // value 2.
            parameters.Add("hired_" + name, entry.Value);
        }

        foreach (var kv in GameController.Instance.BuffActionsManager.UsedBattleBuffs)
        {
            parameters.Add("used_" + kv.Key.ToString(), kv.Value);
        }

        // True only for mission 1 on its first recorded attempt; that event is sent with Force.
        bool unexpectedFail = (CurrentMissionStats.MissionId == 1 && missionData.Attempts == 1);

        // https://developers.facebook.com/docs/appevents/testsdks/android
        // It may require more time to test events logged through the Facebook SDK.
        // In particular, websocket-based events such as app install can take 15-20
        // minutes to appear in app event analytics after the events occur.
        // https://developers.facebook.com/docs/marketing-api/app-event-api/v2.9
        // We have 1 && human_base_hp in parameters cause first death is unexpected and should not affect evaluation.

        LogEvent("fb_mobile_level_achieved", "level_achieved", parameters, fbParameters,
            unexpectedFail ? LogEventOptions.Force : LogEventOptions.Normal);
        
        // Cleared after logging so a second End without a new Begin does nothing.
        CurrentMissionStats = null;
    }

    public void LogEventUnitPurchased(CreatureTemplate.CreatureType unitId, bool isDiscount, int cost)
    {
        Debug.LogFormat("Analytics.LogEventUnitPurchased unitId={0} isDiscount={1}", unitId, isDiscount);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("unit_id", unitId.ToString());
        parameters.Add("isDiscount", isDiscount);
        parameters.Add("cost", cost);
        LogEvent("unit_purchased", null, parameters, null);
    }

    public void LogEventUnitUpgraded(CreatureTemplate.CreatureType unitId, int levelAfterUpgrade, int cost)
    {
        Debug.Log(string.Format("Analytics.LogEventUnitUpgraded unitId={0} levelAfterUpgrade={1}", unitId, levelAfterUpgrade));
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("unit_id", unitId.ToString());
        parameters.Add("unit_lvl", levelAfterUpgrade);
        parameters.Add("cost", cost);
        LogEvent("unit_upgraded", null, parameters, null);
    }

    public void LogEventConversionData(string conversionData)
    {
        Debug.Log("Analytics.LogEventConversionData");
        JObject af_data = null;
        // A string that is not a JSON object leaves af_data null, and the event still goes out
        // with type None and the raw data.
        try
        {
            af_data = JObject.Parse(conversionData);
        }
        catch (Exception)
        {
            // conversionData for some reason is not in JSON
        }

        string dataType = "None";
        JToken af_status;
        // Only a string af_status is used as the type; other token types keep None.
        if (af_data != null && af_data.TryGetValue("af_status", out af_status)
            && af_status.Type == JTokenType.String)
        {
            dataType = af_status.ToString();
        }

        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("type", dataType);
        eventParams.Add("data", conversionData);
        eventParams.Add("appsFlyerUID", AppsFlyer.getAppsFlyerId());

        // campaign, adset and adgroup are copied only when present as strings.
        if (af_data != null)
        {
            JToken af_campaign;
            if (af_data.TryGetValue("campaign", out af_campaign)
                && af_campaign.Type == JTokenType.String)
            {
                eventParams.Add("campaign", af_campaign.ToString());
            }

            JToken af_adset;
            if (af_data.TryGetValue("adset", out af_adset)
                && af_adset.Type == JTokenType.String)
            {
                eventParams.Add("adset", af_adset.ToString());
            }

            JToken af_ad;
            if (af_data.TryGetValue("adgroup", out af_ad)
                && af_ad.Type == JTokenType.String)
            {
                eventParams.Add("adgroup", af_ad.ToString());
            }
        }

        Dictionary<string, object> globalParams = GetGlobalParameters();
        // Sent only to Kinesis, with Force.
        LogToKinesis("AppsFlyer_conversion_data", eventParams, globalParams, LogEventOptions.Force);
    }

    public void LogEventRateGameStatus(string rateGameStatus)
    {
        Debug.Log("Analytics.LogEventRateGameStatus " + rateGameStatus);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("rate_game", rateGameStatus);

        // https://developers.facebook.com/docs/reference/androidsdk/current/com/facebook/appevents/AppEventsConstants.html#EVENT_PARAM_VALUE_YES
        LogEvent("fb_mobile_rate", "rate_game", parameters, null);
    }

    public void LogEventNotification(bool accepted)
    {
        Debug.Log("Analytics.LogEventNotification accepted=" + accepted.ToString());
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Sent as the text True or False, not as a boolean.
        parameters.Add("accepted", accepted.ToString());
        LogEvent("notification", null, parameters, null);
    }

    public void LogEventTeamChanged()
    {
        LogEvent("team_changed", null, null, null);
    }
    
    public void LogEventRankClaimed(int rank)
    {
        Debug.Log("Analytics.LogEventRankClaimed " + rank);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("rank", rank);
        LogEvent("rank_up", null, parameters, null);
    }

    public void LogEventOpenDA()
    {
        LogEvent("openDeadAhead", null, null, null);
    }

    public void LogEventOpenCrossPromoLink(CrossPromoQuest.PromoType promoType)
    {
        Debug.Log("Analytics.LogEventOpenCrossPromoLink " + promoType);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("promoType", promoType.ToString());
        LogEvent("cross_promo_open_link", null, parameters, null);
    }

    public void LogEventCrossPromoShowed(CrossPromoQuest.PromoType promoType)
    {
        Debug.Log("Analytics.LogEventCrossPromoShowed " + promoType);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("promoType", promoType.ToString());
        LogEvent("cross_promo_showed", null, parameters, null);
    }

    /// <summary>
    /// Logs now if the save has loaded; otherwise sets the flag that OnSaveGameLoadedMultiple
    /// checks after loading.
    /// </summary>
    void OnApplicationOpenFromDA()
    {
        if (SaveGameService.Instance.IsLoaded)
        {
            LogEventSourceAppDA();
        }
        else
        {
            needLogOnSaveLoadSourceAppDA = true;
        }
    }

    void LogEventSourceAppDA()
    {
        LogEvent("sourceApplicationDeadAhead", null, null, null);
    }

    /// <summary>
    /// The id is written into the caller's dictionary before callback runs. On Android this waits
    /// for an asynchronous request; on other platforms the id is read and callback runs at once.
    /// </summary>
    void AddIDFA(Dictionary<string, object> parameters, Action callback)
    {
        if (Platform.IsAndroid)
        {
            AndroidAdvertisingId.RequestId(id =>
            {
                DoAddIDFA(parameters, id);
                callback();
            });
        }
        else
        {
            string IDFA = IOSAdSupport.IDFA;
            DoAddIDFA(parameters, IDFA);
            callback();
        }
    }

    void DoAddIDFA(Dictionary<string, object> parameters, string idfa)
    {
        // A null or empty id adds no idfa key.
        if (!string.IsNullOrEmpty(idfa))
        {
            parameters.Add("idfa", idfa);
        }
    }

    public void LogEventAuth(string playerId, string playerName)
    {
        Debug.LogFormat("Analytics.LogEventAuth '{0}' '{1}'", playerId, playerName);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("id", playerId);
        parameters.Add("name", playerName);
        LogEvent("auth", null, parameters, null);
    }

    public void LogEventPVPBattle(PVPBattleSettings pvpBattleSettings, int winCount)
    {
        int league = pvpBattleSettings.CurrentLeague;
        int enemies = pvpBattleSettings.Enemies.Count;
        // Creature types are sorted as integers before being turned into text, so types 7, 2 and
        // 12 become "2 7 12" rather than text order.
        string[] unitIds = pvpBattleSettings.CurrentPlayerDeck
            .Select(u => (int)u.CreatureType).OrderBy(i => i).Select(i => i.ToString()).ToArray();
        string units = string.Join(" ", unitIds);
        Debug.LogFormat("Analytics.LogEventPVPBattle league:{0} enemies:{1} wins:{2} units:'{3}'", league, enemies, winCount, units);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("league", league);
        parameters.Add("enemies", enemies);
        parameters.Add("wins", winCount);
        parameters.Add("units", units);
        LogEvent("pvp_battle", null, parameters, null);
    }

    public void LogEventProgressSync(SyncResultObject progressSyncParams)
    {
        Debug.Log("Analytics.LogEventProgressSync");

        // React only on first invocation of sync
        if (progressSyncParams.Equals(lastProgressSyncResult))
        {
            return;
        }
        lastProgressSyncResult = progressSyncParams;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Empty ids are left out, so the parameter set depends on which accounts are linked.
        AddNonEmptyStringParam(parameters, "cognito_id", progressSyncParams.CognitoId);
        AddNonEmptyStringParam(parameters, "gc_id", progressSyncParams.GameCenterId);
        AddNonEmptyStringParam(parameters, "fb_id", progressSyncParams.FacebookId);
        AddNonEmptyStringParam(parameters, "google_id", progressSyncParams.GoogleId);
        AddNonEmptyStringParam(parameters, "state", progressSyncParams.State.ToString());
        LogEvent("sync", null, parameters, null);
    }

    public void LogEventSyncConflictResolved(bool localSelected)
    {
        string eventName = "sync_coflict";
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Data reads Selected:local or Selected:remote; the event goes only to Kinesis with Force.
        parameters.Add("data", string.Format("Selected:{0}", localSelected ? "local" : "remote"));
        LogToKinesis(eventName, parameters, GetGlobalParameters(), LogEventOptions.Force);
    }

    public void LogEventCraft(CollectableItem item, int cost)
    {
        Debug.LogFormat("Analytics.LogEventCraft {0}", item.Id);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("item", item.Id);
        parameters.Add("cost", cost);
        LogEvent("craft", null, parameters, null);
    }

    public void LogBoughtShopBundle(Shop.ShopBundleType shopBundle, Billing.ProductId productId, string shopProductId)
    {
        Debug.LogFormat("Analytics.LogBoughtShopBundle shopBundle:{0}", shopBundle);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // The enum values are stored as they are, not converted to strings as in
        // LogEventUnitPurchased.
        parameters.Add("bundle", shopBundle);
        parameters.Add("productId", productId);
        parameters.Add("shopProductId", shopProductId);
        LogEvent("bought_shopbundle", null, parameters, null);
    }

    public void LogWatchOffer(Shop.ShopBundleType shopBundle)
    {
        Debug.LogFormat("Analytics.LogWatchOffer shopBundle:{0}", shopBundle);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("bundle", shopBundle);
        LogEvent("watch_offer", null, parameters, null);
    }

    public void LogSoldToSeller(int itemsCount, int totalCost)
    {
        Debug.LogFormat("Analytics.LogSoldToSeller itemsCount:{0} totalCost:{1}", itemsCount, totalCost);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("count", itemsCount);
        parameters.Add("cost", totalCost);
        LogEvent("sold_to_seller", null, parameters, null);
    }
        
    public void LogRewardReceived(string source, QuestReward reward)
    {
        // The reward is serialized to one string and logged as the reward value.
        string rewardJson = QuestRewardSaveToString.SaveToString(reward);
        Debug.LogFormat("Analytics.LogRewardReceived source:{0} reward:{1}", source, rewardJson);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("source", source);
        parameters.Add("reward", rewardJson);
        LogEvent("reward_received", null, parameters, null);
    }
        
    public void LogEventCoinsSpent(string reason, int cost)
    {
        Debug.LogFormat("Analytics.LogEventCoinsSpent reason={0} cost={1}", reason, cost);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("reason", reason);
        parameters.Add("cost", cost);
        LogEvent("coins_spent", null, parameters, null);
    }

    void AddNonEmptyStringParam(Dictionary<string, object> dict, string paramName, string paramValue)
    {
        if (string.IsNullOrEmpty(paramValue))
        {
            return;
        }

        // Uses Add, so the same name twice in one dictionary throws.
        dict.Add(paramName, paramValue);
    }

    void OnPrivacyAccepted()
    {
        if (actionsAfterPrivacyAccepted.Count == 0)
        {
            return;
        }

        // Swapped before replay: an action that still finds consent pending queues itself into the
        // new list and waits for the next acceptance.
        var copy = actionsAfterPrivacyAccepted;
        actionsAfterPrivacyAccepted = new List<Action>();
        foreach (var action in copy)
        {
            action();
        }
    }

    #endregion
}
