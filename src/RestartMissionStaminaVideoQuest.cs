/// <summary>
/// Rewarded video for the restart-mission ad zone with an empty save prefix; its reward is parsed
/// from config on every read, and availability first requires enough stars, then the base checks,
/// cached in IsVideoAvailable.
/// </summary>
public class RestartMissionStaminaVideoQuest : VideoQuest
{
  public RestartMissionStaminaVideoQuest() : base(string.Empty)
  {
    AdZone = AdManager.Zone.RestartMission;
  }

  public override QuestReward Reward {
    get { return QuestReward.Parse(WebConfigParams.Instance.VideoStaminaReward); }
  }

  public override bool CheckVideoAvailability(bool log = false)
  {
    bool isAvailable = CheckIsVideoAvailable(log);
    IsVideoAvailable = isAvailable;
    return isAvailable;
  }

  protected override bool CheckIsVideoAvailable(bool log)
  {
    if(NotEnoughStars(log))
    {
      return false;
    }

    return base.CheckIsVideoAvailable(log);
  }
}
