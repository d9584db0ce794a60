/*
 * Runs a rewarded-video quest whose coin reward grows with each video watched in a row, until a
 * configured streak cap starts a cooldown. The constructor reads the base reward, per-streak
 * bonus, cooldown and cap from WebConfigParams. It also subscribes to NTP date and total-stars
 * changes so availability is rechecked on either, and Dispose drops both subscriptions.
 * ClaimReward advances the streak, and StartCooldown resets it and stamps LastRewardTime. The
 * streak count is saved to and loaded from the server saver under the quest prefix.
 */
using System;

public class CoinsVideoQuest : VideoQuest
{
  private QuestReward baseReward;
  private QuestReward bonusReward;
  private TimeSpan cooldown;
  private int maxRewardsInARow;

  public CoinsVideoQuest(string questPrefix)
    : base(questPrefix)
  {
    ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
    MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;

    AdZone = AdManager.Zone.CoinsQuest;

    baseReward = QuestReward.Parse(WebConfigParams.Instance.VideoCoinsReward);
    bonusReward = QuestReward.Parse(WebConfigParams.Instance.VideoCoinsRewardBonus);
    cooldown = WebConfigParams.Instance.VideoCoinsCooldown;
    maxRewardsInARow = WebConfigParams.Instance.VideoCoinsMaxRewardsInARow;
  }

  public int RewardsClaimedInARow {
    get;
    private set;
  }

  public override QuestReward Reward {
    // Each claim already counted in the current streak adds one more bonus to the base, so the
    // first video of a streak (count 0) pays only the base.
    get { return baseReward + (bonusReward * RewardsClaimedInARow); }
  }

  public override void Dispose()
  {
    ConfigAndDateLoader.Instance.NTPDateChanged -= OnNTPDateChanged;
    MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
    base.Dispose();
  }

  private void OnNTPDateChanged(DateTime date)
  {
    CheckVideoAvailability(false);
  }

  private void OnTotalEarnedStarsChanged(int arg1, int arg2)
  {
    CheckVideoAvailability(log: true);
  }

  public override bool CheckVideoAvailability(bool log)
  {
    // The result is stored in IsVideoAvailable as well as returned, so the event handlers above
    // refresh that property.
    bool isAvailable = CheckIsVideoAvailable(log);
    IsVideoAvailable = isAvailable;
    return isAvailable;
  }

  protected override bool CheckIsVideoAvailable(bool log)
  {
    if (NotEnoughStars(log))
    {
      return false;
    }

    // The cooldown only gates the first video of a streak; while a streak is running, videos stay
    // available however little time has passed.
    if (RewardsClaimedInARow == 0)
    {
      // Duration() makes the gap absolute, so a clock reading earlier than LastRewardTime still
      // counts as elapsed time.
      TimeSpan passed = (ConfigAndDateLoader.Instance.NTPBasedDateNotPausable.Subtract(LastRewardTime)).Duration();
      if (passed < cooldown)
      {
        this.LogFormatIf(log, "on cooldown, passed {0} < cooldown {1}, remaining {2}", passed, cooldown,
            cooldown - passed);
        return false;
      }
    }

    return base.CheckIsVideoAvailable(log);
  }

  public override QuestReward ClaimReward(bool animate)
  {
    QuestReward reward = base.ClaimReward(animate);

    RewardsClaimedInARow++;
    // With a cap of 3, the third claim raises the count to 3, which starts the cooldown and resets
    // the count to 0; a cap of 0 or less makes every claim start it.
    if (RewardsClaimedInARow >= maxRewardsInARow)
    {
      StartCooldown();
    }

    return reward;
  }

  public override void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
  {
    base.OnSave(saverLocal, saverServer);

    // Only the streak count is written here, to the server saver; the base class saves the rest.
    saverServer.SaveItem(VideoQuestPrefix + "RewardsClaimedInARow", RewardsClaimedInARow);
  }

  public override void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
  {
    base.OnLoad(loaderLocal, loaderServer);

    // The current count is the default when no saved value exists.
    RewardsClaimedInARow = loaderServer.LoadItem(VideoQuestPrefix + "RewardsClaimedInARow", RewardsClaimedInARow);
  }

  public override void Reject()
  {
    // Rejecting while a reward is waiting to be claimed is ignored; otherwise declining ends the
    // streak.
    if (IsWaitingForClaim)
    {
      return;
    }

    StartCooldown();
  }

  private void StartCooldown()
  {
    // The count is reset and the time stamped before the recheck, so IsVideoAvailable reflects the
    // new cooldown at once.
    RewardsClaimedInARow = 0;
    LastRewardTime = ConfigAndDateLoader.Instance.NTPBasedDateNotPausable;
    CheckVideoAvailability(log: true);
  }
}
