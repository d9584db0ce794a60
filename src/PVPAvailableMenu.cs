using UnityEngine;

/// <summary>
/// Shown instead of the PvP window while no fight is possible: says why (no connection to the PvP
/// server, or no league running) and asks the server again, so that a later tap may find PvP open.
/// </summary>
public class PVPAvailableMenu : WindowMenu
{
    [SerializeField]
    private TextV2 infoText;

    public void Init()
    {
        bool waitingForLeague = PVPManager.Instance.PVPAvailabilityState == PVPManager.PVPAvailability.WaitingForLeague;
        infoText.text = LocalizationManager.Instance.Get(waitingForLeague ? "gui.menu.pvp.waitingForLeague" : "gui.menu.pvp.unavailable");
        PVPManager.Instance.RequestState();
    }
}
