using UnityEngine;

/// <summary>
/// Runs the map tutorials while some of them are not passed yet. Each map tutorial shows its own
/// hint (the start-mission balloon on the waiting mission's tile, the buy, upgrade and stats
/// balloons on the bottom panel) and is passed by doing what it asks; this manager follows the
/// progress until every map tutorial counted by TutorialsStorage is passed.
/// </summary>
public class TutorialsManager
{
    private static readonly TutorialsManager instance = new TutorialsManager();

    private TutorialsManager()
    {
    }

    public static TutorialsManager Instance
    {
        get { return instance; }
    }

    public bool AreTutorialsRunning { get; private set; }

    /// <summary>
    /// Starts following the map tutorials; a second call while they run does nothing, and a call
    /// when all of them are passed ends at once.
    /// </summary>
    public void InitiateTutorials()
    {
        if (AreTutorialsRunning)
            return;

        AreTutorialsRunning = true;
        TutorialStorage.Instance.TutorialPassed += OnTutorialPassed;
        Debug.LogFormat("TutorialsManager.InitiateTutorials {0}/{1} passed",
            TutorialsStorage.Instance.GetNumberOfTutorialsPerformed(), TutorialsStorage.Instance.GetNumberOfTutorials());
        CheckAllPassed();
    }

    private void OnTutorialPassed(string name)
    {
        CheckAllPassed();
    }

    private void CheckAllPassed()
    {
        if (TutorialsStorage.Instance.GetNumberOfTutorialsPerformed() != TutorialsStorage.Instance.GetNumberOfTutorials())
            return;

        TutorialStorage.Instance.TutorialPassed -= OnTutorialPassed;
        AreTutorialsRunning = false;
        Debug.Log("TutorialsManager: all map tutorials passed");
    }
}
