using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Content the player opens by earning stars. ProcessUnlockables, run when the map has loaded,
/// announces each set that has become available since the last run (the first run only takes
/// note of what is open).
/// </summary>
public static class Unlockables
{
    private static HashSet<int> knownAvailableSets;

    public static event Action<int> SetUnlocked = delegate { };

    public static void ProcessUnlockables()
    {
        var available = new HashSet<int>(SetManager.Instance.AvailableSets);
        if (knownAvailableSets != null)
        {
            foreach (var set in available.Where(s => !knownAvailableSets.Contains(s)).OrderBy(s => s))
            {
                Debug.Log("Unlockables: set " + set + " unlocked");
                SetUnlocked(set);
            }
        }
        knownAvailableSets = available;
    }
}
