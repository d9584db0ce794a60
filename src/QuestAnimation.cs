/*
 * Slides a quest panel in and out horizontally and shakes it, always relative to a stored resting
 * anchored position. Callers set the side with Init, store the resting position with
 * SetInitialPosition, then build sequences, which come back paused for them to play. Every
 * animation method logs a warning while the resting position has not been stored on both axes.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class QuestAnimation : MonoBehaviour
{
	private static readonly float[] ShakeAnimationOffsetsX = new float[] { 8, -7, 4, -2, 1, 0 };
	private static readonly float[] ShakeAnimationDurations = new float[] { 0.05f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f };

	private bool appearFromLeft;
	private RectTransform rectReference;
	private Vector2 originalAnchored;
	private bool initialPositionSetted;

	public RectTransform RectTransform
	{
		get
		{
			if (rectReference == null)
			{
				rectReference = (RectTransform)transform;
			}
			return rectReference;
		}
	}

	public void Init(bool appearFromLeft)
	{
		this.appearFromLeft = appearFromLeft;
	}

	public void SetInitialPosition(bool x = true, bool y = true)
	{
		// Only a call with both axes marks the position as stored; a partial call keeps the other
		// axis from the old value and warns if no full call has happened yet.
		Vector2 anchored = originalAnchored;
		if (x && y)
		{
			initialPositionSetted = true;
		}
		else
		{
			WarningRequireInitial();
		}
		if (x)
		{
			anchored.x = RectTransform.anchoredPosition.x;
		}
		if (y)
		{
			anchored.y = RectTransform.anchoredPosition.y;
		}
		originalAnchored = anchored;
	}

	private void WarningRequireInitial()
	{
		if (initialPositionSetted)
		{
			return;
		}
		Debug.LogWarning("Quest animation: you forgot to set initial position", this);
	}

	public void HideToLeftImmediate()
	{
		WarningRequireInitial();
		RectTransform.anchoredPosition = GetHideEndPosition();
	}

	private Vector2 GetHideEndPosition()
	{
		int factor = appearFromLeft ? 1 : -1;
		int offsetX = ScreenUtils.GetSafeAreaInsetForHUD(appearFromLeft ? ScreenUtils.Edge.Left : ScreenUtils.Edge.Right);
		// Example from the left with width 300 and inset 20: x = rest - 320, just off the left
		// edge; from the right the factor is -1, so it moves right by the same amount.
		return new Vector2(originalAnchored.x - (RectTransform.rect.width + offsetX) * factor, originalAnchored.y);
	}

	public Sequence CreateSequenceDisappear()
	{
		WarningRequireInitial();
		Sequence sequence = DOTween.Sequence();
		Vector2 targetPosition = GetHideEndPosition();
		sequence.Append
		(
			RectTransform.DOAnchorPos(targetPosition, 0.2f)
		);
		sequence.Pause();
		return sequence;
	}

	public Sequence CreateSequenceAppear()
	{
		WarningRequireInitial();
		Sequence sequence = DOTween.Sequence();
		int factor = appearFromLeft ? 1 : -1;
		// Overshoots 15 units inward, swings 2 units back past rest, then settles; from the left
		// that is +15, -2, 0 over 0.4 s in total.
		sequence.Append
		(
			RectTransform.DOAnchorPos(originalAnchored + new Vector2(15 * factor, 0), 0.2f)
		);
		sequence.Append
		(
			RectTransform.DOAnchorPos(originalAnchored + new Vector2(-2 * factor, 0), 0.1f)
		);
		sequence.Append
		(
			RectTransform.DOAnchorPos(originalAnchored, 0.1f)
		);
		sequence.Pause();
		return sequence;
	}

	public Sequence CreateSequenceShake()
	{
		WarningRequireInitial();
		Sequence sequence = DOTween.Sequence();
		// Offsets and durations pair up by index. Here the six steps swing 8, -7, 4, -2, 1, 0
		// around rest in 0.55 s and end at rest.
		if (ShakeAnimationOffsetsX.Length != ShakeAnimationDurations.Length)
		{
			throw new Exception("Quest animation: arrays for shake animation must have same length");
		}
		for (int i = 0; i < ShakeAnimationOffsetsX.Length; i++)
		{
			float x = ShakeAnimationOffsetsX[i] + originalAnchored.x;
			float duration = ShakeAnimationDurations[i];
			sequence.Append(RectTransform.DOAnchorPosX(x, duration).SetEase(Ease.Linear));
		}
		sequence.Pause();
		return sequence;
	}
}
