/// <summary>
/// Singleton that owns the special quests and persists them through SaveGame.ISaveable.
/// CleanupBeforeOnLoad disposes the event-subscribing quests and builds fresh instances, so it must
/// run before OnLoad or OnSave, which use them without null checks; Init only creates the
/// restart-mission quest, which is never saved. Plain SpecialQuest instances use fixed key
/// prefixes, typed quests their own. On load, a crash reported by HockeyAppIOS or HockeyAppAndroid
/// activates a fresh crash quest instead of loading its saved state. GetVideoQuest maps only the
/// coins and stamina types and throws otherwise.
/// </summary>
public class SpecialQuestManager : SaveGame.ISaveable
{
  private static SpecialQuestManager instance = new SpecialQuestManager();

  private SpecialQuestManager()
  {
  }

  public static SpecialQuestManager Instance {
    get { return instance; }
  }
  
  public CoinsVideoQuest CoinsVideo {
    get; private set;
  }

  public StaminaVideoQuest StaminaVideo {
    get; private set;
  }

  #region  own quests

  private CrashQuest crashQuest;
  public CrashQuest CrashQuest {
    get { return crashQuest; }
  }

  private SpecialQuest timeBoxesQuest;
  public SpecialQuest TimeBoxesQuest {
    get { return timeBoxesQuest; }
  }

  private SpecialQuest rouletteQuest;
  public SpecialQuest RouletteQuest {
    get { return rouletteQuest; }
  }

  private SpecialQuest rateGameQuest;
  public SpecialQuest RateGameQuest {
    get { return rateGameQuest; }
  }

  #endregion

  #region  offers

  public SkipTimeBoxCoinsVideoQuest SkipTimeBoxCoinsVideo {
    get; private set;
  }

  private SpecialQuest offersQuest;
  public SpecialQuest OffersQuest {
    get { return offersQuest; }
  }

  private SpecialQuest weeklyEventQuest;
  public SpecialQuest WeeklyEventQuest {
    get { return weeklyEventQuest; }
  }

  private SpecialQuest valuePackQuest;
  public SpecialQuest ValuePackQuest {
    get { return valuePackQuest; }
  }

  #endregion

  private SpecialQuest dailyQuest;
  public SpecialQuest DailyQuest {
    get { return dailyQuest; }
  }

  public RestartMissionStaminaVideoQuest RestartMissionStamina {
    get; private set;
  }

  public VictoryVideoQuest VictoryVideo {
    get; private set;
  }

  public CrossPromoQuest CrossPromoQuestDA {
    get; private set;
  }

  public InboxQuest Inbox {
    get; private set;
  }

  public void Init()
  {
    RestartMissionStamina = new RestartMissionStaminaVideoQuest();
  }

  void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
  {
    CoinsVideo.OnSave(saverLocal, saverServer);
    StaminaVideo.OnSave(saverLocal, saverServer);
    SkipTimeBoxCoinsVideo.OnSave(saverLocal, saverServer);
    VictoryVideo.OnSave(saverLocal, saverServer);
    CrossPromoQuestDA.OnSave(saverLocal, saverServer);
    Inbox.OnSave("Quest.Inbox.", saverLocal, saverServer);

    crashQuest.OnSave(saverLocal, saverServer);
    timeBoxesQuest.OnSave("Quest.TimeBoxes.", saverLocal, saverServer);
    rouletteQuest.OnSave("Quest.Roulette.", saverLocal, saverServer);
    rateGameQuest.OnSave("Quest.RateGame.", saverLocal, saverServer);
    offersQuest.OnSave("Quest.Offers.", saverLocal, saverServer);
    weeklyEventQuest.OnSave("Quest.WeeklyEvent.", saverLocal, saverServer);
    valuePackQuest.OnSave("Quest.ValuePack.", saverLocal, saverServer);
    dailyQuest.OnSave("Quest.DailyQuest.", saverLocal, saverServer);
  }

  void SaveGame.ISaveable.CleanupBeforeOnLoad()
  {
    if (CoinsVideo != null)
    {
      CoinsVideo.Dispose();
    }

    if (StaminaVideo != null)
    {
      StaminaVideo.Dispose();
    }

    if (SkipTimeBoxCoinsVideo != null)
    {
      SkipTimeBoxCoinsVideo.Dispose();
    }

    if(VictoryVideo != null)
    {
      VictoryVideo.Dispose();
    }

    if (CrossPromoQuestDA != null)
    {
      CrossPromoQuestDA.Dispose();
    }

    if (Inbox != null)
    {
      Inbox.Dispose();
    }

    CoinsVideo = new CoinsVideoQuest("Quest.Video.");
    SkipTimeBoxCoinsVideo = new SkipTimeBoxCoinsVideoQuest("Quest.TimeBoxCoinsVideo.");
    StaminaVideo = new StaminaVideoQuest("Quest.staminaLow_Video.");
    VictoryVideo = new VictoryVideoQuest("Quest.victoryVideo.");
    CrossPromoQuestDA = new CrossPromoQuest(CrossPromoQuest.PromoType.DownloadDA);
    Inbox = new InboxQuest();

    crashQuest = new CrashQuest();
    timeBoxesQuest = new SpecialQuest();
    rouletteQuest = new SpecialQuest();
    rateGameQuest = new SpecialQuest();
    offersQuest = new SpecialQuest();
    weeklyEventQuest = new SpecialQuest();
    valuePackQuest = new SpecialQuest();
    dailyQuest = new SpecialQuest();
  }

  void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
  {
    CoinsVideo.OnLoad(loaderLocal, loaderServer);
    StaminaVideo.OnLoad(loaderLocal, loaderServer);
    SkipTimeBoxCoinsVideo.OnLoad(loaderLocal, loaderServer);
    VictoryVideo.OnLoad(loaderLocal, loaderServer);
    CrossPromoQuestDA.OnLoad(loaderLocal, loaderServer);
    Inbox.OnLoad("Quest.Inbox.", loaderLocal, loaderServer);

    if (HockeyAppIOS.WasGameCrashed || HockeyAppAndroid.WasGameCrashed)
    {
      crashQuest.ActivateNew();
    }
    else
    {
      crashQuest.OnLoad(loaderLocal, loaderServer);
    }
    
    timeBoxesQuest.OnLoad("Quest.TimeBoxes.", loaderLocal, loaderServer);
    rouletteQuest.OnLoad("Quest.Roulette.", loaderLocal, loaderServer);
    rateGameQuest.OnLoad("Quest.RateGame.", loaderLocal, loaderServer);
    offersQuest.OnLoad("Quest.Offers.", loaderLocal, loaderServer);
    weeklyEventQuest.OnLoad("Quest.WeeklyEvent.", loaderLocal, loaderServer);
    valuePackQuest.OnLoad("Quest.ValuePack.", loaderLocal, loaderServer);
    dailyQuest.OnLoad("Quest.DailyQuest.", loaderLocal, loaderServer);
  }

  public VideoQuest GetVideoQuest(BaseQuestButton.QuestType questType)
  {
    switch (questType)
    {
      case BaseQuestButton.QuestType.CoinsVideo:
        return CoinsVideo;
      case BaseQuestButton.QuestType.StaminaVideo:
        return StaminaVideo;
      default:
        throw new System.InvalidOperationException(questType.ToString());
    }
  }
}
