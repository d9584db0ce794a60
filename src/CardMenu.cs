using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Represents the menu for displaying card-based units.
/// </summary>
public class CardMenu : UpgradeableMenu<CreatureTemplate.CreatureType>
{
    [SerializeField]
    private UnitUpgradePanelPool unitUpgradePanelPool;

    private List<CreatureTemplate.CreatureType> unavailableButViewableUnits;

    /// <summary>
    /// Gets the unit ID for the current card.
    /// </summary>
    public CreatureTemplate.CreatureType UnitId { get { return this.EssenceId; } }

    /// <summary>
    /// Gets the current unit upgrade content.
    /// </summary>
    protected UnitUpgradeContent CurrentUnitUpgradeContent { get { return (UnitUpgradeContent)this.CurrentUpgradeableContent; } }

    /// <summary>
    /// Gets the left unit upgrade content.
    /// </summary>
    protected UnitUpgradeContent LeftUnitUpgradeContent { get { return (UnitUpgradeContent)this.LeftUpgradeableContent; } }

    /// <summary>
    /// Gets the right unit upgrade content.
    /// </summary>
    protected UnitUpgradeContent RightUnitUpgradeContent { get { return (UnitUpgradeContent)this.RightUpgradeableContent; } }

    /// <summary>
    /// Sets the unit ID and prepares the menu content based on available units.
    /// </summary>
    /// <param name="unitId">The unit ID.</param>
    /// <param name="denySwipe">Whether swipe is denied.</param>
    public void SetUnit(CreatureTemplate.CreatureType unitId, bool denySwipe = false)
    {
        Debug.LogFormat("CardMenu SetUnit: {0}", unitId);

        this.EssenceId = unitId;

        IEnumerable<CreatureTemplate.CreatureType> selectedUnits = UnitsManager.Instance.UnitsSelectedForBattle;
        IEnumerable<CreatureTemplate.CreatureType> availableUnselectedUnits = UnitsManager.Instance.GetAvailableUnselectedUnits();

        // The list is reused between calls and refilled by UnitsManager; whether it is cleared
        // first depends on that method.
        if (this.unavailableButViewableUnits == null)
        {
            this.unavailableButViewableUnits = new List<CreatureTemplate.CreatureType>();
        }
        UnitsManager.Instance.GetLockedUnitsAvailableToHire(this.unavailableButViewableUnits);

        this.ReservedItems = ItemStorage.Instance.UnitReservedItems;

        Essences.Clear();
        this.SwipeDeny = denySwipe;

        // With swipe denied the list holds only this unit, so InitContent leaves both neighbours
        // uninitialised.
        if (denySwipe)
        {
            Essences.Add(this.EssenceId);
        }
        else
        {
            // Swipe order is battle-selected units, then available unselected ones, then locked
            // hireable ones; a unit in more than one set appears more than once and FindIndex
            // picks the first.
            Essences.AddRange(selectedUnits.Concat(availableUnselectedUnits).Concat(this.unavailableButViewableUnits));
        }

        // RefreshContent must run before InitContent, which reads the EssenceId back from the
        // current content and expects it in Essences.
        RefreshContent();
        InitContent();
    }

    /// <summary>
    /// Initializes the content of the card menu.
    /// </summary>
    protected override void InitContent()
    {
        UnitUpgradeContent current = this.CurrentUnitUpgradeContent;
        UnitUpgradeContent left = this.LeftUnitUpgradeContent;
        UnitUpgradeContent right = this.RightUnitUpgradeContent;

        // The id is taken from the current content rather than the argument, so the neighbours are
        // chosen around what that content actually holds.
        this.EssenceId = current.EssenceId;

        int index = Essences.FindIndex(e => e.Equals(this.EssenceId));
        // An id missing from Essences is treated as a setup error and throws, listing the whole
        // swipe list.
        if (index == -1)
        {
            throw new Exception(string.Format("{0}.InitContent, item '{1} not found in the list [{2}]",
                MenuName, this.EssenceId, string.Join(" ", Essences.Select(t => t.ToString()).ToArray())));
        }

        // At either end of the list the matching neighbour is not initialised, so it keeps
        // whatever it showed before.
        if (index > 0)
        {
            left.Init(this, Essences[index - 1], null);
        }

        if (index < Essences.Count - 1)
        {
            right.Init(this, Essences[index + 1], null);
        }

        // Only the centre card gets the panel pool; neighbours are initialised with null.
        current.Init(this, this.EssenceId, this.unitUpgradePanelPool);
    }

    /// <summary>
    /// Saves the state of the menu.
    /// </summary>
    /// <param name="initializer">The initializer action.</param>
    /// <param name="actionAfterPresent">The action to be performed after presenting the menu.</param>
    /// <param name="stopSavingState">A flag indicating whether to stop saving state.</param>
    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        // Restoring replays SetUnit with the same unit and swipe mode; stopSavingState true ends
        // state saving at this menu.
        initializer = (m) => ((CardMenu)m).SetUnit(this.EssenceId, this.SwipeDeny);
        actionAfterPresent = null;
        stopSavingState = true;
    }
}
