/*
 * Describes one box's configuration: an ID, an opening duration, and reward strings keyed by rank.
 * Rewards are kept as strings and parsed into QuestReward objects each time one is requested.
 * ValidateRewards parses every entry once, so a malformed reward fails with an exception before
 * any claim needs it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeBox
{
    private SortedList<int, string> rewards;

    public TimeBox(string id, System.TimeSpan duration, SortedList<int, string> rewards)
    {
        ID = id;
        Duration = duration;
        this.rewards = rewards;
    }

    public string ID { get; private set; }

    public System.TimeSpan Duration { get; private set; }

    /// <summary>
    /// The rank is a key, not a list position, so rank 1 reads the first entry. A rank that is not
    /// present throws from the SortedList indexer.
    /// </summary>
    public QuestReward GetReward(int rank)
    {
        QuestReward reward = QuestReward.Parse(rewards[rank], null);
        return reward;
    }

    public void ValidateRewards()
    {
        if (rewards.Count != RankStorage.Instance.MaxPlayerLevel)
        {
            throw new System.Exception(string.Format("Invalid rewards count {0}, expected {1} for {2}", rewards.Count, RankStorage.Instance.MaxPlayerLevel, this));
        }

        // Keys are sorted, so they must run 1, 2, 3 with no gap. For example, keys 1, 2, 4 pass
        // the count check for a maximum of 3 but throw at i = 2.
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards.Keys[i] != i + 1)
            {
                throw new System.Exception(string.Format("Invalid reward index {0}, expected {1} for {2}", rewards.Keys[i], i + 1, this));
            }
            QuestReward.Parse(rewards.Values[i], null);
        }
    }

    public override string ToString()
    {
        return string.Format("TimeBox id {0}, Duration {1}", ID, Duration);
    }
}
