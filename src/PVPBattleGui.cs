using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The PvP battle overlay: a start banner with both players and the fight's place in the series,
/// and a result banner at the end. While a banner shows, the battle is blocked: units wait.
/// </summary>
public class PVPBattleGui : MonoBehaviour
{
    [SerializeField] private GameObject startPanel;
    [SerializeField] private TextV2 playerNameText;
    [SerializeField] private TextV2 enemyNameText;
    [SerializeField] private TextV2 battleNumberText;
    [SerializeField] private TextV2 winsText;
    [SerializeField] private GameObject alreadyDefeatedMark;
    [SerializeField] private GameObject resultPanel;
    [SerializeField] private TextV2 resultText;
    [SerializeField] private float startBannerSeconds = 2f;
    [SerializeField] private float resultBannerSeconds = 2f;

    private bool blocked;

    /// <summary>
    /// Raised whenever Blocked changes.
    /// </summary>
    public event Action BlockedSet = delegate { };

    public bool Blocked
    {
        get { return blocked; }
        private set
        {
            if (blocked == value)
            {
                return;
            }
            blocked = value;
            BlockedSet();
        }
    }

    /// <summary>
    /// Shows who fights whom and which fight of the series this is, then lets the battle run.
    /// </summary>
    public void ShowBattleStart(string playerName, string enemyName, int battleNumber, int wonBattles, int instaPromoteWins, bool alreadyDefeated)
    {
        SetText(playerNameText, playerName);
        SetText(enemyNameText, enemyName);
        // Battle numbers count from 0 in the settings and from 1 on screen.
        SetText(battleNumberText, (battleNumber + 1).ToString());
        SetText(winsText, string.Format("{0}/{1}", wonBattles, instaPromoteWins));
        if (alreadyDefeatedMark != null)
        {
            alreadyDefeatedMark.SetActive(alreadyDefeated);
        }
        SetPanels(true, false);
        StartCoroutine(CoBanner(startBannerSeconds, () => SetPanels(false, false), false));
    }

    /// <summary>
    /// Shows the outcome, keeps the battle blocked and calls onComplete when the banner has shown.
    /// </summary>
    public void ShowBattleResult(GameController.BattleStateEnum state, Action onComplete)
    {
        string key = state == GameController.BattleStateEnum.LeftTeamWon ? "gui.pvp.battle.victory" : "gui.pvp.battle.defeat";
        SetText(resultText, LocalizationManager.Instance.Get(key));
        SetPanels(false, true);
        StopAllCoroutines();
        StartCoroutine(CoBanner(resultBannerSeconds, onComplete, true));
    }

    private IEnumerator CoBanner(float seconds, Action done, bool stayBlocked)
    {
        Blocked = true;
        yield return new WaitForSeconds(seconds);
        Blocked = stayBlocked;
        if (done != null)
        {
            done();
        }
    }

    private void SetPanels(bool start, bool result)
    {
        if (startPanel != null)
        {
            startPanel.SetActive(start);
        }
        if (resultPanel != null)
        {
            resultPanel.SetActive(result);
        }
    }

    private static void SetText(TextV2 text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }
}
