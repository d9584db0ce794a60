/*
 * Shows a pop-up that lists the units of a battle deck beside an arrow position, fading it in and
 * out. Awake builds six reusable unit slots once and hides the menu whenever the weekly event
 * state changes while it is showing. Init then places the pop-up, flips it if needed, and fills
 * the slots from a flat int array.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BattleDeckMenu : CommonMenu
{
	[SerializeField]
	private BattleDeckMenuUnit unitButtonPrefab;

	[SerializeField]
	private HorizontalLayoutGroup battleDeckGroup;

	[SerializeField]
	private HorizontalLayoutGroup mainContent;

	[SerializeField]
	private Corners corners;

	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private Button closeButton;

	private BattleDeckMenuUnit[] units;

	protected override void Awake()
	{
		base.Awake();
		closeButton.onClick.AddListener(RaiseMenuClosed);
		units = new BattleDeckMenuUnit[6];
		for (int i = 0; i < units.Length; i++)
		{
			// These instances are reused by every Init call, which only toggles their active state
			// and refills them.
			units[i] = UnityEngine.Object.Instantiate(unitButtonPrefab);
			units[i].transform.SetParent(battleDeckGroup.transform, worldPositionStays: false);
		}
		WeeklyEventManager.Instance.EventData.EventStateChanged += delegate
		{
			if (IsShowing)
			{
				Hide();
			}
		};
	}

	public void Init(int[] battleDeckInfo, Vector3 arrowPosition)
	{
		mainContent.transform.localPosition = arrowPosition;
		corners.Init(Corners.CornerType.Bottom, mainContent, needBlock: false, isAlpha: true);
		Vector3[] array = new Vector3[4];
		((RectTransform)base.gameObject.transform).GetWorldCorners(array);
		Vector3[] array2 = new Vector3[4];
		((RectTransform)corners.gameObject.transform).GetWorldCorners(array2);
		// Index 1 of GetWorldCorners is the top-left corner. If the bottom-anchored pop-up rises
		// above this menu's top edge, it is re-anchored to the top and moved 15 units down.
		if (array[1].y < array2[1].y)
		{
			corners.Init(Corners.CornerType.Top, mainContent, needBlock: false, isAlpha: false);
			mainContent.transform.localPosition = arrowPosition + new Vector3(0f, -15f, 0f);
		}
		BattleDeckMenuUnit[] array3 = units;
		foreach (BattleDeckMenuUnit battleDeckMenuUnit in array3)
		{
			battleDeckMenuUnit.gameObject.SetActive(value: false);
		}
		// The first element is skipped, and after it entries come in pairs: type at 2j+1, level at
		// 2j+2. For example, a length of 5 gives (5-1)/2 = 2 pairs, with types at 1 and 3 and
		// levels at 2 and 4.
		for (int j = 0; j < (battleDeckInfo.Length - 1) / 2; j++)
		{
			// Types that are neither a human person nor a human item leave their slot inactive.
			if (UnitsManager.IsHumanPerson((CreatureTemplate.CreatureType)battleDeckInfo[j * 2 + 1]) || UnitsManager.IsHumanItem((CreatureTemplate.CreatureType)battleDeckInfo[j * 2 + 1]))
			{
				units[j].gameObject.SetActive(value: true);
				units[j].Init((CreatureTemplate.CreatureType)battleDeckInfo[j * 2 + 1], battleDeckInfo[j * 2 + 2]);
			}
		}
	}

	public override void Show()
	{
		base.Show();
		canvasGroup.alpha = 0f;
		canvasGroup.DOFade(1f, 0.1f);
	}

	public override void Hide()
	{
		base.Hide();
		// OnKill fires when the fade completes or is killed, so the object is deactivated either
		// way.
		canvasGroup.DOFade(0f, 0.1f).OnKill(delegate
		{
			base.gameObject.SetActive(value: false);
		});
	}
}
