/*
 * Three UI helpers. CommonUIPrefabs is an asset that exposes two prefab references through a
 * static Instance, which stays null until Init is called on a loaded asset. ElemsSwitcher reacts
 * to GameController's BattleEnded event by fading chosen canvas groups and switching off the hire
 * and pause buttons. UnitUpgradeBalloonController subscribes to several singleton events when
 * constructed and funnels them all into one StateChanged event. It also answers whether buy,
 * upgrade or stat-change balloons should show, and Dispose must be called to undo its
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CommonUIPrefabs : ScriptableObject {         
    
   
    [SerializeField]
    private RectTransform empty;
    public RectTransform Empty { get => empty; }

    [SerializeField]
    private Image image;
    public Image Image { get => image; }

    public static CommonUIPrefabs Instance { get; private set; }

    /// <summary>
    /// The last call wins: Instance points to whichever asset called Init most recently.
    /// </summary>
    public void Init() {
        Instance = this;
    }

}

public class ElemsSwitcher : MonoBehaviour {

    [SerializeField] private GameObject unitsPanel;
    [SerializeField] private Button pauseButton;
    [SerializeField] private List<CanvasGroup> groupsToHide = new List<CanvasGroup>();

    /// <summary>
    /// Subscribes in Start, so GameController.Instance must exist by then; a null Instance here
    /// throws.
    /// </summary>
    private void Start() {
        GameController.Instance.BattleEnded += OnBattleEnded;
    }

    /// <summary>
    /// The null check covers teardown after the controller is already gone. Unsubscribing stops the
    /// event from calling into this destroyed component.
    /// </summary>
    private void OnDestroy() {
        if (GameController.Instance != null) {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }

    private void OnBattleEnded() {
        HideElems();
        DisableButtons();
    }

    /// <summary>
    /// DOFade tweens each group's alpha to 0 over 0.3 seconds. It leaves interactable and raycast
    /// settings unchanged, so input is cut only by DisableButtons.
    /// </summary>
    private void HideElems() {
        for (int i = 0; i < groupsToHide.Count; i++) {
            groupsToHide[i].DOFade(0, 0.3f);
        }
    }

    private void DisableButtons() {
        // GetComponentsInChildren skips inactive objects by default, so hire buttons under
        // inactive children stay enabled.
        foreach (CommonHireButton button in unitsPanel.GetComponentsInChildren<CommonHireButton>()) {
            button.enabled = false;
        }
        pauseButton.enabled = false;
    }

}

public class UnitUpgradeBalloonController : IDisposable {

    /// <summary>
    /// Starts with an empty handler so it can be invoked without a null check.
    /// </summary>
    public event Action StateChanged = () => {};

    /// <summary>
    /// Each subscription ties this instance to a long-lived singleton. Dispose removes the same
    /// seven handlers, and until it runs they stay attached.
    /// </summary>
    public UnitUpgradeBalloonController() {
        TutorialStorage.Instance.TutorialPassed += OnTutorialPassed;
        ItemStorage.Instance.ItemChanged += OnItemsChanged;
        MoneyManager.Instance.CurrencyVisualChanged[InGameCurrencies.Coins] += OnCoinsChanged;
        UnitsManager.Instance.UnitLockingChanged += OnUnitLockingChanged;
        BusManager.Instance.BusUpgraded += OnBusUpgraded;
        UnitsManager.Instance.NeedCheckUnitsCost += OnCostChanged;
        RankStorage.Instance.RewardTaken += OnRankRewardTaken;
    }

    public void Dispose() {
        TutorialStorage.Instance.TutorialPassed -= OnTutorialPassed;
        ItemStorage.Instance.ItemChanged -= OnItemsChanged;
        MoneyManager.Instance.CurrencyVisualChanged[InGameCurrencies.Coins] -= OnCoinsChanged;
        UnitsManager.Instance.UnitLockingChanged -= OnUnitLockingChanged;
        BusManager.Instance.BusUpgraded -= OnBusUpgraded;
        UnitsManager.Instance.NeedCheckUnitsCost -= OnCostChanged;
        RankStorage.Instance.RewardTaken -= OnRankRewardTaken;
    }

    /// <summary>
    /// Only these two tutorial names raise StateChanged; passing tutorialChangeUnitStats does not.
    /// </summary>
    private void OnTutorialPassed(string name) {
        if ("tutorialUnitsUpgrade".Equals(name) || "tutorialBuyUnit".Equals(name)) {
            StateChanged();
        }
    }

    private void OnCostChanged() {
        StateChanged();
    }

    private void OnItemsChanged() {
        StateChanged();
    }

    /// <summary>
    /// Both arguments are ignored; any coin change triggers a recheck.
    /// </summary>
    private void OnCoinsChanged(int current, int delta) {
        StateChanged();
    }

    private void OnUnitLockingChanged() {
        StateChanged();
    }

    private void OnBusUpgraded() {
        StateChanged();
    }

    private void OnRankRewardTaken() {
        StateChanged();
    }

    /// <summary>
    /// isTutorialPassed holds the result of NeedBuyBalloonForAnyHumanPerson. The upgrade balloon
    /// shows only when no buy balloon is pending, tutorialUnitsUpgrade is not passed, and some unit
    /// can be upgraded. For example, with the buy tutorial unpassed and a unit affordable, this
    /// returns false.
    /// </summary>
    public bool NeedUpgradeBalloonForAnyHumanPerson() {
        var isTutorialPassed = NeedBuyBalloonForAnyHumanPerson();
        var upBalloonTut = TutorialStorage.Instance.IsTutorialPassed("tutorialUnitsUpgrade");
        var canUpgrade = UnitsManager.Instance.CanUpgradeAnyHumanPerson;
        return (isTutorialPassed || upBalloonTut) ? false : canUpgrade;
    }

    /// <summary>
    /// Uses the any-person buy check rather than a per-unit one, so a pending buy balloon for any
    /// unit hides this unit's upgrade balloon.
    /// </summary>
    public bool NeedUpgradeBalloonForHumanPerson(CreatureTemplate.CreatureType unitId) {
        var isTutorialPassed = NeedBuyBalloonForAnyHumanPerson();
        var upBalloonTut = TutorialStorage.Instance.IsTutorialPassed("tutorialUnitsUpgrade");
        var hasResources = UnitUpgradeManager.Instance.HasResourcesForPersonUpgrade(unitId);
        return (isTutorialPassed || upBalloonTut) ? false : hasResources;
    }

    /// <summary>
    /// Needed only while tutorialBuyUnit is not passed and some unit can be bought; once that
    /// tutorial is passed it always returns false.
    /// </summary>
    public bool NeedBuyBalloonForAnyHumanPerson() {
        var buyBalloonTut = TutorialStorage.Instance.IsTutorialPassed("tutorialBuyUnit");
        var canBuy = UnitsManager.Instance.CanBuyAnyHumanPersonRankTaken;
        return buyBalloonTut ? false : canBuy;
    }

    /// <summary>
    /// Needed only while tutorialChangeUnitStats is not passed and some unit's stats can be reset.
    /// </summary>
    public bool NeedUnitChangeStatBalloonForAnyHumanPerson() {
        var changeStatTut = TutorialStorage.Instance.IsTutorialPassed("tutorialChangeUnitStats");
        var canChangeStat = UnitsManager.Instance.CanResetAnyHumanPersonStats;
        return changeStatTut ? false : canChangeStat;
    }

    public bool NeedBuyBalloonForHumanPerson(CreatureTemplate.CreatureType unitId) {
        var buyBalloonTut = TutorialStorage.Instance.IsTutorialPassed("tutorialBuyUnit");
        var canBuy = UnitsManager.Instance.CanBuyHumanPersonRankTaken(unitId);
        return buyBalloonTut ? false : canBuy;
    }

    public bool NeedUnitChangeStatBalloonForHumanPerson(CreatureTemplate.CreatureType unitId) {
        var changeStatTut = TutorialStorage.Instance.IsTutorialPassed("tutorialChangeUnitStats");
        var canChangeStat = UnitsManager.Instance.CanChangeUnitStats(unitId);
        return changeStatTut ? false : canChangeStat;
    }
    
}
