/*
 * Runs a quest dialog whose giver art, description, visible button section and reward panel depend
 * on the quest kind. A public Init method stores the kind and calls the private Init. For video
 * kinds, Init subscribes to the video quest's events and forces its quest button active, then
 * calls Refresh. Refresh rebuilds the whole view from quest state and handles crash support, coins
 * video, stamina video, roulette and daily quest, throwing on any other kind. The OK, Claim and
 * Support buttons share one handler that branches on the kind. Hide and OnDisable run Cleanup,
 * which undoes the video subscriptions.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class QuestUnitMenu : WindowMenu
{
    [SerializeField]
    private TextV2 textDescription;

    [SerializeField]
    private GameObject rewardPanelPlace;

    [SerializeField]
    private TextV2 textReward;

    [SerializeField]
    private PrefabInstance rewardPanelInstance;

    [SerializeField]
    private SectionSelector sectionSelectorButtons;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private Button buttonSupport;

    [SerializeField]
    private ProgressBar progressBar;

    [SerializeField]
    private Button buttonClaim;

    [SerializeField]
    private TextV2 textOk;

    [SerializeField]
    private TextV2 textSupport;

    [SerializeField]
    private PrefabInstance buttonWatchVideoInstance;

    [SerializeField]
    private Image giver;

    [SerializeField]
    private Sprite unitRadio;

    [SerializeField]
    private Sprite unitCinema;

    [SerializeField]
    private Sprite unitCinemaImproved;

    [SerializeField]
    private Sprite unitSpins;

    [SerializeField]
    private Sprite unitFuel;

    [SerializeField]
    private Sprite unitFuelAlternative;

    [SerializeField]
    private Sprite unitTexas;

    [SerializeField]
    private GreenGlow yellowGlow;

    [SerializeField]
    private SpriteState spriteStateYellow;

    [SerializeField]
    private SpriteState spriteStateGreen;

    [SerializeField]
    private RectTransform balloonRect;

    /// <summary>
    /// Indexes into sectionSelectorButtons that pick the visible button group: OK, watch video,
    /// support, progress bar or claim.
    /// </summary>
    private const int SectionOk = 0;

    private const int SectionWatchVideo = 1;

    private const int SectionSupport = 2;

    private const int SectionProgressBar = 3;

    private const int SectionClaim = 4;

    /// <summary>
    /// Video quests use the common balloon size and crash support uses the large one; other kinds
    /// keep whatever size was last set.
    /// </summary>
    private static readonly Vector2 CommonBalloonSize = new Vector2(144, 96);

    private static readonly Vector2 LargeBalloonSize = new Vector2(160, 112);

    private BaseQuestButton.QuestType questType;

    /// <summary>
    /// Counts crash-support button presses. At zero Refresh shows the Support section, the first
    /// press opens the help conversation, and the second press closes the menu. Init resets it to
    /// zero.
    /// </summary>
    private int crashOKclicks;

    private RewardPanel rewardPanel;

    /// <summary>
    /// Set while a video reward is being claimed, so quest callbacks cannot redraw the menu during
    /// the flying-reward animation; Init clears it.
    /// </summary>
    private bool isRefreshBlocked;

    /// <summary>
    /// Copied from Init for stamina video; Refresh uses it to choose between the alternative and
    /// the normal fuel art and description.
    /// </summary>
    private bool isAlternativeStaminaOffer;

    private WatchVideoButton buttonWatchVideo;

    /// <summary>
    /// Resolves the watch-video button from its prefab instance on first access and caches it;
    /// Awake touches it first when subscribing to Clicked.
    /// </summary>
    private WatchVideoButton ButtonWatchVideo
    {
        get
        {
            return this.buttonWatchVideo ?? (this.buttonWatchVideo = this.buttonWatchVideoInstance.GetInstance<WatchVideoButton>());
        }
    }

    /// <summary>
    /// Set just before this menu presents a fresh copy of itself after a claim, so Cleanup leaves
    /// the video quest's forced-active flag on for the new copy; Show clears it.
    /// </summary>
    private bool isRelaunchingMenu;

    public BaseQuestButton.QuestType MenuType
    {
        get
        {
            return this.questType;
        }
    }

    /// <summary>
    /// True once the user confirmed: second crash press, roulette go, or a video claim. Show resets
    /// it to false.
    /// </summary>
    public bool IsOKClicked { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        this.FullscreenCloseButtonClicked.AddListener(new UnityEngine.Events.UnityAction(this.OnFullscreenCloseButtonClicked));

        this.ButtonClose.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnCloseButtonClicked));
        this.buttonOk.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonOkClicked));
        // Claim and Support route to the same handler as OK, which decides by questType rather
        // than by which button was pressed.
        this.buttonClaim.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonOkClicked));
        this.buttonSupport.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonOkClicked));

        this.ButtonWatchVideo.Clicked += this.OnWatchVideoButtonClicked;

        this.textReward.text = LocalizationManager.Instance.Get("quest.reward");
    }

    /// <summary>
    /// Cleanup runs on disable as well as on Hide, so a menu deactivated without Hide still
    /// releases the video quest.
    /// </summary>
    private void OnDisable()
    {
        this.Cleanup();
    }

    public override void Show()
    {
        base.Show();
        this.IsOKClicked = false;
        this.isRelaunchingMenu = false;
    }

    public override void Hide()
    {
        base.Hide();
        this.Cleanup();
    }

    private void ToggleRewardPanel(bool active)
    {
        this.rewardPanelPlace.SetActive(active);
        this.rewardPanelInstance.gameObject.SetActive(active);
    }

    /// <summary>
    /// Hides the panel, then shows it again only for coins video, stamina video and daily quest,
    /// filled from the matching manager's reward. Refresh always ends here, so rewardPanel exists
    /// before the OK handler animates a reward for these kinds.
    /// </summary>
    private void ResetRewardPanel()
    {
        this.ToggleRewardPanel(false);

        switch (this.questType)
        {
            case BaseQuestButton.QuestType.CoinsVideo:
            case BaseQuestButton.QuestType.StaminaVideo:
                if (this.rewardPanel == null)
                {
                    this.rewardPanel = this.rewardPanelInstance.GetInstance<RewardPanel>();
                }

                this.ToggleRewardPanel(true);

                QuestReward questReward = SpecialQuestManager.Instance.GetVideoQuest(this.questType).Reward;
                this.rewardPanel.Set(questReward, false, false);
                break;

            case BaseQuestButton.QuestType.DailyQuest:
                if (this.rewardPanel == null)
                {
                    this.rewardPanel = this.rewardPanelInstance.GetInstance<RewardPanel>();
                }

                this.ToggleRewardPanel(true);

                QuestReward questReward1 = DailyQuestManager.Instance.Reward;
                this.rewardPanel.Set(questReward1, false, false);
                break;
        }
    }

    public void InitCrash()
    {
        string description = LocalizationManager.Instance.Get("quest.description.CrashSupport");
        this.Init(description, BaseQuestButton.QuestType.CrashSupport);
    }

    public void InitVideo(BaseQuestButton.QuestType questType, bool isAlternativeStaminaOffer = false)
    {
        // A null description makes Init keep the current text; Refresh then writes the video
        // description itself.
        this.Init(null, questType, isAlternativeStaminaOffer);
    }

    public void InitRoulette()
    {
        string description = LocalizationManager.Instance.Get("quest.Roulette.description");
        this.Init(description, BaseQuestButton.QuestType.Roulette);
    }

    public void InitDailyBonus(string description)
    {
        this.Init(description, BaseQuestButton.QuestType.DailyQuest);
    }

    private void Init(string description, BaseQuestButton.QuestType questType, bool isAlternativeStaminaOffer = false)
    {
        // questType must be stored before Refresh and before a later Cleanup reads it to know
        // which quest to release.
        this.crashOKclicks = 0;
        this.questType = questType;

        if (description != null)
        {
            this.textDescription.text = description;
        }

        switch (questType)
        {
            case BaseQuestButton.QuestType.CoinsVideo:
            case BaseQuestButton.QuestType.StaminaVideo:
                this.balloonRect.sizeDelta = CommonBalloonSize;

                VideoQuest videoQuest = SpecialQuestManager.Instance.GetVideoQuest(questType);
                videoQuest.VideoFinished += this.OnVideoFinished;
                videoQuest.VideoAvailabilityChanged += this.OnVideoAvailabilityChanged;

                // Keeps the quest's button active while this menu is open; Cleanup clears it
                // unless the menu is relaunching itself.
                videoQuest.IsQuestButtonStateForcedActive = true;

                if (questType == BaseQuestButton.QuestType.StaminaVideo)
                {
                    // The alternative offer applies when the caller asks for it or stamina is
                    // already above the low threshold; a relaunch after a stamina claim passes
                    // true. The quest is then allowed above low stamina so the video stays
                    // offered.
                    this.isAlternativeStaminaOffer = isAlternativeStaminaOffer || ((StaminaVideoQuest)videoQuest).IsAboveLowStamina;
                    ((StaminaVideoQuest)videoQuest).IsAvailableAboveLowStamina = true;
                }

                break;

            case BaseQuestButton.QuestType.CrashSupport:
                this.balloonRect.sizeDelta = LargeBalloonSize;

                break;
        }

        // Unblocks refresh so that a menu reused after a claim draws again.
        this.isRefreshBlocked = false;
        this.Refresh();
    }

    /// <summary>
    /// Uses the current questType to undo Init's video subscriptions; other kinds hold nothing to
    /// release.
    /// </summary>
    private void Cleanup()
    {
        switch (this.questType)
        {
            case BaseQuestButton.QuestType.CoinsVideo:
            case BaseQuestButton.QuestType.StaminaVideo:
                VideoQuest videoQuest = SpecialQuestManager.Instance.GetVideoQuest(this.questType);
                videoQuest.VideoFinished -= this.OnVideoFinished;
                videoQuest.VideoAvailabilityChanged -= this.OnVideoAvailabilityChanged;

                if (!this.isRelaunchingMenu)
                {
                    videoQuest.IsQuestButtonStateForcedActive = false;
                }

                break;
        }
    }

    private void Refresh()
    {
        // Blocked only between a video claim and the next Init, so claim callbacks cannot
        // overwrite the grayed OK button.
        if (this.isRefreshBlocked)
        {
            return;
        }

        switch (this.questType)
        {
            case BaseQuestButton.QuestType.CrashSupport:
                this.giver.sprite = this.unitRadio;
                this.yellowGlow.gameObject.SetActive(false);

                this.buttonOk.spriteState = this.spriteStateGreen;
                this.buttonOk.image.sprite = this.spriteStateGreen.highlightedSprite;
                Disabler.SetUIElementGrayscale(this.buttonOk.transform, false);

                this.textOk.text = LocalizationManager.Instance.Get("gui.menu.thankYou");
                this.textSupport.text = LocalizationManager.Instance.Get("gui.menu.support");

                // Before any press crashOKclicks is 0, so Support shows; after the first press the
                // OK section with the thank-you text is shown.
                this.sectionSelectorButtons.ActiveSectionIndex = (this.crashOKclicks != 0) ? SectionOk : SectionSupport;

                break;

            case BaseQuestButton.QuestType.CoinsVideo:
            case BaseQuestButton.QuestType.StaminaVideo:
                VideoQuest videoQuest = SpecialQuestManager.Instance.GetVideoQuest(this.questType);

                string description = null;
                if (this.questType == BaseQuestButton.QuestType.CoinsVideo)
                {
                    // Improved once at least one reward was claimed in a row. For example,
                    // RewardsClaimedInARow 0 gives the normal cinema art and video text, while 1
                    // or more gives the improved art and description.
                    bool isImproved = ((CoinsVideoQuest)videoQuest).RewardsClaimedInARow >= 1;

                    this.giver.sprite = isImproved ? this.unitCinemaImproved : this.unitCinema;
                    description = LocalizationManager.Instance.Get(isImproved ? "quest.VideoCoins.improvedDescription" : "quest.description.Video");
                }
                else
                {
                    bool isAlternative = this.isAlternativeStaminaOffer;

                    this.giver.sprite = isAlternative ? this.unitFuelAlternative : this.unitFuel;
                    description = LocalizationManager.Instance.Get(isAlternative ? "quest.VideoStamina.alternativeDescription" : "quest.description.Video");
                }
                this.textDescription.text = description;

                // While a reward awaits claim, OK becomes a yellow, glowing Claim button.
                // Otherwise the watch-video button shows, grayed when no video is available.
                bool isWaitingForClaim = videoQuest.IsWaitingForClaim;
                if (isWaitingForClaim)
                {
                    this.sectionSelectorButtons.ActiveSectionIndex = SectionOk;

                    this.textOk.text = LocalizationManager.Instance.Get("quest.claim");

                    this.yellowGlow.gameObject.SetActive(true);

                    SpriteState spriteState = this.spriteStateYellow;

                    this.buttonOk.spriteState = spriteState;
                    this.buttonOk.image.sprite = spriteState.highlightedSprite;
                    Disabler.SetUIElementGrayscale(this.buttonOk.transform, false);
                }
                else
                {
                    this.sectionSelectorButtons.ActiveSectionIndex = SectionWatchVideo;

                    this.ButtonWatchVideo.Init(WatchVideoButton.TextType.Watch);

                    bool isInactive = !videoQuest.IsVideoAvailable;
                    Disabler.SetUIElementGrayscale(this.ButtonWatchVideo.transform, isInactive, Materials.Instance.UIGrayscaleGreenish);
                }

                break;

            case BaseQuestButton.QuestType.Roulette:
                this.giver.sprite = unitSpins;

                (this.buttonOk as GreenButton).RequireGlow = false;
                this.buttonOk.spriteState = this.spriteStateGreen;
                this.buttonOk.image.sprite = this.spriteStateGreen.highlightedSprite;
                Disabler.SetUIElementGrayscale(this.buttonOk.transform, false);

                this.textOk.text = LocalizationManager.Instance.Get("quest.Roulette.go");

                this.sectionSelectorButtons.ActiveSectionIndex = SectionOk;
                break;
            case BaseQuestButton.QuestType.DailyQuest:
                this.giver.sprite = this.unitTexas;

                // A completed daily quest shows only the Claim section; otherwise a yellow
                // progress bar without its clock.
                if (DailyQuestManager.Instance.IsComplete)
                {
                    this.sectionSelectorButtons.ActiveSectionIndex = SectionClaim;
                }
                else
                {
                    this.progressBar.Progress = DailyQuestManager.Instance.Progress;
                    this.progressBar.Text = DailyQuestManager.Instance.ProgressText;
                    this.progressBar.Color = Colors.CommonEnum.Yellow;
                    this.progressBar.ImageClock.gameObject.SetActive(false);
                    this.sectionSelectorButtons.ActiveSectionIndex = SectionProgressBar;
                }

                break;
            default:
                throw new System.InvalidOperationException("QuestUnitMenu questType " + questType);
        }

        // Giver sprites differ per kind, so native size is reapplied after swapping them.
        this.giver.SetNativeSize();

        this.ResetRewardPanel();
    }

    private void OnVideoFinished()
    {
        this.Refresh();
    }

    /// <summary>
    /// The flag is ignored because Refresh reads IsVideoAvailable itself.
    /// </summary>
    private void OnVideoAvailabilityChanged(bool isAvailable)
    {
        this.Refresh();
    }
    
    private void OnButtonOkClicked()
    {
        switch (this.questType)
        {
            case BaseQuestButton.QuestType.CrashSupport:
                // The first press opens the help conversation and swaps to the thank-you OK
                // section; any later press sets IsOKClicked and closes.
                this.crashOKclicks++;

                if (this.crashOKclicks == 1)
                {
                    HelpShiftHandler.Instance.ShowConversationDialog("Crash");

                    this.sectionSelectorButtons.ActiveSectionIndex = SectionOk;
                }
                else
                {
                    this.IsOKClicked = true;
                    this.RaiseMenuClosed();
                }

                break;

            case BaseQuestButton.QuestType.CoinsVideo:
            case BaseQuestButton.QuestType.StaminaVideo:
                this.OnClaimVideoRewardButtonClicked(this.questType);

                break;

            case BaseQuestButton.QuestType.Roulette:
                IsOKClicked = true;
                // Closes this menu before presenting the roulette.
                this.RaiseMenuClosed();
                MenuManager.Instance.Present<RouletteMenu>(null);
            
                break;

            case BaseQuestButton.QuestType.DailyQuest:
                // For daily quests Refresh shows only the Claim or progress section, so this runs
                // from Claim after IsComplete; the claimed reward is animated and the menu closes.
                this.rewardPanel.AnimateFlyingReward(DailyQuestManager.Instance.ClaimReward(), null);
                this.RaiseMenuClosed();
                break;
        }
    }

    private void OnWatchVideoButtonClicked()
    {
        VideoQuest videoQuest = SpecialQuestManager.Instance.GetVideoQuest(this.questType);

        // Ignores presses while a reward awaits claim.
        if (videoQuest.IsWaitingForClaim)
        {
            return;
        }

        videoQuest.PlayVideo();
    }

    private void OnClaimVideoRewardButtonClicked(BaseQuestButton.QuestType questType)
    {
        VideoQuest videoQuest = SpecialQuestManager.Instance.GetVideoQuest(questType);
        if (!videoQuest.IsWaitingForClaim)
        {
            return;
        }

        // Refresh is blocked first so the claim's own quest events cannot redraw. OK is grayed and
        // the menu locked until the flying animation finishes.
        this.isRefreshBlocked = true;
        this.IsOKClicked = true;

        Disabler.SetUIElementGrayscale(this.buttonOk.transform, true, Materials.Instance.UIGrayscaleGreenish);

        QuestReward questReward = videoQuest.ClaimReward();
        this.Lock();

        this.rewardPanel.AnimateFlyingReward(questReward, () =>
        {
            this.Unlock();
            switch (questType)
            {
                case BaseQuestButton.QuestType.CoinsVideo:
                    // If another video is available, a fresh QuestUnitMenu for the same kind is
                    // presented and relaunch is flagged so Cleanup keeps the button forced active;
                    // otherwise the menu closes.
                    if (!videoQuest.CheckVideoAvailability())
                    {
                        this.RaiseMenuClosed();
                    }
                    else
                    {
                        isRelaunchingMenu = true;
                        MenuManager.Instance.Present<QuestUnitMenu>(m =>
                        {
                            m.InitVideo(questType);
                        }
                            , MenuManager.PresentMenuOptions.HideTopMenu);
                    }

                    break;

                case BaseQuestButton.QuestType.StaminaVideo:
                    if (!videoQuest.CheckVideoAvailability())
                    {
                        this.RaiseMenuClosed();
                    }
                    else
                    {
                        isRelaunchingMenu = true;
                        MenuManager.Instance.Present<QuestUnitMenu>(m =>
                            {
                                // true selects the alternative stamina offer for the relaunched
                                // menu.
                                m.InitVideo(questType, true);
                            }
                            , MenuManager.PresentMenuOptions.HideTopMenu);
                    }

                    break;
                default:
                    throw new System.InvalidOperationException(questType.ToString());
            }
        }, false);
    }

    /// <summary>
    /// Always closes. For coins video with no rewards claimed in a row it returns without rejecting
    /// the quest; with the improved offer, and for every other kind, it continues to
    /// OnCloseButtonClicked.
    /// </summary>
    private void OnFullscreenCloseButtonClicked()
    {
        this.RaiseMenuClosed();

        switch (this.questType)
        {
            case BaseQuestButton.QuestType.CoinsVideo:
                VideoQuest videoQuest = SpecialQuestManager.Instance.GetVideoQuest(this.questType);
                bool isImproved = ((CoinsVideoQuest)videoQuest).RewardsClaimedInARow >= 1;

                if (!isImproved)
                {
                    return;
                }

                break;
        }

        this.OnCloseButtonClicked();
    }

    /// <summary>
    /// Rejects video quests; other kinds need nothing on close.
    /// </summary>
    private void OnCloseButtonClicked()
    {
        switch (this.questType)
        {
            case BaseQuestButton.QuestType.CoinsVideo:
            case BaseQuestButton.QuestType.StaminaVideo:
                VideoQuest videoQuest = SpecialQuestManager.Instance.GetVideoQuest(this.questType);
                videoQuest.Reject();
                break;
        }
    }
}
