/*
 * Offers an optional video for bonus rewards on the victory screen, driven by the
 * VictoryVideoQuest from SpecialQuestManager. Init reads up to two bonus rewards and shows a group
 * for each, with the top sticker shown only when both exist. While enabled, the panel follows the
 * quest: availability changes toggle the content, and a click marks the video as watching and
 * plays it. When the video finishes, the panel either flies the rewards into the mission reward
 * panel and hides, or restores the view. Once rewards fly, isRewardActivated freezes the content
 * against further availability updates.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VictoryVideoRewardPanel : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup content;

    [SerializeField]
    private PrefabInstance buttonWatchVideoInstance;
    
    [SerializeField]
    private RectTransform topStickerPartPlace;
    
    [SerializeField]
    private Image imageTopStickerPart;
    
    [SerializeField]
    private VerticalLayoutGroup groupFirstThreeStars;
    
    [SerializeField]
    private VerticalLayoutGroup groupFirstVictory;

    [SerializeField]
    private PrefabInstance rewardPanelInstanceFirstThreeStars;

    [SerializeField]
    private PrefabInstance rewardPanelInstanceFirstVictory;
    
    [SerializeField]
    private TextV2 textBonus;
    
    [SerializeField]
    private TextV2 textFirstThreeStars;
    
    [SerializeField]
    private TextV2 textFirstVictory;
    
    /// <summary>
    /// Set when the bonus is paid out. After that, RefreshContent ignores every availability
    /// change.
    /// </summary>
    private bool isRewardActivated;
    
    /// <summary>
    /// While true, the content stays visible but the button is greyed and not interactable,
    /// whatever the availability.
    /// </summary>
    private bool isWatchingVideo;
    
    private RewardPanel rewardPanelFirstThreeStars;
    
    private RewardPanel rewardPanelFirstVictory;
    
    private RewardPanel missionRewardPanel;
    
    private QuestReward firstThreeStarsReward;
    
    private QuestReward firstVictoryReward;

    private WatchVideoButton buttonWatchVideo;

    private VictoryVideoQuest VideoQuest
    {
        get
        {
            return SpecialQuestManager.Instance.VictoryVideo;
        }
    }

    public bool CanShow
    {
        get
        {
            return this.VideoQuest.IsVideoAvailable;
        }
    }

    public int RewardsNumber
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Resolved from the prefab instance on first use and cached.
    /// </summary>
    private RewardPanel RewardPanelFirstThreeStars
    {
        get
        {
            return this.rewardPanelFirstThreeStars ?? (this.rewardPanelFirstThreeStars = this.rewardPanelInstanceFirstThreeStars.GetInstance<RewardPanel>());
        }
    }

    private RewardPanel RewardPanelFirstVictory
    {
        get
        {
            return this.rewardPanelFirstVictory ?? (this.rewardPanelFirstVictory = this.rewardPanelInstanceFirstVictory.GetInstance<RewardPanel>());
        }
    }

    private WatchVideoButton ButtonWatchVideo
    {
        get
        {
            return this.buttonWatchVideo ?? (this.buttonWatchVideo = this.buttonWatchVideoInstance.GetInstance<WatchVideoButton>());
        }
    }

    #region Unity
    
    private void Awake()
    {
        this.textBonus.text = LocalizationManager.Instance.Get("menu.victory.bonus");
        this.textFirstThreeStars.text = LocalizationManager.Instance.Get("menu.victory.firstThreeStars");
        this.textFirstVictory.text = LocalizationManager.Instance.Get("menu.victory.firstVictory");
        
        // Runs once in Awake, so the click handler is attached a single time.
        this.ButtonWatchVideo.Clicked += this.OnButtonVideoClicked;
        this.ButtonWatchVideo.Init(WatchVideoButton.TextType.Get);
    }
    
    private void OnEnable()
    {
        VictoryVideoQuest videoQuest = this.VideoQuest;
        videoQuest.VideoAvailabilityChanged += this.OnVideoAvailabilityChanged;
        videoQuest.VideoFinished += this.OnVideoFinished;
        
        // Syncs the view with the current availability on every enable, as well as on later
        // events.
        this.OnVideoAvailabilityChanged(videoQuest.IsVideoAvailable);
    }
    
    private void OnDisable()
    {
        // Detaches both handlers so a disabled panel reacts to neither quest event.
        VictoryVideoQuest videoQuest = this.VideoQuest;
        videoQuest.VideoAvailabilityChanged -= this.OnVideoAvailabilityChanged;
        videoQuest.VideoFinished -= this.OnVideoFinished;
    }
    
    #endregion

    #region Public
    
    public void Init(RewardPanel missionRewardPanel)
    {
        this.missionRewardPanel = missionRewardPanel;
        
        VictoryVideoQuest videoQuest = this.VideoQuest;
        // Each reward is null when no video can be watched for it, which skips its panel and hides
        // its group.
        this.firstThreeStarsReward = videoQuest.FirstThreeStarsRewardIfCanWatch;
        this.firstVictoryReward = videoQuest.FirstVictoryRewardIfCanWatch;
        this.isRewardActivated = false;
        
        if (this.firstThreeStarsReward != null)
        {
            ++this.RewardsNumber;
            this.RewardPanelFirstThreeStars.Set(this.firstThreeStarsReward, false, true);
        }
        
        if (this.firstVictoryReward != null)
        {
            ++this.RewardsNumber;
            this.RewardPanelFirstVictory.Set(this.firstVictoryReward, false, true);
        }
        
        // The top sticker parts appear only when both rewards exist. For example, one reward gives
        // RewardsNumber 1 and hides them.
        bool isTopPartVisible = this.RewardsNumber == 2;
        this.topStickerPartPlace.gameObject.SetActive(isTopPartVisible);
        this.imageTopStickerPart.gameObject.SetActive(isTopPartVisible);
        this.groupFirstThreeStars.gameObject.SetActive(this.firstThreeStarsReward != null);
        this.groupFirstVictory.gameObject.SetActive(this.firstVictoryReward != null);
        this.content.alpha = 1.0f;
    }

    #endregion

    #region Private
    
    private void OnVideoAvailabilityChanged(bool isAvailable)
    {
        this.RefreshContent(isAvailable);
    }
    
    private void RefreshContent(bool isVideoAvailable)
    {
        if (this.isRewardActivated)
        {
            return;
        }
        
        if (this.isWatchingVideo)
        {
            this.content.gameObject.SetActive(true);
            // Greyed with the greenish grayscale material while the video plays.
            Disabler.SetUIElementInteractableOrGrayscale(this.ButtonWatchVideo.GetComponent<Selectable>(), false, Materials.Instance.UIGrayscaleGreenish);
        }
        else
        {
            this.content.gameObject.SetActive(isVideoAvailable);
            Disabler.SetUIElementInteractableOrGrayscale(this.ButtonWatchVideo.GetComponent<Selectable>(), true);
        }
    }
    
    private void OnButtonVideoClicked()
    {
        // Set before refreshing so the button is greyed while the video plays.
        this.isWatchingVideo = true;
        VictoryVideoQuest videoQuest = this.VideoQuest;
        this.RefreshContent(videoQuest.IsVideoAvailable);
        videoQuest.PlayVideo();
    }
    
    private void OnVideoFinished()
    {
        VictoryVideoQuest videoQuest = this.VideoQuest;
        this.isWatchingVideo = false;
        
        // A claimable reward leads to the payout, and otherwise the panel is refreshed from the
        // current availability.
        if (videoQuest.IsWaitingForClaim)
        {
            this.isRewardActivated = true;
            this.FlyRewards();
        }
        else
        {
            this.RefreshContent(videoQuest.IsVideoAvailable);
        }
    }
    
    private void FlyRewards()
    {
        // The counter starts at 1 for the final direct call below, so Hide runs only after every
        // started flight and this method have finished. With both rewards, counter reaches 3 and
        // the third decrement hides the panel. With no rewards, the direct call hides it at once.
        int counter = 1;
        System.Action onRewardFinishedEffect = () =>
        {
            if (--counter == 0)
            {
                this.Hide();
            }
        };
        
        if (this.firstThreeStarsReward != null)
        {
            ++counter;
            this.RewardPanelFirstThreeStars.AnimateFlyingRewardToRewardPanel(this.firstThreeStarsReward, this.missionRewardPanel, onRewardFinishedEffect);
        }
        
        if (this.firstVictoryReward != null)
        {
            ++counter;
            this.RewardPanelFirstVictory.AnimateFlyingRewardToRewardPanel(this.firstVictoryReward, this.missionRewardPanel, onRewardFinishedEffect);
        }
        
        onRewardFinishedEffect();
    }
    
    /// <summary>
    /// VictoryMenu calls this. It activates the object and fades the content in over 0.1 s.
    /// </summary>
    public void Show()
    {
        this.gameObject.SetActive(true);
        this.content.alpha = 0.0f;
        this.content.DOFade(1.0f, 0.1f);
    }
    
    /// <summary>
    /// Fades the content out over 0.1 s and then deactivates the content object, leaving this
    /// component's object active.
    /// </summary>
    private void Hide()
    {
        this.content.alpha = 1.0f;
        this.content.DOFade(0.0f, 0.1f).OnComplete(() =>
        {
            this.content.gameObject.SetActive(false);
        });
    }
    
    #endregion
}
