/*
 * End-of-battle results screen for the event. Awake localizes the labels and hides or zeroes the
 * animated parts. Init then fills in player data, subscribes to WeeklyEventManager's send events,
 * starts waiting for the outcome and sends the score. Show plays a timed intro sequence. The OK
 * button becomes active only after the send succeeds or fails. Clicking it requests the
 * leaderboard menu and exits the battle.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class XmasBattleMenu : CommonMenu
{
    [SerializeField]
    private TextV2 tryCompleteText;
    [SerializeField]
    private TextV2 eventNameText;
    [SerializeField]
    private TextV2 resultText;
    [SerializeField]
    private TextV2 bestText;
    [SerializeField]
    private TextV2 okButtonText;
    [SerializeField]
    private TextV2 playerLevel;
    [SerializeField]
    private TextV2 playerNick;
    [SerializeField]
    private TextV2 result;
    [SerializeField]
    private Button okButton;
    [SerializeField]
    private Transform badgeTransform;
    [SerializeField]
    private CanvasGroup resultPanel;
    [SerializeField]
    private CanvasGroup okButtonCanvasGroup;
    [SerializeField]
    private RawImage fade;
    [SerializeField]
    private Transform content;
    [SerializeField]
    private Animator waitingIndicator;

    /// <summary>
    /// Shakes the content panel at the moment the title lands in the intro.
    /// </summary>
    private ShakeAnimation shakeAnim = new ShakeAnimation();
    private Sequence sequence;
    /// <summary>
    /// Set by both the success handler and the failure handler; CoShowButton polls it.
    /// </summary>
    private bool canShowOkButtonFromRequest;
    /// <summary>
    /// Kept for the counting sound in the intro sequence.
    /// </summary>
    private int currentBattleScore;

    public XmasBattleMenu() : base()
    {
    }

    public void Init(int currentBattleScore, int lastBestResult, string playerNick, string playerLevel)
    {
        this.currentBattleScore = currentBattleScore;

        this.playerNick.text = playerNick;
        this.playerLevel.text = playerLevel;

        result.text = currentBattleScore.ToString();

        // The badge shows only for a strictly higher score. For example, 120 against a best of 120
        // leaves it hidden.
        badgeTransform.gameObject.SetActive(currentBattleScore > lastBestResult);

        // Subscribes before SendEventBattleResults is called, so events raised during that call
        // are still caught.
        WeeklyEventManager.Instance.StartWaitingIndicator += WeeklyEventManager_StartWaitingIndicator;
        WeeklyEventManager.Instance.ResultsSuccessfullySent += WeeklyEventManager_ResultsSuccessfullySent;
        WeeklyEventManager.Instance.ResultsSendFail += WeeklyEventManager_ResultsSendFail;

        StartCoroutine(CoShowButton());

        WeeklyEventManager.Instance.SendEventBattleResults(currentBattleScore);
    }

    protected override void Awake()
    {
        base.Awake();

        tryCompleteText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.attemptCompleted");
        eventNameText.text = LocalizationManager.Instance.Get("weeklyevent.menu.Xmas");
        resultText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.result");
        bestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
        okButtonText.text = LocalizationManager.Instance.Get("gui.btn.ok");

        playerLevel.text = string.Empty;
        playerNick.text = string.Empty;
        result.text = string.Empty;

        okButton.gameObject.SetActive(false);
        badgeTransform.gameObject.SetActive(false);
        resultPanel.alpha = 0.0f;
        okButtonCanvasGroup.alpha = 0.0f;
        // The fade starts clear, and Show raises it to 0.6 alpha.
        fade.color = Color.clear;
        // The title starts hidden at 6x scale. Show reveals it and slams it down to 0.8, then
        // settles it at 1.
        eventNameText.transform.localScale = new Vector3(6.0f, 6.0f, 1.0f);
        eventNameText.gameObject.SetActive(false);

        okButton.onClick.AddListener(OnOkButtonClicked);
    }

    public override void Show()
    {
        base.Show();

        // Timeline: fade in 0.6 s, wait 0.9 s, reveal the title, scale 0.2 s, shake, settle 0.1 s,
        // wait 0.6 s, counting sound, result panel 0.2 s, wait 0.5 s, OK group 0.2 s. That is
        // about 3.3 s in all. The OK group's alpha is separate from the button being active, which
        // depends on the request.
        sequence = DOTween.Sequence()
            .Append(fade.DOFade(0.6f, 0.6f))
                .AppendInterval(0.9f)
                    .AppendCallback(() =>
                    {
                        eventNameText.gameObject.SetActive(true);
                        SoundManager.Instance.TryPlayOn<SoundsBattle>((m) => { m.Star(); });
                    })
                .Append(eventNameText.transform.DOScale(new Vector3(0.8f, 0.8f, 1.0f), 0.2f).SetEase(Ease.OutSine))
                    .AppendCallback(() =>
                    {
                        shakeAnim.Shake(content, content.localPosition);
                        GameController.Instance.CameraController.ShakeOnBulletShot();
                    })
                .Append(eventNameText.transform.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear))
            .AppendInterval(0.6f)
                .AppendCallback(() =>
                {
                    PlayRewardMenuCountingSound(currentBattleScore);
                })
            .Append(resultPanel.DOFade(1.0f, 0.2f))
            .AppendInterval(0.5f)
            .Append(okButtonCanvasGroup.DOFade(1.0f, 0.2f))
            .OnKill(() =>
            {
                sequence = null;
            });
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref sequence);
    }

    private void PlayRewardMenuCountingSound(int amount)
    {
        // Amounts up to 4 play that many ticks, and anything larger plays 5: 3 gives 3, 250 gives
        // 5. Zero or negative gives no ticks. The coroutine runs on Game.Instance rather than this
        // menu.
        Game.Instance.StartCoroutine(CoPlayRewardMenuCounting(amount <= 4 ? amount : 5));
    }

    private IEnumerator CoPlayRewardMenuCounting(int count)
    {
        for (int i = 0; i < count; i++)
        {
            SoundManager.Instance.TryPlayOn<SoundsCommon>((m) => { m.PlayRewardMenuCounting(); });
            // The ticks span about 0.4 s in total; 5 ticks are 0.08 s apart. Inside the loop count
            // is at least 1, so the division is never by zero.
            yield return new WaitForSeconds(0.4f / count);
        }
    }

    private IEnumerator CoShowButton()
    {
        // Checks once per frame until a send handler sets the flag.
        while (!canShowOkButtonFromRequest)
        {
            yield return null;
        }

        okButton.gameObject.SetActive(canShowOkButtonFromRequest);

        // Unsubscribes once the outcome is known, so later sends do not reach this menu.
        WeeklyEventManager.Instance.StartWaitingIndicator -= WeeklyEventManager_StartWaitingIndicator;
        WeeklyEventManager.Instance.ResultsSuccessfullySent -= WeeklyEventManager_ResultsSuccessfullySent;
        WeeklyEventManager.Instance.ResultsSendFail -= WeeklyEventManager_ResultsSendFail;
    }

    private void WeeklyEventManager_StartWaitingIndicator()
    {
        waitingIndicator.Play(ClipData.HashGreen);
    }

    private void WeeklyEventManager_ResultsSuccessfullySent()
    {
        canShowOkButtonFromRequest = true;
        waitingIndicator.Play(ClipData.HashOk);
    }

    private void WeeklyEventManager_ResultsSendFail()
    {
        canShowOkButtonFromRequest = true;
        waitingIndicator.Play(ClipData.HashFailed);
    }

    private void OnOkButtonClicked()
    {
        // Requests the leaderboard menu before exiting the battle.
        MapLoader.RequestMenu(MapLoader.RequestedMenu.LeaderboardMenu);
        GameController.Instance.ExitFromBattle(false, true, null);
    }
}
