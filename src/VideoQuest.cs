/*
 * Base for rewarded-video quests. It tracks whether a video can be shown for its ad zone, plays
 * the video and holds the earned reward until it is claimed. It listens to AdManager for rewards,
 * pending rewards, finished ads and availability changes, and filters each by AdZone. Subclasses
 * decide availability in CheckVideoAvailability and CheckIsVideoAvailable, define Reward and react
 * to earnings through OnRewardEarned. The quest button is active when forced, when a claim is
 * waiting or when a video is available.
 */
using System;
using SaveGame;
using UnityEngine;

public abstract class VideoQuest : SpecialQuest, IDisposable
{
    private string videoQuestPrefix = string.Empty;
    private bool isVideoAvailable;
    private bool isQuestButtonActive;
    private bool isQuestButtonStateForcedActive;

    /// <summary>
    /// The events start with empty delegates, so they can be invoked without null checks.
    /// </summary>
    public event Action<VideoQuest, bool> QuestButtonStateChanged = delegate { };
    public event Action Claimed = delegate { };
    public event Action<bool> VideoAvailabilityChanged = delegate { };
    public event Action VideoFinished = delegate { };

    protected string VideoQuestPrefix => videoQuestPrefix;
    public bool IsWaitingForClaim { get; private set; }
    protected DateTime LastRewardTime { get; set; }
    protected AdManager.Zone AdZone { get; set; }
    /// <summary>
    /// True from PlayVideo until the matching AdFinished for this zone.
    /// </summary>
    protected bool IsWatching { get; private set; }

    public bool IsVideoAvailable
    {
        get => isVideoAvailable;
        protected set
        {
            // Acts only on real changes. The button state is updated before
            // VideoAvailabilityChanged fires, so listeners see a consistent button.
            var previousState = isVideoAvailable;
            if (previousState == value) 
                return;
            
            isVideoAvailable = value;
            LogFormatIf(true, "IsVideoAvailable became {0}", value);
            UpdateQuestButtonState();
            RaiseVideoAvailabilityChanged(value);
        }
    }

    public bool IsQuestButtonActive
    {
        get => isQuestButtonActive;
        protected set
        {
            if (isQuestButtonActive == value)
                return;

            isQuestButtonActive = value;
            QuestButtonStateChanged(this, value);
        }
    }

    public bool IsQuestButtonStateForcedActive
    {
        // Anyone may force the button active, but only subclasses read the flag.
        protected get => isQuestButtonStateForcedActive;
        set
        {
            if(isQuestButtonStateForcedActive == value)
                return;

            isQuestButtonStateForcedActive = value;
            UpdateQuestButtonState();
        }
    }

    public abstract QuestReward Reward { get; }

    public VideoQuest(string questPrefix)
    {
        videoQuestPrefix = questPrefix;
        // Subscriptions to singletons made here stay in place until Dispose is called.
        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
        AdManager.Instance.RewardEarned += OnRewardEarned;
        AdManager.Instance.PendingRewardEarned += OnPendingRewardEarned;
        AdManager.Instance.AdFinished += OnVideoFinished;
        AdManager.Instance.AdAvailabilityChanged += OnAdAvailabilityChanged;
    }

    public virtual void Dispose()
    {
        SaveGameService.Instance.LoadedMultiple -= OnSaveGameLoaded;
        AdManager.Instance.RewardEarned -= OnRewardEarned;
        AdManager.Instance.PendingRewardEarned -= OnPendingRewardEarned;
        AdManager.Instance.AdFinished -= OnVideoFinished;
        AdManager.Instance.AdAvailabilityChanged -= OnAdAvailabilityChanged;
    }

