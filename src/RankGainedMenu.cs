/*
 * Celebrates a newly reached player rank and hands out its reward. Show fades in the backdrop and
 * starts CoShow, which fills the texts, the reward panel and a list of units unlocked at that
 * rank. CoShow then reveals the star, rank, texts, panels and OK button in a timed sequence. OK
 * takes the reward from RankStorage, gives and logs it, animates it flying away and closes. Hide
 * fades the canvas out and deactivates the object, and FpsManager push/pop pairs keep the frame
 * rate high while tweens run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RankGainedMenu : CommonMenu
{
    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private RawImage fadeImage;

    [SerializeField]
    private Image star;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private GameObject rank;

    [SerializeField]
    private GameObject rankMask;

    [SerializeField]
    private GameObject textAndRewardsGroup;

    [SerializeField]
    private TextV2 desc;

    [SerializeField]
    private TextV2 rankNumber;

    [SerializeField]
    private TextV2 newRank;

    [SerializeField]
    private TextV2 congratulations;

    [SerializeField]
    private VerticalLayoutGroup panels;

    [SerializeField]
    private TextV2 reward;

    [SerializeField]
    private PrefabInstance rewardPanelInstance;

    [SerializeField]
    private RectTransform panelNewUnits;

    [SerializeField]
    private TextV2 textNewUnits;

    [SerializeField]
    private NewUnitPanel prefabNewUnitPanel;

    [SerializeField]
    private HorizontalLayoutGroup scrollContentNewUnits;

    [SerializeField]
    private TextV2 buttonOkText;

    private QuestReward questReward;

    private RewardPanel rewardPanel;

    public RankGainedMenu()
        : base()
    {
    }

    /// <summary>
    /// Button wiring and fixed texts are set once here; the rank-specific texts are rewritten by
    /// CoShow on every show.
    /// </summary>
    private void Start()
    {
        this.buttonOk.onClick.AddListener(this.OnButtonOkClicked);

        this.newRank.text = LocalizationManager.Instance.Get("gui.menu.gainrank.newRank");
        this.congratulations.text = LocalizationManager.Instance.Get("gui.menu.gainrank.congratulations");
        this.reward.text = LocalizationManager.Instance.Get("quest.reward");
        this.textNewUnits.text = LocalizationManager.Instance.Get("gui.menu.gainrank.newunits");

        this.buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
    }

    /// <summary>
    /// The fade image is optional; it fades to 0.6 alpha in 0.1 seconds.
    /// </summary>
    public override void ShowFade()
    {
        if (this.fadeImage != null)
        {
            this.fadeImage.DOFade(0.6f, 0.1f);
        }
    }

    public override void HideFade()
    {
        if (this.fadeImage != null)
        {
            this.fadeImage.DOFade(0f, 0.1f);
        }
    }

    public override void Show()
    {
        base.Show();

        this.ShowFade();

        StartCoroutine(this.CoShow());
    }

    public override void Hide()
    {
        base.Hide();

        // The pop sits in OnKill so the high-fps request is released whether the tween completes
        // or is killed.
        FpsManager.Instance.PushHighFps(this.GetType().Name + "_Hide");

        this.canvasGroup.alpha = 1f;
        this.canvasGroup.DOFade(0f, ShowTime).OnComplete(() =>
        {
            this.gameObject.SetActive(false);
            this.RaiseHideFinished();
        })
        .OnKill(() =>
        {
            FpsManager.Instance.PopFps(this.GetType().Name + "_Hide");
        });

        this.HideFade();
    }

    private IEnumerator CoShow()
    {
        SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.GainRankOrUnit());

        this.desc.text = string.Format(LocalizationManager.Instance.Get("gui.menu.gainrank.desc"), RankStorage.Instance.LevelToTakeReward);
        this.rankNumber.text = RankStorage.Instance.LevelToTakeReward.ToString();

        // Everything is hidden first, so a reused menu restarts the reveal from nothing.
        this.star.gameObject.SetActive(false);
        this.rank.SetActive(false);
        this.rankMask.SetActive(false);
        this.textAndRewardsGroup.SetActive(false);
        this.panels.gameObject.SetActive(false);
        this.buttonOk.gameObject.SetActive(false);

        this.questReward = RankStorage.Instance.Reward;

        // Created and subscribed only once; later shows reuse the panel without adding a second
        // handler.
        if (this.rewardPanel == null)
        {
            this.rewardPanel = this.rewardPanelInstance.GetInstance<RewardPanel>();
            this.rewardPanel.ToggleInfoClicked += OnRewardPanelToggleInfoClicked;
        }

        this.rewardPanel.Set(this.questReward, true, false);

        // Object.Destroy takes effect at frame end, so childCount and the indices stay stable
        // during this loop.
        for (int i = 0; i < this.scrollContentNewUnits.transform.childCount; i++)
        {
            Object.Destroy(this.scrollContentNewUnits.transform.GetChild(i).gameObject);
        }

        bool hasUnlockedUnits = false;
        int level = RankStorage.Instance.LevelToTakeReward;
        foreach (CreatureTemplate.CreatureType creatureType in UnitsManager.Instance.GetUnitsUnlockedAtPlayerRank(level))
        {
            hasUnlockedUnits = true;
            NewUnitPanel newUnitPanel = Object.Instantiate<NewUnitPanel>(this.prefabNewUnitPanel, this.scrollContentNewUnits.transform, false);
            newUnitPanel.Init(creatureType);
        }
        this.panelNewUnits.gameObject.SetActive(hasUnlockedUnits);

        var buttonOkPosition = this.buttonOk.GetComponent<PositionChanger>();
        // Index 0 with unlocked units and 1 without, moving OK to fit the layout.
        buttonOkPosition.PositionIndex = hasUnlockedUnits ? 0 : 1;

        canvasGroup.alpha = 1f;

        yield return new WaitForSeconds(.1f);
        this.star.gameObject.SetActive(true);

        // The star appears at double scale, shrinks to half in 0.1 s, then settles to normal in
        // another 0.1 s. Each tween pushes its own fps key and pops it on kill.
        this.star.rectTransform.localScale = new Vector3(2f, 2f, 1f);

        string sender1 = this.GetType().Name + "_StarShow";
        FpsManager.Instance.PushHighFps(sender1);
        this.star.rectTransform.DOScale(new Vector3(0.5f, 0.5f, 1f), 0.1f).OnKill(() =>
        {
            FpsManager.Instance.PopFps(sender1);
        });
        yield return new WaitForSeconds(.1f);

        string sender2 = this.GetType().Name + "_StarNormalizeScale";
        FpsManager.Instance.PushHighFps(sender2);
        this.star.rectTransform.DOScale(new Vector3(1f, 1f, 1f), 0.1f).OnKill(() =>
        {
            FpsManager.Instance.PopFps(sender2);
        });

        yield return new WaitForSeconds(.1f);
        // The mask is shown with the rank for 0.1 s, then removed.
        this.rank.SetActive(true);
        this.rankMask.SetActive(true);

        yield return new WaitForSeconds(.1f);
        this.rankMask.SetActive(false);

        yield return new WaitForSeconds(.4f);
        this.textAndRewardsGroup.SetActive(true);

        yield return new WaitForSeconds(.5f);

        this.panels.gameObject.SetActive(true);

        yield return new WaitForSeconds(.5f);
        this.buttonOk.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only switching the toggle on opens the info menu. Its arrow is placed at the toggle's right
    /// edge: the toggle position in the menu's local space plus half the toggle width.
    /// </summary>
    private void OnRewardPanelToggleInfoClicked(Toggle toggle)
    {
        if (!toggle.isOn)
        {
            return;
        }

        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            RectTransform toggleRectTransform = (RectTransform)toggle.transform;
            Vector3 toggleLocalPosition = m.transform.InverseTransformPoint(toggle.transform.position);
            Vector3 arrowPosition = toggleLocalPosition + new Vector3(toggleRectTransform.sizeDelta.x / 2f, 0f, 0f);

            PutItemMenuOptions options = new PutItemMenuOptions();
            options.SetItems(questReward.Items, m.ItemsHolder);
            options.ArrowPosition = arrowPosition;

            m.Init(options);
            m.MenuClosed += OnBoxesInfoMenuClosed;
        });
    }
    
    /// <summary>
    /// Unsubscribes and switches the toggle off when the info menu closes, so it can be opened
    /// again.
    /// </summary>
    private void OnBoxesInfoMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        ((PutItemMenu)menu).MenuClosed -= this.OnBoxesInfoMenuClosed;
        this.rewardPanel.ToggleInfo.isOn = false;
    }

    /// <summary>
    /// Marks the rank reward as taken, then gives, logs and animates the same QuestReward captured
    /// in CoShow.
    /// </summary>
    private void OnButtonOkClicked()
    {
        RankStorage.Instance.TakeReward();
        this.questReward.Give(true, true, DropManager.RandomSeed.Common);

        Analytics.Instance.LogRewardReceived("RankGained", this.questReward);
        this.rewardPanel.AnimateFlyingReward(this.questReward, null);
        this.RaiseMenuClosed();
    }
}
