/*
 * Holds weekly event rewards parsed from raw entries and finds the reward for a given position.
 * AddReward and Clear change the list and GetReward searches it. The config-and-date loader's
 * Loaded event exposes the list through a read-only wrapper, and Dispose unsubscribes from that
 * event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public class WeeklyEventRewardsStorage : IDisposable
{
    /// <summary>
    /// This is null until Loaded fires. It wraps the live list rather than copying it, so later
    /// AddReward or Clear calls show through it.
    /// </summary>
    private ReadOnlyCollection<WeeklyEventReward> readOnlyRewards;
    List<WeeklyEventReward> rewards = new List<WeeklyEventReward>();

    public ReadOnlyCollection<WeeklyEventReward> Rewards
    {
        get
        {
            return this.readOnlyRewards;
        }
    }

    public WeeklyEventRewardsStorage()
    {
        ConfigAndDateLoader.Instance.Loaded += Instance_Loaded;
    }

    private void Instance_Loaded()
    {
        this.readOnlyRewards = new ReadOnlyCollection<WeeklyEventReward>(rewards);
    }

    public void AddReward(Dictionary<string, object> rewardEntry)
    {
        // Both keys must be present, or the Dictionary indexer throws KeyNotFoundException.
        WeeklyEventReward reward = WeeklyEventReward.Parse(rewardEntry["Range"].ToString(), rewardEntry["Reward"].ToString());
        rewards.Add(reward);
    }

    public QuestReward GetReward(int position)
    {
        // If ranges overlap, the first reward added whose range contains the position wins. A
        // clone is returned instead of the stored object.
        WeeklyEventReward entry = rewards.FirstOrDefault(x => x.PositionsForReward.IsValueInRange(position));
        if (entry == null)
            return null;
        return entry.Reward.Clone();
    }

    public void Clear()
    {
        rewards.Clear();
    }

    void IDisposable.Dispose()
    {
        ConfigAndDateLoader.Instance.Loaded -= Instance_Loaded;
    }

}
