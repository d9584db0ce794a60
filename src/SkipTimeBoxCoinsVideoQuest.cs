/*
 * Offers a rewarded video that speeds up the timed box currently marked for speed-up. The video is
 * offered only while that box is opening, the player has enough stars, the box tutorial is done
 * and the view limit has not put the quest on cooldown. The constructor subscribes to star,
 * tutorial, box-state and NTP date events, and each one re-runs CheckVideoAvailability. Dispose
 * removes the same four handlers. ClaimReward counts views and starts the cooldown when the limit
 * is reached, and CheckIfOnCooldown clears the count once the configured cooldown has passed.
 */
using System;
using SaveGame;

public class SkipTimeBoxCoinsVideoQuest : VideoQuest
{
    private readonly int configViewLimit;
    private readonly TimeSpan configCooldown;

    /// <summary>
    /// NTP-based moment at which viewCounter reached configViewLimit; it is read only while the
    /// counter is at or above the limit.
    /// </summary>
    private DateTime cooldownStartTime;
    private int viewCounter;

    public SkipTimeBoxCoinsVideoQuest(string questPrefix) : base(questPrefix)
    {
        configViewLimit = WebConfigParams.Instance.VideoBoxCountView;
        configCooldown = WebConfigParams.Instance.VideoBoxCooldown;
        AdZone = AdManager.Zone.SkipTimeBoxCoins;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
        TimeBoxes.Instance.TutorialCompleted += OnBoxesTutorialCompleted;
        TimeBoxes.Instance.BoxStateChanged += OnBoxStateChanged;
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
    }

    /// <summary>
    /// The base claim gives an empty reward; the player's actual benefit is the box speed-up in
    /// ClaimReward.
    /// </summary>
    public override QuestReward Reward => new QuestReward();

    public override void Dispose()
    {
        MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
        TimeBoxes.Instance.TutorialCompleted -= OnBoxesTutorialCompleted;
        TimeBoxes.Instance.BoxStateChanged -= OnBoxStateChanged;
        ConfigAndDateLoader.Instance.NTPDateChanged -= OnNTPDateChanged;
        base.Dispose();
    }

    public override void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        base.OnSave(saverLocal, saverServer);
        saverServer.SaveItem(VideoQuestPrefix + "cooldownStartTime", cooldownStartTime);
        saverServer.SaveItem(VideoQuestPrefix + "viewCounter", viewCounter);
    }

    public override void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        base.OnLoad(loaderLocal, loaderServer);
        // A fresh save loads MinValue with a zero counter, and the zero counter makes
        // CheckIfOnCooldown return before it reads the time.
        cooldownStartTime = loaderServer.LoadItem(VideoQuestPrefix + "cooldownStartTime", DateTime.MinValue);
        viewCounter = loaderServer.LoadItem(VideoQuestPrefix + "viewCounter", 0);
    }

    public override bool CheckVideoAvailability(bool log = false)
    {
        var available = CheckIsVideoAvailable(log);
        IsVideoAvailable = available;
        return available;
    }

    /// <summary>
    /// Checks run cheapest-first and return on the first failure; the base check for an ongoing
    /// watch and ad availability runs last.
    /// </summary>
    protected override bool CheckIsVideoAvailable(bool log)
    {
        if (NotEnoughStars(log))
            return false;

        if (TimeBoxes.Instance.IsTutorialDone == false)
        {
            LogFormatIf(log, "box tutorial is not done");
            return false;
        }

        var box = TimeBoxes.Instance.BoxInfoWithSpeedUp;
        if (box == null || box.State != TimeBoxes.BoxState.Opening)
        {
            LogFormatIf(log, "box is not opening");
            return false;
        }

        if (CheckIfOnCooldown(log))
            return false;

        return base.CheckIsVideoAvailable(log);
    }

    private bool CheckIfOnCooldown(bool log)
    {
        // With a limit of 3, counts 0 to 2 mean no cooldown.
        if (viewCounter < configViewLimit)
            return false;

        // Duration() takes the absolute difference, so a clock that moves backwards still counts
        // as elapsed. Example: cooldown 1h, start 10:00, now 10:40 gives passed 40m and remaining
        // 20m, so the quest is on cooldown; at 11:00 passed equals 1h and the quest is off
        // cooldown.
        var passedSinceCooldownStart = (ConfigAndDateLoader.Instance.NTPBasedDate - cooldownStartTime).Duration();
        if (passedSinceCooldownStart >= configCooldown)
        {
            // The reset happens inside the availability check, so a new cycle of views starts as
            // soon as availability is polled after the cooldown ends.
            viewCounter = 0;
            return false;
        }

        LogFormatIf(log, "on cooldown, passed {0} < cooldown {1}, remaining {2}",
            passedSinceCooldownStart, configCooldown, configCooldown - passedSinceCooldownStart);
        return true;
    }

    public override QuestReward ClaimReward(bool animate)
    {
        if (IsWaitingForClaim == false)
            throw new InvalidOperationException("!IsWaitingForClaim");

        // Pre-increment: with a limit of 3, the third claim makes the counter 3 and stamps the
        // cooldown start.
        if (++viewCounter >= configViewLimit)
            cooldownStartTime = ConfigAndDateLoader.Instance.NTPBasedDate;

        // The speed-up runs before base.ClaimReward, which clears IsWaitingForClaim and gives the
        // empty reward.
        TimeBoxes.Instance.SpeedUpCoinsBox();

        return base.ClaimReward(animate);
    }

    private void OnTotalEarnedStarsChanged(int arg1, int arg2)
    {
        CheckVideoAvailability(true);
    }

    private void OnBoxesTutorialCompleted()
    {
        CheckVideoAvailability(true);
    }

    /// <summary>
    /// Only state changes of the speed-up target box matter; changes to other boxes are ignored.
    /// </summary>
    private void OnBoxStateChanged(TimeBoxInfo box)
    {
        if (box == TimeBoxes.Instance.BoxInfoWithSpeedUp)
            CheckVideoAvailability(true);
    }

    private void OnNTPDateChanged(DateTime date)
    {
        // A clock change re-checks availability without logging, so cooldown expiry is noticed
        // when the date moves.
        CheckVideoAvailability(false);
    }
}
