using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// PvP rewards per league, from the config: "pvpReward_1", "pvpReward_2", ... each hold one reward
/// string per RewardType (in QuestReward.Parse form) and "InBattleItems", the items a won opponent's
/// units drop in battle (in the mission in-battle reward form, "coins 3 10 50;..."). Leagues are
/// read from 1 upward until the first missing one; a league above the last one uses the last.
/// </summary>
public class PVPRewards : CommonReader
{
    public enum RewardType
    {
        EndBattleReward
    }

    private const string KeyInBattleItems = "InBattleItems";

    private static readonly PVPRewards instance = new PVPRewards();

    private readonly SortedDictionary<int, Dictionary<RewardType, QuestReward>> rewards = new SortedDictionary<int, Dictionary<RewardType, QuestReward>>();
    private readonly SortedDictionary<int, string> inBattleItems = new SortedDictionary<int, string>();

    private PVPRewards() : base("pvpReward_")
    {
    }

    public static PVPRewards Instance
    {
        get { return instance; }
    }

    public override void ClearLoadedItems()
    {
        rewards.Clear();
        inBattleItems.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        for (int league = 1; ; league++)
        {
            Dictionary<string, object> values = GetValues(dict, ItemPrefix + league, false);
            if (values == null)
                break;

            var leagueRewards = new Dictionary<RewardType, QuestReward>();
            foreach (RewardType type in System.Enum.GetValues(typeof(RewardType)))
            {
                string s = GetValue(values, type.ToString(), string.Empty).ToString();
                leagueRewards[type] = QuestReward.Parse(s, msg => Debug.LogError(string.Format("PVPRewards league {0} {1}: {2}", league, type, msg)));
            }
            rewards[league] = leagueRewards;
            inBattleItems[league] = GetValue(values, KeyInBattleItems, string.Empty, false).ToString();
        }

        // PvP is a server feature; a config without its rewards still loads, and gives none.
        if (rewards.Count == 0)
            Debug.LogWarning("PVPRewards: no league rewards in the config");
        return true;
    }

    /// <summary>
    /// A copy, so the caller may add it up and give it.
    /// </summary>
    public QuestReward GetReward(RewardType type, int league)
    {
        int key = FindLeague(rewards.Keys, league);
        QuestReward reward;
        if (key == 0 || !rewards[key].TryGetValue(type, out reward) || reward == null)
            return new QuestReward();
        return reward.Clone();
    }

    public string GetInBattleItems(int league)
    {
        int key = FindLeague(inBattleItems.Keys, league);
        return key == 0 ? string.Empty : inBattleItems[key];
    }

    /// <summary>
    /// The league itself, else the highest loaded league below it, else the lowest; 0 when none.
    /// </summary>
    private static int FindLeague(IEnumerable<int> leagues, int league)
    {
        int[] sorted = leagues.ToArray();
        if (sorted.Length == 0)
            return 0;
        int[] below = sorted.Where(l => l <= league).ToArray();
        return below.Length > 0 ? below[below.Length - 1] : sorted[0];
    }
}
