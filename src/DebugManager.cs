using UnityEngine;

/// <summary>
/// Debug switches of the battle scene. A simulated battle (set on the scene object, never in a
/// production build) runs without the tutorials.
/// </summary>
public class DebugManager : MonoBehaviour
{
    [SerializeField] private bool simulateBattle = false;

    public bool IsSimulationInProgress()
    {
        return simulateBattle && !Game.IsProduction;
    }
}
