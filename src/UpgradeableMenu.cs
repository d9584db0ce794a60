/*
 * Pages through an ordered list of essences of type T, holding left, current and right
 * UpgradeableContent pages that share ReservedItems. InitContent adopts the current page's id,
 * then initializes the neighbours only where the list has them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class UpgradeableMenu<T> : WindowSwitchMenu where T : IFormattable, IConvertible, IComparable
{
	/// <summary>
	/// Cleared on every Show and set only through SetNeedSyncOnHide.
	/// </summary>
	public bool NeedSyncOnHide { get; private set; }

	public ReservedItems<T> ReservedItems { get; protected set; }

	/// <summary>
	/// These explicit casts throw if the switch menu holds content of another type.
	/// </summary>
	protected UpgradeableContent<T> CurrentUpgradeableContent { get { return (UpgradeableContent<T>)CurrentContent; } }
	protected UpgradeableContent<T> LeftUpgradeableContent { get { return (UpgradeableContent<T>)LeftContent; } }
	protected UpgradeableContent<T> RightUpgradeableContent { get { return (UpgradeableContent<T>)RightContent; } }

	protected List<T> Essences { get { return essences; } set { essences = value; } }

	protected T EssenceId { get { return essenceId; } set { essenceId = value; } }

	private T essenceId;

	private List<T> essences = new List<T>();

	public override void Show()
	{
		base.Show();

		NeedSyncOnHide = false;

		MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar);
	}

	public void SetNeedSyncOnHide()
	{
		NeedSyncOnHide = true;
	}

	/// <summary>
	/// Re-runs Init on the current page only, rebuilding its slots and redrawing it.
	/// </summary>
	protected void RefreshContent()
	{
		CurrentUpgradeableContent.Init(this, essenceId);
	}

	protected override void InitContent()
	{
		UpgradeableContent<T> curContent = CurrentUpgradeableContent;
		UpgradeableContent<T> leftContent = LeftUpgradeableContent;
		UpgradeableContent<T> rightContent = RightUpgradeableContent;

		essenceId = curContent.EssenceId;

		// Example: essences [a, b, c] with current c give index 2, so left gets b, right is not
		// initialized and current gets c.
		int currentEssenceIndex = essences.FindIndex(e => e.Equals(essenceId));
		// An id missing from the list is a hard error whose message lists the whole list.
		if (currentEssenceIndex == -1)
			throw new Exception(string.Format("{0}.InitContent, item '{1}' not found in the list [{2}]", MenuName, essenceId, string.Join(" ", essences.Select(t => t.ToString()).ToArray())));

		if (currentEssenceIndex > 0)
			leftContent.Init(this, essences[currentEssenceIndex - 1]);

		if (currentEssenceIndex < essences.Count - 1)
			rightContent.Init(this, essences[currentEssenceIndex + 1]);

		curContent.Init(this, essenceId);
	}

	protected override bool CanMoveLeft()
	{
		// The first essence blocks moving left and the last blocks moving right.
		return Essences.IndexOf(EssenceId) > 0;
	}

	protected override bool CanMoveRight()
	{
		return Essences.IndexOf(EssenceId) < Essences.Count - 1;
	}
}
