/*
 * Shows the units that are available but not selected for battle, followed by the locked units
 * that can be hired, as a grid of unit buttons. RecreateButtons rebuilds the grid and hides the
 * panel when it would be empty. RefreshButtons and the upgrade handlers only update the existing
 * buttons. Clicks are forwarded through UnitButtonClicked to the owning menu. Events subscribed in
 * Awake are removed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

public class TeamMenuPanelCollection : MonoBehaviour
{
    [SerializeField] private TextV2 textCollection;
    [SerializeField] private UnitButton prefabUnitButton;
    [SerializeField] private GridLayoutGroupReverse gridButtons;

    private List<UnitButton> buttons = new List<UnitButton>();
    private List<CreatureTemplate.CreatureType> unitsAvailableToHire = new List<CreatureTemplate.CreatureType>();

    /// <summary>
    /// The empty default handler lets OnUnitButtonClicked raise the event without a null check.
    /// </summary>
    public event Action<UnitButton> UnitButtonClicked = a => {};

    private void Awake()
    {
        textCollection.text = LocalizationManager.Instance.Get("gui.menu.team.collection.caption");
        MapController.Instance.UnitUpgradeBalloonController.StateChanged += CheckBuyTutorialBalloons;
        UnitUpgradeManager.Instance.UnitUpgraded += OnUnitUpgraded;
        BattleItemUpgradeManager.Instance.BattleItemUpgraded += OnBatteItemUpgraded;
    }

    private void OnDestroy()
    {
        // MapController.Instance may already be gone during teardown, so only that unsubscription
        // is guarded.
        if (MapController.Instance != null)
        {
            MapController.Instance.UnitUpgradeBalloonController.StateChanged -= CheckBuyTutorialBalloons;
        }
        UnitUpgradeManager.Instance.UnitUpgraded -= OnUnitUpgraded;
        BattleItemUpgradeManager.Instance.BattleItemUpgraded -= OnBatteItemUpgraded;
    }

    private void OnBatteItemUpgraded(object sender, UnitUpgradeManager.UnitUpgradedEventArgs e)
    {
        TryRefreshButton(e.UnitId);
    }

    private void OnUnitUpgraded(object sender, UnitUpgradeManager.UnitUpgradedEventArgs e)
    {
        TryRefreshButton(e.UnitId);
    }

    /// <summary>
    /// Upgrade events can name units that have no button in this panel; those are ignored and
    /// return false.
    /// </summary>
    private bool TryRefreshButton(CreatureTemplate.CreatureType creatureType)
    {
        UnitButton unitButton = buttons.FirstOrDefault(x => x.UnitId == creatureType);
        if (unitButton == null)
        {
            return false;
        }

        unitButton.Refresh();

        return true;
    }

    public void RecreateButtons()
    {
        // The list is cleared first, so refresh calls never reach buttons that are about to be
        // destroyed.
        buttons.Clear();

        // Clear current buttons
        for (int i = 0; i < gridButtons.transform.childCount; i++)
        {
            Transform child = gridButtons.transform.GetChild(i);
            child.gameObject.AddComponent<DestroyListener>().MarkAsDestroyed();
            // Unity defers Destroy to the end of the frame, so childCount stays the same during
            // the loop and no child is skipped.
            Destroy(child.gameObject);
        }

        var creatures = UnitsManager.Instance.GetAvailableUnselectedUnits();
        CreateButtons(creatures, UnitButton.ButtonType.Cost, UnitButton.BackgroundType.Light);

        // A reused list is passed in to be filled with locked units that can be hired.
        UnitsManager.Instance.GetLockedUnitsAvailableToHire(unitsAvailableToHire);
        CreateButtons(unitsAvailableToHire, UnitButton.ButtonType.AvailableToHire, UnitButton.BackgroundType.Medium);

        // An empty panel deactivates itself; tutorial balloons are checked only when it stays
        // visible.
        bool isActive = !(buttons.Count == 0);
        gameObject.SetActive(isActive);
        if (isActive)
        {
            CheckBuyTutorialBalloons();
        }
    }

    private void CreateButtons(IEnumerable<CreatureTemplate.CreatureType> creatures, UnitButton.ButtonType buttonType, UnitButton.BackgroundType background)
    {
        foreach (var creatureType in creatures)
        {
            UnitButton unitButton = Instantiate(prefabUnitButton);
            // Buttons are added through the grid's right-to-left render-order helper rather than
            // by plain parenting.
            gridButtons.AddChildRenderOrderRightToLeft(unitButton.transform as RectTransform);
            unitButton.Init(creatureType, buttonType, background, unitButton.transform);
            unitButton.Clicked += OnUnitButtonClicked;
            buttons.Add(unitButton);
        }
    }

    private void CheckBuyTutorialBalloons()
    {
        foreach (var button in buttons)
        {
            bool isFocused = MapController.Instance.UnitUpgradeBalloonController
                                            .NeedBuyBalloonForHumanPerson(button.UnitId);
            button.CheckTutorialBuyBalloon(isFocused);
        }
    }

    public void RefreshButtons()
    {
        foreach (var button in buttons)
        {
            button.Refresh();
        }

        // The balloon focus state is rechecked after every refresh, since refreshing buttons does
        // not update it.
        CheckBuyTutorialBalloons();
    }

    private void OnUnitButtonClicked(UnitButton button)
    {
        UnitButtonClicked(button);
    }
}
