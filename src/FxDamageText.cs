/*
 * Floating damage text. Init sets the text and starts a sequence that moves the text up 25 units
 * over 1 s and fades it out from 0.4 s over 0.5 s. The object is destroyed when the sequence
 * completes. The static GetHideTween overloads build the same motion for either a color getter and
 * setter or a CanvasGroup, so other effects reuse it. Hiding through the base class kills the
 * running sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;

public class FxDamageText : BaseBattleUI
{
	#region Variables

	private const float MoveTime = 1;
	private const float MoveDist = 25;

	private const float AlphaStartTime = 0.4f;
	private const float AlphaHideDuration = 0.5f;

	private const Ease EaseMove = Ease.OutCirc;

	[SerializeField] TextV2 text;
	CanvasGroup canvasGroup;
	Sequence sequence;

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();

		DestroyOnHide = true;

		canvasGroup = GetComponent<CanvasGroup>();
	}

	#endregion

	#region Custom methods

	public static Sequence GetHideTween(Transform t, DOGetter<Color> colorGetter, DOSetter<Color> colorSetter)
	{
		var hideTween = DOTween.Sequence();

		hideTween.Append(t.DOLocalMoveY(t.localPosition.y + MoveDist, MoveTime).SetEase(EaseMove));
		// The fade runs from 0.4 s to 0.9 s inside the 1 s move, so the text is fully transparent
		// before the move ends. The sequence lasts 1 s in total.
		hideTween.Insert(AlphaStartTime, DOTween.ToAlpha(colorGetter, colorSetter, 0, AlphaHideDuration));

		return hideTween;
	}
	
	public static Sequence GetHideTween(Transform t, CanvasGroup canvasGroup)
	{
		var hideTween = DOTween.Sequence();

		hideTween.Append(t.DOLocalMoveY(t.localPosition.y + MoveDist, MoveTime).SetEase(EaseMove));
		hideTween.Insert(AlphaStartTime, canvasGroup.DOFade(0, AlphaHideDuration));

		return hideTween;
	}
	
	public static Sequence GetHideTweenDebug(Transform t, CanvasGroup canvasGroup)
	{
		var hideTween = DOTween.Sequence();

		// MoveDist is passed as the duration here, so this moves 400 units linearly over 25 s,
		// with no fade.
		hideTween.Append(t.DOLocalMoveY(t.localPosition.y + 400, MoveDist).SetEase(Ease.Linear));
		return hideTween;
	}

	public void Init(string damageText, bool isDebug = false)
	{
		// Once hiding has begun, Init changes nothing and starts no new sequence.
		if (IsHiding)
		{
			return;
		}
		
		text.text = damageText;

		if (isDebug)
		{
			sequence = GetHideTweenDebug(transform, canvasGroup);
		}
		else
		{
			sequence = GetHideTween(transform, canvasGroup);
		}

		sequence.OnComplete(() => Destroy(gameObject));
	}
	
	public void Init(int damageValue)
	{
		// Uses the non-debug motion.
		Init(damageValue.ToString());
	}

	public void ChangeColor(Color color)
	{
		text.color = color;
	}

	protected override void OnHiding()
	{
		base.OnHiding();

		if (sequence != null)
		{
			// Kill does not run the OnComplete set in Init, so the object is not destroyed from
			// here.
			sequence.Kill();
			sequence = null;
		}
	}

	#endregion
}
