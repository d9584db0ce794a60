/*
 * Shows the victory screen after a battle. Init works out the star count from the human base's
 * health and may add a link hint. Show then fills the texts and builds the total reward from the
 * mission reward, an optional extra-car reward and the battle loot, and starts a timed reveal. The
 * coroutine fades in a backdrop and reveals the stars one by one with a shake. It then fades in
 * the reward panel and counts up its numbers, and when that ends it may show the video reward
 * panel before the OK button fades in. Init must run before Show, because the coroutine reads
 * starCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VictoryMenu : CommonMenu
{
	[SerializeField]
	private RectTransform content;

	[SerializeField]
	private RawImage fade;

	[SerializeField]
	private List<GameObject> stars;

	[SerializeField]
	private TextV2 textSafe;

	[SerializeField]
	private TextV2 textVictory;

	[SerializeField]
	private TextV2 textLevelName;

	[SerializeField]
	private CanvasGroup panelReward;

	[SerializeField]
	private Button buttonOk;

	[SerializeField]
	private TextV2 textButtonOk;

	[SerializeField]
	private PrefabInstance rewardPanelInstance;

	[SerializeField]
	private PrefabInstance missionComplexityText;

	[SerializeField]
	private TextV2 textAward;

	[SerializeField]
	private VictoryVideoRewardPanel victoryVideoRewardPanel;

	[SerializeField]
	private VictoryMenuDebugRewards debugRewardsPrefab;

    // Start LinkHint
    [SerializeField]
    private RectTransform linkHintHolder;

    [SerializeField]
    private LinkHint linkMenuPrefab;
    // End LinkHint

	private int starCount;

	private RewardPanel rewardPanel;

	/// <summary>
	/// Item part of the combined reward, kept for the info menu that the reward panel's toggle
	/// opens.
	/// </summary>
	private Dictionary<CollectableItem, int> items;

	/// <summary>
	/// Stays null until the first Show, and nothing in this class clears it, so a second Show on
	/// the same instance throws.
	/// </summary>
	private QuestReward currentReward;

	/// <summary>
	/// Reference position passed to every shake, captured in Awake before any shake can move
	/// content.
	/// </summary>
	private Vector3 menuInitialPosition;

	private ShakeAnimation shakeAnimation;

    #region Unity
    
    protected override void Awake()
    {
        base.Awake();

        this.buttonOk.onClick.AddListener(this.OnButtonOkClicked);

        this.menuInitialPosition = this.content.localPosition;

        // The debug reward overlay is created only in non-production builds with the local save
        // option on, as a child of this menu.
        if(!Game.IsProduction && Settings.Instance.LocalSave.VictoryMenuDebugRewards)
        {
            Instantiate(this.debugRewardsPrefab, this.transform, false);
        }
    }
    
    #endregion

    #region Public
    
    public void Init()
    {
        // Stars come from the human base health and the current mission through MissionsStorage.
        // CoAnimations reveals exactly this many entries of the stars list, so the count must not
        // exceed that list.
        this.starCount = MissionsStorage.Instance.GetStarCountForBusHP(GameController.Instance.HumanBase.HealthPoints, GameController.Settings.Mission);

        // Start LinkHint
        LinkHint.HintTypeData hintData = TipsManager.Instance.GetNextLinkHint(LinkHint.HintCategory.victory);
        // A hint is created only when TipsManager returns one for the victory category.
        if (hintData != null)
        {
            LinkHint linkHint = Instantiate(this.linkMenuPrefab, this.linkHintHolder, false);
            linkHint.Init(hintData.HintDataType);
        }
        // End LinkHint

    }
    
    public override void Show()
    {
        Debug.Log("VictoryMenu.Show::::::::::");

        YAdsController.ShowInsert(4, "胜利失败插屏 100%弹出");
        YAdsController.ShowFullVideo(1, "胜利失败全屏 100%弹出");



        // Set before base.Show. CoAnimations also uses it as the backdrop fade duration.
        this.ShowTime = 0.6f;

        base.Show();

        GameController.Instance.UnitRegister.UnregisterUnit(GameController.Instance.LeftTeam.Base);

        this.textVictory.text = LocalizationManager.Instance.Get("gui.menu.victory");
        this.textAward.text = LocalizationManager.Instance.Get("quest.reward");

        MissionInfo missionInfo = GameController.Settings.Mission;
        MissionsStorage.MissionData missionData = MissionsStorage.Instance.GetMissionData(missionInfo.Id, true);
        // First-win status comes from the stored win count being exactly 1. For example, 3 stored
        // wins selects the regular reward.
        bool isFirstMissionWin = missionData.Wins == 1;

        QuestReward missionReward = missionInfo.GetReward(isFirstMissionWin);

        this.textLevelName.text = LocalizationManager.Instance.Get("mission.id" + missionInfo.Id);

        // Missions with guaranteed bus damage get a fixed text instead of the remaining health
        // percentage.
        if (MissionsStorage.Instance.IsMissionWithGuaranteedBusDamage(missionInfo))
        {
            this.textSafe.text = LocalizationManager.Instance.Get("gui.menu.victory.boss");
        }
        else
        {
            // The int cast truncates, so 57.9 percent shows as 57.
            int healthPoints = (int) GameController.Instance.LeftTeam.Base.HealthPoints.CurrentInPercent;
            this.textSafe.text = string.Format(LocalizationManager.Instance.Get("gui.menu.victory.save"), healthPoints);
        }

        this.missionComplexityText.GetInstance<MissionComplexityText>().InitForMission(missionInfo, MissionComplexityText.Format.BattleMenus);

        // Guards against building the reward twice on one instance.
        if (this.currentReward != null)
        {
            throw new Exception();
        }

        this.currentReward = missionReward;

        // adding extra car reward if needed
        if (GameController.Instance.ExtraCarsManager.NeedExtraCarReward)
        {
            // The storage flag is set together with adding the parsed extra-car reward to the
            // total.
            MissionsStorage.Instance.NeedGiveExtraCarReward = true;
            QuestReward extraCarReward = QuestReward.Parse(missionInfo.ExtraCarInfo.ExtraReward);
            this.currentReward = this.currentReward + extraCarReward;
        }

        // Battle loot is always added, and its item indices are saved into this mission's data to
        // be handed out after the mission.
        MissionsStorage.ActualMissionReward actualMissionReward = GameController.Instance.BattleLoot.ActualMissionItemsReward;
        this.currentReward = this.currentReward + actualMissionReward.Reward;
        actualMissionReward.SaveItemIndicesToGiveAfterMission(missionData);
        
        if (this.rewardPanel == null)
        {
            this.rewardPanel = this.rewardPanelInstance.GetInstance<RewardPanel>();
        }
        this.rewardPanel.Set(this.currentReward, true);
        // Subscribed once per Show. The check above keeps Show to a single run per instance, so
        // the handler is not added twice.
        this.rewardPanel.ToggleInfoClicked += this.OnToggleBoxesInfoClicked;
        
        this.items = this.currentReward.Items;
        // The video panel gets the main reward panel as the target its bonus rewards fly into.
        this.victoryVideoRewardPanel.Init(this.rewardPanel);

        this.textButtonOk.text = LocalizationManager.Instance.Get("gui.btn.ok");

        // Stars, reward panel, video panel and OK button start hidden so the coroutine can reveal
        // them in order.
        this.HideElements();
        
        StartCoroutine(CoAnimations());
    }

    public override void Hide()
    {
        // No hide animation: the object is deactivated and the finished event is raised at once.
        base.Hide();
        
        this.gameObject.SetActive(false);
        this.RaiseHideFinished();
    }

    #endregion

    #region Private

    private void HideElements()
    {
        foreach (var star in this.stars)
        {
            star.SetActive(false);
        }

        this.panelReward.alpha = 0.0f;
        this.victoryVideoRewardPanel.gameObject.SetActive(false);
        this.buttonOk.gameObject.SetActive(false);
    }

    /// <summary>
    /// Timeline: the backdrop fades to 0.6 alpha over ShowTime, then comes a 0.8 s wait, then each
    /// star takes 0.1 s before and 0.2 s after appearing, then 0.4 s more. With three stars, the
    /// reward panel starts fading at 0.8 + 0.9 + 0.4 = 2.1 s.
    /// </summary>
    private IEnumerator CoAnimations()
    {
        this.fade.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        this.fade.DOFade(0.6f, this.ShowTime);

        yield return new WaitForSeconds(0.8f);
    
        for (int i = 0; i < this.starCount; i++)
        {
            yield return new WaitForSeconds(0.1f);
            
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.Star());
            this.stars[i].SetActive(true);
            
            this.OnStarLanded();
            
            yield return new WaitForSeconds(0.2f);
        }
        
        yield return new WaitForSeconds(0.4f);
    
        this.panelReward.DOFade(1.0f, 0.2f);
        // The completion callback carries the sequence on to the video panel and the OK button.
        this.rewardPanel.AnimateNumbers(this.OnRewardPanelAnimationCompleted);
    }

    private void OnStarLanded()
    {
        // Created on the first star and reused for later ones.
        if (this.shakeAnimation == null)
        {
            this.shakeAnimation = new ShakeAnimation();
        }
        
        this.shakeAnimation.Shake(this.content, this.menuInitialPosition);
        GameController.Instance.CameraController.ShakeOnBulletShot();
    }

    private void OnRewardPanelAnimationCompleted()
    {
        StartCoroutine(this.CoOnRewardPanelAnimationCompleted());
    }
    
    private IEnumerator CoOnRewardPanelAnimationCompleted()
    {
        // After 0.5 s the video panel appears only if its quest reports a video available, which
        // adds another 0.5 s. The OK button needs a CanvasGroup, since it fades in from zero
        // alpha.
        yield return new WaitForSeconds(0.5f);
        
        if (this.victoryVideoRewardPanel.CanShow)
        {
            this.victoryVideoRewardPanel.Show();

            yield return new WaitForSeconds(0.5f);
        }

        this.buttonOk.gameObject.SetActive(true);
        CanvasGroup buttonOkCanvasGroup = this.buttonOk.GetComponent<CanvasGroup>();
        buttonOkCanvasGroup.alpha = 0.0f;
        buttonOkCanvasGroup.DOFade(1.0f, 0.2f);
    }

    private void OnButtonOkClicked()
    {
        // Locks the menu before leaving the battle.
        this.Lock();

        GameController.Instance.ExitFromBattle(false, true);
    }
    
    #endregion
    
    #region Box info
    
    private void OnToggleBoxesInfoClicked(Toggle toggle)
    {
        if (this.rewardPanel == null)
        {
            throw new Exception("ToggleBoxesClicked, but reward panel = null at VictoryMenu");
        }
        
        // Only switching the toggle on opens the menu. Switching it off, including the reset in
        // OnBoxesInfoMenuClosed, returns here if it raises this event.
        if (!toggle.isOn)
        {
            return;
        }
        
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            RectTransform toggleRectTransform = (RectTransform) toggle.transform;
            Vector3 toggleInMenuPosition = m.transform.InverseTransformPoint(toggle.transform.position);
            // The arrow goes half the toggle's sizeDelta width to the right of the toggle's
            // position, converted into the menu's local space. For example, width 80 shifts it 40
            // units.
            Vector3 arrowPosition = toggleInMenuPosition + new Vector3(toggleRectTransform.sizeDelta.x / 2.0f, 0.0f, 0.0f);
            
            PutItemMenuOptions options = new PutItemMenuOptions();
            options.SetItems(this.items, m.ItemsHolder);
            options.ArrowPosition = arrowPosition;
            m.Init(options);
            
            m.MenuClosed += this.OnBoxesInfoMenuClosed;
        });
    }
    
    private void OnBoxesInfoMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        PutItemMenu putItemMenu = (PutItemMenu) menu;
        // Unsubscribes, then switches the toggle off so the next click turns it on and opens the
        // menu again.
        putItemMenu.MenuClosed -= this.OnBoxesInfoMenuClosed;
        
        this.rewardPanel.ToggleInfo.isOn = false;
    }
    
    #endregion
}
