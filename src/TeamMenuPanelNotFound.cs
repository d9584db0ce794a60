/*
 * Lists units that stay unavailable until a higher player rank, with one TeamMenuPanelNeedRank row
 * per required rank. RecreateButtons has UnitsManager fill the rank-to-units map, rebuilds the
 * rows from it and forwards their clicks. Visibility combines the IsHidden flag with whether the
 * map has any entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

[UsedImplicitly]
public class TeamMenuPanelNotFound : MonoBehaviour
{
	[SerializeField] private UnitButton prefabUnitButton;
	[SerializeField] private TeamMenuPanelNeedRank prefabTeamMenuPanelNeedRank;
	[SerializeField] private VerticalLayoutGroup groupRowsNeedRank;

	private bool isHidden;
	/// <summary>
	/// SortedList keeps its keys ascending, so rows are created from the lowest required rank to
	/// the highest.
	/// </summary>
	private readonly SortedList<int, List<CreatureTemplate.CreatureType>> unitsNotFoundNeedRank = new SortedList<int, List<CreatureTemplate.CreatureType>>();

	private readonly List<TeamMenuPanelNeedRank> unitsNotFoundRankRows = new List<TeamMenuPanelNeedRank>();

	public event Action<UnitButton> UnitButtonClicked = a => { };

	public bool IsHidden
	{
		get { return isHidden; }
		set
		{
			isHidden = value;
			// Takes effect at once. Setting IsHidden to false still leaves the panel inactive
			// while the map is empty.
			UpdateVisibility();
		}
	}

	public void RecreateButtons()
	{
		for (int i = 0; i < groupRowsNeedRank.transform.childCount; i++)
			Destroy(groupRowsNeedRank.transform.GetChild(i).gameObject);

		RecreateUnitLists();

		unitsNotFoundRankRows.Clear();
		foreach (var kv in unitsNotFoundNeedRank)
		{
			var requirePlayerRank = kv.Key;
			var units = kv.Value;

			var tfnr = Instantiate(prefabTeamMenuPanelNeedRank);
			tfnr.transform.SetParent(groupRowsNeedRank.transform, false);
			tfnr.Init(requirePlayerRank, units);
			tfnr.UnitButtonClicked += OnUnitButtonClicked;
			unitsNotFoundRankRows.Add(tfnr);
		}

		// With no locked units, the row container is deactivated here and the whole panel is
		// deactivated through UpdateVisibility.
		groupRowsNeedRank.gameObject.SetActive(unitsNotFoundNeedRank.Count != 0);

		UpdateVisibility();
	}

	private void UpdateVisibility()
	{
		if (IsHidden)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(unitsNotFoundNeedRank.Count != 0);
	}

	public void RefreshButtons()
	{
		foreach (var row in unitsNotFoundRankRows)
		{
			row.RefreshButtons();
		}
	}

	private void OnUnitButtonClicked(UnitButton button)
	{
		UnitButtonClicked(button);
	}

	private void RecreateUnitLists()
	{
		UnitsManager.Instance.GetUnavailableUnits_NeedPlayerRank(unitsNotFoundNeedRank);
	}
}
