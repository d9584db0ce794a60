/*
 * Loads remote config, localization and a network time date in parallel coroutines, then keeps a
 * game clock running from that date. CoLoadAll starts CoLoadDate and CoLoadConfigAndL10n, waits
 * for both, and Finish marks the whole load as succeeded or failed. On the first success Finish
 * loads user data, subscribes to NTP date changes, game updates and application pauses, and raises
 * Loaded. After that OnGameUpdated advances the clock each frame, OnNTPDateChanged resets it from
 * new network dates, and RaiseDateChanged publishes each value together with the elapsed
 * DeltaTime.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public class ConfigAndDateLoader {
    /// <summary>
    /// Created by the static initializer, so the constructor records as main thread whichever
    /// thread first touches the class.
    /// </summary>
    private static ConfigAndDateLoader instance = new ConfigAndDateLoader();

    public static ConfigAndDateLoader Instance {
        get { return instance; }
    }

    #region Loading

    public bool IsConfigLoaded { get; private set; }

    public bool IsL10nLoaded { get; private set; }

    public bool IsDateLoadedOnce { get; private set; }

    /// <summary> Date request status </summary>
    public LoadOperation DateLoadStatus { get; private set; }

    /// <summary> Config, L10n and Date loading status </summary>
    public LoadOperation AllLoadStatus { get; private set; }

    /// <summary>
    /// When the advancing clock crosses this moment, OnGameUpdated asks NTP for a fresh date and
    /// resets this to DateTime.MinValue so the crossing triggers only once.
    /// </summary>
    public DateTime DateWhenForceRequestDate { get; set; }

    #endregion

    #region Date spoofing

    /// <summary>
    /// The getter throws until the first successful date load, since the backing field starts at
    /// DateTime.MaxValue; the setter marks the date as loaded.
    /// </summary>
    public DateTime NTPBasedDate {
        get {
            if (!IsDateLoadedOnce) {
                throw new InvalidOperationException("ConfigAndDateLoader.NTPBasedDate, date is not loaded");
            }

            return ntpBasedDate;
        }
        private set {
            ntpBasedDate = value;
            IsDateLoadedOnce = true;
        }
    }

    /// <summary>
    /// WARNING! update this using only in request success moment
    /// </summary>
    public DateTime NTPBasedDateNotPausable {
        // Readable only from the thread that created the singleton and only after a date has
        // loaded; unlike NTPBasedDate, OnGameUpdated advances this value every frame even while
        // the date is paused.
        get {
            if (Thread.CurrentThread.ManagedThreadId != mainThreadId) {
                throw new InvalidOperationException("ConfigAndDateLoader.NTPBasedDateNotPausable, not main thread");
            }

            if (!IsDateLoadedOnce) {
                throw new InvalidOperationException("ConfigAndDateLoader.NTPBasedDateNotPausable, date is not loaded");
            }

            return ntpBasedDateNotPausable;
        }
        private set {
            ntpBasedDateNotPausable = value;
        }
    }

    /// <summary>
    /// difference between prev ntp raised and new ntp raised.
    /// use it to track real-time drifts in your code: timers, respawns, whatever you need.
    /// </summary>
    public TimeSpan DeltaTime { get; internal set; }

    /// <summary>
    /// Starts true, so the clock stays frozen until Finish or OnNTPDateChanged unpauses it;
    /// NTPDatePaused and NTPDateResumed fire only when the value actually changes.
    /// </summary>
    public bool IsDatePaused {
        get { return isDatePaused; }
        set {
            if (isDatePaused == value) {
                return;
            }

            isDatePaused = value;

            if (value) {
                NTPDatePaused.Invoke();
            }
            else {
                NTPDateResumed.Invoke();
            }
        }
    }

    #endregion

    private bool didRaiseLoadedEvent;
    /// <summary>
    /// Starting at DateTime.MaxValue makes the first DeltaTime negative, which RaiseDateChanged
    /// clamps to zero.
    /// </summary>
    private DateTime prevRaisedDate = DateTime.MaxValue;
    private DateTime ntpBasedDate = DateTime.MaxValue;
    private DateTime ntpBasedDateNotPausable = DateTime.MaxValue;
    private bool isDatePaused = true;
    private int mainThreadId;
    /// <summary>
    /// Starts at DateTime.MinValue so the first forced request always passes the ten-second spacing
    /// check.
    /// </summary>
    private DateTime lastForceRequestDateDate = DateTime.MinValue;

    private ConfigAndDateLoader() {
        mainThreadId = Thread.CurrentThread.ManagedThreadId;
        DeltaTime = TimeSpan.Zero;
    }

    #region Events

    /// <summary>
    /// Each event starts with an empty handler so it can be invoked without a null check.
    /// </summary>
    public event Action Loaded = () => { };

    public event Action<DateTime> NTPDateChanged = (_) => { };

    public event Action NTPDatePaused = () => { };

    public event Action NTPDateResumed = () => { };

    public event Action GameUpdated = () => { };

    #endregion

    public void Init() {
    }

    /// <summary>
    /// A call while a load is running is ignored; after a failed run it may be called again, and
    /// the coroutines skip config or localization that already loaded. Game.Instance must exist to
    /// host the coroutines.
    /// </summary>
    public void BeginLoading(Action onNTPDateRequestFinished, Action onNTPRetry) {
        if (AllLoadStatus == LoadOperation.InProgress) {
            return;
        }

        UnityEngine.Debug.Log("ConfigAndDateLoader.BeginLoading");
        Game.Instance.StartCoroutine(CoLoadAll(onNTPDateRequestFinished, onNTPRetry));
    }

    private IEnumerator CoLoadAll(Action onNTPDateRequestFinished, Action onNTPRetry) {
        AllLoadStatus = LoadOperation.InProgress;
        // The two lambdas below share this counter through closure; each decrements it once when
        // its coroutine completes, and the loop waits one frame at a time until both have.
        int completeCounter = 2;
        Game.Instance.StartCoroutine(CoLoadDate(onNTPRetry, () => {
            if (onNTPDateRequestFinished != null) {
                onNTPDateRequestFinished();
            }

            completeCounter--;
        }));
        Game.Instance.StartCoroutine(CoLoadConfigAndL10n(() => { completeCounter--; }));

        while (completeCounter > 0) {
            yield return null;
        }

        // Overall success needs all three parts; for example a good date with failed localization
        // still yields Failed.
        Finish(DateLoadStatus == LoadOperation.Success && IsConfigLoaded && IsL10nLoaded
            ? LoadOperation.Success
            : LoadOperation.Failed);
    }

    private IEnumerator CoLoadConfigAndL10n(Action onComplete) {
        if (IsConfigLoaded && IsL10nLoaded) {
            onComplete();
            yield break;
        }

        // Outside production, localization counts as loaded without any download.
        bool skipL10n = !Game.IsProduction;
        if (skipL10n) {
            IsL10nLoaded = true;
        }

        if (!IsConfigLoaded) {
            bool applyingConfigFinished = false;
            bool isApplySuccess = false;
            WebConfigLoader.Instance.ApplyConfig((success) => {
                applyingConfigFinished = true;
                isApplySuccess = success;
            });

            while (!applyingConfigFinished) {
                yield return null;
            }

            // A failed config ends this coroutine before localization is attempted, leaving
            // IsConfigLoaded false so the overall result is Failed.
            if (!isApplySuccess) {
                onComplete();
                yield break;
            }

            IsConfigLoaded = true;
        }

        if (!IsL10nLoaded) {
            bool isL10nFinished = false;
            bool isL10nSuccess = false;
            LocalizationManager.Instance.DownloadAndApplyNewL10n(false, (success, msg) => {
                isL10nFinished = true;
                isL10nSuccess = success;
            });

            while (!isL10nFinished) {
                yield return null;
            }

            // On failure IsL10nLoaded stays false, which makes CoLoadAll finish with Failed.
            if (isL10nSuccess) {
                IsL10nLoaded = true;
            }
        }

        onComplete();
    }

    private IEnumerator CoLoadDate(Action onNTPRetry, Action onComplete) {
        DateLoadStatus = LoadOperation.InProgress;
        // Waits for the NTP request, which receives onNTPRetry, to finish before reading its
        // result.
        yield return NTP.Instance.CoRequestDate(onNTPRetry);

        DateLoadStatus = NTP.Instance.IsSuccess ? LoadOperation.Success : LoadOperation.Failed;
        if (DateLoadStatus == LoadOperation.Success) {
            DateTime ntp = NTP.Instance.Date;
            // Both clocks restart from the same network date.
            NTPBasedDate = ntp;

            NTPBasedDateNotPausable = ntp;
        }

        onComplete();
    }

    private void Finish(LoadOperation newStatus) {
        AllLoadStatus = newStatus;
        bool isSuccess = newStatus == LoadOperation.Success;
        if (isSuccess) {
            if (!didRaiseLoadedEvent) {
                didRaiseLoadedEvent = true;
                // This block runs at most once per instance, even if later runs succeed again.
                Migration.Instance.ReadData();

                // note: not need continue init on fail, user data is safe
                var userLoaded = SaveGame.SaveGameService.Instance.LoadUserData();
                // The status is left at InProgress, so BeginLoading returns at once, and
                // didRaiseLoadedEvent stays set, so this block is not entered again and the events
                // are not subscribed.
                if (!userLoaded) {
                    AllLoadStatus = LoadOperation.InProgress;
                    return;
                }

                UnityEngine.Debug.Log("ConfigAndDateLoader, user data loaded");

                NTP.DateChanged += OnNTPDateChanged;
                Game.Instance.Updated += OnGameUpdated;
                Game.Instance.ApplicationPaused += OnApplicationPaused;

                Loaded.Invoke();
            }

            // Each success, including retries, unpauses and publishes the date unless the game
            // itself is paused.
            if (!Game.Instance.IsPaused) {
                IsDatePaused = false;
                RaiseDateChanged();
            }
        }
    }

    /// <summary>
    /// [0; 1]
    /// </summary>
    public float GetProgress() {
        // Reports the first unfinished stage: config progress, then localization progress, then a
        // fixed 0.9 while the date request runs.
        if (!IsConfigLoaded) {
            return WebConfigLoader.Instance.GetProgress();
        }

        if (!IsL10nLoaded) {
            return LocalizationManager.Instance.DownloadProgress;
        }

        if (DateLoadStatus == LoadOperation.InProgress) {
            return 0.9f;
        }

        return 1f;
    }

    private void OnApplicationPaused() {
        IsDatePaused = true;
    }

    private void OnNTPDateChanged(DateTime date) {
        // Network dates are ignored while a load is running, so CoLoadDate stays the only writer
        // during loading.
        if (AllLoadStatus == LoadOperation.InProgress) {
            return;
        }

        NTPBasedDate = date;

        NTPBasedDateNotPausable = date;

        if (Game.Instance.IsPaused == false) {
            IsDatePaused = false;
            RaiseDateChanged();
        }
    }

    private void OnGameUpdated() {
        // Unscaled delta keeps the clock on real time even when Time.timeScale slows or stops the
        // game.
        float realt = UnityEngine.Time.unscaledDeltaTime;
        TimeSpan ts = TimeSpan.FromSeconds(realt);
        // This clock advances on every update, paused or not.
        ntpBasedDateNotPausable += ts;

        if (AllLoadStatus != LoadOperation.InProgress && !IsDatePaused) {
            DateTime newTime = ntpBasedDate + ts;

            // A forced request needs the clock to cross DateWhenForceRequestDate within this
            // frame, a frame shorter than one second, and at least ten seconds, in either
            // direction, since the last forced request. Example: target 12:00:00, clock
            // 11:59:59.99 and a 0.02 s frame give 12:00:00.01, which crosses it and requests a
            // date.
            if (ntpBasedDate < DateWhenForceRequestDate && newTime >= DateWhenForceRequestDate && realt < 1f) {
                TimeSpan s1 = newTime - lastForceRequestDateDate;
                bool requestNow = s1.Duration().TotalSeconds >= 10;
                if (requestNow) {
                    lastForceRequestDateDate = newTime;
                    DateWhenForceRequestDate = DateTime.MinValue;
                    NTP.Instance.RequestDate(null);
                }
            }

            ntpBasedDate = newTime;
            RaiseDateChanged();
        }

        GameUpdated();
    }

    /// <summary>
    /// DeltaTime is the gap since the last published date, clamped to zero when the clock moved
    /// back; for example 10:00:00 then 10:00:05 gives five seconds.
    /// </summary>
    private void RaiseDateChanged() {
        DateTime date = NTPBasedDate;
        DeltaTime = date - prevRaisedDate;
        if (DeltaTime.Ticks < 0) {
            DeltaTime = TimeSpan.Zero;
        }

        NTPDateChanged(date);
        prevRaisedDate = date;
    }

    public enum LoadOperation {
        None,
        InProgress,
        Success,
        Failed
    }
}
