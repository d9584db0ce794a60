/*
 * Builds and drives an in-game developer panel. It binds serialized buttons and toggles, plus
 * extra ones spawned from prefabs at runtime, to cheat actions and to debug flags stored in
 * Settings.Instance.LocalSave. Awake loads each saved flag into its toggle before attaching the
 * listener, wires the buttons, creates the extra controls and restores the last selected tab.
 * OnEnable then subscribes to the managers' change events and refreshes the labels, and OnDisable
 * removes those same subscriptions. Most handlers either write one setting, call a singleton
 * manager, or change game state and rely on the manager events to rebuild the counters text
 * through UpdateCheatsInfo.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Plugins;
using System.Collections.Generic;
using System.Text;
using Leaderboards;
using MistBattleResult;
using SaveGame;

public class DebugMenu : WindowMenu
{
    /// <summary>
    /// Background tint of the selected tab; TabSelected paints each tab with this colour or with
    /// TabInactive.
    /// </summary>
    private static readonly Color TabActive = new Color32(248, 216, 152, 255);
    private static readonly Color TabInactive = new Color32(165, 126, 138, 255);
    
    /// <summary>
    /// Filled in the inspector. Each entry pairs a tab button and its background with the section
    /// index that TabSelected hands to sections.
    /// </summary>
    [SerializeField] private List<TabIndex> tabs;

    [SerializeField] private SectionSelector sections;
    //main function
    
    [SerializeField] private Toggle simulationToggle;
    /// <summary>
    /// Each of these toggles mirrors one LocalSave flag. Awake sets its starting state, and its
    /// handler writes the new value straight back.
    /// </summary>
    [SerializeField] private Toggle disableSavingToggle;
    [SerializeField] private Toggle disableAnalyticsToggle;
    [SerializeField] private Toggle failIAPValidationToggle;
    [SerializeField] private Toggle ignoreRequiredUpdateToggle;
    [SerializeField] private Toggle prodConfigToggle;
    [SerializeField] private Toggle syncToggle;//on - progress is synced with amazon, off - separate progress for fb friends, gc friends and local

    //info
    [SerializeField] private TextV2 textIdentityId;
    /// <summary>
    /// Moved up by the bottom safe-area inset in Awake.
    /// </summary>
    [SerializeField] private RectTransform groupVersion;
    [SerializeField] private TextV2 textBuildVersion;
    [SerializeField] private TextV2 textBuildDate;

    //cheats
    [SerializeField] private Button clearProgress;
    [SerializeField] private Button openProgress;
    [SerializeField] private Button openZombies;
    [SerializeField] private Button addItemsButton;
    [SerializeField] private Button buttonAddItem;
    [SerializeField] private Button buttonRemoveItem;
    [SerializeField] private Button addCarPartsButton;
    [SerializeField] private Button buttonAddCarPart;    
    [SerializeField] private Button getExpButton;
    [SerializeField] private Button getStaminaButton;
    [SerializeField] private Button buttonFreePurchases;
    [SerializeField] private VerticalLayoutGroup groupSDK;
    [SerializeField] private Button buttonGameCenterLogin;
    [SerializeField] private TextV2 textFbUserName;
    [SerializeField] private Button buttonException; // Simulated exception can be caught by any platform
    [SerializeField] private Button buttonCrash;
    [SerializeField] private Button buttonAddStamina;
    [SerializeField] private Button buttonRemoveStamina;
    [SerializeField] private Button buttonAddBuff;
    [SerializeField] private Button buttonRemoveBuff;
    [SerializeField] private Button buttonMissionPasser;
    [SerializeField] private Button buttonTimeFromDevice;
    [SerializeField] private Button buttonUploadLogs;
    [SerializeField] private Button buttonClearNotifs;
    [SerializeField] private Button buttonPrintNotifs;
    [SerializeField] private Button buttonScheduleNotifs;
    [SerializeField] private Material materialGrayscale;
    
    /// <summary>
    /// Created from buttonWithTextPrefab in Awake instead of being serialized. UpdateButtons writes
    /// its label, so it must exist before the first UpdateButtons call in OnEnable; Unity runs
    /// Awake before OnEnable, which guarantees this.
    /// </summary>
    private Button buttonMillionHP;
    private Button buttonShowTwoAlerts;

    [SerializeField] private TextV2 cheatsInfoText;
    
    [SerializeField] private Toggle debugVideoToggle;
    [SerializeField] private Toggle canvasDebugToggle;
    
    [SerializeField] private Button buttonAddStars;
    [SerializeField] private Button buttonRemoveStar;
    [SerializeField] private Button buttonAddStar;
    [SerializeField] private Button buttonOpenSet;
    [SerializeField] private Toggle debugEffectsToggle;
    [SerializeField] private Toggle immortalBasesToggle;
    
    [SerializeField] private Button buttonAddRank;
    [SerializeField] private Button buttonAddXp;
  
    [SerializeField] private InputField startMissionInput;
    [SerializeField] private Button startMissionButton;

    [SerializeField] private GreenButton buttonWithTextPrefab;
    [SerializeField] private Toggle prefabToggle;
    
    /// <summary>
    /// Runtime-created tool buttons. They are kept as fields so their listeners can be attached
    /// right after creation in Awake.
    /// </summary>
    private Button buttonShowPVPAvailableMenu;
    private Button buttonShowAchievements;
    private Button buttonResetAchievements;
    private Button buttonLoadAchievements;
    private Button buttonPostAllAchievements;

    [SerializeField] private Button killTutorials;
    [SerializeField] private Button buttonAddPaint;
    [SerializeField] private Button discountsDebugButton;
    [SerializeField] private DebugMenuDiscounts discountsDebugMenuPrefab;

    [SerializeField] private Button localTimeDebugButton;
    [SerializeField] private DebugMenuLocalTime debugMenuLocalTimePrefab;
    [SerializeField] private Button generateSellerRewards;

    [SerializeField] private DebugMenuRewards debugMenuRewardsPrefab;
    [SerializeField] private Button debugRewardsButton;

    [SerializeField] private DebugMenuUpgradeUnits debugMenuUpgradeUnitsPrefab;
    [SerializeField] private Button debugUpgradeUnitsButton;

    [SerializeField] private Toggle debugVictoryRewards;
    [SerializeField] private Toggle enableRedBarell;

    [SerializeField] private Button clearProgressSyncOff;
    [SerializeField] private InputField timeScaleInput;
    [SerializeField] private Button setTimeScaleButton;

    [SerializeField] private Button pvpMenuButton;
    [SerializeField] private Button clearPVPProgressButton;

    [SerializeField] private VerticalLayoutGroup groupCheatsOther;
    [SerializeField] private VerticalLayoutGroup groupTools1;
    [SerializeField] private VerticalLayoutGroup groupTools2;
    [SerializeField] private VerticalLayoutGroup groupTools3;
    [SerializeField] private VerticalLayoutGroup groupFeaturesLeft;
    [SerializeField] private VerticalLayoutGroup groupFeaturesRight;
    
    /// <summary>
    /// Spawned under groupFeaturesLeft in Awake. Its starting state comes from
    /// LocalSave.IsPremEnabled.
    /// </summary>
    private Toggle togglePremEnabled;
    private Button buttonDownloadL10n;

    private void OnPVPMenuButtonClicked()
    {
        // Shows the PVP menu with all other menus hidden, and runs its Init through the present
        // callback.
        MenuManager.Instance.Present<PVPMenu>(m => m.Init(), MenuManager.PresentMenuOptions.HideAllMenus);
    }

    private void OnClearPVPProgressButtonClicked()
    {
    }

    /// <summary>
    /// For every persisted toggle, isOn is assigned before AddListener. Restoring the saved value
    /// therefore does not fire the handler. Without that order the handler would write the same
    /// value back, and for the saving toggle it would also trigger a save.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        simulationToggle.isOn = Settings.Instance.LocalSave.DebugSimulation;
        simulationToggle.onValueChanged.AddListener(OnSimulationToggleChanged);

        disableSavingToggle.isOn = Settings.Instance.LocalSave.IsSavingDisabled;
        disableSavingToggle.onValueChanged.AddListener(OnDisableSavingToggleChanged);

        disableAnalyticsToggle.isOn = Settings.Instance.LocalSave.IsAnalyticsDisabled;
        disableAnalyticsToggle.onValueChanged.AddListener(OnDisableAnalyticsToggleChanged);

        // The toggle only shows whether the counter is positive. Its handler sets the counter to 2
        // or 0, so a partly used counter still shows as on.
        failIAPValidationToggle.isOn = Settings.Instance.LocalSave.FailIAPValidationCounter > 0;
        failIAPValidationToggle.onValueChanged.AddListener(OnFailIAPValidationToggleChanged);

        ignoreRequiredUpdateToggle.isOn = Settings.Instance.LocalSave.IgnoreRequiredUpdate;
        ignoreRequiredUpdateToggle.onValueChanged.AddListener(OnIgnoreRequiredUpdateToggleChanged);
        
        // Created here but given its value and listener further down, after the other feature
        // toggles, and still in the isOn-then-listener order.
        togglePremEnabled = AddToggleWithText(groupFeaturesLeft.transform,"Prem");
        
        var toggleShowHp = AddToggleWithText(groupFeaturesLeft.transform,"Show HP");
        toggleShowHp.isOn = Settings.Instance.LocalSave.DebugShowHP;
        toggleShowHp.onValueChanged.AddListener(OnShowHpChanged);
        
        var toggleTestRareRandom = AddToggleWithText(groupFeaturesLeft.transform,"Test rare random");
        toggleTestRareRandom.isOn = Settings.Instance.LocalSave.DebugTestRareRandom;
        toggleTestRareRandom.onValueChanged.AddListener(OnTestRareRandomChanged);
     
        
        togglePremEnabled.isOn = Settings.Instance.LocalSave.IsPremEnabled;
        togglePremEnabled.onValueChanged.AddListener(OnPremEnabledToggleChanged);

        prodConfigToggle.isOn = Settings.Instance.LocalSave.UseProductionConfig;
        prodConfigToggle.onValueChanged.AddListener(OnProdConfigToggleChanged);

        syncToggle.isOn = Settings.Instance.LocalSave.IsSyncOn;
        syncToggle.onValueChanged.AddListener(OnSyncToggleChanged);

        clearProgress.onClick.AddListener(ClearProgressDelegate);
        openProgress.onClick.AddListener(OpenProgressDelegate);
        this.FullscreenCloseButtonClicked.AddListener(this.RaiseMenuClosed);
        getExpButton.onClick.AddListener(GetExpClicked);
        getStaminaButton.onClick.AddListener(GetStaminaClicked);

        addItemsButton.onClick.AddListener(AddItemsClick);
        // RepeatButton is added at runtime and reports a repeat count to its handler. Each of
        // these handlers turns that count into an amount through
        // RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20).
        buttonAddItem.gameObject.AddComponent<RepeatButton>().Clicked += OnAddItemClicked;
        buttonRemoveItem.gameObject.AddComponent<RepeatButton>().Clicked += OnRemoveItemClicked;
        addCarPartsButton.onClick.AddListener(OnCarPartsButtonClicked);
        buttonAddCarPart.onClick.AddListener(OnCarPartButtonClicked);
        buttonFreePurchases.onClick.AddListener(OnFreePurchasesButtonClicked);
        buttonGameCenterLogin.onClick.AddListener(OnGameCenterLoginButtonClicked);
        buttonException.onClick.AddListener(OnExceptionButtonClicked);
        buttonCrash.onClick.AddListener(OnCrashButtonClicked);
        buttonMissionPasser.onClick.AddListener(OnMissionPasserClicked);
        buttonTimeFromDevice.onClick.AddListener(OnTimeFromDeviceClicked);
        buttonUploadLogs.onClick.AddListener(OnUploadLogsButtonClicked);
        buttonClearNotifs.onClick.AddListener(OnClearNotifsButtonClicked);
        buttonPrintNotifs.onClick.AddListener(OnPrintNotifsButtonClicked);
        buttonScheduleNotifs.onClick.AddListener(OnScheduleNotifsButtonClicked);
        
        buttonAddStamina.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonAddStaminaClicked;
        buttonRemoveStamina.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonRemoveStaminaClicked;
        buttonAddBuff.gameObject.AddComponent<RepeatButton>().Clicked += OnAddBuffButtonClicked;
        buttonRemoveBuff.gameObject.AddComponent<RepeatButton>().Clicked += OnRemoveBuffButtonClicked;
        
        debugVideoToggle.isOn = Settings.Instance.LocalSave.IsDebugVideoZoneOn;
        debugVideoToggle.onValueChanged.AddListener(OnDebugVideoToggleChanged);

        // Reads the debug canvas's current active state instead of a saved setting; the handler
        // only switches that object on or off.
        canvasDebugToggle.isOn = MapController.Instance.CanvasDebug.gameObject.activeSelf;
        canvasDebugToggle.onValueChanged.AddListener(OnFakeAdCanvasToggleChanged);

        buttonAddStars.onClick.AddListener(OnAddStarsClicked);
        buttonRemoveStar.gameObject.AddComponent<RepeatButton>().Clicked += OnRemoveStarClicked;
        buttonAddStar.gameObject.AddComponent<RepeatButton>().Clicked += OnAddStarClicked;
        buttonOpenSet.onClick.AddListener(OnOpenSetClicked);
        debugEffectsToggle.isOn = Settings.Instance.LocalSave.IsDebugEffectsOn;
        debugEffectsToggle.onValueChanged.AddListener(OnDebugEffectsToggleChanged);
        immortalBasesToggle.isOn = Settings.Instance.LocalSave.IsImmortalBasesOn;
        immortalBasesToggle.onValueChanged.AddListener(OnImmortalBasesToggleChanged);
        
        buttonAddXp.gameObject.AddComponent<RepeatButton>().Clicked += OnAddXpClicked;
        buttonAddRank.onClick.AddListener(OnAddRankClicked);
        openZombies.onClick.AddListener(OnOpenZombiesClicked);
        
        startMissionButton.onClick.AddListener(OnStartMissionButtonClicked);
        

        // Runtime buttons are placed into layout groups by AddButtonWithText, so their order here
        // is their order on screen.
        AddButtonWithText(groupSDK.transform, "GC has login view?").onClick.AddListener(OnGcHasLoginViewClicked);

        buttonMillionHP = AddButtonWithText(groupCheatsOther.transform, "Million HP?");
        buttonMillionHP.onClick.AddListener(OnMillionHPButtonClicked);
        buttonShowTwoAlerts = AddButtonWithText(groupCheatsOther.transform, "Show 2 alerts");
        buttonShowTwoAlerts.onClick.AddListener(OnShowTwoAlertsButtonClicked);
        
        buttonDownloadL10n = AddButtonWithText(groupTools2.transform, "Download localization");
        buttonDownloadL10n.onClick.AddListener(OnDownloadL10nButtonClicked);

        buttonShowPVPAvailableMenu = AddButtonWithText(groupTools3.transform, "Show PVPAvailableMenu");
        buttonShowPVPAvailableMenu.onClick.AddListener(OnShowPVPAvailableButtonClicked);
        
        buttonShowAchievements = AddButtonWithText(groupTools3.transform, "Show Achs");
        buttonShowAchievements.onClick.AddListener(OnShowAchievementsButtonClicked);

        buttonResetAchievements = AddButtonWithText(groupTools3.transform, "Reset Achs");
        buttonResetAchievements.onClick.AddListener(OnResetAchievementsButtonClicked);

        buttonLoadAchievements = AddButtonWithText(groupTools3.transform, "Load Achs");
        buttonLoadAchievements.onClick.AddListener(OnLoadAchievementsButtonClicked);

        buttonPostAllAchievements = AddButtonWithText(groupTools3.transform, "Post All Achs");
        buttonPostAllAchievements.onClick.AddListener(OnPostAllAchievementsButtonClicked);

        // The advertising-ID button is added only on an Android device, never in the editor.
        if (Utils.Platform.IsAndroid && !Application.isEditor)
        {
            AddButtonWithText(groupSDK.transform, "Get Ad ID").onClick.AddListener(OnGetAdIdClicked);
        }
        
        killTutorials.onClick.AddListener(OnKillTutorialsClicked);

        buttonAddPaint.onClick.AddListener(OnAddPaintClicked);
        discountsDebugButton.onClick.AddListener(OnDiscountsDebugClicked);
        localTimeDebugButton.onClick.AddListener(OnLocalTimeDebugClicked);
        generateSellerRewards.onClick.AddListener(OnGenerateSellerRewardsClicked);
        debugRewardsButton.onClick.AddListener(OnDebugRewardsButtonClicked);
        debugUpgradeUnitsButton.onClick.AddListener(OnDebugUpgradeUnitsButtonClicked);
        debugVictoryRewards.isOn = Settings.Instance.LocalSave.VictoryMenuDebugRewards;
        debugVictoryRewards.onValueChanged.AddListener(OnDebugVictoryRewardsToggleChanged);
        enableRedBarell.isOn = Settings.Instance.LocalSave.EnableRedBarrel;
        enableRedBarell.onValueChanged.AddListener(OnEnableRedBarrelToggleChanged);
        clearProgressSyncOff.onClick.AddListener(OnClearProgressSyncOffClicked);
        pvpMenuButton.onClick.AddListener(OnPVPMenuButtonClicked);
        clearPVPProgressButton.onClick.AddListener(OnClearPVPProgressButtonClicked);
        
        AddButtonWithText(groupFeaturesRight.transform, "Reload scene").onClick.AddListener(OnReloadSceneClicked);
        AddButtonWithText(groupFeaturesRight.transform, "Run WallMart").onClick.AddListener(OnRunWallMartButtonClicked);
        AddButtonWithText(groupFeaturesRight.transform, "Run CornFarm").onClick.AddListener(OnRunCornFarmButtonClicked);
        AddButtonWithText(groupFeaturesRight.transform, "Run Rage").onClick.AddListener(OnRunRageEventButtonClicked);
        AddButtonWithText(groupFeaturesRight.transform, "Run Xmas").onClick.AddListener(OnRunXmasEventButtonClicked);
        
        var toggleDebugUnitStats = AddToggleWithText(groupCheatsOther.transform, "Debug unit stats");
        toggleDebugUnitStats.isOn = Settings.Instance.LocalSave.DebugUnitStatsEnabled;
        toggleDebugUnitStats.onValueChanged.AddListener(OnDebugUnitStatsToggleChanged);

        // Lifts the version block by the bottom safe-area inset. For example, an anchored y of 20
        // with an inset of 34 becomes 54.
        var offset = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Bottom);
        groupVersion.SetAnchoredPosY(groupVersion.anchoredPosition.y + offset);

        textBuildVersion.text = $"v.{Game.ApplicationVersionLong}";
        textBuildDate.text = BuildNumber.Date;
        
        // Prefills the field with the id that OnStartMissionButtonClicked last stored, which is 0
        // after a failed attempt.
        startMissionInput.text = Settings.Instance.LocalSave.LastDebugMissionToStartId.ToString();
        
        setTimeScaleButton.onClick.AddListener(OnSetTimeScaleButtonClicked);

        // Runs last so the saved tab is applied once every section's controls exist.
        InitTabs();
    }

    /// <summary>
    /// Instantiates the prefab under the parent with worldPositionStays false, so the layout group
    /// controls its local placement. It then sets the label and returns the instance as a Button
    /// for listener wiring.
    /// </summary>
    private Button AddButtonWithText(Transform parentTransform, string text)
    {
        var button = Instantiate(buttonWithTextPrefab, parentTransform, false);
        button.Text.text = text;
        return button;
    }

    /// <summary>
    /// The label is the first TextV2 found among the toggle's children, so the prefab must contain
    /// one.
    /// </summary>
    private Toggle AddToggleWithText(Transform parentTransform, string text)
    {
        var toggle = Instantiate(prefabToggle, parentTransform, false);
        toggle.GetComponentInChildren<TextV2>().text = text;
        return toggle;
    }

    private void OnAddPaintClicked()
    {
        // Returns when nothing is locked. Without this check, First() would throw on an empty
        // sequence.
        if (PaintManager.Instance.LockedPaints.Count() < 1)
        {
            return;
        }
        var paint = PaintManager.Instance.LockedPaints.First();
        PaintManager.Instance.UnlockPaint(paint, false);
        WarningMessageManager.Instance.ShowMessage("Unlocked: " + paint);
    }

    private void OnOpenZombiesClicked()
    {
        ZombiepediaManager.Instance.UnlockAllZombies();
    }
    
    private void OnAddRankClicked()
    {
        // Adds exactly the XP still missing for the next rank. For example, with XP 350 and
        // RequiredXP 500 it adds 150.
        RankStorage.Instance.AddXP(RankStorage.Instance.RequiredXP - RankStorage.Instance.XP);
    }

    private void OnAddXpClicked(int repeatCount)
    {
        var xp = RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20);
        RankStorage.Instance.AddXP(xp);
    }

    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }

    /// <summary>
    /// Each subscription is followed by a direct call with the current state. The labels are then
    /// correct as soon as the menu appears, not only after the next event fires.
    /// </summary>
    private void OnEnable()
    {
        FacebookManager.FbLogin.SessionStateChanged += OnFbSessionStateChanged;
        OnFbSessionStateChanged(FacebookManager.FbLogin.State);

        LeaderboardService.Instance.AuthenticationChanged += OnLeaderboardAuthenticationChanged;
        OnLeaderboardAuthenticationChanged();
        
        AWSCognito.Instance.DatasetOpened += OnCognitoDatasetOpened;
        OnCognitoDatasetOpened(AWSCognito.Instance.IdentityId);
        
        StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
        // UpdateCheatsInfo matches this event's signature, so it is subscribed directly instead of
        // through a wrapper.
        ItemStorage.Instance.ItemChanged += UpdateCheatsInfo;
        RankStorage.Instance.ExpGained += OnExpGained;
        CarPartsManager.Instance.PartsChanged += OnPartsChanged;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
        BuffManager.Instance.BuffStorageChanged += OnBuffsChanged;
        
        UpdateButtons();
        UpdateCheatsInfo();
    }

    /// <summary>
    /// Removes exactly the handlers added in OnEnable, so a hidden or destroyed menu no longer
    /// receives manager callbacks.
    /// </summary>
    private void OnDisable()
    {
        FacebookManager.FbLogin.SessionStateChanged -= OnFbSessionStateChanged;

        LeaderboardService.Instance.AuthenticationChanged -= OnLeaderboardAuthenticationChanged;
        
        AWSCognito.Instance.DatasetOpened -= OnCognitoDatasetOpened;
        
        StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
        ItemStorage.Instance.ItemChanged -= UpdateCheatsInfo;
        RankStorage.Instance.ExpGained -= OnExpGained;
        CarPartsManager.Instance.PartsChanged -= OnPartsChanged;
        MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
        BuffManager.Instance.BuffStorageChanged -= OnBuffsChanged;
    }

    private void InitTabs()
    {
        foreach (var tab in tabs)
        {
            // Copied into a local so each listener captures the index of its own tab.
            int indx = tab.Index;
            tab.Button.onClick.AddListener(() => TabSelected(indx));
        }
        
        // Restores the tab chosen in an earlier session; TabSelected handles out-of-range saved
        // values.
        TabSelected(Settings.Instance.LocalSave.LastDebugTabIndex);
    }

    /// <summary>
    /// An index outside the tab list falls back to 0 in non-store builds. In store builds the call
    /// returns and leaves tabs and the saved index unchanged. For example, with 4 tabs a saved 7
    /// becomes 0 in a non-store build.
    /// </summary>
    private void TabSelected(int index)
    {
        if (index < 0 || index >= tabs.Count)
        {
            if (!Game.IsAppStore)
            {
                index = 0;
            }
            else
            {
                return;
            }
        }

        foreach (var tab in tabs)
        {
            // Every tab is repainted, so the previously active one goes back to the inactive
            // colour.
            Color color = (tab.Index == index) ? TabActive : TabInactive;
            tab.Background.color = color;
        }

        sections.ActiveSectionIndex = index;
        // Saved only after validation, so a bad index is replaced by 0 or never stored.
        Settings.Instance.LocalSave.LastDebugTabIndex = index;
    }

    /// <summary>
    /// These event handlers ignore their arguments and rebuild the whole summary from the managers'
    /// current values.
    /// </summary>
    private void OnStaminaChanged(int oldValue, int stamina)
    {
        UpdateCheatsInfo();
    }

    private void OnExpGained(int current, int delta)
    {
        UpdateCheatsInfo();
    }

    private void OnPartsChanged()
    {
        UpdateCheatsInfo();
    }

    private void OnTotalEarnedStarsChanged(int oldCount, int newCount)
    {
        UpdateCheatsInfo();
    }

    private void OnBuffsChanged()
    {
        UpdateCheatsInfo();
    }

    private void OnFbSessionStateChanged(FbLogin.LoginState state)
    {
        // Shows name and id only while logged in; any other session state clears the label.
        if (state == FbLogin.LoginState.LoggedIn)
        {
            textFbUserName.text = FacebookManager.FbLogin.UserName + " " + FacebookManager.FbLogin.UserId ;
        }
        else 
        {
            textFbUserName.text = string.Empty; 
        }
    }

    private void AddItemsClick()
    {
        // Adds one of every item defined in storage, whether owned or not.
        foreach (var item in ItemStorage.Instance.AllItems)
        {
            ItemStorage.Instance.AddItem(item.Id, 1);
        }
    }

    private void OnAddItemClicked(int repeatCount)
    {
        foreach (var item in ItemStorage.Instance.AllItems)
        {
            ItemStorage.Instance.AddItem(item.Id, RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
        }
    }

    private void OnRemoveItemClicked(int repeatCount)
    {
        // Takes a snapshot of what is currently owned, so the random pick and the removal both use
        // the same list.
        var inventory = ItemStorage.Instance.AvailableInventory.ToList();
        // Random.Range(0, 0) would return 0 and indexing an empty list would throw, hence the
        // early return.
        if (inventory.Count == 0)
        {
            return;
        }

        // The integer Random.Range excludes its upper bound. With 3 entries the index is 0, 1 or
        // 2.
        var id = inventory[UnityEngine.Random.Range(0, inventory.Count)].Item.Id;
        ItemStorage.Instance.RemoveItem(id, RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
    }

    private void OnCarPartsButtonClicked()
    {
        foreach (var part in CarPartsManager.Instance.AllPartInfos)
        {
            CarPartsManager.Instance.AddOwnedPart(part.Id);
        }
    }

    private void OnCarPartButtonClicked()
    {
        // Picks a random part and adds it to the owned set.
        var part = CarPartsManager.Instance.GetRandomDetail(null, null);
        CarPartsManager.Instance.AddOwnedPart(part);
    }

    private void OnAddBuffButtonClicked(int repeatCount)
    {
        // Walks every buff type except the None and Count values, adding the same amount of each.
        var types = (BuffManager.Type[])Enum.GetValues(typeof(BuffManager.Type));
        var buffsToAdd = types.Where((c) => c != BuffManager.Type.None && c != BuffManager.Type.Count);
        foreach (var countdown in buffsToAdd)
        {
            BuffManager.Instance.AddBuffToStorage(countdown, RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
        }
    }

    private void OnRemoveBuffButtonClicked(int repeatCount)
    {
        var types = (BuffManager.Type[])Enum.GetValues(typeof(BuffManager.Type));
        var buffsToAdd = types.Where((c) => c != BuffManager.Type.None && c != BuffManager.Type.Count);
        foreach (var buffingCountdown in buffsToAdd)
        {
            // Caps the removal at what is held, so the stored count cannot go negative. For
            // example, holding 3 with a multiplier of 10 removes 3.
            var countToRemove = Mathf.Min(
                BuffManager.Instance.GetBuffCount(buffingCountdown),
                RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
            // Removal goes through AddBuffToStorage with a negated count.
            BuffManager.Instance.AddBuffToStorage(buffingCountdown, -countToRemove);
        }
    }

    private void GetExpClicked()
    {
        RankStorage.Instance.AddXP(1000);
    }

    private void GetStaminaClicked()
    {
        // Puts 10 into the stash and then draws the same 10 from it, applying the stamina through
        // the manager's own path.
        StaminaManager.Instance.AddToStash(10);
        StaminaManager.Instance.AddFromStash(10);
    }
    
    private void OnSimulationToggleChanged (bool isChecked)
    {
        Settings.Instance.LocalSave.DebugSimulation = isChecked;
    }

    /// <summary>
    /// The flag is set before the save call in both branches, so the save runs with the new setting
    /// in place. Turning saving off passes an extra true argument to SaveUserData.
    /// </summary>
    private void OnDisableSavingToggleChanged (bool isChecked)
    {
        if (isChecked)
        {
            Settings.Instance.LocalSave.IsSavingDisabled = true;
            SaveGameService.Instance.SaveUserData("turned IsSavingDisabled on",
                SaveGameService.SaveMode.LocalAndServer, true);
        } 
        else
        {
            Settings.Instance.LocalSave.IsSavingDisabled = false;
            SaveGameService.Instance.SaveUserData("turned IsSavingDisabled off", 
                SaveGameService.SaveMode.LocalAndServer);
        }
    }

    private void OnDisableAnalyticsToggleChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsAnalyticsDisabled = isChecked;
    }

    private void OnFailIAPValidationToggleChanged (bool isChecked)
    {
        // 2 when checked, 0 when cleared; the last failed purchase id is reset either way.
        Settings.Instance.LocalSave.FailIAPValidationCounter = isChecked ? 2 : 0;
        Settings.Instance.LocalSave.FailedIAPID = null;
    }

    private void OnIgnoreRequiredUpdateToggleChanged (bool isChecked)
    {
        Settings.Instance.LocalSave.IgnoreRequiredUpdate = isChecked;
    }
    
    private void OnProdConfigToggleChanged (bool isChecked)
    {
        Settings.Instance.LocalSave.UseProductionConfig = isChecked;
    }

    private void OnDebugVideoToggleChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsDebugVideoZoneOn = isChecked;
    }

    private void OnFakeAdCanvasToggleChanged(bool isChecked)
    {
        MapController.Instance.CanvasDebug.gameObject.SetActive(isChecked);
    }

    private void OnSyncToggleChanged(bool isChecked)
    {
        // Synchronize is called only when sync is switched on; switching it off just stores the
        // flag.
        Settings.Instance.LocalSave.IsSyncOn = isChecked;
        if (isChecked)
            SyncManager.Instance.Synchronize();
    }

    private void OnDebugEffectsToggleChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsDebugEffectsOn = isChecked;
    }

    private void OnImmortalBasesToggleChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsImmortalBasesOn = isChecked;
    }

    private void OnDebugVictoryRewardsToggleChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.VictoryMenuDebugRewards = isChecked;
    }

    private void OnEnableRedBarrelToggleChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.EnableRedBarrel = isChecked;
    }

    private void OnDebugUnitStatsToggleChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.DebugUnitStatsEnabled = isChecked;
    }

    private void OnShowHpChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.DebugShowHP = isChecked;
    }

    private void OnTestRareRandomChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.DebugTestRareRandom = isChecked;
    }

    private void ClearProgressDelegate()
    {
        // The two wipe buttons differ only in the flag passed to Wipe.
        SaveGameService.Instance.Wipe(false);
    }

    private void OnClearProgressSyncOffClicked()
    {
        SaveGameService.Instance.Wipe(true);
    }

    private void OpenProgressDelegate()
    {
        // Unlocks all units in the load callback, after the map scene has finished loading.
        SceneSwitcher.Instance.LoadScene("Map", () => UnitsManager.Instance.UnlockAllUnits());
    }
    
    private void OnButtonAddStaminaClicked(int repeatCount)
    {
        var toAdd = RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20);
        StaminaManager.Instance.AddToStash(toAdd);
        StaminaManager.Instance.AddFromStash(toAdd);
    }
    
    private void OnButtonRemoveStaminaClicked(int repeatCount)
    {
        // Shows a warning instead of removing anything when stamina is already zero.
        if (StaminaManager.Instance.Stamina > 0)
        {
            // Capped at current stamina. For example, stamina 4 with a multiplier of 10 removes 4.
            var toRemove = Math.Min(StaminaManager.Instance.Stamina, RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
            StaminaManager.Instance.Remove(toRemove);
        }
        else
        {
            WarningMessageManager.Instance.ShowMessage("No stamina!");
        }
    }

    private void OnAddStarsClicked()
    {
        MissionsStorage.Instance.AddCheatStars(100);
    }
    
    private void OnRemoveStarClicked(int repeatCount)
    {
        var toRemove = RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20);
        // Negated for AddCheatStars and capped at the earned total. For example, 5 stars with a
        // multiplier of 10 gives -5, bringing the total to 0.
        toRemove = -Math.Min(MissionsStorage.Instance.GetTotalEarnedStars(), toRemove);
        MissionsStorage.Instance.AddCheatStars(toRemove);
    }

    private void OnAddStarClicked(int repeatCount)
    {
        var toPass = RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20);
        MissionsStorage.Instance.AddCheatStars(toPass);
    }

    private void OnReloadSceneClicked()
    {
        SceneSwitcher.Instance.LoadScene("Map");
    }

    private void OnRunWallMartButtonClicked()
    {
        MapController.Instance.LoadWallMartEvent();
    }

    private void OnRunCornFarmButtonClicked()
    {
        MapController.Instance.LoadCornFarmEvent();
    }

    private void OnRunRageEventButtonClicked()
    {
        MapController.Instance.LoadRageEvent();
    }

    private void OnRunXmasEventButtonClicked()
    {
        MapController.Instance.LoadXmasEvent();
    }

    private void OnOpenSetClicked()
    {
        // Forces the current set open first, then reloads the map scene.
        MapController.Instance.MapViewer.ForceOpenCurrentSet();
        SceneSwitcher.Instance.LoadScene("Map");
    }

    private void OnFreePurchasesButtonClicked()
    {
        // Flips a flag held in DebugDefines rather than in LocalSave, then refreshes the button
        // labels.
        DebugDefines.IsFreePurchases = !DebugDefines.IsFreePurchases;
        UpdateButtons();
    }

    private void OnGameCenterLoginButtonClicked()
    {
        // When not signed in, this starts sign-in; when signed in, it logs out.
        if (!LeaderboardService.Instance.IsAuthenticated)
        {
            // With the stub leaderboard, a native alert first picks the stub player. The Ok button
            // selects index 0 and the other button selects index 1; authentication runs after the
            // choice.
            if (LeaderboardService.Instance.Leaderboard is GameCenterStub)
            {
                var stub = (GameCenterStub) LeaderboardService.Instance.Leaderboard;
                NativeAlert.Instance.Show("Choose stub GC player index", b =>
                {
                    stub.StubPlayerIndex = (b == NativeAlertButton.Ok) ? 0 : 1;
                    DoLeaderboardAuthWithUI();
                }, "Sand3ZW", "Sand1ZW");
            }
            else
            {
                DoLeaderboardAuthWithUI();
            }
        }
        else
        {
            LeaderboardService.Instance.Logout();
        }
    }

    private void DoLeaderboardAuthWithUI()
    {
        // The completion callback only writes a log line.
        LeaderboardService.Instance.AuthenticateWithUI(() => UnityEngine.Debug.Log("DebugMenu.OnGameCenterLoginButtonClicked, AuthenticateWithUI completed"));
    }

    private void OnExceptionButtonClicked()
    {
        // Throws out of the click listener on every press.
        throw new UnityException("Simulated exception");
    }

    private void OnCrashButtonClicked()
    {
        NativeCrash.Instance.Crash();
    }

    private void OnMissionPasserClicked()
    {
        // Flips the persisted flag and refreshes the button labels.
        Settings.Instance.LocalSave.IsMissionPasserOn = !Settings.Instance.LocalSave.IsMissionPasserOn;
        UpdateButtons();
    }

    private void OnTimeFromDeviceClicked()
    {
        // Flips the time source flag, refreshes the labels and then shows the map load screen.
        Settings.Instance.LocalSave.IsTimeFromDeviceOn = !Settings.Instance.LocalSave.IsTimeFromDeviceOn;
        UpdateButtons();
        MapController.Instance.ShowLoadScreen();
    }

    private void OnUploadLogsButtonClicked()
    {
        // Disabled and grayed out while the upload runs, so it cannot start twice.
        Disabler.SetUIElementInteractableOrGrayscale(buttonUploadLogs, false, materialGrayscale);
        LogCollector.Instance.Upload((string message) => {
            // we are not sure that log collection started from this instance of debug menu
            if (this == null) return;
            WarningMessageManager.Instance.ShowMessage(message);
            // Re-enabled after the result message is shown.
            Disabler.SetUIElementInteractableOrGrayscale(buttonUploadLogs, true);
        });
    }

    private void OnClearNotifsButtonClicked()
    {
        NotificationManager.Instance.ClearNotifications();
    }

    private void OnPrintNotifsButtonClicked()
    {
        NotificationManager.Instance.PrintLocalNotifications();
    }

    private void OnScheduleNotifsButtonClicked()
    {
        NotificationManager.Instance.ScheduleNotificationsAndUpdateBadgeNumber();
    }

    private void OnStartMissionButtonClicked()
    {
        // The raw text is read before the field is reset below.
        var input = startMissionInput.text;
        // Clears the saved id and the field first. A parse failure or an unknown id then leaves 0
        // stored, and the next Awake prefills 0.
        Settings.Instance.LocalSave.LastDebugMissionToStartId = 0;
        startMissionInput.text = Settings.Instance.LocalSave.LastDebugMissionToStartId.ToString();
        int missionId;
        if (!int.TryParse(input, out missionId))
        {
            UnityEngine.Debug.Log("Can parse id: " + startMissionInput.text + "; Debug mission start disabled");
            return;
        }
        if (!MissionsStorage.Instance.Missions.ContainsKey(missionId))
        {
            UnityEngine.Debug.Log("Mission not found: " + missionId + "; Debug mission start disabled");
            return;
        }
        // Saved only after the id is confirmed to exist.
        Settings.Instance.LocalSave.LastDebugMissionToStartId = missionId;
        startMissionInput.text = missionId.ToString();
        
        var mission = MissionsStorage.Instance.Missions[missionId];
        // If the mission's set is visible, the map switches to that set first and the battle loads
        // in the callback. Otherwise the battle loads straight away and a warning is logged.
        if (SetManager.Instance.AllVisibleSetsIds.Contains(mission.SetId))
        {
            SetManager.Instance.ChangeSet(mission.SetId, () => 
            {
                MapController.Instance.LoadBattle(mission);
            });
        }
        else
        {
            UnityEngine.Debug.LogWarning("Set not found: " + mission.SetId + "; Ignoring this (expect exception at mission exit)");
            MapController.Instance.LoadBattle(mission);
        }
    }
    
    private void OnSetTimeScaleButtonClicked()
    {
        string input = timeScaleInput.text;
        // Input is a percentage. For example, 50 gives a time scale of 0.5 and 200 gives 2.
        // Non-integer text is logged and ignored.
        int value = 0;
        if (!int.TryParse(input, out value))
        {
            UnityEngine.Debug.Log("invalid time scale value");
            return;
        }
        // Dividing by 100f gives float division; integer division would round 50/100 down to 0.
        Time.timeScale = value / 100f;
    }

    private void OnGcHasLoginViewClicked()
    {
        NativeAlert.Instance.Show("Game Center Has Login View = " + LeaderboardService.Instance.GameCenterHasLoginView);
    }

    private void OnGetAdIdClicked()
    {
        // The id arrives asynchronously and is shown in a native alert.
        AndroidAdvertisingId.RequestId((string id) =>
        {
            NativeAlert.Instance.Show("Android Ad ID = " + id);
        });
    }

    private void OnKillTutorialsClicked()
    {
        // Marks every tutorial as passed and then reloads the map.
        TutorialStorage.Instance.PassAll();
        SceneSwitcher.Instance.LoadScene("Map");
    }

    private void OnLeaderboardAuthenticationChanged()
    {
        // When signed in, the login button label shows the player alias and id; otherwise it shows
        // a login prompt.
        string glText;
        if (LeaderboardService.Instance.IsAuthenticated)
        {
            glText = string.Format("GC: {0} ({1})", LeaderboardService.Instance.PlayerAlias, LeaderboardService.Instance.PlayerId);
        }
        else
        {
            glText = "Game Center Login";
        }

        buttonGameCenterLogin.GetComponentInChildren<TextV2>().text = glText;
    }

    private void OnDiscountsDebugClicked()
    {
        // Each click spawns a new instance under the HUD canvas.
        Instantiate(discountsDebugMenuPrefab, MapController.Instance.CanvasHUD.transform);
    }

    private void OnLocalTimeDebugClicked()
    {
        // Switches the debug canvas on before spawning into it. Setting the toggle then fires its
        // handler, which sets the canvas active again with no further effect.
        MapController.Instance.CanvasDebug.gameObject.SetActive(true);
        canvasDebugToggle.isOn = MapController.Instance.CanvasDebug.gameObject.activeSelf;
        
        Instantiate(debugMenuLocalTimePrefab, MapController.Instance.CanvasDebug.transform);
    }
    
    private void OnGenerateSellerRewardsClicked()
    {
        // Regenerates the seller slots from the date held by ConfigAndDateLoader.
        SellerManager.Instance.GenerateSellSlots(ConfigAndDateLoader.Instance.NTPBasedDate);
    }

    private void OnDebugRewardsButtonClicked()
    {
        // Like the discounts menu, each click adds another copy to the HUD canvas.
        Instantiate(debugMenuRewardsPrefab, MapController.Instance.CanvasHUD.transform);
    }

    private void OnDebugUpgradeUnitsButtonClicked()
    {
        Instantiate(debugMenuUpgradeUnitsPrefab, MapController.Instance.CanvasHUD.transform);
    }
    
    private void OnCognitoDatasetOpened(string identityId)
    {
        // Shows "unknown" when the identity id is null or empty.
        textIdentityId.text = !string.IsNullOrEmpty(identityId) ? identityId : "unknown";
    }

    private void OnMillionHPButtonClicked()
    {
        // Flips the persisted flag; UpdateButtons redraws its ON/OFF label.
        Settings.Instance.LocalSave.MillionHP = !Settings.Instance.LocalSave.MillionHP;
        UpdateButtons();
    }
    
    private void OnPremEnabledToggleChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsPremEnabled = isChecked;
    }

    private void OnShowTwoAlertsButtonClicked()
    {
        // Both alerts share this callback. Pressing Ok on either one opens the platform download
        // link.
        NativeAlertCallback tapAction = (b) =>
        {
            if (b == NativeAlertButton.Ok)
                Application.OpenURL(PlatformConstants.DownloadDAZW);
        };
        
        // The two alerts are shown back to back to test stacked alerts.
        NativeAlert.Instance.Show("test1", tapAction, "OK", "No");
        NativeAlert.Instance.Show("test2", tapAction, "OK", "No");
        
    }

    private void OnDownloadL10nButtonClicked()
    {
        // Always true here, so every press forces a download.
        var forceDownload = true; // can extend to UI
        Disabler.SetUIElementInteractableOrGrayscale(buttonDownloadL10n, false);
        LocalizationManager.Instance.DownloadAndApplyNewL10n(forceDownload, (bool success, string message) =>
        {
            // Skips the UI update if the menu was destroyed before the download finished.
            if (this == null)
            {
                return;
            }
            Disabler.SetUIElementInteractableOrGrayscale(buttonDownloadL10n, true);
            // The message is shown for success and failure alike; the success flag is not checked.
            WarningMessageManager.Instance.ShowMessage(message);
        });
    }
    
    private void OnShowPVPAvailableButtonClicked()
    {
        MenuManager.Instance.Present<PVPAvailableMenu>(m => m.Init(), MenuManager.PresentMenuOptions.HideAllMenus);
    }

    private void OnShowAchievementsButtonClicked()
    {
        // Shows achievements only after leaderboard authentication succeeds; the service handles
        // the failure case.
        LeaderboardService.Instance.AuthenticateAndExecuteActionOrShowWarning(() =>
        {
            AchievementService.Instance.Show();
        });
    }

    private void OnResetAchievementsButtonClicked()
    {
        AchievementService.Instance.ResetAll();
    }

    private void OnLoadAchievementsButtonClicked()
    {
        // Loading requires an active sign-in and a finished sync; otherwise a warning is shown and
        // nothing loads.
        if (!SyncManager.Instance.IsLoggedInAndSynced)
        {
            WarningMessageManager.Instance.ShowMessage("Not signed in or synced");
            return;
        }
        
        AchievementService.Instance.Load();
    }

    private void OnPostAllAchievementsButtonClicked()
    {
        AchievementService.Instance.PostAll();
    }

    private void UpdateButtons()
    {
        // Rewrites the four toggle-style button labels from their current flags. It must run after
        // any of those flags flips, because the labels are not bound to the flags.
        buttonFreePurchases.GetComponentInChildren<TextV2>().text = "Free purchases: " + Environment.NewLine +  (DebugDefines.IsFreePurchases ? "ON" : "OFF");
        buttonMissionPasser.GetComponentInChildren<TextV2>().text = "MissionPasser: " + Environment.NewLine + (Settings.Instance.LocalSave.IsMissionPasserOn ? "ON" : "OFF");
        buttonTimeFromDevice.GetComponentInChildren<TextV2>().text = "Time from device: " + Environment.NewLine + (Settings.Instance.LocalSave.IsTimeFromDeviceOn ? "ON" : "OFF");
        buttonMillionHP.GetComponentInChildren<TextV2>().text = "Million HP: " + Environment.NewLine + (Settings.Instance.LocalSave.MillionHP ? "ON" : "OFF");
    }

    private void UpdateCheatsInfo()
    {
        // Builds the multi-line counters summary from each manager's current value.
        var sb = new StringBuilder();
        sb.AppendLine($"Stamina: {StaminaManager.Instance.Stamina}");
        sb.AppendLine($"Stars: {MissionsStorage.Instance.GetTotalEarnedStars()}");
        sb.AppendLine($"Items: {ItemStorage.Instance.AvailableItemsCount}");
        sb.AppendLine($"Level: {RankStorage.Instance.PlayerLevel}");
        sb.AppendLine($"XP: {RankStorage.Instance.XP}");
        sb.AppendLine($"CarParts: {CarPartsManager.Instance.OwnedPartsCount}");
        sb.AppendLine($"Buff Enhanced: {BuffManager.Instance.GetBuffCount(BuffManager.Type.EnhancedTeam)}");
        sb.AppendLine($"Buff Generator: {BuffManager.Instance.GetBuffCount(BuffManager.Type.ImprovedGenerator)}");
        // Append instead of AppendLine, so the text has no trailing empty line.
        sb.Append($"Buff Drink: {BuffManager.Instance.GetBuffCount(BuffManager.Type.EnergyDrink)}");
        cheatsInfoText.text = sb.ToString();
    }

    /// <summary>
    /// Serializable so Unity can fill the tabs list from the inspector. Its properties are
    /// read-only, so tab data cannot be changed from code.
    /// </summary>
    [Serializable]
    private class TabIndex
    {
        [SerializeField] private int index;
        [SerializeField] private Button button;
        [SerializeField] private Image background;

        public int Index => index;
        public Button Button => button;
        public Image Background => background;
    }
}
