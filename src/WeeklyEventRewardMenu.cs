/*
 * Shows the end of event reward screen. Init has to run before Show, because it picks the reward
 * for the player's final position and fills the global kills text. Show hides the decorative
 * elements and reveals them in a timed sequence, with the OK button last. OK gives the reward,
 * starts its flying animation, tells the manager it was claimed and closes the menu. Hide fades
 * the content out, then deactivates the object.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventRewardMenu : CommonMenu
{
    [SerializeField] private PrefabInstance rewardPanelInstance;
    [SerializeField] private Button buttonOk;
    [SerializeField] private TextV2 killedZombiesText;
    [SerializeField] private TextV2 eventCompletedText;
    [SerializeField] private TextV2 congratulationsText;
    [SerializeField] private TextV2 yourRewardText;
    [SerializeField] private TextV2 buttonOkText;
    [SerializeField] private CanvasGroup fade;
    [SerializeField] private Image star;
    [SerializeField] private RectTransform divIcon;
    [SerializeField] private RectTransform divPanel;
    [SerializeField] private CanvasGroup mainContent;
    [SerializeField] private RectTransform rewardPanelPlace;

    /// <summary>
    /// Set only by Init and read by both Show and the OK handler.
    /// </summary>
    QuestReward rewardForEvent;

    RewardPanel rewardPanel;

    protected override void Awake()
    {
        base.Awake();
        buttonOk.onClick.AddListener(OnButtonOkClicked);
        rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        eventCompletedText.text = LocalizationManager.Instance.Get("weeklyevent.RewardMenu.eventCompleted");
        congratulationsText.text = LocalizationManager.Instance.Get("gui.menu.gainrank.congratulations");
        yourRewardText.text = string.Format("{0}:", LocalizationManager.Instance.Get("weeklyevent.RewardMenu.yourReward"));
        buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
    }

    void OnButtonOkClicked()
    {
        rewardForEvent.Give(true, true, DropManager.RandomSeed.Common);
        rewardPanel.AnimateFlyingReward(rewardForEvent);
        WeeklyEventManager.Instance.WeeklyEventRewardClaimed();
        WeeklyEventManager.Instance.EventData.TryHideButton();
        RaiseMenuClosed();
    }

    public override void Show()
    {
        base.Show();
        // Stops a Hide fade that may still be running, so its OnComplete cannot deactivate the
        // reopened menu. The kill still runs OnKill, which releases the Hide fps request. Alpha is
        // reset because Hide leaves it at 0.
        mainContent.DOKill();
        mainContent.alpha = 1;
        rewardPanel.Set(rewardForEvent, true);
        // Everything starts hidden. The OK button stays hidden until the coroutine ends, so the
        // reward cannot be claimed mid sequence.
        HideElements();
        StartCoroutine(CoAnimations());
    }

    public void Init(int position, int globalKills)
    {
        rewardForEvent = WeeklyEventManager.EventRewards.GetReward(position);
        killedZombiesText.text = string.Format(LocalizationManager.Instance.Get("weeklyevent.RewardMenu.weKilledZombiesText"), NumberUtils.GetGroupSeparatedNumber(globalKills));
    }

    public override void Hide()
    {
        base.Hide();
        // Popped in OnKill, which runs both when the fade completes and when Show kills it early.
        FpsManager.Instance.PushHighFps($"{GetType().Name}_Hide");
        mainContent.alpha = 1;
        mainContent.DOFade(0, ShowTime)
                    .OnComplete(() =>
                    {
                        gameObject.SetActive(false);
                        RaiseHideFinished();
                    })
                    .OnKill(() =>
                    {
                        FpsManager.Instance.PopFps($"{GetType().Name}_Hide");
                    });
        fade.DOFade(0, 0.1f);
    }

    void HideElements()
    {
        star.gameObject.SetActive(false);
        fade.alpha = 0;
        divIcon.gameObject.SetActive(false);
        killedZombiesText.gameObject.SetActive(false);
        eventCompletedText.gameObject.SetActive(false);
        congratulationsText.gameObject.SetActive(false);
        divPanel.gameObject.SetActive(false);
        buttonOk.gameObject.SetActive(false);
    }

    IEnumerator CoAnimations()
    {
        // Timeline: overlay dims to 0.7, star drops from double size to half and settles at full
        // size, then the divider, texts, panel and OK button follow. That is about 1.8 s in all.
        fade.DOFade(0.7f, 0.1f);

        yield return new WaitForSeconds(0.1f);

        star.gameObject.SetActive(true);
        star.rectTransform.localScale = new Vector3(2f, 2f, 1f);
        string sender1 = $"{GetType().Name}_EventStarShow";
        FpsManager.Instance.PushHighFps(sender1);
        star.rectTransform.DOScale(new Vector3(.5f, .5f, 1f), 0.1f).OnKill(() =>
        {
            FpsManager.Instance.PopFps(sender1);
        });

        yield return new WaitForSeconds(0.1f);
        string sender2 = $"{GetType().Name}_EventStarNormalizeScale";
        FpsManager.Instance.PushHighFps(sender2);
        star.rectTransform.DOScale(new Vector3(1f, 1f, 1f), 0.1f).OnKill(() =>
        {
            FpsManager.Instance.PopFps(sender2);
        });

        yield return new WaitForSeconds(0.1f);

        divIcon.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        killedZombiesText.gameObject.SetActive(true);
        eventCompletedText.gameObject.SetActive(true);
        congratulationsText.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        divPanel.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        buttonOk.gameObject.SetActive(true);
    }
}
