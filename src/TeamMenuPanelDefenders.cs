/*
 * Builds the battle-deck row of unit buttons, one per unit in UnitsManager's selected-for-battle
 * list, padded with empty placeholders. RecreateButtons rebuilds the row from scratch.
 * RefreshButtons and the upgrade handlers only refresh the buttons that already exist. Both paths
 * end by re-checking each button's tutorial upgrade balloon. Clicks are forwarded through
 * UnitButtonClicked, and the upgrade subscriptions taken in Awake are released in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

[UsedImplicitly]
public class TeamMenuPanelDefenders : MonoBehaviour
{
	private const int BalloonsHideOffset = 114;

	[SerializeField] private TextV2 textBattleDeck;
	[SerializeField] private UnitButton prefabUnitButton;
	[SerializeField] private HorizontalLayoutGroup groupButtons;
	[SerializeField] private Image prefabEmptyUnitPlace;

	private readonly List<UnitButton> buttons = new List<UnitButton>();

	/// <summary>
	/// Starts with an empty handler, so it can be raised without a null check even when nobody has
	/// subscribed.
	/// </summary>
	public event Action<UnitButton> UnitButtonClicked = a => { };

	private void Awake()
	{
		textBattleDeck.text = LocalizationManager.Instance.Get("gui.menu.team.defenders.battleDeck");

		UnitUpgradeManager.Instance.UnitUpgraded += OnUnitUpgraded;
		BattleItemUpgradeManager.Instance.BattleItemUpgraded += OnBatteItemUpgraded;
	}

	private void OnDestroy()
	{
		UnitUpgradeManager.Instance.UnitUpgraded -= OnUnitUpgraded;
		BattleItemUpgradeManager.Instance.BattleItemUpgraded -= OnBatteItemUpgraded;
	}

	private void OnBatteItemUpgraded(object sender, [NotNull] UnitUpgradeManager.UnitUpgradedEventArgs e)
	{
		TryRefreshButton(e.UnitId);
	}

	private void OnUnitUpgraded(object sender, [NotNull] UnitUpgradeManager.UnitUpgradedEventArgs e)
	{
		TryRefreshButton(e.UnitId);
	}

	/// <summary>
	/// Finds the first button whose UnitId matches and returns false without doing anything when
	/// that unit is not in the deck, for example after upgrading a unit that is not selected for
	/// battle.
	/// </summary>
	private bool TryRefreshButton(CreatureTemplate.CreatureType creatureType)
	{
		var button = buttons.FirstOrDefault(x => x.UnitId == creatureType);
		if (button == null) return false;

		button.Refresh();
		return true;
	}

	public void RecreateButtons()
	{
		// Unity's Destroy takes effect at the end of the frame, so childCount does not shrink
		// while this loop runs and the index walk reaches every old child.
		buttons.Clear();
		for (int i = 0; i < groupButtons.transform.childCount; i++)
			Destroy(groupButtons.transform.GetChild(i).gameObject);

		LayoutElement layoutElementSample = null;
		foreach (var unitId in UnitsManager.Instance.UnitsSelectedForBattle)
		{
			UnitButton button = Instantiate(prefabUnitButton);
			button.transform.SetParent(groupButtons.transform, false);

			if (layoutElementSample == null) layoutElementSample = button.GetComponent<LayoutElement>();

			button.Init(unitId, UnitButton.ButtonType.Cost, UnitButton.BackgroundType.Light, button.transform, true);
			button.Clicked += OnUnitButtonClicked;
			buttons.Add(button);
		}

		// Pads the row to six slots. With four selected units, i takes the values 4 and 5, adding
		// two empty places; with six or more, none are added.
		for (int i = buttons.Count; i < 6; i++)
		{
			Image emptyUnitPlace = Instantiate(prefabEmptyUnitPlace);
			emptyUnitPlace.transform.SetParent(groupButtons.transform, false);
		}

		CheckUpgradeBalloons();
	}

	public void RefreshButtons()
	{
		foreach (var button in buttons)
			button.Refresh();

		CheckUpgradeBalloons();
	}

	private void OnUnitButtonClicked(UnitButton button)
	{
		UnitButtonClicked(button);
	}

	public void SetUnitButtonsGlowEnabled(bool isEnabled)
	{
		foreach (var b in buttons) b.SetGlowEnabled(isEnabled);
	}

	private void CheckUpgradeBalloons()
	{
		foreach (var button in buttons)
		{
			var needUpgradeBalloon = MapController.Instance.UnitUpgradeBalloonController.NeedUpgradeBalloonForHumanPerson(button.UnitId);
			button.CheckTutorialUpgradeBalloon(needUpgradeBalloon);
		}
	}
}
