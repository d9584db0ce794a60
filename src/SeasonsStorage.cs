using System.Linq;

/// <summary>
/// Seasons of the campaign: each set of the map is one season, the first set being the base
/// season. Selecting a season switches the map to its set.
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
        return setId;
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
        var setId = GetSetIdBySeasonNumber(seasonNumber);
        if (setId != SetManager.Instance.ActiveSet)
        {
            SetManager.Instance.ChangeSet(setId, null);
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
