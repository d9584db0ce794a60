/*
 * Shows a speech balloon that scales up from 0.75 and fades in over 0.1 s of unscaled time. It
 * switches a section selector to the part chosen by the enum and fills the top and bottom
 * descriptions from localization keys built from BalloonDescId plus a suffix. ShowAgain activates
 * the object, cancels any running coroutine and tweens, then starts the appear coroutine. Hide
 * plays the reverse animation and deactivates the object. Each event fires once its 0.1 s
 * animation has elapsed, and the setters write rage-coloured numbers into section texts.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BalloonAppear : MonoBehaviour
{
	/// <summary>
	/// Each value is cast to int and used as the selector's active section index, so the order must
	/// match the selector's sections.
	/// </summary>
	public enum Selection
	{
		Empty = 0,
		Barrel = 1,
		AimZombie = 2,
		WaterBar = 3,
		RageBar = 4,
		FinalWave = 5,
		NoiseBar = 6,
		RageButton = 7,
		Medkit = 8,
		MoraleIcon = 9,
		EliteUnit = 10
	}

	private const float ShowTime = 0.1f;

	private const string TopSuffix = "_top";

	private const string BottomSuffix = "_bottom";

	[SerializeField]
	private TextV2 descTop;

	[SerializeField]
	private TextV2 descBottom;

	[SerializeField]
	private SectionSelector selector;

	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private TextV2 textBarrelHireCost;

	[SerializeField]
	private TextV2 waterBarText;

	[SerializeField]
	private TextV2 rageBarText;

	[SerializeField]
	private TextV2 textMinigunRageCost;

	[SerializeField]
	private CanvasGroup noiseBar;

	[SerializeField]
	private Image imageFinalWave;

	/// <summary>
	/// Only ShowAgain sets this, and nothing here clears it. IsShowed therefore reports whether the
	/// balloon was ever shown, not whether it is visible now.
	/// </summary>
	private bool wasShowed;

	private Selection selection;

	public string BalloonDescId { get; set; }

	public CanvasGroup NoiseBar
	{
		get
		{
			return noiseBar;
		}
	}

	public Image ImageFinalWave
	{
		get
		{
			return imageFinalWave;
		}
	}

	public event Action BalloonTextAppeared = delegate
	{
	};

	public event Action BalloonTextDisappeared = delegate
	{
	};

	public bool IsShowed()
	{
		return wasShowed;
	}

	public void ShowAgain(Selection selection)
	{
		wasShowed = true;
		if (!base.gameObject.activeInHierarchy)
		{
			base.gameObject.SetActive(true);
		}
		// Stopping coroutines and tweens first keeps a pending CoHide from deactivating the object
		// or firing BalloonTextDisappeared during the new appearance.
		StopAllCoroutines();
		canvasGroup.DOKill();
		canvasGroup.transform.DOKill();
		StartCoroutine(CoAppear(selection));
		switch (selection)
		{
		case Selection.WaterBar:
			// Shows half of MaxWater, for example 50 when MaxWater is 100.
			waterBarText.text = (WaterManager.MaxWater / 2).ToString();
			waterBarText.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Water];
			break;
		case Selection.RageBar:
			break;
		}
	}

	public void Hide()
	{
		StartCoroutine(CoHide());
	}

	/// <summary>
	/// Shows the text only if the key BalloonDescId + suffix exists, so id "x" looks up "x_top".
	/// Otherwise the text is hidden and emptied.
	/// </summary>
	private void InitText(TextV2 text, string suffix)
	{
		if (LocalizationManager.Instance.Contains(BalloonDescId + suffix))
		{
			text.gameObject.SetActive(true);
			text.text = LocalizationManager.Instance.Get(BalloonDescId + suffix);
		}
		else
		{
			text.gameObject.SetActive(false);
			text.text = string.Empty;
		}
	}

	private IEnumerator CoAppear(Selection selection)
	{
		canvasGroup.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
		// SetUpdate(true) runs the tween on unscaled time, matching the Time.unscaledTime wait
		// below, so it still plays when timeScale is 0.
		canvasGroup.transform.DOScale(new Vector3(1f, 1f, 1f), 0.1f).SetUpdate(true);
		canvasGroup.alpha = 0f;
		canvasGroup.DOFade(1f, 0.1f).SetUpdate(true);
		selector.ActiveSectionIndex = (int)selection;
		InitText(descTop, "_top");
		InitText(descBottom, "_bottom");
		// The literal 0.1 matches ShowTime and the tween durations, so the event fires once the
		// animation has finished.
		float stopTime = Time.unscaledTime + 0.1f;
		while (Time.unscaledTime <= stopTime)
		{
			yield return null;
		}
		this.BalloonTextAppeared();
	}

	private IEnumerator CoHide()
	{
		canvasGroup.transform.localScale = new Vector3(1f, 1f, 1f);
		canvasGroup.transform.DOScale(new Vector3(0.75f, 0.75f, 1f), 0.1f).SetUpdate(true);
		canvasGroup.alpha = 1f;
		canvasGroup.DOFade(0f, 0.1f).SetUpdate(true);
		float stopTime = Time.unscaledTime + 0.1f;
		while (Time.unscaledTime <= stopTime)
		{
			yield return null;
		}
		this.BalloonTextDisappeared();
		// Deactivating last lets handlers run while the object is still active.
		base.gameObject.SetActive(false);
	}

	public void SetBarrelHireCost(int cost)
	{
		textBarrelHireCost.text = cost.ToString();
		textBarrelHireCost.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
	}

	public void SetRageBarText(int rage)
	{
		rageBarText.text = rage.ToString();
		rageBarText.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
	}

	public void SetMinigunRageCost(int cost)
	{
		textMinigunRageCost.text = cost.ToString();
		textMinigunRageCost.color = Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage];
	}
}
