/*
 * Tallies how many times each collectable item was added.
 */
using System.Collections.Generic;

public class WeeklyEventGotItemsCounter
{
    private Dictionary<CollectableItem, int> list = new Dictionary<CollectableItem, int>();

    public void AddLoot(CollectableItem item)
    {
        if(list.ContainsKey(item))
            list[item] = list[item] + 1;
        else
            list.Add(item, 1);
    }

    /// <summary>
    /// Returns the live dictionary, so changes the caller makes also change these counts.
    /// </summary>
    public Dictionary<CollectableItem, int> GetItems() { return list; }
}
