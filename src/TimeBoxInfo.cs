/*
 * Tracks the runtime state of one TimeBox: when its countdown started, which rank's reward it will
 * give, and whether it is still opening or ready to claim. Time is read from the NTP-based date of
 * ConfigAndDateLoader. OnLoad restores the start date and rank from the server loader, and OnSave
 * writes them back under a per-box key prefix. Claiming gives the reward and immediately restarts
 * the countdown. State changes and claims are announced through events.
 */
using System;
using SaveGame;
using UnityEngine;

public class TimeBoxInfo
{
    private int openingRank;
    private TimeBoxes.BoxState state;

    public event System.Action<TimeBoxInfo> RewardClaimed = delegate {};
    public event System.Action<TimeBoxInfo> StateChanged = delegate {};

    public TimeBoxInfo(TimeBox box)
    {
        Box = box;
    }

    public TimeBox Box { get; private set; }
    /// <summary>
    /// For example, box ID "0" saves its start under "TimeBox1.0.StartDate".
    /// </summary>
    public string SaverPrefix { get { return "TimeBox1." + Box.ID + "."; } }

    public System.DateTime StartDate { get; private set; }
    /// <summary>
    /// Parsed on each access from the rank fixed when the countdown started, so a later level
    /// change does not alter the reward of a running box.
    /// </summary>
    public QuestReward Reward { get { return Box.GetReward( openingRank ); } }

    public bool IsTutorial { get; private set; }
    private System.DateTime Now
    {
        get
        {
            return ConfigAndDateLoader.Instance.NTPBasedDate;
        }
    }

    public System.TimeSpan Duration
    {
        get { return Box.Duration; }
    }
    public TimeBoxes.BoxState State
    {
        get { return state; }
        private set
        {
            // Only a real change raises StateChanged. OnLoad writes the field directly, so loading
            // raises nothing.
            if (state != value)
            {
                state = value;
                StateChanged( this );
            }
        }
    }
    public TimeSpan TimeRemaining
    {
        get
        {
            if (State != TimeBoxes.BoxState.Opening) return TimeSpan.Zero;
            // This can be negative when the duration has passed but UpdateState has not yet moved
            // the box to ReadyToClaim.
            return StartDate + Box.Duration - Now;
        }
    }

    public void OnLoad( ILoader loaderLocal, ILoader loaderServer, bool isTutorial )
    {
        System.DateTime now = Now;
        IsTutorial = isTutorial;

        DateTime startDate;
        if (loaderServer.LoadItem( SaverPrefix + "StartDate", out startDate, DateTime.MinValue ))
        {
            StartDate = startDate;
        }
        else
        {
            // With no saved start, a tutorial box gets MinValue as its not-started marker, which
            // GetState treats as Opening and OnFirstShow uses to start it. Other boxes start
            // counting from now.
            if (isTutorial)
            {
                StartDate = DateTime.MinValue;
            }
            else
            {
                StartDate = now;
            }
        }
        
        // The tutorial rank is always 1 and is never saved. Other boxes fall back to the current
        // player level when no rank was saved.
        if (isTutorial)
        {
            openingRank = 1;
        }
        else if (!loaderServer.LoadItem( SaverPrefix + "openingRank", out openingRank, 1 ))
        {
            UpdateOpeningRank();
        }

        state = GetState( now );
    }

    public void OnSave( ISaver saverLocal, ISaver saverServer )
    {
        saverServer.SaveItem( SaverPrefix + "StartDate", StartDate );
        if (!IsTutorial)
        {
            saverServer.SaveItem( SaverPrefix + "openingRank", openingRank );
        }
    }

    public void OnFirstShow()
    {
        // Regular boxes restart on every call. The tutorial box starts only while it still carries
        // the not-started marker, so showing it again does not reset a running countdown.
        if (StartDate == DateTime.MinValue || !IsTutorial)
        {
            StartAutoBox();
        }
    }

    private void StartAutoBox()
    {
        var now = Now;
        StartDate = now;
        UpdateOpeningRank();
        UpdateState( now );
    }

    public QuestReward ClaimRewardWithAnimating()
    {
        if (State != TimeBoxes.BoxState.ReadyToClaim)
        {
            Debug.LogWarning( "ClaimReward, invalid state: " + State );
            return null;
        }

        // The reward is read before StartAutoBox refreshes the rank. Reading it afterwards would
        // give the reward for the new level.
        var reward = Reward;
        reward.Give( true, true, DropManager.RandomSeed.Common );
        StartAutoBox();
        RewardClaimed( this );
        return reward;
    }

    private TimeBoxes.BoxState GetState( System.DateTime date )
    {
        // The not-started marker counts as Opening, so an unstarted tutorial box is never
        // claimable.
        if (StartDate == System.DateTime.MinValue) return TimeBoxes.BoxState.Opening;

        var now = Now;
        // Example: a start at 10:00 with a 4 hour duration stays Opening until just before 14:00
        // and becomes ReadyToClaim from 14:00 exactly.
        if (now < StartDate + Duration)
        {
            return TimeBoxes.BoxState.Opening;
        }
        else
        {
            return TimeBoxes.BoxState.ReadyToClaim;
        }
    }

    public void ForceEnd()
    {
        if (State != TimeBoxes.BoxState.Opening) return;

        var now = Now;
        // The end is placed one millisecond before now, so the later read of Now in GetState is
        // past the end and returns ReadyToClaim.
        StartDate = now - Duration - System.TimeSpan.FromMilliseconds( 1 );
        UpdateState(now);
    }
    
    private void UpdateOpeningRank()
    {
        openingRank = IsTutorial ? 1 : RankStorage.Instance.PlayerLevel;
    }

    /// <summary>
    /// Recomputes the state from the current NTP time. The State setter raises StateChanged only if
    /// the result differs.
    /// </summary>
    public void UpdateState( System.DateTime date )
    {
        State = GetState( date );
    }
}
