/*
 * Tracks player experience against a rank table loaded from config, derives level and progress
 * from it, and hands out rank rewards one level at a time. The xp field holds everything earned.
 * The stashXP field holds an amount already added to xp but hidden from XP until AddXPFromStash
 * releases it; ExpGained and LevelGained fire at that point. After Init, the whole stash is
 * released on each scene controller change. Only xp and LevelToTakeReward are saved, so stashed
 * experience loads back as ordinary experience.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RankStorage : CommonReader, SaveGame.ISaveable
{
    public class RankInfo
    {
        public RankInfo(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }
        public int RequiredXP { get; set; }
        public string Reward { get; set; }
    }

    private static RankStorage instance = new RankStorage();
    public static RankStorage Instance { get { return instance; } }

    public const int DefaultPlayerLevel = 1;

    // текущий опыт (с учетом тухлой статы!)
    private int xp;
    // тухлая стата
    private int stashXP = 0;

    /// <summary>
    /// Ranks are keyed by id from 1 upwards with no gaps, because LoadItems reads rank_1, rank_2
    /// and so on until one is missing. MaxPlayerLevel relies on Count equalling the top id.
    /// </summary>
    private SortedList<int, RankInfo> ranks;

    public event Action<int, int> ExpGained = (a, b) => { };
    public event Action LevelGained = () => { };
    public event Action RewardTaken = () => { };

    public int XP { get { return xp - stashXP; } }
    public int MaxXP { get { return ranks[MaxPlayerLevel].RequiredXP; } }

    public int PlayerLevel { get { return GetPlayerLevel(XP); } }
    public int MaxPlayerLevel { get { return ranks.Count; } }

    public QuestReward Reward { get { return QuestReward.Parse(ranks[LevelToTakeReward].Reward); } }

    public int LevelToTakeReward { get; private set; }

    public int RequiredXP
    {
        get
        {
            // At the top rank there is no next threshold, so the current XP is returned instead.
            return (PlayerLevel == MaxPlayerLevel) ? XP : ranks[PlayerLevel + 1].RequiredXP;
        }
    }

    public float PlayerExpPercentToNextRank
    {
        get
        {
            if (PlayerLevel == MaxPlayerLevel)
                return 1f;
            var lastRequiredXP = ranks[PlayerLevel].RequiredXP;
            // Ranks 1 and 2 at 0 and 100 with 40 shown gives 0.4; the top rank always reads full.
            return (float)(Instance.XP - lastRequiredXP) / (Instance.RequiredXP - lastRequiredXP);
        }
    }

    public bool NeedTakeReward
    {
	get
	{
	    return LevelToTakeReward <= PlayerLevel;
	}
    }

    public void Init()
    {
        Game.Instance.SceneControllerChanged += (SceneController c) => { AddXPFromStash(stashXP); };
    }

    public override void ClearLoadedItems()
    {
        ranks = new SortedList<int, RankInfo>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        for (var id = 1; ; id++)
        {
            var rankDic = GetValues(dict, "rank_" + id, (id == 1));
            if (rankDic == null)
                break;

            var rank = new RankInfo(id);
            rank.RequiredXP = Convert.ToInt32(GetValue(rankDic, "XP"));
            rank.Reward = (string)GetValue(rankDic, "reward", string.Empty, (id != 1));

            ranks.Add(id, rank);
        }

        return true;
    }

    /// <summary>
    /// Scans from the highest rank down and returns the first rank whose threshold is met. With
    /// thresholds 0, 100 and 250, a value of 180 gives level 2; a value below every threshold gives
    /// DefaultPlayerLevel.
    /// </summary>
    private int GetPlayerLevel(int valueXP)
    {
        for (var i = ranks.Count - 1; i >= 0; i--)
        {
            var rank = ranks.Values[i];
            if (valueXP >= rank.RequiredXP)
                return rank.Id;
        }
        return DefaultPlayerLevel;
    }

    /// <summary>
    /// Applies the same progress formula as PlayerExpPercentToNextRank to any xp value. For
    /// example, with thresholds 100 and 250, xp 175 gives the level at 100 and a percent of 0.5.
    /// </summary>
    public void GetPlayerXpInfo(int xp, out float percent, out int level)
    {
        level = GetPlayerLevel(xp);
        var lastRequiredXP = ranks[level].RequiredXP;

        if (level == MaxPlayerLevel)
        {
            percent = 1;
        }
        else
        {
            var nextRequiredXP = ranks[level + 1].RequiredXP;
            percent = (float)(xp - lastRequiredXP) / (nextRequiredXP - lastRequiredXP);
        }
    }

    public void AddXP(int value)
    {
        if (value <= 0)
        {
            return;
        }

        var oldLevel = PlayerLevel;
        // No experience is added at all once the top level is reached.
        if (oldLevel >= MaxPlayerLevel)
        {
            return;
        }

        AddRealXP(value);

        var newLevel = PlayerLevel;
        bool doLevelGained = false;

        if (newLevel > oldLevel)
        {
            doLevelGained = true;

            // фикс открутки экспы при переходе на максимальный уровень
            if (newLevel == MaxPlayerLevel)
            {
                // Only the part that fits under MaxXP is reported. With MaxXP 1000, xp 950 and no
                // stash, adding 100 leaves xp at 1050 but reports 50.
                value -= xp - MaxXP;
            }
        }

        ExpGained(XP, value);
        if (doLevelGained)
            LevelGained();
    }

    public void AddXPToStash(int value)
    {
        if (value == 0)
        {
            return;
        }

        // Caps stashed experience so xp does not pass MaxXP through it: with MaxXP 1000 and xp
        // 980, a request of 50 becomes 20.
        if (value > MaxXP - xp)
        {
            value = MaxXP - xp;
        }
        AddRealXP(value);
        stashXP += value;
    }

    public void AddXPFromStash(int value)
    {
        if (value == 0)
        {
            return;
        }

        // Releases at most what is stashed; a larger request is logged and only partly served.
        var amount = Mathf.Min(stashXP, value);
        if (value > stashXP)
        {
            UnityEngine.Debug.LogWarning(string.Format("RankStorage.AddXPFromStash: not enough XP in stash, requested {0}, in stash {1}", value, stashXP));
        }

        // Levels are compared before and after the release, so LevelGained fires when the released
        // experience crosses a threshold.
        var oldLevel = GetPlayerLevel(XP);
        stashXP -= amount;
        var newLevel = GetPlayerLevel(XP);

        ExpGained(XP, amount);
        if (newLevel > oldLevel)
            LevelGained();
    }

    public void TakeReward()
    {
        if (NeedTakeReward)
        {
            Analytics.Instance.LogEventRankClaimed(LevelToTakeReward);
            // Each call claims exactly one rank's reward, so several pending ranks need one call
            // each.
            LevelToTakeReward++;
            RewardTaken();
        }
        else
        {
            throw new InvalidOperationException("Can not take reward for new rank");
        }
    }

    public bool IsLevelReachedAndRewardTaken(int level)
    {
        // While a reward is pending, only levels below the first unclaimed one count; otherwise
        // every level up to PlayerLevel does.
        if (NeedTakeReward)
            return level < LevelToTakeReward;
		return level <= PlayerLevel;
    }

    // сохранение

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("RankStorage.xp", xp);
        saverServer.SaveItem("RankStorage.LevelToTakeReward", LevelToTakeReward);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        stashXP = 0;
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        xp = loaderServer.LoadItem("RankStorage.xp", 0);
        LevelToTakeReward = loaderServer.LoadItem("RankStorage.LevelToTakeReward", DefaultPlayerLevel + 1);

        // Keeps the reward pointer at most one level above the loaded xp's level, so unreached
        // ranks cannot be claimed.
        if (LevelToTakeReward > GetPlayerLevel(xp) + 1)
            LevelToTakeReward = GetPlayerLevel(xp) + 1;
    }

    private void AddRealXP(int amount)
    {
        xp += amount;

        int rankId = GetPlayerLevel(xp);
        // Posts the rank-12 achievement on every addition made at rank 12 or above.
        if (rankId >= 12)
	{
	    AchievementService.Instance.Post(Achievement.Rank12, 1);
	}
    }
}
