/*
 * Collects numbered weekly event reward entries from loaded data and passes them to the weekly
 * event reward storage once the config-and-date loader raises its Loaded event.
 */
using System.Collections.Generic;

public class WeeklyEventRewardsDataReader : CommonReader
{
    private static WeeklyEventRewardsDataReader instance = new WeeklyEventRewardsDataReader();
    private readonly List<Dictionary<string, object>> hackRewardList = new List<Dictionary<string, object>>();

    public static WeeklyEventRewardsDataReader Instance
    {
        get { return instance; }
    }

    public WeeklyEventRewardsDataReader() : base("weeklyEventReward_")
    {
        ConfigAndDateLoader.Instance.Loaded += Instance_Loaded;
    }

    private void Instance_Loaded()
    {
        // Entries are held until Loaded fires, then each one is passed on in the order it was
        // read.
        foreach (var itemParams in hackRewardList)
        {
            WeeklyEventManager.EventRewards.AddReward(itemParams);
        }
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        int i = 0;
        while (true)
        {
            // Keys are tried as 1, 2, 3 and so on. The first number with no dictionary entry ends
            // the scan, so with entries 1, 2 and 4 only 1 and 2 are kept.
            Dictionary<string, object> itemParams = GetPrefixedValue(dict, (++i).ToString(), null) as Dictionary<string, object>;
            if (itemParams == null)
                break;
            hackRewardList.Add(itemParams);
        }
        return i != 0;
    }

    public override void ClearLoadedItems()
    {
        // Both the storage and the buffer are emptied so that a reload starts fresh.
        WeeklyEventManager.EventRewards.Clear();
        hackRewardList.Clear();
    }
}