    public virtual void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        // The three-argument overload is SpecialQuest's, so the new/appeared flags share this
        // prefix.
        OnSave(videoQuestPrefix, saverLocal, saverServer);
        saverServer.SaveItem(videoQuestPrefix + "LastRewardTime", LastRewardTime);
        saverServer.SaveItem(videoQuestPrefix + "IsWaitingForClaim", IsWaitingForClaim);
    }

    public virtual void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        OnLoad(videoQuestPrefix, loaderLocal, loaderServer);
        LastRewardTime = loaderServer.LoadItem(videoQuestPrefix + "LastRewardTime", DateTime.MinValue);
        IsWaitingForClaim = loaderServer.LoadItem(videoQuestPrefix + "IsWaitingForClaim", false);
    }

    private void OnSaveGameLoaded()
    {
        // OnLoad sets IsWaitingForClaim directly, so the button is recomputed here after a save is
        // loaded.
        CheckVideoAvailability(true);
        UpdateQuestButtonState();
    }

    private void OnRewardEarned(AdManager.Zone zone)
    {
        // A live reward counts only if this quest started the watch; pending rewards skip the
        // IsWatching test because they arrive outside a watch.
        if (!IsWatching || zone != AdZone)
            return;
        GiveRewardOnEarn(false);
    }

    private void OnPendingRewardEarned(AdManager.Zone zone)
    {
        if (zone != AdZone)
            return;
        GiveRewardOnEarn(true);
    }

    private void GiveRewardOnEarn(bool isPendingReward)
    {
        // Earning a reward marks the quest new again and not yet shown on the panel.
        ResetQuest();
        var previousWaitingForClaimValue = IsWaitingForClaim;
        IsWaitingForClaim = true;
        // If the button was inactive, recomputing it activates it. If it was already active, its
        // setter would not fire, so the event is raised by hand when the quest has just started
        // waiting.
        if (!IsQuestButtonActive)
        {
            UpdateQuestButtonState();
        }
        else if (previousWaitingForClaimValue == false)
        {
            QuestButtonStateChanged(this, true);
        }
        LastRewardTime = ConfigAndDateLoader.Instance.NTPBasedDateNotPausable;
        // Subclasses react last, after the waiting flag and time are set.
        OnRewardEarned(isPendingReward);
    }

    protected virtual void OnRewardEarned(bool isPendingReward)
    {
    }

    private void OnVideoFinished(AdManager.Zone zone)
    {
        if (!IsWatching || zone != AdZone)
            return;
        // IsWatching is cleared before the re-check; otherwise the base check would still report
        // the video as unavailable.
        IsWatching = false;
        CheckVideoAvailability(false);
        VideoFinished();
    }

    private void OnAdAvailabilityChanged(bool isAvailable, AdManager.Zone zone)
    {
        if (zone != AdZone)
            return;

        CheckVideoAvailability(true);
    }

    public void PlayVideo()
    {
        if (IsWatching)
        {
            Debug.LogWarning("VideoQuest.PlayVideo, already watching video");
            return;
        }

        if (IsVideoAvailable)
        {
            // IsWatching is set before ShowAd, so reward and finish events raised during the ad
            // are accepted. The re-check that follows marks the video unavailable while it is
            // watched.
            IsWatching = true;
            AdManager.Instance.ShowAd(AdZone);
            CheckVideoAvailability(false);
        }
        else
        {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("quest.video.notReady"));
        }
    }

    public abstract bool CheckVideoAvailability(bool log = false);

    public virtual QuestReward ClaimReward(bool animate = true)
    {
        Debug.LogFormat("{0} ClaimReward", GetType());
        if (IsWaitingForClaim == false)
            throw new InvalidOperationException("!IsWaitingForClaim");
        // Reward is read before IsWaitingForClaim is cleared, because overrides such as
        // VictoryVideoQuest return an empty reward when no claim is waiting.
        var reward = Reward;
        IsWaitingForClaim = false;
        UpdateQuestButtonState();
        reward.Give(animate, true, DropManager.RandomSeed.Common);
        Claimed();
        return reward;
    }

    protected void RaiseVideoAvailabilityChanged(bool isAvailable)
    {
        VideoAvailabilityChanged(isAvailable);
    }

    protected void LogFormatIf(bool log, string format, params object[] args)
    {
        // The string is formatted only when logging is requested.
        if (log)
            Plugins.IOSLogger.Log(string.Concat(GetType(), " ", string.Format(format, args)));
    }

    protected virtual bool CheckIsVideoAvailable(bool log)
    {
        if (IsWatching)
        {
            LogFormatIf(log, "watching video");
            return false;
        }

        if (!AdManager.Instance.IsAdAvailable(AdZone))
        {
            LogFormatIf(log, "no video for zone {0}", AdZone);
            return false;
        }

        return true;
    }

    protected virtual bool NotEnoughStars(bool log)
    {
        // Shared gate: every subclass shown calls this and blocks the video below the configured
        // star total.
        var hasStars = MissionsStorage.Instance.GetTotalEarnedStars();
        var needStars = WebConfigParams.Instance.VideoUnlockStars;
        if (hasStars < needStars)
        {
            LogFormatIf(log, "need more stars, hasStars {0} < needStars {1}", hasStars, needStars);
            return true;
        }

        return false;
    }

    protected void UpdateQuestButtonState()
    {
        // Goes through the IsQuestButtonActive setter, so QuestButtonStateChanged fires only when
        // the result differs.
        IsQuestButtonActive = isQuestButtonStateForcedActive || IsWaitingForClaim || IsVideoAvailable;
    }

    public virtual void Reject()
    {
    }
}
