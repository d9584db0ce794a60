/*
 * Holds inspector references to a driver Character, a balloon and a barrel tip label, and exposes
 * them read-only for other code.
 */
using UnityEngine;
using UnityEngine.UI;

public class DriverMenu : MonoBehaviour
{
    [SerializeField] private Character driver;
    [SerializeField] private BalloonAppear balloon;
    [SerializeField] private TextV2 textBarrelTip;
        
    public Character Driver
    {
        get { return driver; }
    }

    public BalloonAppear Balloon
    {
        get { return balloon; }
    }

    public TextV2 TextBarrelTip
    {
        get { return textBarrelTip; }
    }
}
