/// <summary>
/// Quest state shared between map visits: which quests panel (category) is open, so the map
/// shows the same one when it is loaded again.
/// </summary>
public class QuestsManager
{
    private static QuestsManager instance = new QuestsManager();

    private QuestsManager()
    {
        ActiveCategoryIndex = 0;
    }

    public static QuestsManager Instance => instance;

    /// <summary>
    /// Index of the expanded quests panel; the first one until another is chosen.
    /// </summary>
    public int? ActiveCategoryIndex { get; set; }
}
