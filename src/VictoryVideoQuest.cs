/*
 * Offers a rewarded video after a mission win that is the mission's first victory or its first
 * three-star result. It pays the configured reward for each case that applies, summed when both
 * apply. OnMissionWon records the mission and the applicable cases, then re-checks availability.
 * When the ad reward arrives, OnRewardEarned decides which rewards are owed: from the can-watch
 * flags for a live watch, or from MissionsStorage's last-won markers for a pending reward. The
 * owed flags are saved so that a claim after reload pays the same reward, and ClaimReward clears
 * them.
 */
using System;
using SaveGame;
using UnityEngine;

public class VictoryVideoQuest : VideoQuest
{
    /// <summary>
    /// The mission is not saved, so no video is offered until a win is reported after construction.
    /// </summary>
    private MissionInfo mission;
    private bool canWatchForFirstThreeStars;
    private bool canWatchForFirstVictory;
    private bool needGiveFirstThreeStarsReward;
    private bool needGiveFirstVictoryReward;
    private readonly QuestReward firstThreeStarsRewardConfig;
    private readonly QuestReward firstVictoryRewardConfig;

    public VictoryVideoQuest(string questPrefix) : base(questPrefix)
    {
        AdZone = AdManager.Zone.Victory;
        MissionsStorage.Instance.MissionWon += OnMissionWon;

        firstThreeStarsRewardConfig =
            QuestReward.Parse(WebConfigParams.Instance.VideoRewardFirstThreeStars);
        firstVictoryRewardConfig =
            QuestReward.Parse(WebConfigParams.Instance.VideoRewardFirstVictory);
    }

    /// <summary>
    /// Returns the configured reward through Clone, or null when this case did not apply to the
    /// last win.
    /// </summary>
    public QuestReward FirstThreeStarsRewardIfCanWatch =>
        canWatchForFirstThreeStars ? firstThreeStarsRewardConfig.Clone() : null;

    public QuestReward FirstVictoryRewardIfCanWatch =>
        canWatchForFirstVictory ? firstVictoryRewardConfig.Clone() : null;

    public override QuestReward Reward
    {
        get
        {
            // Outside a pending claim the reward is empty, whatever the flags hold.
            if (IsWaitingForClaim == false)
                return new QuestReward();

            var firstThreeStarsReward = needGiveFirstThreeStarsReward
                ? firstThreeStarsRewardConfig.Clone()
                : null;
            var firstVictoryReward = needGiveFirstVictoryReward
                ? firstVictoryRewardConfig.Clone()
                : null;

            // The two rewards are combined with + only when both cases are owed.
            if (firstThreeStarsReward == null)
                return firstVictoryReward;

            if (firstVictoryReward == null)
                return firstThreeStarsReward;

            return firstThreeStarsReward + firstVictoryReward;
        }
    }

    public override void Dispose()
    {
        MissionsStorage.Instance.MissionWon -= OnMissionWon;
        base.Dispose();
    }

    private void OnMissionWon(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
    {
        mission = MissionsStorage.Instance.GetMission(missionId);

        // Example: a win that moves the record from 0 to 3 sets both flags; a move from 2 to 3
        // sets only the three-star flag.
        canWatchForFirstThreeStars = newStarsRecord == 3 && oldStarsRecord < 3;
        // A previous record of 0 means the mission had never been won.
        canWatchForFirstVictory = oldStarsRecord == 0;

        CheckVideoAvailability(true);
    }

    public override bool CheckVideoAvailability(bool log = false)
    {
        var available = CheckIsVideoAvailable(log);
        IsVideoAvailable = available;
        return available;
    }

    protected override bool CheckIsVideoAvailable(bool log)
    {
        // Before any reported win there is nothing to reward.
        if (mission == null)
            return false;

        if (NotEnoughStars(log))
            return false;

        if (!canWatchForFirstThreeStars && !canWatchForFirstVictory)
        {
            LogFormatIf(log, "not first three stars and not first win, mission {0}", mission.Id);
            return false;
        }

        return base.CheckIsVideoAvailable(log);
    }

    public override void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        base.OnSave(saverLocal, saverServer);
        saverServer.SaveItem(VideoQuestPrefix + "NeedGiveFirstThreeStarsReward",
            needGiveFirstThreeStarsReward);
        saverServer.SaveItem(VideoQuestPrefix + "NeedGiveFirstVictoryReward",
            needGiveFirstVictoryReward);
    }

    public override void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        base.OnLoad(loaderLocal, loaderServer);
        needGiveFirstThreeStarsReward =
            loaderServer.LoadItem(VideoQuestPrefix + "NeedGiveFirstThreeStarsReward", false);
        needGiveFirstVictoryReward =
            loaderServer.LoadItem(VideoQuestPrefix + "NeedGiveFirstVictoryReward", false);
    }

    protected override void OnRewardEarned(bool isPendingReward)
    {
        base.OnRewardEarned(isPendingReward);
        // A pending reward arrives outside a live watch, so the can-watch flags may describe a
        // different win; the owed rewards are derived from the storage's last-won markers instead.
        if (isPendingReward)
        {
            needGiveFirstThreeStarsReward = false;
            needGiveFirstVictoryReward = false;
            var missionToCheck = MissionsStorage.Instance.LastWonMissionId;
            if (MissionsStorage.Instance.LastMaxStarsMissionId == missionToCheck)
                needGiveFirstThreeStarsReward = true;
            if (MissionsStorage.Instance.LastFirstWonMissionId == missionToCheck)
                needGiveFirstVictoryReward = true;

            // Fallback: if the last played mission is the last won one, no other reason applies
            // and no max-stars mission is recorded (id 0), the three-star reward is granted.
            if (MissionsStorage.Instance.LastPlayedMissionId == missionToCheck && 
                !needGiveFirstThreeStarsReward &&
                !needGiveFirstVictoryReward &&
                MissionsStorage.Instance.LastMaxStarsMissionId == 0)
            {
                needGiveFirstThreeStarsReward = true;
            }

            // A pending reward with no identifiable reason is treated as an error and throws.
            if (!needGiveFirstThreeStarsReward && !needGiveFirstVictoryReward)
            {
                var errorMessage =
                    string.Format(
                        "OnRewardEarned but haven't reasons to give reward. LastPlayedMissionId {0}; LastMaxStarsMissionId {1}; missionToCheck {2}",
                        MissionsStorage.Instance.LastPlayedMissionId,
                        MissionsStorage.Instance.LastMaxStarsMissionId, missionToCheck);
                throw new Exception(errorMessage);
            }
        }
        else
        {
            // For a live watch, the flags set by the win being watched are used directly.
            needGiveFirstThreeStarsReward = canWatchForFirstThreeStars;
            needGiveFirstVictoryReward = canWatchForFirstVictory;
        }
    }

    public override QuestReward ClaimReward(bool animate = true)
    {
        // The flags are cleared only after base.ClaimReward has read Reward; clearing them first
        // would drop both rewards.
        var reward = base.ClaimReward(animate);
        needGiveFirstThreeStarsReward = false;
        needGiveFirstVictoryReward = false;
        return reward;
    }
}
