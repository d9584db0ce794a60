using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The PvP window: the player's league, and the two kinds of fight (one opponent, or a room of
/// opponents fought one after another). Opening it counts as having seen PvP and the league
/// result. A fight asks the server for opponents; when none come (no connection), a warning says
/// so and the player stays on the map.
/// </summary>
public class PVPMenu : WindowMenu
{
    [SerializeField]
    private TextV2 leagueText;

    [SerializeField]
    private TextV2 statusText;

    [SerializeField]
    private Button buttonFightUser;

    [SerializeField]
    private Button buttonFightRoom;

    private PVPManager.CancellationToken token = new PVPManager.CancellationToken();
    private bool isRequestingOpponents;

    protected override void Awake()
    {
        base.Awake();
        buttonFightUser.onClick.AddListener(() => RequestFight(PVPBattleSettings.BattleMode.User));
        buttonFightRoom.onClick.AddListener(() => RequestFight(PVPBattleSettings.BattleMode.Room));
    }

    protected override void OnDestroy()
    {
        // A pending opponents request must not call back into a destroyed menu.
        token.Cancel = true;
        base.OnDestroy();
    }

    public void Init()
    {
        PVPManager.Instance.PVPStudied = true;
        PVPScheduler.Instance.NotificationShown();
        Refresh();
    }

    private void Refresh()
    {
        bool fightAvailable = PVPManager.Instance.PVPAvailabilityState == PVPManager.PVPAvailability.FightAvailable;
        leagueText.text = string.Format("{0} {1}", LocalizationManager.Instance.Get("gui.menu.pvp.league"), PVPManager.Instance.LastKnownLeague);
        statusText.text = fightAvailable ? string.Empty : LocalizationManager.Instance.Get("gui.menu.pvp.unavailable");
        buttonFightUser.interactable = fightAvailable && !isRequestingOpponents;
        buttonFightRoom.interactable = fightAvailable && !isRequestingOpponents;
    }

    private void RequestFight(PVPBattleSettings.BattleMode mode)
    {
        if (isRequestingOpponents)
            return;

        isRequestingOpponents = true;
        Refresh();
        PVPManager.Instance.RequestOpponents(mode, token, settings =>
        {
            isRequestingOpponents = false;
            Refresh();
            if (settings == null)
            {
                WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.pvp.noOpponents"));
                return;
            }
            MapController.Instance.LoadPvP(settings);
        });
    }
}
