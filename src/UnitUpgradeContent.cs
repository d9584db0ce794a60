/*
 * Drives one unit card in the unit upgrade menu, for either a human person or a human item, and
 * shows its stats, level, hire or use button and a bottom section that depends on the unit's lock
 * and upgrade state. Refresh is the central entry point: it reloads the creature and unlock info,
 * then goes down either the locked "available to hire" path or the hired path, which both share
 * CommonRefresh. Human persons also get a pooled list of per-level upgrade panels inside a scroll
 * view, and SwitchMenuMode toggles an "upgrade mode" that disables swiping, expands that list and
 * collapses the bottom section with DOTween sequences. Upgrades are applied only after the base
 * class's upgrade animation completes, after which the card refreshes and flags the menu for sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Billing;
using DG.Tweening;
using DG.Tweening.Core;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;


public class UnitUpgradeContent : UpgradeableContent<CreatureTemplate.CreatureType> {
    /// <summary>
    /// Which of the two middle buttons is visible; None hides both buttons (see
    /// RefreshMiddleButton).
    /// </summary>
    private enum MiddleButtonType {
        None,
        Use,
        Hire
    }

    /// <summary>
    /// Values are indices into BottomPartsSelector: EmptySpace 0, Exclusive 1, NeedBusLevel 2,
    /// MaxLevel also 2 (so both states share one section and differ only by text), Upgradable 3 and
    /// AutomaticUpgrade 3 + 2 = 5.
    /// </summary>
    private enum SectionType {
        None = -1,
        EmptySpace,
        Exclusive,
        NeedBusLevel,
        MaxLevel = NeedBusLevel,
        Upgradable,
        AutomaticUpgrade = Upgradable + 2
    }

    [Space]
    [Header("Unit Upgrade Content")]
    [SerializeField]
    private Image unitIcon;

    [SerializeField]
    private SpriteHolder spriteHolderUnitsX2;
    [SerializeField]
    private SpriteHolder spriteHolderHumanItem;

    [SerializeField]
    private GridLayoutGroup gridDebugButtonsStats;
    /// <summary>
    /// Indexed in parallel with ParamPanels and debugButtonsPlus: button i changes the stat shown
    /// by param panel i.
    /// </summary>
    [SerializeField]
    private List<Button> debugButtonsMinus;
    [SerializeField]
    private List<Button> debugButtonsPlus;

    [SerializeField]
    private TextV2 textUnderNeedBusLevel;
    [SerializeField]
    private Transform busButtonHolder;

    [SerializeField]
    private TextV2 textHire;
    [SerializeField]
    private TextV2 textUpgradeToLevel;
    [SerializeField]
    private TextV2 textNeedBusLevel;

    [SerializeField]
    private MaterialGroupReplacer unitIconMaterial;

    /// <summary>
    /// Exactly three panels are required (Awake throws otherwise), matching the three upgrade slots
    /// that GetUpgradeTypeForSlot maps with indices 0 to 2.
    /// </summary>
    [SerializeField]
    private SmallCharacteristicPanel[] smallCharPanels;

    [SerializeField]
    private Button buttonOpenBusMenu;

    [SerializeField]
    private PrefabInstance exclusiveSection;
    [SerializeField]
    private PrefabInstance automaticUpgradeSection;

    [SerializeField]
    private PrefabInstance prefabInstanceCostMana;

    [SerializeField]
    private OfferIndicator saleImage;
    [SerializeField]
    private OfferIndicator discountStar;

    [SerializeField]
    private Button buttonUse;
    [SerializeField]
    private TextV2 textButtonUse;

    [SerializeField]
    private Button buttonHire;
    [SerializeField]
    private CostNameplate hireButton;

    [SerializeField]
    private Transform upgradeSlotsHolder;

    [SerializeField]
    private UnitAbilitiesPanel unitAbilitiesPanel;
    [SerializeField]
    private SpriteHolder spriteHolder;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Button buttonReset;

    [SerializeField]
    private TextV2 lvlText;
    [SerializeField]
    private RectTransform lvlIcon;

    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private Image upgradeFade;
    [SerializeField]
    private Button upgradeFadeButton;

    [SerializeField]
    private LayoutElement bottomSection;
    [SerializeField]
    private RectMask2D bottomSectionMask;

    [SerializeField]
    private AnimatedTiledImage legendaryBorder;

    [SerializeField]
    private SectionSelector selectorLevelIcon;

    /// <summary>
    /// Localized once in Awake and picked in Init: items show the next-level caption, persons show
    /// the change-stats caption.
    /// </summary>
    private string nextLevelText = string.Empty;
    private string changeStatsText = string.Empty;

    private UnitUpgradeManager.UnitUpgradeRecord upgradeRecord;
    private CreatureTemplate creature;
    private UnitsManager.UnlockInfo unlockInfo;

    /// <summary>
    /// Upgrade panels currently borrowed from upgradePanelsPool, one per reached rank; they must be
    /// returned to that same pool before it is replaced.
    /// </summary>
    private List<UnitUpgradePanel> upgradePanels = new List<UnitUpgradePanel>();

    private bool isPerson;
    private bool isItem;

    /// <summary>
    /// True while the expanded upgrade list is shown; it always mirrors the inverse of
    /// SwipeHandler.IsEnabled after SwitchMenuMode runs.
    /// </summary>
    private bool upgradeModeEnabled;
    /// <summary>
    /// The running mode-switch sequence; each sequence nulls this field in OnKill, so a non-null
    /// value means a switch is still animating.
    /// </summary>
    private Sequence switchMenuModeSequence;

    private CreatureTemplate.CreatureType UnitId {
        get { return EssenceId; }
    }

    private CostMana costMana;

    /// <summary>
    /// Created lazily from the prefab instance on first access and then cached in costMana.
    /// </summary>
    private CostMana CostMana {
        get {
            return costMana ?? (costMana = prefabInstanceCostMana.GetInstance<CostMana>());
        }
    }

    /// <summary>
    /// Balloons currently shown for the buy-unit and change-stats tutorials, kept so CheckBalloon
    /// can close or reuse them and the change-stats click can close its balloon.
    /// </summary>
    private BalloonMessage tutorialBuyUnitMessage;
    private BalloonMessage tutorialChangeUnitStatsMessage;

    /// <summary>
    /// The single upgrade panel in edit mode; a second panel entering edit mode cancels this one
    /// first.
    /// </summary>
    private UnitUpgradePanel editedUpgradePanel;
    private UnitUpgradePanelPool upgradePanelsPool;

    protected override void Awake() {
        base.Awake();
        // Three is assumed throughout: the slot loops in RefreshUpgradedParams,
        // OnUpgradeUnitButtonClicked and OnUpgradePanelSetUpgradeButtonClicked all run i from 0 to
        // 2.
        if (smallCharPanels.Length != 3) {
            throw new Exception("smallCharPanels.Length is " + smallCharPanels.Length);
        }

        nextLevelText = LocalizationManager.Instance.Get("gui.menu.upgrade.nextLevel");
        changeStatsText = LocalizationManager.Instance.Get("gui.menu.upgrade.changeStats");

        gridDebugButtonsStats.gameObject.SetActive(Settings.Instance.LocalSave.DebugSimulation);
        // Debug stat buttons exist only in debug simulation. Each gets a RepeatButton, and each
        // click runs the stat change as many times as GetRepeatMultiplier returns for the repeat
        // count, so holding a button speeds up the change; every single change also calls Refresh.
        if (Settings.Instance.LocalSave.DebugSimulation) {
            foreach (Button debugButton in debugButtonsMinus) {
                RepeatButton repeatButton = debugButton.gameObject.AddComponent<RepeatButton>();

                // Since C# 5 the foreach variable is fresh on every iteration, so each handler
                // captures its own button, which OnDebugButtonStatClicked uses to find the panel
                // index.
                repeatButton.Clicked += (repeatCount) => {
                    for (int i = 0; i < RepeatButton.GetRepeatMultiplier(repeatCount, 2, 20); i++) {
                        OnDebugButtonStatClicked(debugButton, false);
                    }
                };
            }

            foreach (Button debugButton in debugButtonsPlus) {
                RepeatButton repeatButton = debugButton.gameObject.AddComponent<RepeatButton>();

                repeatButton.Clicked += (repeatCount) => {
                    for (int i = 0; i < RepeatButton.GetRepeatMultiplier(repeatCount, 2, 20); i++) {
                        OnDebugButtonStatClicked(debugButton, true);
                    }
                };
            }
        }

        // Hidden until RefreshAsHired finds that the unit's stats can be changed.
        buttonReset.gameObject.SetActive(false);

        CreateSlots(3);
        buttonOpenBusMenu.onClick.AddListener(OnButtonOpenBusMenuClicked);
        exclusiveSection.GetInstance<ExclusiveUnitSection>().ButtonClicked += OnExclusiveSectionButtonClicked;
        automaticUpgradeSection.GetInstance<AutomaticUpgradeSection>().ButtonClicked += OnButtonOpenBusMenuClicked;
        buttonUse.onClick.AddListener(OnButtonUseClicked);
        buttonHire.onClick.AddListener(OnButtonHireClicked);
        buttonReset.onClick.AddListener(OnChangeUnitStatsButtonClicked);
        // These two handlers can fire before the first Refresh, which is why both check methods
        // test creature for null.
        MapController.Instance.UnitUpgradeBalloonController.StateChanged += CheckBuyUnitTutorial;
        MapController.Instance.UnitUpgradeBalloonController.StateChanged += CheckChangeUnitStatsTutorial;
        unitAbilitiesPanel.RequestCloseBalloons += CloseEveryInfoBalloons;

        // The fade covers the whole HUD so that a tap anywhere outside the expanded list leaves
        // upgrade mode through upgradeFadeButton.
        int height = ScreenUtils.GetHUDHeight();
        int width = ScreenUtils.GetHUDWidth();
        upgradeFade.rectTransform.sizeDelta = new Vector2(width, height);
        upgradeFadeButton.onClick.AddListener(OnUpgradeFadeButtonClicked);
    }

    /// <summary>
    /// Refresh is subscribed to the cost-check event only while the card is enabled, so a disabled
    /// card ignores cost changes.
    /// </summary>
    private void OnEnable() {
        UnitsManager.Instance.NeedCheckUnitsCost += Refresh;
    }

    private void OnDisable() {
        UnitsManager.Instance.NeedCheckUnitsCost -= Refresh;
    }

    /// <summary>
    /// Rebinds this card to a unit. base.Init runs first so EssenceId is set; the upgrade record is
    /// read before SetUpUpgradePanels because the panel count comes from its CurrentRank.
    /// </summary>
    public void Init(UpgradeableMenu<CreatureTemplate.CreatureType> menu, CreatureTemplate.CreatureType essenceId, UnitUpgradePanelPool pool) {
        base.Init(menu, essenceId);
        upgradeRecord = UnitUpgradeManager.Instance.GetRecord(essenceId);
        SetUpUpgradePanels(pool);

        // Stops any mode-switch animation left over from the previous unit bound to this card.
        TweenUtils.KillAndNull(ref switchMenuModeSequence);

        TextNextLevel.text = !UnitsManager.IsHumanItem(EssenceId) ? changeStatsText : nextLevelText;

        // Reads the creature field assigned by Refresh; the reward sprite name is "award_" plus
        // the lower-case buy currency.
        if (creature.BuyCondition != null) {
            image.sprite = spriteHolder.GetSprite(string.Format("award_{0}", creature.BuyCondition.Currency.ToString().ToLowerInvariant()));
        }


    }

    /// <summary>
    /// Hands the previous unit's panels back to their old pool before taking the new pool, so a
    /// panel never ends up owned by two pools. Only human persons get panels; items or a null pool
    /// leave the list empty.
    /// </summary>
    private void SetUpUpgradePanels(UnitUpgradePanelPool pool) {
        if (upgradePanelsPool != null) {
            foreach (UnitUpgradePanel upgradePanel in upgradePanels) {
                upgradePanelsPool.ReturnObject(upgradePanel);
            }

            upgradePanels.Clear();
            upgradePanelsPool = null;
        }

        if (pool != null && UnitsManager.IsHumanPerson(EssenceId)) {
            upgradePanelsPool = pool;
            // One panel per reached rank: with CurrentRank 3, panels for levels 1, 2 and 3 are
            // created.
            AddUpgradePanels(upgradeRecord.CurrentRank);
            if (upgradePanels.Count > 0) {
                // With panels present the content is top-anchored and offset by 116.5, the same Y
                // that leaving upgrade mode animates back to.
                scrollRect.content.pivot = new Vector2(0.5f, 1f);
                scrollRect.content.anchoredPosition = new Vector2(0, 116.5f);
            }
        } else {
            scrollRect.content.pivot = new Vector2(0.5f, 0.5f);
            scrollRect.content.anchoredPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// Levels start at 1, so a rank of 0 creates no panels.
    /// </summary>
    private void AddUpgradePanels(int totalLevelsNumber) {
        for (int i = 1; i <= totalLevelsNumber; i++) {
            AddUpgradePanel().Init(ItemsTarget, EssenceId, i);
        }
    }

    /// <summary>
    /// Borrows a hidden panel and wires its events. SetSiblingIndex(1) inserts each new panel right
    /// after the first child, so later levels stack above earlier ones: adding levels 1, 2, 3 gives
    /// the order 3, 2, 1 after that child.
    /// </summary>
    private UnitUpgradePanel AddUpgradePanel() {
        UnitUpgradePanel upgradePanel = upgradePanelsPool.Get();
        upgradePanel.transform.SetParent(scrollRect.content, false);
        upgradePanel.transform.SetSiblingIndex(1);
        upgradePanel.Hide();
        upgradePanel.EditButtonClicked += OnUpgradePanelEditButtonClicked;
        upgradePanel.ItemHasReachedPosition += OnUpgradePanelItemHasReachedPosition;
        upgradePanel.SetUpgradeButtonClicked += OnUpgradePanelSetUpgradeButtonClicked;
        upgradePanel.ItemInserted += OnUnitUpgradePanelItemInserted;
        upgradePanel.SlotCleared += OnUnitUpgradePanelSlotCleared;
        upgradePanels.Add(upgradePanel);
        return upgradePanel;
    }

    /// <summary>
    /// Returns null when no param panel shows this upgrade type, which the slot handlers check for.
    /// </summary>
    private UnitParamPanel GetParamPanel(UnitUpgradeManager.UpgradeType upgradeType) {
        return ParamPanels.FirstOrDefault(x => x.UnitUpgradeType == upgradeType);
    }

    /// <summary>
    /// Maps the cleared slot to its upgrade type for this creature and blanks that stat's preview,
    /// then shows the next-level caption only if some panel still has preview text.
    /// </summary>
    private void OnUnitUpgradePanelSlotCleared(int slotIndex) {
        UnitUpgradeManager.UpgradeType upgradeType = UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, creature);
        UnitParamPanel paramPanel = GetParamPanel(upgradeType);

        if (paramPanel != null) {
            paramPanel.SetEmptyValue();
            TextNextLevel.gameObject.SetActive(ParamPanels.Any(p => p.HaveNextLevelText));
        }
    }

    /// <summary>
    /// Previews the inserted item's contribution to the slot's stat at the given upgrade level,
    /// then updates the caption visibility the same way as clearing does.
    /// </summary>
    private void OnUnitUpgradePanelItemInserted(CollectableItem item, int slotIndex, int upgradeLevel) {
        UnitUpgradeManager.UpgradeType upgradeType = UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, creature);
        UnitParamPanel paramPanel = GetParamPanel(upgradeType);

        if (paramPanel != null) {
            paramPanel.SetNewValue(item.GetValue(upgradeType), upgradeLevel);
            TextNextLevel.gameObject.SetActive(ParamPanels.Any(p => p.HaveNextLevelText));
        }
    }

    /// <summary>
    /// Plays the upgrade animation on the param panel of each of the three slot types; Refresh is
    /// passed as the last callback of each call, so it can run once per panel.
    /// </summary>
    private void OnUpgradePanelSetUpgradeButtonClicked(UnitUpgradePanel panel) {
        for (int i = 0; i < 3; i++) {
            UnitUpgradeManager.UpgradeType upgradeType = UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature);
            UnitParamPanel paramPanel = GetParamPanel(upgradeType);
            paramPanel.AnimateUpgrade(() => { }, null, () => {
                Refresh();
            });

        }
    }

    /// <summary>
    /// Keeps only one panel in edit mode: a different panel being edited is cancelled and the card
    /// refreshed before the new panel is stored.
    /// </summary>
    private void OnUpgradePanelEditButtonClicked(UnitUpgradePanel panel) {
        if (editedUpgradePanel != null && editedUpgradePanel != panel) {
            editedUpgradePanel.CancelEditMode();
            Refresh();
        }

        editedUpgradePanel = panel;
    }

    private void OnUpgradePanelItemHasReachedPosition() {
        BlinkUnitIcon();
    }

    private void ClearUpgradePanels() {
        foreach (UnitUpgradePanel upgradePanel in upgradePanels) {
            upgradePanelsPool.ReturnObject(upgradePanel);
        }

        upgradePanels.Clear();
    }

    /// <summary>
    /// Level 0 means no level to show (locked units pass 0), so the icon is hidden and the text
    /// left unchanged.
    /// </summary>
    private void UpdateLevelIconText(int level) {
        lvlIcon.gameObject.SetActive(level != 0);
        if (level != 0) {
            lvlText.text = level.ToString();
        }
    }

    /// <summary>
    /// Always rereads the creature and unlock info from UnitsManager, so calling it after any
    /// external change shows current data. Units that are neither human person nor human item
    /// throw.
    /// </summary>
    public override void Refresh() {
        creature = UnitsManager.Instance.GetCreature(UnitId);
        unlockInfo = UnitsManager.Instance.GetUnitUnlockInfo(creature);
        isPerson = UnitsManager.IsHumanPerson(creature.UnitId);
        isItem = UnitsManager.IsHumanItem(creature.UnitId);

        if (!isPerson && !isItem) {
            throw new InvalidOperationException("Invalid UnitId: " + UnitId);
        }

        // Locked units show the hire view; unlocked ones show the hired view with level and
        // upgrade info.
        if (unlockInfo.IsLocked) {
            RefreshAsAvailableToHire();
        } else {
            RefreshAsHired();
        }

        CheckBuyUnitTutorial();

        // Golden units get the legendary border and the second level-icon section; None and
        // Regular share the plain look.
        switch (creature.UpgradeCategory) {
            case CreatureTemplate.CreatureUpgradeCategory.None:
            case CreatureTemplate.CreatureUpgradeCategory.Regular:
                legendaryBorder.gameObject.SetActive(false);
                selectorLevelIcon.ActiveSectionIndex = 0;
                break;
            case CreatureTemplate.CreatureUpgradeCategory.Golden:
                legendaryBorder.gameObject.SetActive(true);
                selectorLevelIcon.ActiveSectionIndex = 1;
                break;
        }
    }

    /// <summary>
    /// Shared part of both refresh paths. UpdateParamsPanels runs first because the number of
    /// panels it fills decides which param panels, debug buttons and stat lines stay visible. Debug
    /// buttons show only in debug simulation and when not denied; locked units and items deny them,
    /// so only hired persons get them.
    /// </summary>
    private void CommonRefresh(bool denyDebugButtons) {
        int unitParamPanelIndex = UpdateParamsPanels();
        bool enableDebugButtons = Settings.Instance.LocalSave.DebugSimulation && !denyDebugButtons;
        Caption.text = LocalizationManager.Instance.Get("unit." + UnitId);
        UpdateImageIcon();

        gridDebugButtonsStats.gameObject.SetActive(enableDebugButtons);
        HideExcessParamPanels(unitParamPanelIndex);
        HideExcessDebugButtons(enableDebugButtons, unitParamPanelIndex);
        UpdateStatsLines(unitParamPanelIndex);
        
        CostMana.Init(UnitsManager.Instance.GetUnitCost(UnitId));
        saleImage.Init(UnitId);
        discountStar.Init(UnitId);
        
        unitAbilitiesPanel.Refresh(UnitId);
    }

    /// <summary>
    /// Builds the hired view. The bottom section is chosen by priority: max level first, then
    /// golden automatic upgrade, then upgrade mode (which leaves the bottom untouched), then a
    /// missing bus level, and finally the normal upgrade section.
    /// </summary>
    private void RefreshAsHired() {
        CommonRefresh(isItem);

        // Golden units never get the change-stats button, even when their stats could be changed.
        if (UnitsManager.Instance.CanChangeUnitStats(creature.UnitId) && creature.UpgradeCategory != CreatureTemplate.CreatureUpgradeCategory.Golden) {
            buttonReset.gameObject.SetActive(true);
            CheckChangeUnitStatsTutorial();
        } else {
            buttonReset.gameObject.SetActive(false);
        }

        int currentLvl;
        bool maxLvlReached;
        GetLevelData(out currentLvl, out maxLvlReached);

        // The Use button is offered only while the unit is not already in the battle selection.
        if (!UnitsManager.Instance.UnitsSelectedForBattle.Contains(creature.UnitId)) {
            RefreshMiddleButton(MiddleButtonType.Use);
        } else {
            RefreshMiddleButton(MiddleButtonType.None);
        }


        UpdateLevelText(currentLvl);
        UpdateLevelIconText(currentLvl);
        // Turned off for hired units; RefreshAsAvailableToHire turns it on for locked ones.
        unitIconMaterial.enabled = false;
        if (maxLvlReached) {
            RefreshBottomMaxLevel();
            return;
        }
        int upgradeCost;
        int upgradeLevel;
        bool needBusLevel;
        GetUpgradeData(out upgradeCost, out upgradeLevel, out needBusLevel);


        if (creature.UpgradeCategory == CreatureTemplate.CreatureUpgradeCategory.Golden) {
            RefreshBottomAutomaticUpgrade();
            return;
        }

        if (upgradeModeEnabled) {
            return;
        }
        if (needBusLevel) {
            RefreshBottomNeedBusLevel(upgradeLevel);
            return;
        }
        // Persons are grayed out when their reserved items don't allow a level-up; items are never
        // grayed.
        bool isGrayScaleActive = !isItem && !Menu.ReservedItems.CanLevelUp(UnitId);
        RefreshBottomUpgradable(upgradeCost, isGrayScaleActive, currentLvl);

        CheckUpgradeTutorialBalloon();
    }

    /// <summary>
    /// Fills the three small stat panels from the items reserved for this unit in slot order; slots
    /// past the reserved count get null, so with two items the third panel gets null.
    /// </summary>
    private void RefreshUpgradedParams() {
        List<CollectableItem> itemsUpgrade = Menu.ReservedItems.GetItems(UnitId);

        for (int i = 0; i < 3; i++) {
            CollectableItem itemIUpgrade = i >= itemsUpgrade.Count ? null : itemsUpgrade[i];

            UnitUpgradeManager.UpgradeType upgradeType = UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature);

            smallCharPanels[i].Init(upgradeType, itemIUpgrade);
        }
    }

    /// <summary>
    /// The upgrade tutorial balloon needs the card active, no buy balloon pending for any human
    /// person, the tutorial not yet passed and an upgradable human person.
    /// </summary>
    protected override bool CanShowUpgradeTutorialBalloon() {
        if (!IsContentActive) {
            return false;
        }

        if (MapController.Instance.UnitUpgradeBalloonController.NeedBuyBalloonForAnyHumanPerson()) {
            return false;
        }

        if (TutorialStorage.Instance.IsTutorialPassed("tutorialUnitsUpgrade")) {
            return false;
        }

        return UnitsManager.IsHumanPerson(UnitId) && UnitsManager.Instance.CanUpgradeHumanUnit(UnitId);
    }

    /// <summary>
    /// Shows or hides the buy balloon for this unit; creature is null-checked because the balloon
    /// controller event can fire before the first Refresh.
    /// </summary>
    private void CheckBuyUnitTutorial() {
        bool flag = IsContentActive && creature != null && MapController.Instance.UnitUpgradeBalloonController.NeedBuyBalloonForHumanPerson(creature.UnitId);

        MapController.Instance.BalloonMsgManager.CheckBalloon(flag, ref tutorialBuyUnitMessage, BuyUnitTutorialBalloonSpawner);
    }

    /// <summary>
    /// Unlike the buy check, this asks about any human person, not only the one on this card.
    /// </summary>
    private void CheckChangeUnitStatsTutorial() {
        bool flag = IsContentActive && creature != null && MapController.Instance.UnitUpgradeBalloonController.NeedUnitChangeStatBalloonForAnyHumanPerson();

        MapController.Instance.BalloonMsgManager.CheckBalloon(flag, ref tutorialChangeUnitStatsMessage, ChangeUnitStatsTutorialBalloonSpawner);
    }

    [UsedImplicitly]
    private BalloonMessage BuyUnitTutorialBalloonSpawner() {
        string text = LocalizationManager.Instance.Get("gui.balloon.buyUnitTutorial.unitCard");

        return MapController.Instance.BalloonMsgManager.SpawnBalloon(text, buttonHire.transform, Corners.CornerType.Bottom);
    }

    [UsedImplicitly]
    private BalloonMessage ChangeUnitStatsTutorialBalloonSpawner() {
        string text = LocalizationManager.Instance.Get("gui.balloon.changeUnitTutorial.btn.change");

        return MapController.Instance.BalloonMsgManager.SpawnBalloon(text, buttonReset.transform, Corners.CornerType.Bottom);
    }

    /// <summary>
    /// Builds the locked view: level 0, hidden level icon, no change-stats button. The Hire button
    /// appears only when the unit can be bought with in-game currency; the bottom shows the bundle
    /// section first, then the weekly event section, else an empty, shorter section.
    /// </summary>
    private void RefreshAsAvailableToHire() {
        CommonRefresh(true);


        UpdateLevelText(0);
        UpdateLevelIconText(0);
        unitIconMaterial.enabled = true;
        buttonReset.gameObject.SetActive(false);

        bool canBuyForMoney = UnitsManager.Instance.CanGetLockedUnitByInGameCurrency(creature);
        if (canBuyForMoney) {
            RefreshMiddleButton(MiddleButtonType.Hire);
        } else {
            RefreshMiddleButton(MiddleButtonType.None);
        }

        bool isBundle = UnitsManager.Instance.CanGetLockedUnitByBundle(creature);
        bool isWeekly = UnitsManager.Instance.CanGetLockedUnitByWeeklyEvent(creature);
        if (isBundle) {
            RefreshBottomExclusive(canBuyForMoney);
        } else if (isWeekly) {
            RefreshBottomWeeklyEvent();
        } else { // isShop
            RefreshBottomEmpty();
        }
    }

    /// <summary>
    /// Persons take their sprite from the X2 unit sheet and items from the item sheet, looked up by
    /// the unit id's enum name; the icon is then exposed to the base class as EssenceImage.
    /// </summary>
    private void UpdateImageIcon() {
        SpriteHolder spriteHolder = !isPerson ? spriteHolderHumanItem : spriteHolderUnitsX2;
        unitIcon.sprite = spriteHolder.GetSprite(UnitId.ToString());
        unitIcon.SetNativeSize();
        EssenceImage = unitIcon;
    }

    /// <summary>
    /// Shows the minus and plus buttons only for filled param panels (index below the filled
    /// count); indexes with no debug button are skipped.
    /// </summary>
    private void HideExcessDebugButtons(bool enableDebugButtons, int unitParamPanelIndex) {
        if (!enableDebugButtons) {
            return;
        }
        for (int i = 0; i < ParamPanels.Count; i++) {
            if (i >= debugButtonsMinus.Count) {
                continue;
            }
            debugButtonsMinus[i].gameObject.SetActive(i < unitParamPanelIndex);
            debugButtonsPlus[i].gameObject.SetActive(i < unitParamPanelIndex);
        }
    }

    /// <summary>
    /// Returns how many param panels were filled; only those first panels are checked for
    /// next-level text, so hidden leftovers from a previous unit can't show the caption.
    /// </summary>
    private int UpdateParamsPanels() {
        int unitParamPanelIndex = !isPerson ? InitHumanItemsParamPanels(creature) : InitHumanParamPanels(creature);

        TextNextLevel.gameObject.SetActive(ParamPanels.Take(unitParamPanelIndex).Any(p => p.HaveNextLevelText));
        return unitParamPanelIndex;
    }

    /// <summary>
    /// Hire sets the price and glow for the buy currency; Use only sets its label; None changes no
    /// text. In upgrade mode both buttons stay hidden whatever the state.
    /// </summary>
    private void RefreshMiddleButton(MiddleButtonType state) {
        switch (state) {
            case MiddleButtonType.Hire:
                int cost = UnitsManager.Instance.GetCost(creature.UnitId);
                SetCostForButtonWithGlow(creature.BuyCondition.Currency, hireButton, buttonHire, cost);
                textHire.text =  LocalizationManager.Instance.Get("gui.menu.upgrade.hire");
                break;
            case MiddleButtonType.Use:
                textButtonUse.text = LocalizationManager.Instance.Get("gui.btn.use");
                break;
        }

        buttonUse.gameObject.SetActive(state == MiddleButtonType.Use && !upgradeModeEnabled);
        buttonHire.gameObject.SetActive(state == MiddleButtonType.Hire && !upgradeModeEnabled);
    }

    /// <summary>
    /// The slots exist only for persons. The caption shows the next level, so a unit at level 4
    /// shows an upgrade to level 5.
    /// </summary>
    private void RefreshBottomUpgradable(int upgradeCost, bool isGrayScaleActive, int lvl) {
        upgradeSlotsHolder.gameObject.SetActive(isPerson);

        if (isPerson) {
            InitSlots(3);
        }

        RefreshUpgradedParams();

        textUpgradeToLevel.text = string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.upgradeToLvl"), lvl + 1);
        SetUpgradeCost(upgradeCost, isGrayScaleActive);

        BottomPartsSelector.ActiveSectionIndex = (int)SectionType.Upgradable;
        SetBottomSectionMinHeight();
    }

    /// <summary>
    /// Shares the section index with max level; this variant adds the hint text and the bus menu
    /// button.
    /// </summary>
    private void RefreshBottomNeedBusLevel(int needBusLevel) {
        textNeedBusLevel.text = string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.needBusLevel"), needBusLevel);

        textUnderNeedBusLevel.gameObject.SetActive(true);
        textUnderNeedBusLevel.text = LocalizationManager.Instance.Get("gui.menu.upgrade.tryUpgradeBus");
        busButtonHolder.gameObject.SetActive(true);

        BottomPartsSelector.ActiveSectionIndex = (int)SectionType.NeedBusLevel;

        SetBottomSectionMinHeight();
    }

    /// <summary>
    /// Reuses the need-bus-level section, hiding its hint and bus button and showing only the
    /// max-level text.
    /// </summary>
    private void RefreshBottomMaxLevel() {
        textNeedBusLevel.text = LocalizationManager.Instance.Get("gui.menu.upgrade.maxLevelReached");
        textUnderNeedBusLevel.gameObject.SetActive(false);
        busButtonHolder.gameObject.SetActive(false);

        BottomPartsSelector.ActiveSectionIndex = (int)SectionType.MaxLevel;
        SetBottomSectionMinHeight();
    }

    private void RefreshBottomExclusive(bool availableByCoins) {
        ExclusiveUnitSection section = exclusiveSection.GetInstance<ExclusiveUnitSection>();
        section.Refresh(ExclusiveUnitSection.SectionType.ShopBundle, new ExclusiveUnitSection.Options {
            AvailableByCoins = availableByCoins
        });
        BottomPartsSelector.ActiveSectionIndex = (int)SectionType.Exclusive;

        SetBottomSectionMinHeight();
    }

    private void RefreshBottomAutomaticUpgrade() {
        BottomPartsSelector.ActiveSectionIndex = (int)SectionType.AutomaticUpgrade;

        SetBottomSectionMinHeight();
    }

    /// <summary>
    /// Only units locked by the NeedWinEvent flag are expected here; any other lock combination
    /// throws with the unit id and its flags.
    /// </summary>
    private void RefreshBottomWeeklyEvent() {
        if (unlockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedWinEvent)) {
            exclusiveSection.GetInstance<ExclusiveUnitSection>().Refresh(ExclusiveUnitSection.SectionType.Event);
            BottomPartsSelector.ActiveSectionIndex = (int)SectionType.Exclusive;
            SetBottomSectionMinHeight();
        } else {
            throw new Exception("Refresh bottom any locker, but no suitable locking flag: " + creature.UnitId + " " + unlockInfo.LockedFlags);
        }
    }

    private void RefreshBottomEmpty() {
        
        BottomPartsSelector.ActiveSectionIndex = (int)SectionType.EmptySpace;
        SetBottomSectionMinHeight(true);
    }

    /// <summary>
    /// 68 is the normal bottom height and also the value upgrade mode restores when it closes; the
    /// empty section uses 18.
    /// </summary>
    private void SetBottomSectionMinHeight(bool empty = false) {
        bottomSection.minHeight = !empty ? 68 : 18;
    }

    /// <summary>
    /// Persons read their rank and max-level state from UnitUpgradeManager and items from
    /// BattleItemUpgradeManager; any other unit throws.
    /// </summary>
    private void GetLevelData(out int lvl, out bool maxLvlReached) {
        if (isPerson) {
            lvl = UnitUpgradeManager.Instance.GetRecord(UnitId).CurrentRank;
            maxLvlReached = UnitUpgradeManager.Instance.IsMaxLevelReached(UnitId);
        } else if (isItem) {
            lvl = BattleItemUpgradeManager.Instance.GetCurrentLevel(UnitId);
            maxLvlReached = BattleItemUpgradeManager.Instance.IsMaxLevelReached(UnitId);
        } else {
            throw new Exception("Unexpected unit: " + UnitId);
        }
    }

    /// <summary>
    /// For persons the needed bus level comes from the next requirement: a requirement at level 5
    /// with the bus at level 4 sets needBusLevel, and 5 is shown. Items report the next level as
    /// current + 1 and ask their own manager whether a newer bus is needed.
    /// </summary>
    private void GetUpgradeData(out int upgradeCost, out int upgradeLevel, out bool needBusLevel) {
        if (isPerson) {
            UnitUpgradeManager.UnitUpgradeRequirement nextRequirement = UnitUpgradeManager.Instance.GetRequirement(UnitId);
            upgradeCost = nextRequirement.UpgradeCost;
            upgradeLevel = nextRequirement.UpgradeLevel;
            needBusLevel = upgradeLevel > BusManager.Instance.Level;
            return;
        }

        if (isItem) {
            upgradeCost = BattleItemUpgradeManager.Instance.GetUpgradeCost(UnitId);
            upgradeLevel = BattleItemUpgradeManager.Instance.GetCurrentLevel(UnitId) + 1;
            needBusLevel = BattleItemUpgradeManager.Instance.NeedNewBusLevelToUpgrade(UnitId);
            return;
        }

        throw new Exception("Unexpected unit: " + UnitId);
    }

    /// <summary>
    /// Fills five panels in order: health, weapon damage when the creature has a weapon or plain
    /// damage otherwise, speed, attack cooldown and prepare time; it always returns 5.
    /// </summary>
    private int InitHumanParamPanels(CreatureTemplate creature) {
        int index = 0;

        ParamPanels[index++].Init(creature, UnitUpgradeManager.UpgradeType.Health);

        if (creature.Weapon != null) {
            ParamPanels[index++].Init(creature, UnitUpgradeManager.UpgradeType.WeaponDamage);
        } else {
            ParamPanels[index++].Init(creature, UnitUpgradeManager.UpgradeType.Damage);
        }
        ParamPanels[index++].Init(creature, UnitUpgradeManager.UpgradeType.Speed);
        ParamPanels[index++].Init(creature, UnitUpgradeManager.UpgradeType.AttackCooldown);
        ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
      
        return index;
    }

    /// <summary>
    /// Fills the panels listed for each item type and returns their count (3 for barrel, medkit,
    /// generator and nitrogen, 4 for turret and molotov, 5 for the red barrel). The availability
    /// flag is passed to each upgradable stat; unknown items throw.
    /// </summary>
    private int InitHumanItemsParamPanels(CreatureTemplate creature) {
        int index = 0;
        bool upgrade = UnitsManager.Instance.IsHumanUnitAvailable(creature);

        switch (creature.UnitId) {
            case CreatureTemplate.CreatureType.item_barrel:
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.HitPoints, upgrade);
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.ExplosionDamageIn, upgrade);
                ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;
            case CreatureTemplate.CreatureType.item_medkit:
                ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.Radius);
                ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.TickHeal, upgrade);
                break;
            case CreatureTemplate.CreatureType.item_generator:
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.Health, upgrade);
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.ManaGenValue, upgrade);
                ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;
            case CreatureTemplate.CreatureType.item_turret:
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.ExplosionDamageIn, upgrade);
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.Shots, upgrade);
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.Health, upgrade);
                ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;
            case CreatureTemplate.CreatureType.item_molotov:
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.TickDamageOut, upgrade);
                ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.Duration);
                ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.Radius);
                ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;
            case CreatureTemplate.CreatureType.item_red_barrel:
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.ExplosionDamageIn, upgrade);
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.ExplosionDamageOut, upgrade);
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.TickDamageOut, upgrade);
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.Health, upgrade);
                ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;
            case CreatureTemplate.CreatureType.item_nitrogen:
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.FreezeDuration, upgrade);
                ParamPanels[index++].Init(creature, BattleItemUpgradeManager.UpgradeType.Health, upgrade);
                ParamPanels[index++].Init(creature, UnitParamPanel.ParamType.PrepareTime);
                break;
            default:
                throw new InvalidOperationException("Unexpected UnitId: " + creature.UnitId);
        }
        return index;
    }

    /// <summary>
    /// Removes the items reserved for this unit and refreshes so the slots and stat previews empty.
    /// </summary>
    protected void ResetSlots() {
        CloseEveryInfoBalloons();
        Menu.ReservedItems.RemoveItems(creature.UnitId);
        Refresh();
    }

    /// <summary>
    /// Closes this menu without restoring earlier menus, opens the team menu if it isn't showing,
    /// then points it at this unit.
    /// </summary>
    private void OnButtonUseClicked() {
        Menu.RaiseMenuClosedWithOptions(CommonMenu.CloseOptions.BlockRestoringMenus);
        TeamMenu teamMenu = MenuManager.Instance.GetMenu<TeamMenu>();
        if (!teamMenu.IsShowing) {
            MenuManager.Instance.Present<TeamMenu>(delegate (TeamMenu m) {
                m.Init();
            }, MenuManager.PresentMenuOptions.None);
        }
        teamMenu.ShowUnitToUsePanel(UnitId);
    }

    /// <summary>
    /// Upgrading a locked unit is a usage error and throws; persons and items then follow different
    /// paths.
    /// </summary>
    protected override void OnUpgradeButtonClicked() {
        if (unlockInfo.IsLocked) {
            throw new Exception("Trying to upgrade locked unit: " + creature.UnitId);
        }
        if (UnitsManager.IsHumanPerson(UnitId)) {
            OnUpgradeUnitButtonClicked();
            return;
        }
        OnUpgradeItemButtonClicked();
    }

    /// <summary>
    /// Checks run in order (bus level with a warning, items inserted, enough money), and the first
    /// failure stops the upgrade. addOffset is true only when a following requirement exists and
    /// the current bus level already meets it.
    /// </summary>
    private void OnUpgradeUnitButtonClicked() {
        UnitUpgradeManager.UnitUpgradeRequirement nextRequirement = UnitUpgradeManager.Instance.GetRequirement(UnitId);
        bool condition = nextRequirement.UpgradeLevel > BusManager.Instance.Level;
        if (condition) {
            WarningMessageManager.Instance.ShowMessage(string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.needBusLevel"), nextRequirement.UpgradeLevel));
            return;
        }
        if (!AreItemsInserted()) {
            return;
        }
        if (!IsEnoughMoney(nextRequirement.UpgradeCost)) {
            return;
        }
        UnitUpgradeManager.UnitUpgradeRequirement upgradeRequirement = UnitUpgradeManager.Instance.GetNextRequirement(UnitId);
        bool addOffset = upgradeRequirement != null && upgradeRequirement.UpgradeLevel <= BusManager.Instance.Level;

        ((RectTransform)scrollRect.content.transform).SetPivot(new Vector2(0.5f, 1f));
        // Maps each slot's upgrade type to the text of its small stat panel, giving the animation
        // the labels to change.
        Dictionary<UnitUpgradeManager.UpgradeType, TextV2> changedParams = new Dictionary<UnitUpgradeManager.UpgradeType, TextV2>();

        for (int i = 0; i < 3; i++) {
            changedParams.Add(UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature), smallCharPanels[i].Text);
        }
        AnimateUpgrade(true, addOffset, changedParams);
    }

    /// <summary>
    /// The warning asks for the next bus level, one above the current one.
    /// </summary>
    private void OnUpgradeItemButtonClicked() {
        bool condition = BattleItemUpgradeManager.Instance.NeedNewBusLevelToUpgrade(UnitId);
        if (condition) {
            WarningMessageManager.Instance.ShowMessage(string.Format(LocalizationManager.Instance.Get("gui.menu.upgrade.needBusLevel"), BusManager.Instance.Level + 1));
            return;
        }
        if (!IsEnoughMoney(BattleItemUpgradeManager.Instance.GetUpgradeCost(UnitId))) {
            return;
        }
        AnimateUpgrade(true, false);
    }

    /// <summary>
    /// The clicked button's index in its list selects the param panel with the same index; inactive
    /// or non-upgradable panels ignore the click. Each click changes the stat by one step and
    /// refreshes.
    /// </summary>
    private void OnDebugButtonStatClicked(Button button, bool add) {
        List<Button> debugButtons = add ? debugButtonsPlus : debugButtonsMinus;

        int index = debugButtons.IndexOf(button);

        UnitParamPanel paramPanel = ParamPanels[index];

        if (!paramPanel.gameObject.activeSelf) {
            return;
        }

        if (paramPanel.CurrentPanelType != UnitParamPanel.PanelType.UnitUpgradableParam) {
            return;
        }

        UnitUpgradeManager.UpgradeType upgradeType = paramPanel.UnitUpgradeType;

        UnitUpgradeManager.Instance.DebugChangeStat(UnitId, upgradeType, add ? 1 : -1);
        Refresh();
    }

    private void OnResetStatsButtonClicked() {
        ResetSlots();
        Refresh();
    }

    /// <summary>
    /// Only persons have the change-stats mode; the click marks the tutorial as progressed and
    /// closes its balloon before switching mode.
    /// </summary>
    private void OnChangeUnitStatsButtonClicked() {
        if (!isPerson) {
            throw new InvalidOperationException("Unexpected UnitId: " + creature.UnitId + ". Humans Items not supported");
        }

        TutorialStorage.Instance.UpdateTutorial("tutorialChangeUnitStats");

        if (tutorialChangeUnitStatsMessage != null) {
            tutorialChangeUnitStatsMessage.Close();
        }

        SwitchMenuMode();
    }

    private void OnUpgradeFadeButtonClicked() {
        SwitchMenuMode();
    }

    /// <summary>
    /// Upgrade mode is defined as swipe disabled, so the two flags always flip together. Any
    /// running switch is killed first, so fast repeated taps jump straight into the new direction.
    /// </summary>
    private void SwitchMenuMode() {
        SwipeHandler.IsEnabled = !SwipeHandler.IsEnabled;
        upgradeModeEnabled = !SwipeHandler.IsEnabled;

        upgradeFade.gameObject.SetActive(upgradeModeEnabled);

        TweenUtils.KillAndNull(ref switchMenuModeSequence);

        // Entering: the scroll view is enabled, middle buttons hidden, the coin bar sent back and
        // slots refreshed. The sequence shows panels over 0.2 s, waits 0.2 s, turns on the bottom
        // mask and shrinks the bottom to height 0 in 0.1 s.
        if (upgradeModeEnabled) {
            scrollRect.enabled = upgradeModeEnabled;

            RefreshMiddleButton(MiddleButtonType.None);
            MenuManager.Instance.MoveBarToBack(MenuManager.Bar.CoinsBar);

            for (int i = 0; i < upgradePanels.Count; i++) {
                upgradePanels[i].RefreshSlots();
            }

            switchMenuModeSequence = DOTween.Sequence()
                .AppendCallback(() => {
                    foreach (UnitUpgradePanel upgradePanel in upgradePanels) {
                        upgradePanel.Show(0.2f);
                    }
                }).AppendInterval(0.2f)
                .AppendCallback(() => { bottomSectionMask.enabled = true; })
                .Append(DOTween.To(() => bottomSection.minHeight, (newMinHeight) => { bottomSection.minHeight = newMinHeight; }, 0, 0.1f))
                .OnKill(() => switchMenuModeSequence = null);

            // The content height is measured when the sequence is built; content shorter than the
            // HUD is recentered so a short list sits in the middle.
            Rect scrollContentRect = scrollRect.content.rect;
            if (scrollContentRect.height < ScreenUtils.GetHUDHeight()) {
                switchMenuModeSequence.AppendCallback(() => {
                    ((RectTransform)scrollRect.content.transform).SetPivot(new Vector2(0.5f, 0.5f));
                });
            }

            // Grows the viewport to fill the HUD minus a 20 px margin: with a HUD 1280 high and a
            // viewport 400 high, the size delta becomes 860.
            switchMenuModeSequence.Append(scrollRect.viewport.DOSizeDelta(new Vector2(0, ScreenUtils.GetHUDHeight() - scrollRect.viewport.rect.height - 20), 0.1f));
        } else {
            if (editedUpgradePanel != null) {
                editedUpgradePanel.CancelEditMode();
            }

            MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);

            switchMenuModeSequence = DOTween.Sequence()
                .Append(scrollRect.viewport.DOSizeDelta(Vector2.zero, 0.1f))
                .AppendCallback(() => {
                    ((RectTransform)scrollRect.content.transform).SetPivot(new Vector2(0.5f, 1f));

                    foreach (UnitUpgradePanel upgradePanel in upgradePanels) {
                        upgradePanel.Hide(0.2f);
                    }
                }).Append(DOTween.To(() => bottomSection.minHeight, (newMinHeight) => { bottomSection.minHeight = newMinHeight; }, 68, 0.2f))
                .AppendCallback(() => { bottomSectionMask.enabled = false; })
                .Append(scrollRect.content.DOAnchorPosY(116.5f, 0.2f))
                .OnComplete(() => {
                    scrollRect.enabled = upgradeModeEnabled;
                    Refresh();
                }).OnKill(() => switchMenuModeSequence = null);
        }
    }

    /// <summary>
    /// Used by the bus button and by the automatic upgrade section; other menus are hidden and
    /// restored when the bus menu closes.
    /// </summary>
    private void OnButtonOpenBusMenuClicked() {
        MenuManager.Instance.Present<BusUpgradeMenu>(null, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
    }

    /// <summary>
    /// Event sections open the weekly event menu and require the feature to be available; bundle
    /// sections open the offer menu on the active shop bundle. Other section types throw.
    /// </summary>
    private void OnExclusiveSectionButtonClicked(ExclusiveUnitSection section) {
        switch (section.CurrentSectionType) {
            case ExclusiveUnitSection.SectionType.Event:
                if (!WeeklyEventManager.Instance.IsFeatureAvailable) {
                    throw new Exception("Trying to open weekly event menu, but event feature is not available");
                }
                MenuManager.Instance.Present<WeeklyEventMenu>(null, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
                break;
            case ExclusiveUnitSection.SectionType.ShopBundle:
                Debug.Log("::::::::::UnitUpgradeContent.OnExclusiveSectionButtonClicked::::");
                MenuManager.Instance.Present<OfferMenu>(delegate (OfferMenu m) {
                    m.InitActiveShopBundle();
                }, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
                break;
            default:
                throw new Exception("Unexpected section: " + section.CurrentSectionType);
        }
    }

    /// <summary>
    /// First checks and spends the unit's cost in its buy currency through ShopUtils; the actual
    /// currency removal is passed to SetUnitBought as the claim callback. The coin amount is
    /// reported only for coin purchases and is 0 otherwise.
    /// </summary>
    private void OnButtonHireClicked() {
        int cost = UnitsManager.Instance.GetCost(creature.UnitId);
        QuestReward spendReward = new QuestReward();
        spendReward.Currencies[creature.BuyCondition.Currency] = cost;
        if (!ShopUtils.TrySpendCurrency(spendReward, true, false)) {
            return;
        }
        UnitsManager.UnitBuyMethod unitBuyMethod = UnitsManager.Instance.IGCToUBM(creature.BuyCondition.Currency);
        int coins = creature.BuyCondition.Currency != Currency.Coin ? 0 : cost;
        Action onClaimShow = delegate () {
            MoneyManager.Instance.RemoveCurrency(creature.BuyCondition.Currency, cost);
        };
        bool purchaseProcessed = UnitsManager.Instance.SetUnitBought(UnitId, true, unitBuyMethod, onClaimShow, coins);

        // A new person also gets its first upgrade at the current bus level; afterwards the card
        // refreshes and plays sound, blink and shake feedback. A failed purchase throws.
        if (purchaseProcessed) {
            if (UnitsManager.IsHumanPerson(UnitId)) {
                TutorialStorage.Instance.UpdateTutorial("tutorialBuyUnit");

                UnitUpgradeManager.Instance.Upgrade(UnitId, UnitsManager.Instance.GetUpgradeCategory(UnitId), BusManager.Instance.Level);
            }

            Refresh();
            SoundManager.Instance.TryPlayOn<SoundsMap>(delegate (SoundsMap m) {
                m.GainRankOrUnit();
            });
            BlinkUnitIcon();

            new ShakeAnimation().Shake(transform, transform.localPosition, 3);
        } else {
            throw new InvalidOperationException("Failed to buy unit for coins, unit: " + UnitId);
        }
    }

    /// <summary>
    /// The real upgrade is applied here, after the base animation finishes, and the card is then
    /// refreshed and the menu flagged to sync when it hides.
    /// </summary>
    protected override void OnUpgradeAnimationCompleted() {
        base.OnUpgradeAnimationCompleted();
        bool isHuman = UnitsManager.IsHumanPerson(UnitId);
        if (isHuman) {
            OnHumanUpgradeAnimationCompleted();
        } else {
            OnItemUpgradeAnimationCompleted();
        }

        Refresh();
        Menu.SetNeedSyncOnHide();
    }

    /// <summary>
    /// The new level is read before Upgrade raises the rank, so a unit at rank 3 gets a panel for
    /// level 4. In upgrade mode the new panel is shown and shifted one way while all older panels
    /// shift the other way.
    /// </summary>
    private void OnHumanUpgradeAnimationCompleted() {
        int newLevel = UnitUpgradeManager.Instance.GetRecord(UnitId).CurrentRank + 1;

        UnitUpgradeManager.Instance.Upgrade(UnitId, (UnitReservedItems)Menu.ReservedItems);

        UnitUpgradePanel newPanel = AddUpgradePanel();
        newPanel.Init(ItemsTarget, EssenceId, newLevel);

        if (upgradeModeEnabled) {
            newPanel.Show();
            newPanel.Shift(0.3f, true);

            IEnumerable<UnitUpgradePanel> othersPanels = upgradePanels.Except(new List<UnitUpgradePanel> { newPanel });
            foreach (UnitUpgradePanel panel in othersPanels) {
                panel.Shift(0.3f, false);
            }
        }
    }

    private void OnItemUpgradeAnimationCompleted() {
        BattleItemUpgradeManager.Instance.Upgrade(UnitId);
    }

    /// <summary>
    /// A slot accepts an item only if it works for this creature and gives a non-zero value for the
    /// upgrade type mapped to that slot.
    /// </summary>
    protected override bool CanInsertItemInSlot(int slotIndex, CollectableItem item) {
        if (!item.IsEffectiveForUnit(creature)) {
            return false;
        }

        return item.GetValue(UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, creature)) != 0
            ;
    }

    /// <summary>
    /// Explains why an item was refused: unsuitable for this unit, or lacking the stat that the
    /// slot needs.
    /// </summary>
    protected override void OnDisabledPutItemPanelPressed(int slotIndex, PutItemPanel panel) {
        CollectableItem collectableItem = panel.ItemObject.Item;

        if (!collectableItem.IsEffectiveForUnit(creature)) {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.putitem.unsuitable"));
            return;
        }

        string text = LocalizationManager.Instance.Get("gui.menu.putitem.needItemWithParam");
        string textParamName = LocalizationManager.Instance.Get("gui.menu.upgrade." + UnitUpgradeManager.GetUpgradeTypeForSlot(slotIndex, creature));

        WarningMessageManager.Instance.ShowMessage(string.Format(text, textParamName));
    }

    private void CheckTutorialBalloons() {
        CheckBuyUnitTutorial();
        CheckUpgradeTutorialBalloon();
        CheckChangeUnitStatsTutorial();
    }

    /// <summary>
    /// Re-evaluates the tutorial balloons, claims a unit waiting to be claimed, and marks the unit
    /// as seen.
    /// </summary>
    protected override void OnActivated() {
        base.OnActivated();
        
        CheckTutorialBalloons();

        if (UnitsManager.Instance.GetUnitUnlockInfo(creature).State == UnitsManager.UnitUnlockState.NeedClaim) {
            UnitsManager.Instance.ClaimUnit(UnitId);
        }

        UnitsManager.Instance.SetUnitShowed(creature.UnitId);
    }

    /// <summary>
    /// Leaves upgrade mode at once without animating: swiping, the coin bar, the fade, scrolling
    /// and the viewport size go back to their normal state before the base class deactivates.
    /// </summary>
    protected override void OnDeactivated() {


        if (upgradeModeEnabled) {
            upgradeModeEnabled = false;
            if (editedUpgradePanel != null) {
                editedUpgradePanel.CancelEditMode();
            }

            MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);
            
            SwipeHandler.IsEnabled = true;
            upgradeFade.gameObject.SetActive(false);
            scrollRect.enabled = false;


            scrollRect.viewport.sizeDelta = Vector2.zero;
        }

        base.OnDeactivated();

        CheckTutorialBalloons();
    }
    protected override string GetButtonInfoDescription()
    {
        return LocalizationManager.Instance.Get("unit.description." + UnitId);
    }

    /// <summary>
    /// Also closes the balloons of the abilities panel, which requests this through
    /// RequestCloseBalloons.
    /// </summary>
    protected override void CloseEveryInfoBalloons() {
        base.CloseEveryInfoBalloons();

        unitAbilitiesPanel.CloseBalloons();
    }

    /// <summary>
    /// MapController.Instance is null-checked before unsubscribing, and any running mode switch is
    /// killed so its callbacks can't reach this destroyed card.
    /// </summary>
    protected override void OnDestroy() {
        if (MapController.Instance != null) {
            MapController.Instance.UnitUpgradeBalloonController.StateChanged -= CheckBuyUnitTutorial;
            MapController.Instance.UnitUpgradeBalloonController.StateChanged -= CheckChangeUnitStatsTutorial;
        }

        TweenUtils.KillAndNull(ref switchMenuModeSequence);

        base.OnDestroy();
    }
}
