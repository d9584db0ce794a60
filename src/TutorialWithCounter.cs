/*
 * Tracks tutorial progress as a counter that climbs to a target and raises TutorialPassed once on
 * reaching it. TutorialStartMission uses the counter as an index into Missions and advances only
 * when the reported mission is the one expected next.
 */
using System;
using UnityEngine;

public class TutorialStartMission : TutorialWithCounter
{
    /// <summary>
    /// Expected mission order; Target is its length, 3, so Current indexes the next mission
    /// awaited.
    /// </summary>
    public static readonly int[] Missions = 
    {
        1,
        102,
        103
    };

    public TutorialStartMission() : base("tutorialStartMissin", Missions.Length)
    {
    }

    public int WaitingMission { get
    {
        if (!Passed)
        {
            return Missions[Current];
        }
        
        Debug.LogWarning("TutorialStartMission passed, but checking waiting mission. Returning -1");
        return -1;
    } }

    public override void UpdateProgress(int mission)
    {
        // Checked first so WaitingMission is not read after passing, which would log a warning.
        if (Passed)
        {
            return;
        }
        
        // Only the expected mission advances the counter. With Current at 1, reporting 103 does
        // nothing, while reporting 102 moves Current to 2.
        if (WaitingMission == mission)
        {
            base.UpdateProgress(1);
        }
    }
}

public class TutorialWithCounter
{
    public TutorialWithCounter(string key, int target)
    {
        Name = key;
        Target = target;

        Current = 0;
    }

    /// <summary>
    /// Initialised with an empty handler so it can be invoked without a null check.
    /// </summary>
    public event Action<string> TutorialPassed = name => {  };

    public string Name { get; private set; }
    public int Target { get; private set; }
    public int Current { get; private set; }

    public bool Passed { get { return Current == Target; } }

    public void LoadTutorialValueOnSaveLoaded(int loadedValue)
    {
        // Assigned as is, without raising TutorialPassed.
        Current = loadedValue;
    }

    public virtual void UpdateProgress(int delta)
    {
        bool alreadyPassed = Passed;

        int result = Current + delta;
        // Overshoot is clamped so Passed, which tests equality, still holds: Current 2, Target 3
        // and delta 5 give 3.
        if (result > Target)
        {
            result = Target;
        }

        Current = result;

        bool passedNow = Passed;
        
        // Fires only on the transition into passed, so later calls at Target raise nothing.
        if (!alreadyPassed && passedNow)
        {
            TutorialPassed(Name);
        }
    }
}
