using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Gives a mission's loot as single pieces, one per item or car part, for objects that drop it
/// piece by piece in battle.
/// </summary>
public class GameManager
{
    public class Loot
    {
        public Loot(List<CollectableItem> items, List<CarPartId> parts)
        {
            Items = items;
            Parts = parts;
        }

        public List<CollectableItem> Items { get; private set; }

        public List<CarPartId> Parts { get; private set; }
    }

    private static GameManager instance = new GameManager();

    public static GameManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// The items and car parts of the mission's reward, each repeated by its count.
    /// </summary>
    public Loot GetReward(MissionInfo info, bool isFirstWin)
    {
        QuestReward reward = info.GetReward(isFirstWin);
        var items = reward.Items.SelectMany(p => Enumerable.Repeat(p.Key, p.Value)).ToList();
        var parts = reward.CarParts.SelectMany(p => Enumerable.Repeat(p.Key, p.Value)).ToList();
        return new Loot(items, parts);
    }
}
