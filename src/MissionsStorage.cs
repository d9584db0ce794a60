  /*
   * Holds a single shared store of mission configuration and of the player's progress on each
   * mission, and persists that progress through ISaveable. Config entries reach LoadItem, which
   * parses them with ParseJson2Mission into Missions. LoadItems reads per-mission parallax sprite
   * overrides. On a save load, CleanupBeforeOnLoad creates fresh progress collections and OnLoad
   * refills them from server keys. OnLoad needs Missions already loaded, because it drops saved
   * ids that Missions lacks and then checks that both collections hold the same count.
   * PossibleMissionReward, ActualMissionReward and RegisterRewardItemsGiven carry random item
   * drops from config text to roll to record, and the win, loss and exit methods update progress,
   * raise events and request a save.
   */
  using Newtonsoft.Json.Linq;
  using SaveGame;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using Fentedor;

  // Для МИССИЙ
  public class MissionsStorage : CommonReader, ISaveable {
    public const int MaxStars = 3;
    /// <summary>
    /// Bus HP percentage borders for 2 and 3 stars. StarsSecondBorder is also used as the 100 cap
    /// on drop chances and as the exclusive upper bound of the random rolls.
    /// </summary>
    public const int StarsFirstBorder = 30;
    public const int StarsSecondBorder = 100;

    #region singleton
    /// <summary>
    /// Created eagerly once; the constructor is private, so Instance is the only way to reach it.
    /// </summary>
    private static MissionsStorage instance = new MissionsStorage();

    /// <summary>
    /// The events get empty handlers so they can be raised without null checks. missionsData and
    /// lastPlayedMissionIds are created only in CleanupBeforeOnLoad, and Missions only in
    /// ClearLoadedItems, so progress queries need a load first.
    /// </summary>
    private MissionsStorage() : base("mission_") {
      parallaxData = new Dictionary<Int32, MissionParallax>();
      this.MissionWon = (int a, int b, int c, int d) => { };
      this.MissionAttemptAdded = (a) => { };
      this.TotalEarnedStarsChanged = (a, b) => { };
      this.LastMissionResult = MissionResult.None;
    }

    public static MissionsStorage Instance {
      get {
        return instance;
      }
    }

    #endregion

    #region static config

    public enum MissionResult {
      None = 0,
      Win = 1,
      Loss = 2,
      Exit = 3,
    }

    public enum ParallaxLayer {
      None = 0,
      Sky = 1,
      FarForest = 2,
      Forest = 3,
      Road = 4,
    }

    /// <summary>
    /// Per-mission progress. Stars is the best result ever reached, and a win also counts as an
    /// attempt.
    /// </summary>
    public class MissionData {
      public MissionData(int id, int stars, int wins, int attempts,
                         List<string> openedCars,
                         List<int> givenRewardItems) {
        this.Id = id;
        this.Stars = stars;
        this.Wins = wins;
        this.Attempts = attempts;
        this.OpenedCars = openedCars;
        this.GivenRewardItems = givenRewardItems;
      }

      public Int32 Id { get; private set; }
      public Int32 Stars { get; private set; }
      public Int32 Wins { get; private set; }
      public Int32 Attempts { get; private set; }
      public List<string> OpenedCars { get; private set; }

      /// <summary>
      /// Содержит индексы предметов из поля MissionInfo.RewardItems,
      /// которые имели место создаваться из рандома и были выданы игроку.
      /// </summary>
      public List<Int32> GivenRewardItems { get; private set; }

      /// <summary>
      /// Stars keeps the maximum: a 3-star win followed by a 2-star win leaves Stars at 3 while
      /// Wins and Attempts both rise to 2.
      /// </summary>
      public void AddWin(int stars) {
        this.Attempts += 1;
        this.Wins += 1;
        if (stars > this.Stars) {
          this.Stars = stars;
        }
      }

      public void AddAttempt() {
        this.Attempts += 1;
      }

      /// <summary>
      /// Null or empty names and names already present are ignored, so the list acts as a set.
      /// </summary>
      public void SetOpenedCar(string openedCar) {
        if (String.IsNullOrEmpty(openedCar)) {
          return;
        }

        if (!this.OpenedCars.Contains(openedCar)) {
          this.OpenedCars.Add(openedCar);
        }
      }

      /// <summary>
      /// Duplicate indices are ignored, so each reward slot is recorded at most once.
      /// </summary>
      public void SetGivenRewardItem(int index) {
        if (!GivenRewardItems.Contains(index)) {
          GivenRewardItems.Add(index);
        }
      }
    }

    /// <summary>
    /// The items text is a ';'-separated list of "itemId chance" entries. Items holds one slot per
    /// entry, in entry order, and a slot is null when its index is excluded or its id is unknown.
    /// The slot indices therefore stay aligned with the indices stored in GivenRewardItems and
    /// ItemIndicesToGiveAfterMission. An entry without a second, numeric part makes the constructor
    /// throw.
    /// </summary>
    public class PossibleMissionReward {
      public PossibleMissionReward(string items, int wins = 0, List<int> excludeIndices = null) {        
        this.Items = new List<PossibleRewardItem>();
        this.Currencies = new List<PossibleRewardCurrency>();
        // Empty entries are removed, so a trailing ';' creates no extra slot.
        var itemStrings = items.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        for (Int32 i = 0; i < itemStrings.Count; i++) {
          if (excludeIndices != null && excludeIndices.Contains(i)) {
            Items.Add(null);
            continue;
          }
          var itemStringParts = itemStrings[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
          string itemId = itemStringParts[0];
          int configChance = Convert.ToInt32(itemStringParts[1]);
          // Each earlier win raises the chance by 10 points; see IncreaseChanceByWins.
          int realChance = IncreaseChanceByWins(configChance, wins, 10);
          if (ItemStorage.Instance.IsValidItemId(itemId)) {
            var abstractItem = ItemStorage.Instance.GetAbstractItem(itemId, true); // так получаем айтем из стэка предметов
            this.Items.Add(new PossibleRewardItem(abstractItem, realChance, configChance));
          }
          else {
            this.Items.Add(null);
          }
        }
      }

      public class PossibleRewardItem {
        public PossibleRewardItem(CollectableItem item, int realChance, int configChance) {
          this.Item = item;
          this.RealChance = realChance;
          this.ConfigChance = configChance;
        }

        public CollectableItem Item { get; private set; }
        public int RealChance { get; private set; }
        public int ConfigChance { get; private set; }
      }

      public class PossibleRewardCurrency {
        public PossibleRewardCurrency(InGameCurrencies currency, int amount, int chance) {
          this.Currency = currency;
          this.Amount = amount;
          this.Chance = chance;
        }

        public InGameCurrencies Currency { get; private set; }
        public int Amount { get; private set; }
        public int Chance { get; private set; }
      }

      public List<PossibleRewardItem> Items { get; private set; }
      public List<PossibleRewardCurrency> Currencies { get; private set; }

      /// <summary>
      /// Clamps the config chance to 0..100 and adds increaseByOneWin per win, capped at 100.
      /// Example: config 35, 3 wins gives maxLevel ceil(65/10)=7, 3 steps and 65. With 10 wins it
      /// takes 7 steps, 35+70=105, capped to 100.
      /// </summary>
      private int IncreaseChanceByWins(int configChance, int wins, int increaseByOneWin) {
        configChance = Mathf.Clamp(configChance, 0, MissionsStorage.StarsSecondBorder);
        int maxLevel = Mathf.CeilToInt( (100f - configChance) / increaseByOneWin );
        int cntToIncrease = Mathf.Min(wins, maxLevel);
        int realChance = configChance + increaseByOneWin * cntToIncrease;
        if (realChance > MissionsStorage.StarsSecondBorder) {
          realChance = MissionsStorage.StarsSecondBorder;
        }
        return realChance;
      }
    }

    /// <summary>
    /// Sprite names overriding the default for some layers of one mission; layers without an entry
    /// fall back to GetDefaultParallax.
    /// </summary>
    public class MissionParallax {
      public MissionParallax() {
        this.SpriteNames = new Dictionary<ParallaxLayer, string>();
      }

      public Dictionary<ParallaxLayer, string> SpriteNames { get; private set; }
    }

    /// <summary>
    /// Holds one roll of a PossibleMissionReward. items stays parallel to the possible items, with
    /// null in every slot that did not drop. isGiven blocks both index-saving methods once
    /// RegisterRewardItemsGiven has run.
    /// </summary>
    public class ActualMissionReward {
      private InGameCurrenciesList currencies;
      private List<CollectableItem> items;
      private bool isGiven;

      public ActualMissionReward(PossibleMissionReward possibleReward, List<int> indicesToGive = null) {
        this.items = new List<CollectableItem>();
        this.currencies = new InGameCurrenciesList();

        // Roll logging is active only outside production builds and only when the local debug
        // setting is on.
        var debug = !Game.IsProduction &&  Settings.Instance.LocalSave.VictoryMenuDebugRewards;
        if (debug) {
          VictoryMenuDebugRewards.Clear();
          VictoryMenuDebugRewards.Log("Give reward if chance [0..100] > random [0..99]");
        }

        for (Int32 i = 0; i < possibleReward.Items.Count; i++) {
          var possibleItem = possibleReward.Items[i];

          if (possibleItem == null) {
            items.Add(null);
            continue;
          }

          // Если не указано слот, из которого выстваить награду, используем рандом
          if (indicesToGive == null) {
            var chance = possibleItem.RealChance;
            // The integer Range has an exclusive upper bound, so rnd is 0..99 and an item drops
            // when chance > rnd. A chance of 100 always drops, 0 never does, and 65 drops for 65
            // of the 100 values.
            var rnd = UnityEngine.Random.Range(0, MissionsStorage.StarsSecondBorder);
            if (debug) {
              VictoryMenuDebugRewards.Log(string.Format("{0}, chance: {1}, random: {2}", possibleItem.Item.Id, chance, rnd));
            }
            if (chance <= rnd) {
              items.Add(null);
              continue;
            }
            items.Add(possibleItem.Item);
          }
          // иначе выдаем по точному индексу
          else {
            // With explicit indices nothing is random: a listed slot drops if its possible item
            // exists, and every other slot is null.
            if (indicesToGive.Contains(i)) {
              items.Add(possibleItem.Item);
            }
            else {
              items.Add(null);
            }
          }
        };

        foreach (var currency in possibleReward.Currencies) {
          // Currency rolls use the same rule. Assigning by currency means a later winning entry
          // for the same currency replaces the earlier amount.
          if (UnityEngine.Random.Range(0, MissionsStorage.StarsSecondBorder) < currency.Chance) {
            currencies[currency.Currency] = currency.Amount;
          }          
        };
      }

      /// <summary>
      /// Built anew on each read. It skips null slots and counts how often each item key appears
      /// among the dropped slots.
      /// </summary>
      public Dictionary<CollectableItem, Int32> ItemsDictionary {
        get {
          var result = new Dictionary<CollectableItem, Int32>();
          foreach(var item in items.Where(i => i != null)) {
            Int32 count;
            result.TryGetValue(item, out count);
            count += 1;
            result[item] = count;
          }
          return result;
        }
      }

      /// <summary>
      /// The QuestReward gets only the item counts from ItemsDictionary.
      /// </summary>
      public QuestReward Reward {
        get {
          var result = new QuestReward();
          result.Items = this.ItemsDictionary;
          return result;
        }
      }

      /// <summary>
      /// Stores the indices of the non-null slots on the shared instance, where OnSave persists
      /// them so the dropped items can be handed out later. Call this before
      /// RegisterRewardItemsGiven, because it throws once isGiven is set.
      /// </summary>
      public void SaveItemIndicesToGiveAfterMission(MissionData missionData) {
        if (this.isGiven) {
          throw new InvalidOperationException();
        }
        var itemIndices = new List<int>();
        for (Int32 i = 0; i < items.Count; i++) {
          if (items[i] != null) {
            itemIndices.Add(i);
          }
        };

        MissionsStorage.instance.ItemIndicesToGiveAfterMission = itemIndices;
      }

      /// <summary>
      /// Регистрирует факт выдачи предметов.
      /// Иначе в будущем предметы из рандома всегда будут уникальными.
      /// </summary>
      public void RegisterRewardItemsGiven(MissionData missionData) {
        // Because it sets isGiven, a second call, or any later call to
        // SaveItemIndicesToGiveAfterMission, throws.
        if (this.isGiven) {
          throw new InvalidOperationException();
        }
        this.isGiven = true;
        var itemIndices = new List<int>();
        for (Int32 i = 0; i < items.Count; i++) {
          if (items[i] != null) {
            // GivenRewardItems becomes excludeIndices in CalcPossibleMissionReward, so a slot
            // recorded here is null in later rewards and cannot drop again.
            missionData.SetGivenRewardItem(i);
            itemIndices.Add(i);
          }
        };
      }
   };

    #endregion

    /// <summary>
    /// oldStarsRecord and newStarsRecord are the mission's best star count before and after this
    /// win; they are equal when the win did not beat the record.
    /// </summary>
    public delegate void MissionWonDelegate(Int32 missionId, Int32 stars, Int32 oldStarsRecord, Int32 newStarsRecord);
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1003:UseGenericEventHandlerInstances")]
    public event MissionWonDelegate MissionWon;

    public delegate void MissionAttemptAddedDelegate(Int32 missionId);
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1003:UseGenericEventHandlerInstances")]
    public event MissionAttemptAddedDelegate MissionAttemptAdded;

    /// <summary>
    /// Raised by AddMissionWin only when the total grew, and by AddCheatStars.
    /// </summary>
    public delegate void TotalEarnedStarsChangedDelegate(Int32 oldTotalStars, Int32 newTotalStars);
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1003:UseGenericEventHandlerInstances")]
    public event TotalEarnedStarsChangedDelegate TotalEarnedStarsChanged;

    /// <summary>
    /// missionsData is keyed by mission id. lastPlayedMissionIds is keyed by set id, and OnLoad
    /// pre-fills sets 1 to 8 with -1.
    /// </summary>
    private SortedList<Int32, MissionData> missionsData;
    private SortedList<Int32, Int32> lastPlayedMissionIds;
    private Dictionary<Int32, MissionParallax> parallaxData;

    /// <summary>
    /// Индексы предметов из <code>MissionInfo.RewardItems</code>,
    /// которые выпали (из миссии) и должны быть выданы игроку. В этом
    /// списке нет предметов, которые не выпали из рандома.
    /// </summary>
    public List<int> ItemIndicesToGiveAfterMission { get; set; }

    public bool NeedGiveExtraCarReward { get; set; }

    /// <summary>
    /// These three ids are 0 when nothing was recorded, which is also the load default.
    /// </summary>
    public Int32 LastFirstWonMissionId { get; private set; }
    public Int32 LastMaxStarsMissionId { get; private set; }
    public Int32 LastWonMissionId { get; private set; }
    /// <summary>
    /// Reads and writes the slot of SetManager's active set. Reading a set id that has no key
    /// throws, while writing adds the key.
    /// </summary>
    public Int32 LastPlayedMissionId { 
        get { return lastPlayedMissionIds[SetManager.Instance.ActiveSet]; }
        set { lastPlayedMissionIds[SetManager.Instance.ActiveSet] = value; } }

    public SortedList<Int32, MissionInfo> Missions { get; private set; }
    /// <summary>
    /// Filled by OnSaveGameLoaded; IsBossMission needs it to be set first.
    /// </summary>
    private List<Int32> bossMissions;
    public MissionResult LastMissionResult { get; private set; }
    /// <summary>
    /// Set to the mission id on a win and to 0 on a loss or exit. It is persisted, so a pending
    /// reward survives a restart.
    /// </summary>
    public Int32 MissionIdToGiveReward { get; set; }

    /// <summary>
    /// Получение миссии по id
    /// </summary>
    /// <param name="id"> Id миссии </param>
    public MissionInfo GetMission(Int32 id) {
      // Returns null for an id that has no config.
      MissionInfo result;
      Missions.TryGetValue(id, out result);
      return result;
    }

    /// <summary>
    /// With requireExist false an unknown id gives null; otherwise it throws.
    /// </summary>
    public MissionData GetMissionData(Int32 missionId, bool requireExist = true) {

      if (!missionsData.ContainsKey(missionId)) {
        if (!requireExist) {
          return null;
        }
        throw new Exception("Mission Data not found! Mission Id: " + missionId);
      }
      
      return this.missionsData[missionId];
    }

    public Int32 GetMissionsWonCount() {
      return missionsData.Count(p => p.Value.Wins >= 1);
    }

    public bool WonAtLeastNMissions(Int32 missionCount) {
      if (missionCount <= 0) {
        throw new ArgumentException("missionCount");
      }
      // Skip(n-1).Any() stops at the n-th won mission without counting them all. For n=3 it is
      // true once three missions have at least one win.
      return missionsData.Where(p => p.Value.Wins >= 1).Skip(missionCount - 1).Any();
    }

    public bool IsMissionLockedByStars(MissionInfo missionInfo) {
      return (missionInfo.UnlockStars > this.GetTotalEarnedStars());
    }

    public Int32 GetTotalEarnedStars() {
      // Counts best stars only in sets up to VisibleSetCount. After a successful OnLoad every
      // missionsData key is in Missions, so GetMission here finds a config.
      var missions =
          from d in missionsData
          where this.GetMission(d.Key).SetId <= SetManager.VisibleSetCount
          select d;

      int result = missions.Sum(p => p.Value.Stars);
      // Outside production the cheat delta is added, and it may be negative.
      if (!Game.IsProduction) {
        result += Settings.Instance.LocalSave.CheatStarsDelta;
      }
      return result;
    }

    /// <summary>
    /// The event gets the cheat delta before and after the change, not the full star totals.
    /// </summary>
    public void AddCheatStars(Int32 starsToAdd) {
      var oldTotalStars = Settings.Instance.LocalSave.CheatStarsDelta;
      Settings.Instance.LocalSave.CheatStarsDelta += starsToAdd;
      var newTotalStars = Settings.Instance.LocalSave.CheatStarsDelta;
      this.TotalEarnedStarsChanged(oldTotalStars, newTotalStars);
    }

    public Int32 GetEarnedStars(Int32 set) {
      var result = 0;

      // Sums stars over the set's missions from TilesStorage. GetStarCount throws for any of them
      // lacking progress data.
      foreach (var mission in TilesStorage.Instance.GetMissions(set)) {
        result += this.GetStarCount(mission);
      }

      return result;
    }

    public Int32 GetMaxStars(Int32 set) {
      // Each mission in the set can give up to MaxStars, so a set of 12 missions has a maximum of
      // 36.
      return TilesStorage.Instance.GetMissions(set).Count() * MaxStars;
    }

    public MissionInfo FirstMission { get { return GetMission(1); } }

    /// <summary>
    /// True right after a battle whose first win completed every mission of its set (the set's
    /// season).
    /// </summary>
    public bool DidLastSeasonEnd {
      // Wins == 1 means the last win was the first on that mission. The season counts as ended
      // only if that win completed the whole set.
      get {
        if (this.LastMissionResult != MissionResult.Win || this.LastWonMissionId == 0) {
          return false;
        }
        var mission = GetMission(this.LastWonMissionId);
        var missionData = GetMissionData(this.LastWonMissionId, false);
        return mission != null && missionData != null && missionData.Wins == 1 && TilesStorage.Instance.GetMissions(mission.SetId).All(this.IsMissionCompleted);
      }
    }

    public IEnumerable<MissionData> AllMissionsData {
      get {
        return this.missionsData.Values;
      }
    }

    /// <summary>
    /// Walks clickable missions in TilesStorage order and returns the first whose possible reward
    /// still holds a matching item. Slots already given are null and are skipped. It returns null
    /// when none match.
    /// </summary>
    public MissionInfo FindMissionForItemSearch(Predicate<CollectableItem> isItemFromBattleNeeded) {
      var missionIds = TilesStorage.Instance.FindClickableMissionIds();
      foreach (var id in missionIds) {
        var mission = this.GetMission(id);
        var possibleMissionRewards = this.CalcPossibleMissionReward(mission);
        bool missionHasNeededItem = possibleMissionRewards.Items.Any(r => r != null && isItemFromBattleNeeded(r.Item));
        if (missionHasNeededItem) {
          return mission;
        }
      }
      return null;
    }

    /// <summary>
    /// Only won missions in visible sets are considered. It keeps the largest currency amount, so
    /// ties keep the earlier mission, and it returns null when no mission has an amount above 0.
    /// </summary>
    public MissionInfo FindCompletedMissionForLootCurrency(InGameCurrencies currency) {
      MissionInfo bestMission = null;
      var result = 0;
      foreach (var m in missionsData.Values.Where(i => i.Wins >= 1)) {
        var mission = GetMission(m.Id);        
        if (mission.SetId > SetManager.VisibleSetCount) {
          continue;
        }
        var reward = mission.GetReward(false);
        var value = reward.Currencies[currency];
        if (value > result) {
          result = value;
          bestMission = mission;
        }
      }
      return bestMission;
    }

    /// <summary>
    /// The mission must have progress data, or GetMissionData throws. Wins raises the chances and
    /// GivenRewardItems blanks the slots already handed out.
    /// </summary>
    public PossibleMissionReward CalcPossibleMissionReward(MissionInfo mission) {
      var missionData = GetMissionData(mission.Id);
      var possibleReward = new PossibleMissionReward(mission.RewardItems,
          missionData.Wins,
          missionData.GivenRewardItems);
      return possibleReward;
    }

    /// <summary>
    /// A null indicesToGive makes every slot a random roll.
    /// </summary>
    public ActualMissionReward CalcActualMissionReward(MissionInfo mission) {
      var possibleReward = CalcPossibleMissionReward(mission);
      var actualReward = new ActualMissionReward(
          possibleReward,
          indicesToGive: null);
      return actualReward;
    }

    /// <summary>
    /// A missing key gives default(T), so 0 for ints. An InvalidCastException is logged with the
    /// key and rethrown, and any other exception from the converter passes through unlogged.
    /// </summary>
    private static T ParseConfigValue<T>(IDictionary<string, object> dictionary, string key, Func<object, T> converterFunc) {
      try {
        object value;
        if (dictionary.TryGetValue(key, out value)) {
          return converterFunc(value);
        }
      }
      catch (InvalidCastException) {
        Debug.LogErrorFormat("{0}.TryParseConfigValue InvalidCastException for key {1}", typeof(MissionsStorage).Name, key);
        throw;
      }
      return default(T);
    }

    /// <summary>
    /// Fills info from one config entry. Any exception, including a missing required key, is logged
    /// and turns into false, which leaves info partly filled. LoadItem adds info to Missions only
    /// on true.
    /// </summary>
    public static bool ParseJson2Mission(MissionInfo info, Dictionary<string, object> dict) {
      try {
        info.IsAdditional = Convert.ToBoolean(dict["isAdditional"]);
        info.BackgroundName = dict["backgroundName"].ToString();
        info.ForegroundName = dict["foregroundName"].ToString();
        info.HP = (UInt32)Convert.ToInt32(dict["zombieBaseHp"]);
        info.InBattleReward = (string)dict["inBattleReward"];
        info.MissionComplexity = ParseConfigValue(dict, "missionComplexity", Convert.ToInt32);
        info.UnlockStars = ParseConfigValue(dict, "unlock_stars", Convert.ToInt32);

        // The water entry is "interval perDrop", so "5 2" sets interval 5 and 2 per drop. Any
        // other token count keeps the defaults MaxValue and 1 and logs an error.
        var water = (string)dict["water"];
        var waterParts = water.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        info.WaterDropInterval = Int32.MaxValue;
        info.WaterPerDrop = 1;
        if (waterParts.Length == 2) {
          info.WaterDropInterval = Int32.Parse(waterParts[0]);
          info.WaterPerDrop = Int32.Parse(waterParts[1]);
        } else {
          Debug.LogError("parsing water drop failed");
        }

        // Coins and xp are "first next" pairs. With a single number only the First value is set
        // and the Next value keeps whatever it had.
        var coins = (string)dict["coins"];
        if (!String.IsNullOrEmpty(coins)) {
          var parts = coins.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
          info.FirstCoins = Convert.ToInt32(parts[0]);
          if (parts.Length > 1) {
            info.NextCoins = Convert.ToInt32(parts[1]);
          }
        }
        var xp = dict["xp"].ToString();
        if (!String.IsNullOrEmpty(xp)) {
          var parts = xp.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
          info.FirstXP = Convert.ToInt32(parts[0]);
          if (parts.Length > 1) {
            info.NextXP = Convert.ToInt32(parts[1]);
          }
        }

        object obj;
        // A missing rewardItems key gives an empty string, which yields no possible reward slots.
        info.RewardItems = dict.TryGetValue("rewardItems", out obj)
            ? (String)obj
            : String.Empty;

        object startWave;
        info.ZombieStartWave = dict.TryGetValue("startWave", out startWave) ? startWave.ToString() : String.Empty;
        object spawnUnderTheRoad;
        info.SpawnUnderTheRoad = dict.TryGetValue("spawnUnderTheRoad", out spawnUnderTheRoad) ? spawnUnderTheRoad.ToString() : String.Empty;
        object mainWave;
        info.ZombieMainWave = dict.TryGetValue("mainWave", out mainWave) ? mainWave.ToString() : String.Empty;
        info.UpdateMainWaveHasBandits();

        // The unboxing casts need these values boxed as long. Any other boxed type throws
        // InvalidCastException, which the catch below turns into false.
        info.MissionTimeSeconds = (int)(long)dict["missionTime"];
        object finalWave;
        info.ZombieFinalWave = dict.TryGetValue("finalWave", out finalWave) ? finalWave.ToString() : String.Empty;
        info.SetId = Convert.ToInt32(dict["set"]);
        info.ZombieSpawnDensity = dict["zombieSpawnDensity"].ToString();
        info.NoiseLevel = (int)(long)dict["noiseLevel"];
        info.NoiseDeck = dict["noiseWave"].ToString();

        object extraWave;
        object extraReward;
        var extraCarWaveData = dict.TryGetValue("extraWave", out extraWave) ? extraWave.ToString() : string.Empty;
        var extraCarRewardData = dict.TryGetValue("extraReward", out extraReward) ? extraReward.ToString() : string.Empty;

        info.Weather = string.Empty;
        info.WeatherType = MissionInfo.WeatherTypes.None;
        // Only the first space-separated token picks WeatherType, with None passed as the
        // fallback; the full text stays in Weather.
        if (dict.ContainsKey("weather")) {
          info.Weather = dict["weather"].ToString();
          var weatherInfo = info.Weather.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
          if (weatherInfo.Length > 0) {
            info.WeatherType = EnumUtils.TryParse(weatherInfo[0], MissionInfo.WeatherTypes.None, true);
          }
        }

        info.CameraOverlayColor = null;
        object cameraOverlayColorValue = null;
        if (dict.TryGetValue("cameraOverlayColor", out cameraOverlayColorValue) && cameraOverlayColorValue != null) {
          var cameraOverlayColorString = cameraOverlayColorValue.ToString();
          if (!string.IsNullOrEmpty(cameraOverlayColorString)) {
            info.CameraOverlayColor = Colors.Parse(cameraOverlayColorString);
          }
        }

        // Descriptions look like "Model(x z;wave;wave);". For "Truck(10 20;a b;c)" the parts are
        // "Truck" and "10 20;a b;c", the position is (10, 0, 20) and the wave text is "a b c ".
        // Malformed descriptions are skipped without counting, so the first well-formed one is
        // used and any after it are dropped with a warning.
        string[] tmpStrning = extraCarWaveData.Split(new string[] { ");" }, StringSplitOptions.RemoveEmptyEntries);
        int carCount = 0;
        foreach(var data in tmpStrning) {
          if (carCount > 0) {
              Debug.LogWarning("Only 1 ExtraCar is allowed on level. Other cars will be skipped");
              break;
          }
          var parsedData = data.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
          if(parsedData.Length != 2) {
            Debug.LogWarning("Extra Car description parsing failed: expected 2 elems, found " + parsedData.Length);
            continue;
          }
          var pos = Vector3.zero;
          var extraCarWave = string.Empty;
          var parsedExtraData = parsedData[1/*Wave & Position*/].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
          if (parsedExtraData.Length < 1) {
              Debug.LogWarning("Extra car description not found.");
              continue;
          }
          if (!ParseExtraCarPosition(parsedExtraData[0], out pos)) {
              continue;
          }
          for (int j = 1; j < parsedExtraData.Length; j++) {
            extraCarWave += parsedExtraData[j] + ' ';
          }

          info.ExtraCarInfo.ExtraWave = extraCarWave;
          info.ExtraCarInfo.Position = pos;
          info.ExtraCarInfo.Name = parsedData[0/*ModelName*/].Trim();

          carCount++;
        }

        // Reward descriptions are "Model(reward);". A name that differs from the wave car replaces
        // ExtraCarInfo.Name, so the car from the reward entry wins.
        tmpStrning = extraCarRewardData.Split(new string[] { ");" }, StringSplitOptions.RemoveEmptyEntries);
        carCount = 0;
        foreach (var data in tmpStrning) {
          if (carCount > 0) {
            Debug.LogWarning("Only 1 ExtraCar is allowed on level. Other cars will be skipped");
            break;
          }
          var parsedData = data.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
          if (parsedData.Length != 2) {
            Debug.LogWarning("Extra Car description parsing failed: expected 2 elems, found " + parsedData.Length);
            continue;
          }
          var name = parsedData[0].Trim();
          var reward = parsedData[1];
          if (String.Compare(name, info.ExtraCarInfo.Name, StringComparison.Ordinal) == 0) {
            info.ExtraCarInfo.ExtraReward = reward;
          }
          else {
              info.ExtraCarInfo.Name = name;
              info.ExtraCarInfo.ExtraReward = reward;
          }
          carCount++;
        }

        object missionObjects;
        dict.TryGetValue("missionObjects", out missionObjects);
        info.MissionObjects = MissionInfo.MissionObject.Parse(missionObjects);
      }
      catch (Exception exception) {
        Debug.LogError("parseJson2Mission exception: " + exception);
        return false;
      }
      return true;
    }

    /// <summary>
    /// The two numbers become x and z, with y left at 0. A wrong token count returns false with
    /// zero, while a non-numeric token throws out to ParseJson2Mission's catch.
    /// </summary>
    private static bool ParseExtraCarPosition(string positionDescription, out Vector3 pos) {
        var resultPosition = Vector3.zero;
        var parts = positionDescription.Split(new[] { ' ' } , StringSplitOptions.RemoveEmptyEntries);
        if(parts.Length != 2)
        {
            Debug.LogWarning("Extra car position parsing failed: expected 2 coordinates, found " + parts.Length);
            pos = Vector3.zero;
            return false;
        }

        resultPosition.x = Convert.ToInt32(parts[0]);
        resultPosition.z = Convert.ToInt32(parts[1]);
        pos = resultPosition;
        return true;
    }

    /// <summary>
    /// None, or any value outside the four layers, throws; GetMissionParallax reaches this for each
    /// layer lacking an override.
    /// </summary>
    public static string GetDefaultParallax(ParallaxLayer layer) {
      switch (layer) {
        case ParallaxLayer.Sky:
          return "part0";
        case ParallaxLayer.FarForest:
          return "part1";
        case ParallaxLayer.Forest:
          return "part2";
        case ParallaxLayer.Road:
          return "road";
        default:
          throw new Exception("Unexpected layer for get default mission parallax: " + layer);
      }
    }

    /// <summary>
    /// The HP percent is truncated to an int. Normally 100 or more gives 3 stars, 30 to 99 gives 2
    /// and less gives 1. With guaranteed bus damage both borders are 1, so any HP of 1% or more
    /// gives 3, 0 gives 1, and 2 stars never occur.
    /// </summary>
    public Int32 GetStarCountForBusHP(HealthPoints busHp, MissionInfo missionInfo) {
      var missionHP = (Int32)busHp.CurrentInPercent;

      if (IsMissionWithGuaranteedBusDamage(missionInfo)) {
        return GetStars(missionHP, 1, 1);
      }

      return GetStars(missionHP, StarsSecondBorder, StarsFirstBorder);
    }

    private int GetStars(int percent, int secondBorder, int firstBorder) {
      if (percent >= secondBorder) {
        return MissionsStorage.MaxStars;
      }
      else if (percent >= firstBorder) {
        return 2;
      } else {
        return 1;
      }
    }

    /// <summary>
    /// True for ids listed in bossMissions or when the start wave holds a boss creature;
    /// bossMissions must be filled by OnSaveGameLoaded first.
    /// </summary>
    public bool IsBossMission(MissionInfo missionInfo) {
      var waveDescription = Spawner.ParseDeckFromString(missionInfo.ZombieStartWave);
      return this.bossMissions.Contains(missionInfo.Id) || waveDescription.Any(item => UnitsManager.IsBoss(item.CreatureType));
    }

    public bool IsFinalMission(MissionInfo missionInfo) {
      var waveDescription = Spawner.ParseDeckFromString(missionInfo.ZombieStartWave);
      return waveDescription.Any(item => item.CreatureType == CreatureTemplate.CreatureType.z_cephalopoda);
    }

    public bool IsMissionWithGuaranteedBusDamage(MissionInfo missionInfo) {
      var waveDescription = Spawner.ParseDeckFromString(missionInfo.ZombieStartWave);
      return (waveDescription != null && waveDescription.Any(item => UnitsManager.IsUnitMakeGuaranteedBusDamage(item.CreatureType)));
    }

    /// <summary>
    /// The first-win check and the old star values are read before AddWin, which changes Wins and
    /// Stars. The new total is the old total plus this mission's increase, not a recount. A win
    /// also raises MissionAttemptAdded. The mission must have progress data, or the indexer throws.
    /// busHP is used only for analytics.
    /// </summary>
    public void AddMissionWin(Int32 missionId, Int32 stars, Int32 busHP) {
      this.LastMissionResult = MissionResult.Win;
      // Запоминаем id миссии, что-бы потом выдать награду за неё
      this.MissionIdToGiveReward = missionId;
      var wasFirstWinAtMission = missionsData[missionId].Wins == 0;
      if (wasFirstWinAtMission) {
        this.LastFirstWonMissionId = missionId;
      }
      if (stars == MaxStars) {
        this.LastMaxStarsMissionId = missionId;
      }
      this.LastWonMissionId = missionId;

      var oldMissionStars = missionsData[missionId].Stars;
      var oldAllMissionStars = GetTotalEarnedStars();
      missionsData[missionId].AddWin(stars);
      this.MissionAttemptAdded(missionId);

      var newMissionStars = missionsData[missionId].Stars;
      TilesStorage.Instance.CellCollection.AddTappedTileByMissionId(missionId);

      Analytics.Instance.EndEventLevelAchieved(this.LastMissionResult, busHP);
      TutorialStorage.Instance.UpdateTutorial("tutorialStartMissin", missionId);
      if (newMissionStars > oldMissionStars) {
        var incTotalStars = newMissionStars - oldMissionStars;
        var newAllMissionStars = oldAllMissionStars + incTotalStars;
        this.TotalEarnedStarsChanged(oldAllMissionStars, newAllMissionStars);
      }
      this.MissionWon(missionId, stars, oldMissionStars, newMissionStars);

      if (stars >= MaxStars) {
        AchievementService.Instance.Post(Achievement.Win3Stars, 1);
      }

      SaveGameService.Instance.SaveUserData("Mission Won", SaveGameService.SaveMode.LocalAndServer, false);
    }

    public void AddMissionLoss(Int32 missionId, Int32 busHP) {
      AddMissionLossOrExit(missionId, false, busHP);
    }

    public void AddMissionExit(Int32 missionId, Int32 busHP) {
      AddMissionLossOrExit(missionId, true, busHP);
    }

    /// <summary>
    /// Both outcomes clear any pending reward id, add one attempt and save locally and to the
    /// server. They differ only in the recorded LastMissionResult.
    /// </summary>
    private void AddMissionLossOrExit(Int32 missionId, bool isExit, Int32 busHP) {
      this.LastMissionResult = isExit ? MissionResult.Exit : MissionResult.Loss;
      // В случае проигрыша ничего не даем, только сбрасываем ранее выданную награду
      this.MissionIdToGiveReward = 0;
      this.missionsData[missionId].AddAttempt();
      this.MissionAttemptAdded(missionId);

      Analytics.Instance.EndEventLevelAchieved(this.LastMissionResult, (Int32)GameController.Instance.LeftTeam.Base.HealthPoints.CurrentInPercent);
      SaveGameService.Instance.SaveUserData("Mission Loss or Exit", SaveGameService.SaveMode.LocalAndServer, false);
    }

    /// <summary>
    /// Throws for a mission without progress data, unlike IsMissionCompleted.
    /// </summary>
    public Int32 GetStarCount(Int32 missionIndex) {
      MissionData missionData;
      if (!this.missionsData.TryGetValue(missionIndex, out missionData)) {
        throw new InvalidOperationException("Mission not found: " + missionIndex);
      }
      return missionData.Stars;
    }

    /// <summary>
    /// The indexer throws for an unknown mission id.
    /// </summary>
    public bool IsExtraCarOpened(Int32 missionIndex, String extraCar) {
      return this.missionsData[missionIndex].OpenedCars.Contains(extraCar);
    }

    public void SetExtraCarOpen(Int32 missionIndex, String extraCar) {
      this.missionsData[missionIndex].SetOpenedCar(extraCar);
    }

    /// <summary>
    /// Returns false for ids without progress data.
    /// </summary>
    public bool IsMissionCompleted(Int32 missionId) {
      MissionData missionData;
      return this.missionsData.TryGetValue(missionId, out missionData) && missionData.Wins > 0;
    }

    /// <summary>
    /// Must run before save data loads, so that OnSaveGameLoaded fills bossMissions.
    /// </summary>
    public void Init() {
      SaveGameService.Instance.LoadedMultiple += this.OnSaveGameLoaded;
    }

    private void OnSaveGameLoaded() {
      // Space-separated integer ids; a non-numeric token makes int.Parse throw.
      this.bossMissions = WebConfigParams.Instance.BossMissions
          .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
    }

    public string GetMissionParallax(Int32 id, ParallaxLayer layer) {
      MissionParallax missionParallax;
      if (this.parallaxData.TryGetValue(id, out missionParallax)
          && missionParallax.SpriteNames.ContainsKey(layer)) {
        return missionParallax.SpriteNames[layer];
      }

      return GetDefaultParallax(layer);
    }

    /// <summary>
    /// Only config is reset; player progress in missionsData stays.
    /// </summary>
    public override void ClearLoadedItems() {
      this.Missions = new SortedList<Int32, MissionInfo>();
      this.parallaxData.Clear();
    }

    /// <summary>
    /// Must run before OnLoad, which writes into these collections.
    /// </summary>
    void ISaveable.CleanupBeforeOnLoad() {
      this.lastPlayedMissionIds = new SortedList<Int32, Int32>();
      this.missionsData = new SortedList<Int32, MissionData>();
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer) {
      // Mission 1 always gets an entry. It is overwritten if the save lists id 1.
      missionsData[1] = new MissionData(1, 0, 0, 0, new List<string>(), new List<Int32>()); // по умолчанию 1ю миссию можно пройти

      this.LastFirstWonMissionId = loaderServer.LoadItem("Missions.LastFirstWonMissionId", 0);
      this.LastMaxStarsMissionId = loaderServer.LoadItem("Missions.LastMaxStarsMissionId", 0);
      this.LastWonMissionId = loaderServer.LoadItem("Missions.LastWonMissionId", 0);
      this.MissionIdToGiveReward = loaderServer.LoadItem("Missions.MissionIdToGiveReward", 0);
      NeedGiveExtraCarReward = loaderServer.LoadItem("Missions.NeedGiveExtraCarReward", false);

      var itemIndices = loaderServer.LoadItem("Missions.ItemIndicesToGiveAfterMission", (JArray)null);
      // A missing key stays null, which is kept apart from an empty list of pending indices.
      this.ItemIndicesToGiveAfterMission = itemIndices == null ? null : itemIndices.ToObject<List<int>>();

      var rawLastPlayedMissionIds = loaderServer.LoadItem("Missions.LastPlayedMissionIds", string.Empty);

      // Values are positional: chunk i goes to set i+1. "5 -1 12" sets set 1 to 5, set 2 to -1 and
      // set 3 to 12, and the rest keep -1. More than 8 chunks add extra keys.
      for (int i = 1; i <= 8; ++i) {
          this.lastPlayedMissionIds.Add(i, -1);
      }

      var chunks = rawLastPlayedMissionIds.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < chunks.Length; ++i) {
          this.lastPlayedMissionIds[i + 1] = Convert.ToInt32(chunks[i]);
      }
      
      string missionsListStr;
      loaderServer.LoadItem("Missions.IsUnlocked_lst", out missionsListStr, string.Empty);
      var missionIds = missionsListStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToInt32(s));
      foreach (var id in missionIds) {
        // Saved progress for missions no longer in config is dropped.
        if (!this.Missions.ContainsKey(id)) {
          continue;
        }

        // Counters missing from the save load as 0, matching OnSave, which writes them only when
        // nonzero.
        var stars = loaderServer.LoadItem("Missions.Stars." + id, 0);
        var wins = loaderServer.LoadItem("Missions.Wins." + id + "_acc", 0);
        var attempts = loaderServer.LoadItem("Missions.Attempts." + id + "_acc", 0);
        var missionOpenedCarString = loaderServer.LoadItem("Missions.OpenedCars." + id + "_lst", string.Empty);
        var givenRewardItems = ((JArray)loaderServer.LoadItem("Missions.GivenRewardItems." + id, new JArray())).ToObject<List<Int32>>();
        var m = new MissionData(id, stars, wins, attempts, missionOpenedCarString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(), givenRewardItems);
        missionsData[id] = m;
      }

      // Every configured mission without saved progress gets a zero entry, so queries by a config
      // id find data.
      for (int i = 0; i < this.Missions.Count; ++i) {
        Int32 missionId = this.Missions.Keys[i];
        if (!missionsData.ContainsKey(missionId)) {
          var m = new MissionData(missionId, 0, 0, 0, new List<string>(), new List<Int32>());
          missionsData[missionId] = m;
        }
      }

      // The counts differ only if missionsData has an id missing from Missions, which can only be
      // the default entry for mission 1.
      if (this.Missions.Count != missionsData.Count) {
        throw new UnityEngine.UnityException(String.Format("Missions.Count != missionsData.Count, {0} != {1}", Missions.Count, missionsData.Count));
      }
    }

    /// <summary>
    /// Keys follow "MissionsParallax_&lt;id&gt;_&lt;Layer&gt;", for example
    /// "MissionsParallax_7_Sky" for mission 7. Every enum value is tried, None included, and a
    /// repeated id throws.
    /// </summary>
    public override bool LoadItems(Dictionary<String, object> dict) {
      var parallaxDataIds = dict["MissionsParallax_List"].ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      foreach (var parallaxDataId in parallaxDataIds) {
        var keyPrefix = "MissionsParallax_" + parallaxDataId + "_";
        var dataItem = new MissionParallax();
        foreach (ParallaxLayer layer in Enum.GetValues(typeof(ParallaxLayer))) {
          object value;
          if (dict.TryGetValue(keyPrefix + layer.ToString(), out value)) {
            dataItem.SpriteNames[layer] = value.ToString();
          }
        }
        var missionId = Convert.ToInt32(parallaxDataId);
        if (parallaxData.ContainsKey(missionId)) {
          throw new Exception("Config invalid. Duplicated ID in MissionsParallax. ID: " + missionId);
        }
        parallaxData[missionId] = dataItem;
      }
      return false;
    }

    public override bool LoadItem(string unparsedKey, object value) {
      var missionInfo = new MissionInfo();
      // The id is the second '_'-separated part of the key, so "mission_12" gives 12. A duplicate
      // id makes SortedList.Add throw, and that exception is not caught here.
      missionInfo.Id = Convert.ToInt32(unparsedKey.Split('_')[1]);
      bool isSuccessfull = ParseJson2Mission(missionInfo, (Dictionary<String, object>)value);
      if (isSuccessfull) {
        this.Missions.Add(missionInfo.Id, missionInfo);
      }

      return isSuccessfull;
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer) {
      saverServer.SaveItem("Missions.LastFirstWonMissionId", this.LastFirstWonMissionId);
      saverServer.SaveItem("Missions.LastMaxStarsMissionId", this.LastMaxStarsMissionId);
      saverServer.SaveItem("Missions.LastWonMissionId", this.LastWonMissionId);
      saverServer.SaveItem("Missions.MissionIdToGiveReward", this.MissionIdToGiveReward);
      saverServer.SaveItem("Missions.NeedGiveExtraCarReward", NeedGiveExtraCarReward);
      saverServer.SaveItem("Missions.ItemIndicesToGiveAfterMission", this.ItemIndicesToGiveAfterMission == null ? null : JArray.FromObject(this.ItemIndicesToGiveAfterMission));
      // Values are joined in key order, which matches the positional parse in OnLoad while the set
      // keys run 1, 2, 3 and so on.
      saverServer.SaveItem("Missions.LastPlayedMissionIds", String.Join(" ", this.lastPlayedMissionIds.Select(x => x.Value.ToString()).ToArray()));
      var missionIds = String.Join(",", this.missionsData.Values.Select(i => i.Id.ToString()).ToArray());
      // Every id in missionsData is listed, so OnLoad restores all of them, including
      // zero-progress ones.
      saverServer.SaveItem("Missions.IsUnlocked_lst", missionIds);

      foreach (var m in this.missionsData) {
        var missionId = m.Key;
        var missionData = m.Value;

        // Zero counters and empty lists are not written; OnLoad's defaults restore them.
        if (missionData.Stars != 0) {
          saverServer.SaveItem("Missions.Stars." + missionId, missionData.Stars);
        }
        if (missionData.Wins != 0) {
          saverServer.SaveItem("Missions.Wins." + missionId + "_acc", missionData.Wins);
        }
        if (missionData.Attempts != 0) {
          saverServer.SaveItem("Missions.Attempts." + missionId + "_acc", missionData.Attempts);
        }
        if (missionData.OpenedCars.Count != 0) {
          saverServer.SaveItem("Missions.OpenedCars." + missionId + "_lst", String.Join(",", missionData.OpenedCars.ToArray()));
        }

        if(missionData.GivenRewardItems.Count != 0) {
          saverServer.SaveItem("Missions.GivenRewardItems." + missionId, JArray.FromObject(missionData.GivenRewardItems));
        }
      }
    }
  }
