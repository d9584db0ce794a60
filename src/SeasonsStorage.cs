using System.Linq;

/// <summary>
/// Seasons of the campaign: the map's sets all belong to the base season (MapLoader shows the base
/// season's quests panel once a new set has loaded). Selecting a season switches the map to its
/// first set unless the map already shows one of its sets.
/// </summary>
public class SeasonsStorage
{
    public const int BaseSeasonNumber = 1;

    private static readonly SeasonsStorage instance = new SeasonsStorage();

    private SeasonsStorage()
    {
    }

    public static SeasonsStorage Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// The latest season the player has reached: the one of the highest unlocked set.
    /// </summary>
    public int CurrentSeasonNumber
    {
        get { return GetSeasonNumberBySetId(SetManager.Instance.GetMaxUnlockedSet()); }
    }

    public int GetSeasonNumberBySetId(int setId)
    {
        return BaseSeasonNumber;
    }

    public int GetSetIdBySeasonNumber(int seasonNumber)
    {
        return seasonNumber;
    }

    public bool IsBaseSeasonActive(int seasonNumber)
    {
        return seasonNumber == BaseSeasonNumber;
    }

    public void SelectSeason(int seasonNumber)
    {
        if (GetSeasonNumberBySetId(SetManager.Instance.ActiveSet) != seasonNumber)
        {
            SetManager.Instance.ChangeSet(GetSetIdBySeasonNumber(seasonNumber), null);
        }
    }

    /// <summary>
    /// Switches to the furthest season open to the player.
    /// </summary>
    public void LoadMostProgressedSeason()
    {
        var sets = SetManager.Instance.AvailableSets.ToList();
        if (sets.Count == 0)
        {
            return;
        }
        SelectSeason(GetSeasonNumberBySetId(sets.Max()));
    }
}
