/*
 * Shows the defeat screen after a battle. Init records a campaign loss, picks the stamina cost for
 * a retry, adds an optional link hint and sets up the retry buttons; Show then hides every element
 * and reveals them in timed steps. Awake must run before Init, because it creates the
 * RetryButtonsController that Init and the enable hooks use. Init must also precede Show, which
 * reads isCampaign. Hide deactivates the object, which unsubscribes the retry buttons through
 * OnDisable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DefeatMenu : CommonMenu
{
    [SerializeField] private TextV2 textLevelName;
    [SerializeField] private Image imageDefeat;
    [SerializeField] private HorizontalLayoutGroup buttonsGroup;
    [SerializeField] private Button buttonMap;
    [SerializeField] private TextV2 textButtonMap;
    [SerializeField] private PrefabInstance missionComplexityText;
    [SerializeField] private RectTransform linkHintHolder;
    [SerializeField] private LinkHint linkMenuPrefab;
    [SerializeField] private PrefabInstance retryStaminaButtonHolder;
    [SerializeField] private PrefabInstance retryVideoButtonHolder;

    private bool isCampaign;
    private MissionComplexityText complexityTextInstance;
    private RetryStaminaButton retryStaminaButton;
    private RetryVideoButton retryVideoButton;
    private RetryButtonsController retryButtonsController;

    protected override void Awake()
    {
        base.Awake();

        complexityTextInstance = missionComplexityText.GetInstance<MissionComplexityText>();
        buttonMap.onClick.AddListener(OnButtonMapClicked);

        retryStaminaButton = retryStaminaButtonHolder.GetInstance<RetryStaminaButton>();
        retryVideoButton = retryVideoButtonHolder.GetInstance<RetryVideoButton>();
        retryButtonsController = new RetryButtonsController(retryStaminaButton, retryVideoButton, this);
    }

    private void OnEnable()
    {
        retryButtonsController.Subscribe();
    }

    private void OnDisable()
    {
        retryButtonsController.Unsubscribe();
    }

    public void Init(bool isCampaign)
    {
        this.isCampaign = isCampaign;

        var missionInfo = GameController.Settings.Mission;
        // Side battles (IsAdditional) use StaminaSpendSideBattle; all other battles use
        // StaminaSpendBattle.
        var renewCount = missionInfo.IsAdditional
            ? WebConfigParams.Instance.StaminaSpendSideBattle
            : WebConfigParams.Instance.StaminaSpendBattle;

        if (isCampaign)
        {
            // Stores the loss together with the left team's base health percent, cast to int.
            MissionsStorage.Instance.AddMissionLoss(missionInfo.Id, (int)GameController.Instance.LeftTeam.Base.HealthPoints.CurrentInPercent);
        }
        
        var linkHintData = TipsManager.Instance.GetNextLinkHint(LinkHint.HintCategory.defeat);
        if (linkHintData != null)
        {
            // Instantiated under the holder only when TipsManager returns a hint; the holder stays
            // hidden until the last reveal step.
            var linkHint = Instantiate(linkMenuPrefab, linkHintHolder, false);
            linkHint.Init(linkHintData.HintDataType);
        }

        retryButtonsController.Init(renewCount, isCampaign);
    }

    public override void Show()
    {
        base.Show();

        if (isCampaign)
        {
            MenuManager.Instance.ShowBar(MenuManager.Bar.FuelBar);
            var missionInfo = GameController.Settings.Mission;
            int missionId = missionInfo.Id;
            textLevelName.text = LocalizationManager.Instance.Get("mission.id" + missionId);
            complexityTextInstance.InitForMission(missionInfo, MissionComplexityText.Format.BattleMenus);
        }
        else
        {
            textLevelName.text = string.Empty;
            complexityTextInstance.SetActive(false);
        }

        textButtonMap.text = LocalizationManager.Instance.Get("gui.btn.map");
        // Hides everything first so CoAnimations can reveal it, including the level name just
        // filled in.
        HideElements();
        StartCoroutine(CoAnimations());
    }
    
    public override void Hide()
    {
        base.Hide();
        MenuManager.Instance.DisableBar(MenuManager.Bar.FuelBar);
        gameObject.SetActive(false);
        // Raised after the object is inactive, so listeners see the menu already gone.
        RaiseHideFinished();
    }

    private void HideElements()
    {
        textLevelName.gameObject.SetActive(false);
        complexityTextInstance.SetActive(false);
        imageDefeat.gameObject.SetActive(false);
        buttonsGroup.gameObject.SetActive(false);
        linkHintHolder.gameObject.SetActive(false);
    }

    private IEnumerator CoAnimations()
    {
        // Steps are 0.5 s apart. In a campaign the name and complexity appear at 0.5 s, the defeat
        // image and lose sound at 1.0 s, the buttons at 1.5 s and the hint at 2.0 s. Outside a
        // campaign each step from the image onward comes 0.5 s earlier.
        yield return new WaitForSeconds(0.5f);

        if (isCampaign)
        {
            textLevelName.gameObject.SetActive(true);
            complexityTextInstance.SetActive(true);
            yield return new WaitForSeconds(0.5f);
        }

        imageDefeat.gameObject.SetActive(true);
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayBattleLose());
        yield return new WaitForSeconds(0.5f);

        buttonsGroup.gameObject.SetActive(true);
        // The retry buttons are refreshed only once their group is visible.
        retryButtonsController.UpdateButtons();
        yield return new WaitForSeconds(0.5f);

        linkHintHolder.gameObject.SetActive(true);
    }

    private void OnButtonMapClicked()
    {
        GameController.Instance.ExitFromBattle(false, true);
    }
}
