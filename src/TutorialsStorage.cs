using System.Linq;

/// <summary>
/// Counts the map's tutorials and how many of them the player has passed (the progress itself is
/// kept by TutorialStorage).
/// </summary>
public class TutorialsStorage
{
    private static readonly string[] MapTutorials =
    {
        TutorialStorage.TutorialStartMissionKey,
        TutorialStorage.TutorialStaminaTile,
        TutorialStorage.TutorialBuyUnit,
        TutorialStorage.TutorialUnitsUpgrade,
        TutorialStorage.TutorialBuffCook,
        TutorialStorage.TutorialChangeUnitStats,
    };

    private static readonly TutorialsStorage instance = new TutorialsStorage();

    private TutorialsStorage()
    {
    }

    public static TutorialsStorage Instance
    {
        get { return instance; }
    }

    public int GetNumberOfTutorials()
    {
        return MapTutorials.Length;
    }

    public int GetNumberOfTutorialsPerformed()
    {
        return MapTutorials.Count(name => TutorialStorage.Instance.IsTutorialPassed(name));
    }
}
