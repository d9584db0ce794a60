/*
 * Singleton, save-backed record of which tutorials the player has finished. Plain tutorials are
 * tracked as names in a list. Three counter tutorials (stamina tile, start mission, KTPlay) keep
 * their own progress and report completion through TutorialPassed. CleanupBeforeOnLoad must run
 * before OnLoad, which indexes the counter array; passedTutorials stays null until OnLoad fills
 * it. Both collections are saved to the server saver as comma-joined strings, and counter values
 * are matched back by array position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valdavio;
using SaveGame;
using Tutorial;
using UnityEngine;

public class TutorialStorage : ISaveable {
    public const string TutorialBuyUnit = "tutorialBuyUnit";

    public const string TutorialUnitsUpgrade = "tutorialUnitsUpgrade";

    public const string TutorialBuffCook = "tutorialBuffCook";

    public const string TutorialStaminaTile = "tutorialStaminaTile";

    public const string TutorialStartMissionKey = "tutorialStartMissin";

    public const string TutorialKTPlay = "tutorialKTPlay";
    public const string TutorialBarrel = "TutorialBarrel";
    public const string TutorialChangeUnitStats = "tutorialChangeUnitStats";

    private static TutorialStorage instance = new TutorialStorage();

    private List<string> passedTutorials;
    private TutorialWithCounter[] counterTutorials;

    private TutorialStorage() {}

    public static TutorialStorage Instance {
        get { return instance; }
    }

    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public event Action<string> TutorialPassed = name => {};

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer) {
        saverServer.SaveItem(String.Concat(GetType().Name, ".passedTutorials"), string.Join(",", this.passedTutorials.ToArray()));
        saverServer.SaveItem(String.Concat(GetType().Name, ".counterTutorials"), string.Join(",", this.counterTutorials.Select(t => t.Current.ToString()).ToArray()));
    }

    void ISaveable.CleanupBeforeOnLoad() {
        // Array order is the saved order: OnLoad assigns value i to element i, so reordering
        // breaks existing saves.
        counterTutorials = new TutorialWithCounter[3];
        counterTutorials[0] = new TutorialWithCounter(TutorialStaminaTile, 3);
        counterTutorials[1] = new TutorialStartMission();
        counterTutorials[2] = new TutorialWithCounter(TutorialKTPlay, 1);

        foreach (var tutorial in counterTutorials) {
            tutorial.TutorialPassed += OnCounterTutorialPassed;
        }
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer) {
        var passedTutorialsString = loaderServer.LoadItem(String.Concat(GetType().Name, ".passedTutorials"), string.Empty);
        // RemoveEmptyEntries turns the empty default into an empty list instead of one empty name.
        this.passedTutorials = passedTutorialsString.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries).ToList();

        var counterTutorialsStringValue = loaderServer.LoadItem(String.Concat(GetType().Name, ".counterTutorials"), string.Empty);
        var tutorialValues = counterTutorialsStringValue.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);

        for (var i = 0; i != tutorialValues.Length; ++i) {
            var val = 0;
            try {
                val = Convert.ToInt32(tutorialValues[i]);
            } catch (Exception ex) {
                Debug.LogWarning("Cant parse tutorial value: " + ex.Message);
            }
            // Saved values beyond the three counters are logged and ignored.
            if (counterTutorials.Length > i) {
                counterTutorials[i].LoadTutorialValueOnSaveLoaded(val);
            } else {
                Debug.LogWarning("Found value for tutorial, but tutorial not found, index: " + i);
            }
        }
    }

    private void OnCounterTutorialPassed(string name) {
        TutorialPassed(name);
    }

    public TutorialWithCounter GetTutorialWithCounter(string name) {
        for (var i = 0; i != counterTutorials.Length; ++i) {
            if (counterTutorials[i].Name.Equals(name)) return counterTutorials[i];
        }
        return null;
    }

    public bool IsTutorialPassed(string name) {
        var tutWithCounter = GetTutorialWithCounter(name);
        // Counter tutorials answer from their own Passed state, never from the name list; other
        // names match by ordinal, case-sensitive comparison.
        if (tutWithCounter != null) return tutWithCounter.Passed;
        return passedTutorials.Contains(name, StringComparer.Ordinal);
    }

    public void UpdateTutorial(string name, int param = 0) {
        var tutWithCounter = GetTutorialWithCounter(name);
        if (tutWithCounter != null) {
            tutWithCounter.UpdateProgress(param);
            return;
        }
        if (!IsTutorialPassed(name)) {
            // Non-counter names are added only once, so repeat calls neither duplicate nor
            // re-raise TutorialPassed; param is ignored for them.
            this.passedTutorials.Add(name);
            TutorialPassed(name);
        }
    }

    /// <summary>
    /// Names such as TutorialNoise, TutorialEliteUnit, TutorialFinalBar and TutorialMinigun match
    /// the TutorialName values of the tutorial steps.
    /// </summary>
    public void PassAll()
    {
        ForcePassTutorial(TutorialBuyUnit);
        ForcePassTutorial(TutorialUnitsUpgrade);
        ForcePassTutorial(TutorialBuffCook);
        ForcePassTutorial(TutorialStaminaTile);
        ForcePassTutorial(TutorialStartMissionKey);
        ForcePassTutorial(TutorialKTPlay);
        ForcePassTutorial(TutorialStorage.TutorialBarrel);
        ForcePassTutorial("TutorialStep1");
        ForcePassTutorial("TutorialMedkit");
        ForcePassTutorial("TutorialMorale");
        ForcePassTutorial("TutorialNoise");
        ForcePassTutorial("TutorialEliteUnit");
        ForcePassTutorial("TutorialFinalBar");
        ForcePassTutorial("TutorialMinigun");
        ForcePassTutorial(TutorialStorage.TutorialChangeUnitStats);
        Shop.Instance.CompleteTutorial();
        SetManager.Instance.MarkSetAsShowed(2);
    }

    private void ForcePassTutorial(string name) {
        if (IsTutorialPassed(name)) {
            return;
        }
        var counterTutorial = GetTutorialWithCounter(name);
        if (counterTutorial != null) {
            if (counterTutorial is TutorialStartMission) {
                // Start-mission progress is fed one entry per listed mission instead of a single
                // numeric jump.
                foreach (var mission in TutorialStartMission.Missions)
                    counterTutorial.UpdateProgress(mission);
            } else {
                // Advances by the remaining distance; for example, target 3 with current 1 calls
                // UpdateProgress(2).
                counterTutorial.UpdateProgress(counterTutorial.Target - counterTutorial.Current);
            }
        } else {
            passedTutorials.Add(name);
            TutorialPassed(name);
        }
    }
}
