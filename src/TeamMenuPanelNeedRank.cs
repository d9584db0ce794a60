/*
 * Shows one row of locked unit buttons for a single required player rank, under a caption
 * formatted with that rank. Init fills the grid once, RefreshButtons refreshes the created
 * buttons, and clicks are forwarded through UnitButtonClicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

[UsedImplicitly]
public class TeamMenuPanelNeedRank : MonoBehaviour
{
	[SerializeField] private TextV2 smallCaption;
	[SerializeField] private UnitButton prefabUnitButton;
	[SerializeField] private GridLayoutGroup gridButtons;

	private readonly List<UnitButton> buttons = new List<UnitButton>();

	public event Action<UnitButton> UnitButtonClicked = a => { };

	public void Init(int requiredPlayerRank, [NotNull] List<CreatureTemplate.CreatureType> units)
	{
		// Init may run only once per instance: a second call after buttons were added throws
		// instead of adding duplicate buttons.
		if (buttons.Count != 0) throw new InvalidOperationException();

		smallCaption.text = string.Format(LocalizationManager.Instance.Get("gui.menu.team.notfound.needRank"), requiredPlayerRank);

		for (int i = 0; i < gridButtons.transform.childCount; i++)
			Destroy(gridButtons.transform.GetChild(i).gameObject);

		foreach (var unit in units)
		{
			AddButton(unit);
		}
	}

	private void AddButton(CreatureTemplate.CreatureType unit)
	{
		// Row buttons use the LockedByRank type on a dark background and pass null as the
		// transform argument, unlike the deck buttons.
		AddButton().Init(unit, UnitButton.ButtonType.LockedByRank, UnitButton.BackgroundType.Dark, null, true);
	}

	private UnitButton AddButton()
	{
		UnitButton button = Instantiate(prefabUnitButton);
		button.transform.SetParent(gridButtons.transform, false);

		button.Clicked += OnUnitButtonClicked;

		buttons.Add(button);
		return button;
	}

	public void RefreshButtons()
	{
		foreach (var button in buttons)
			button.Refresh();
	}

	private void OnUnitButtonClicked(UnitButton button)
	{
		UnitButtonClicked(button);
	}
}
