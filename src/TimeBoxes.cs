/*
 * Singleton that owns every time box. It reads box durations, per-rank rewards and clock settings
 * from config, builds a TimeBoxInfo per box when the save game loads, and persists counters and
 * box states. Until the tutorial is done, GetBoxInfo, GetBoxCount and BoxInfos expose only the
 * tutorial box; claiming that box restarts the regular boxes and completes the tutorial. Init
 * hooks config load, NTP date changes, save-game load and star changes, which drive validation,
 * state refresh, claimability and feature unlock. ClearLoadedItems must run before LoadItems, and
 * CleanupBeforeOnLoad before OnLoad, because they create the lists those methods fill. It also
 * converts Spins into alternating shop box packs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SaveGame;

public class TimeBoxes : CommonReader, ISaveable
{
    public const InGameCurrencies BoxCompleteCurrency = InGameCurrencies.Spins;

    private static TimeBoxes instance = new TimeBoxes();

    private TimeBox tutorialTimeBox;
    private TimeBoxInfo tutorialTimeBoxInfo;

    private List<TimeBox> timeBoxes;
    private List<TimeBoxInfo> timeBoxInfos;

    /// <summary>
    /// Counts regular box claims. It loads with a default of 3, and each multiple of 6 triggers a
    /// notification request.
    /// </summary>
    private int claimCounter;

    /// <summary>
    /// A single reused instance returned by GetClockBoxOpeningProgress. Each call overwrites the
    /// values that earlier callers are holding.
    /// </summary>
    private TimeBoxes.ClockBoxOpeningProgress clockBoxOpeningProgress = new TimeBoxes.ClockBoxOpeningProgress();
    /// <summary>
    /// Position in the clock box cycle. 0 means the next box costs ClockPointsLegBox; 1 through
    /// ClockRepeatsBox1 cost ClockPointsBox1 before the counter wraps back to 0.
    /// </summary>
    private int clockBoxOpenCounter;

    public event System.Action TutorialCompleted = delegate { };
    public event System.Action<TimeBoxInfo> BoxStateChanged = delegate { };
    public event System.Action FeatureBecameAvailable = delegate { };
    public event System.Action<bool> CanClaimStateChanged = delegate { };
    public event System.Action TimeBoxesViewed = delegate { };

    public static TimeBoxes Instance
    {
        get { return instance; }
    }

    public bool IsFeatureAvailable { get; private set; }
    public bool IsTutorialDone { get; private set; }
    public bool CanStart { get; private set; }
    public bool CanClaim { get; private set; }
    /// <summary>
    /// Returns the box at index 1 once the tutorial is done, and null during the tutorial.
    /// </summary>
    public TimeBoxInfo BoxInfoWithSpeedUp
    {
        get
        {
            if (!IsTutorialDone) return null;
            return GetBoxInfo(1);
        }
    }
    public int ClockPointsBox1 { get; private set; }
    public int ClockPointsLegBox { get; private set; }
    public int ClockRepeatsBox1 { get; private set; }
    /// <summary>
    /// The shortest remaining time among opening boxes, or zero when none is opening.
    /// </summary>
    public TimeSpan TimeUntilClaim
    {
        get
        {
            IEnumerable<TimeBoxInfo> opening = BoxInfos.Where( i => i.State == BoxState.Opening );
            if (!opening.Any()) return TimeSpan.Zero;
            return opening.Min( i => i.TimeRemaining );
        }
    }
    /// <summary>
    /// A lazy sequence. During the tutorial GetBoxCount is 1 and the loop also breaks after the
    /// first item, so only the tutorial box is yielded.
    /// </summary>
    public IEnumerable<TimeBoxInfo> BoxInfos
    {
        get
        {
            int count = GetBoxCount();
            for (int i = 0; i < count; i++)
            {
                yield return GetBoxInfo( i );

                if (!IsTutorialDone)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Must run before config and save data load for these handlers to fire. Calling it twice would
    /// subscribe each handler twice.
    /// </summary>
    public void Init()
    {
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
    }

    public bool CanClaimWithCurrency(InGameCurrencies currency)
    {
        // True when a ready box's reward includes the given currency. The reward string is parsed
        // again for each ready box that is checked.
        return BoxInfos.Any(i => i.State == BoxState.ReadyToClaim && i.Reward.Currencies[currency] > 0);
    }

    #region ItemsReader implementation
    public override void ClearLoadedItems()
    {
        timeBoxes = new List<TimeBox>();
    }

    public override bool LoadItems( Dictionary<string, object> dict )
    {
        // The tutorial box comes from "timeBox1_tut". Regular boxes come from "timeBox1_0",
        // "timeBox1_1" and onward until the first missing index. Only index 1 warns when missing,
        // so a missing box 0 ends the list with no boxes and no warning.
        tutorialTimeBox = LoadItem( dict, "tut", true );
        int i = 0;
        while (true)
        {
            TimeBox box = LoadItem( dict, i.ToString(), i == 1);
            if (box != null)
            {
                timeBoxes.Add( box );
            }
            else
            {
                break;
            }
            i += 1;
        }

        ClockPointsBox1 = Convert.ToInt32( GetValue( dict, "timeboxes_points_Shop_Box1" , 98 ) );
        ClockPointsLegBox = Convert.ToInt32( GetValue( dict, "timeboxes_points_LegBox" , 99 ) );
        ClockRepeatsBox1 = Convert.ToInt32( GetValue( dict, "timeboxes_repeats_Shop_Box1" , 9 ) );

        return true;
    }
    #endregion

    public void TimeBoxesMenuShowed()
    {
        // Only the tutorial box needs starting here. Regular boxes are started when the tutorial
        // box is claimed.
        if (!IsTutorialDone)
        {
            tutorialTimeBoxInfo.OnFirstShow();
        }

        TimeBoxesViewed();
    }

    public void SpeedUpCoinsBox()
    {
        // BoxInfoWithSpeedUp is null during the tutorial, so this guard prevents a null
        // dereference. ForceEnd itself does nothing unless the box is opening.
        if( !IsTutorialDone ) 
            return;
        
        BoxInfoWithSpeedUp.ForceEnd();
    }

    #region ISaveable implementation
    private TimeBox LoadItem( Dictionary<string, object> dict, string id, bool warn )
    {
        // The box config reads "timeBox1_<id>", and its rewards read "timeBoxReward1_<id>_<rank>"
        // for ranks 1, 2 and onward until the first missing rank. Only rank 1 warns when missing.
        // The duration is in hours, so 0.5 gives 30 minutes.
        Dictionary<string , object> values = GetValues( dict, "timeBox1_" + id, warn );
        if (values == null) return null;

        float durationInHours = Convert.ToSingle( GetValue( values, "Duration", 0, true ) );
        System.TimeSpan duration = System.TimeSpan.FromHours( durationInHours );

        int rewardIndex = 1;
        SortedList<int, string> rewards = new SortedList<int, string>();
        while (true)
        {
            Dictionary<string , object> rewardsValues = GetValues( dict, "timeBoxReward1_" + id + "_" + rewardIndex, rewardIndex == 1 );
            if (rewardsValues == null) break;

            string reward = (string)GetValue( rewardsValues, "Reward", null, true );
            // Ranks are added in order, so keys run 1..n. ValidateRewards later checks this
            // against the maximum player level.
            rewards.Add( rewardIndex, reward );
            rewardIndex += 1;
        }

        TimeBox box = new TimeBox( id, duration, rewards );

        return box;
    }

    void ISaveable.OnSave( ISaver saverLocal, ISaver saverServer )
    {
        // The tutorial box is saved even after the tutorial ends, so its start date persists.
        saverServer.SaveItem( "TimeBoxes.IsTutorialDone", IsTutorialDone );
        saverServer.SaveItem( "TimeBoxes.ClaimCounter", claimCounter );
        saverServer.SaveItem( "TimeBoxes.ClockBoxOpenCounter", clockBoxOpenCounter );

        tutorialTimeBoxInfo.OnSave( saverLocal, saverServer );

        foreach (TimeBoxInfo timeBoxInfo in timeBoxInfos)
        {
            timeBoxInfo.OnSave( saverLocal, saverServer );
        }
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
        timeBoxInfos = new List<TimeBoxInfo>();
    }

    void ISaveable.OnLoad( ILoader loaderLocal, ILoader loaderServer )
    {
        // Defaults: tutorial not done, claim counter 3, clock cycle at its start.
        IsTutorialDone = loaderServer.LoadItem( "TimeBoxes.IsTutorialDone", false );
        claimCounter = loaderServer.LoadItem( "TimeBoxes.ClaimCounter", 3 );
        clockBoxOpenCounter = loaderServer.LoadItem( "TimeBoxes.ClockBoxOpenCounter", 0 );

        // Relies on LoadItems having read tutorialTimeBox and timeBoxes, and on
        // CleanupBeforeOnLoad having created timeBoxInfos.
        tutorialTimeBoxInfo = OnLoadBox( tutorialTimeBox, loaderLocal, loaderServer, true );

        foreach (TimeBox timeBox in timeBoxes)
        {
            timeBoxInfos.Add( OnLoadBox( timeBox, loaderLocal, loaderServer, false ));
        }
    }
    #endregion

    private TimeBoxInfo OnLoadBox( TimeBox box, ILoader loaderLocal, ILoader loaderServer, bool isTutorial )
    {
        TimeBoxInfo info = new TimeBoxInfo( box );
        // Handlers are attached after OnLoad, which also sets the state without the event, so
        // loading raises neither StateChanged nor RewardClaimed.
        info.OnLoad( loaderLocal, loaderServer, isTutorial );
        info.RewardClaimed += OnRewardClaimed;
        info.StateChanged += OnBoxStateChanged;
        return info;
    }

    private void OnConfigLoaded()
    {
        // Only regular boxes are validated. A mismatch throws from inside the config-loaded
        // handler.
        foreach (TimeBox box in timeBoxes)
        {
            box.ValidateRewards();
        }
    }

    private void OnSaveGameLoaded()
    {
        // After a save load, both flags are recomputed without raising FeatureBecameAvailable or
        // CanClaimStateChanged.
        UpdateIsFeatureAvailable( false );
        UpdateCanClaimState( false );
    }

    private void OnNTPDateChanged( System.DateTime ntpDate )
    {
        // States are refreshed first so the claim check sees the new values.
        UpdateBoxStates();
        UpdateCanClaimState();
    }

    private void OnTotalEarnedStarsChanged( int oldValue, int newValue )
    {
        UpdateIsFeatureAvailable();
    }

    private void UpdateIsFeatureAvailable( bool raiseEvent = true )
    {
        // Once available, the feature stays available. The star count is rechecked only while the
        // feature is still locked.
        if (!IsFeatureAvailable)
        {
            int totalStars = MissionsStorage.Instance.GetTotalEarnedStars();
            int requiredTotalStars = WebConfigParams.Instance.TimeBoxesUnlockStars;
            IsFeatureAvailable = totalStars >= requiredTotalStars;
            if (raiseEvent && IsFeatureAvailable)
            {
                FeatureBecameAvailable();
            }
        }
    }

    #region Returning boxes, taking tutorial box into account
    public TimeBoxInfo GetBoxInfo( int index )
    {
        // During the tutorial every index returns the tutorial box, so callers loop up to
        // GetBoxCount, which is 1.
        if (IsTutorialDone)
        {
            return timeBoxInfos[index];
        }
        else
        {
            return tutorialTimeBoxInfo;
        }
    }
    public int GetBoxCount()
    {
        if (IsTutorialDone)
        {
            return timeBoxes.Count;
        }
        else
        {
            return 1;
        }
    }
    #endregion

    #region Tutorial
    private void OnRewardClaimed( TimeBoxInfo info )
    {
        // Claiming the tutorial box ends the tutorial. Regular claims advance claimCounter; for
        // example, starting from the default 3, the third claim reaches 6 and opens the
        // notification request menu.
        if (info == tutorialTimeBoxInfo)
        {
            OnTutorialBoxClaimed();
        }
        else
        {
            claimCounter += 1;
            if (claimCounter % 6 == 0)
            {
                NotificationManager.Instance.TryShowNotificationRequestMenu();
            }
        }
    }

    private void OnTutorialBoxClaimed()
    {
        // Every regular box restarts with a fresh start date and rank before the tutorial is
        // marked done.
        foreach (TimeBoxInfo box in timeBoxInfos)
        {
            box.OnFirstShow();
        }

        CompleteTutorial();
    }

    public void CompleteTutorial()
    {
        // Switches GetBoxInfo, GetBoxCount and BoxInfos over to the regular boxes. The flag
        // persists on the next OnSave.
        IsTutorialDone = true;
        TutorialCompleted();
    }
    #endregion

    private void UpdateBoxStates()
    {
        var count = GetBoxCount();
        var date = ConfigAndDateLoader.Instance.NTPBasedDate;
        for (int i = 0; i < count; i++)
        {
            var box = GetBoxInfo( i );
            box.UpdateState( date );
        }
    }

    private void OnBoxStateChanged( TimeBoxInfo boxInfo )
    {
        BoxStateChanged( boxInfo );
    }

    private void UpdateCanClaimState( bool raiseEvent = true )
    {
        // CanClaim updates whenever the computed value differs, even when raiseEvent is false;
        // only the event is suppressed.
        bool canClaim = BoxInfos.Any( i => i.State == BoxState.ReadyToClaim );
        if( canClaim != CanClaim )
        {
            CanClaim = canClaim;
            if( raiseEvent )
            {
                CanClaimStateChanged(canClaim);
            }
        }
    }

    #region Clocks
    private int GetClocksNeededForCurrentBox()
    {
        // Counter 0 uses the LegBox cost; every other position uses the Box1 cost.
        if (clockBoxOpenCounter == 0) return ClockPointsLegBox;
        else return ClockPointsBox1;
    }

    private Shop.Box GetCurrentOpeningClockBox()
    {
        const int legendaryIndex = 1;
        const int epicIndex = 0;
        // Counter 0 maps to box value 1 (legendaryIndex), and all other positions to 0
        // (epicIndex).
        return (Shop.Box) (clockBoxOpenCounter == 0 ? legendaryIndex : epicIndex);
    }

    public QuestReward ProcessClockReward()
    {
        QuestReward totalReward = null;

        // Opens boxes until the balance falls short, and both the visual and logical Spins amounts
        // must cover the cost. For example, with costs 99 and 98 and 9 repeats, counter 0 costs
        // 99, counters 1 through 9 cost 98 each, and after the tenth box the counter wraps to 0.
        while (true)
        {
            int needClocks = GetClocksNeededForCurrentBox();
            int currentClocksVisual = MoneyManager.Instance.CurrencyVisualAmount(InGameCurrencies.Spins);
            int currentClocksLogic = MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Spins);
            if (currentClocksVisual < needClocks || currentClocksLogic < needClocks)
            {
                break;
            }

            MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Spins, needClocks);

            QuestReward boxReward = new QuestReward();
            boxReward.Packs[GetCurrentOpeningClockBox()] = 1;

            if (totalReward == null)
            {
                totalReward = boxReward;
            }
            else
            {
                // Boxes opened in one call are merged into one reward, which is given once after
                // the loop.
                totalReward += boxReward;
            }

            clockBoxOpenCounter += 1;
            // With ClockRepeatsBox1 = 9 the cycle is 10 boxes long.
            if (clockBoxOpenCounter >= 1 + ClockRepeatsBox1)
            {
                clockBoxOpenCounter = 0;
            }
        }

        // totalReward is null when there are not enough Spins for even one box, and null is
        // returned.
        if (totalReward != null)
        {
            totalReward.Give(true, true, DropManager.RandomSeed.Common);
        }

        return totalReward;
    }

    public ClockBoxOpeningProgress GetClockBoxOpeningProgress()
    {
        // Uses only the visual balance, whereas ProcessClockReward also checks the logical one.
        int visualBalance = MoneyManager.Instance.CurrencyVisualAmount(InGameCurrencies.Spins);
        int needClocks = GetClocksNeededForCurrentBox();
        clockBoxOpeningProgress.Set(GetCurrentOpeningClockBox(), visualBalance, needClocks);
        return clockBoxOpeningProgress;
    }

    public class ClockBoxOpeningProgress
    {
        public Shop.Box Box { get; private set; }
        public int CurrentClocks{ get; private set; }
        public int NeedClocks { get; private set; }

        public ClockBoxOpeningProgress()
        {
        }

        public void Set (Shop.Box box, int currentClocks, int needClocks)
        {
            Box = box;
            CurrentClocks =  currentClocks;
            NeedClocks = needClocks;
        }
    }
    #endregion

    /// <summary>
    /// Opening while counting down, or while not started; ReadyToClaim once the duration has
    /// passed.
    /// </summary>
    public enum BoxState
    {
        Opening = 0,
        ReadyToClaim = 1,
    }
}
