/*
 * Makes a RectTransform hop up and bounce back to its resting Y with DOTween. As a component it
 * loops forever while enabled and puts Y back when disabled. The static helpers build either a
 * looped sequence with the fixed height or a single hop of a chosen distance.
 */
using DG.Tweening;
using UnityEngine;

public class JumpingAnimation : MonoBehaviour
{
	private const float Height = 6;
	private const float TimeUp = 0.1f;
	private const float TimeDown = 0.6f;
	private const float InitialPause = 2f;
	private const float LoopPause = 2f;
	private const Ease EaseUp = Ease.OutQuad;
	private const Ease EaseDown = Ease.OutBounce;

	private float originalY;
	private RectTransform rect;
	private Sequence sequence;

	public static Sequence GetLoopedSequence(RectTransform rect, float originalY)
	{
		// SetLoops(-1) repeats forever, and the pause sits at the start of each cycle, so one
		// cycle is 2 + 0.1 + 0.6 = 2.7 s.
		Sequence sequence = DOTween.Sequence().SetLoops(-1).AppendInterval(InitialPause);
		AppendTweens(sequence, rect, originalY, Height);
		sequence.AppendInterval(0f);

		return sequence;
	}

	public static Sequence GetOnceSequence(RectTransform rect, float originalY, float distance)
	{
		Sequence sequence = DOTween.Sequence();
		AppendTweens(sequence, rect, originalY, distance);

		return sequence;
	}

	private static void AppendTweens(Sequence sequence, RectTransform rect, float originalY, float distance)
	{
		// Up to originalY + distance in 0.1 s with OutQuad, then back to originalY in 0.6 s with
		// OutBounce.
		sequence.Append(rect.DOAnchorPosY(originalY + distance, TimeUp).SetEase(EaseUp))
			.Append(rect.DOAnchorPosY(originalY, TimeDown).SetEase(EaseDown));
	}

	private void Awake()
	{
		rect = (RectTransform)transform;
		// Resting Y is read once here, so later layout moves of this rect are not picked up.
		originalY = rect.anchoredPosition.y;
	}

	private void OnEnable()
	{
		sequence = GetLoopedSequence(rect, originalY);
	}

	private void OnDisable()
	{
		// Killing the tween mid-hop could leave the rect raised, so Y is reset to the resting
		// value.
		TweenUtils.KillAndNull(ref sequence, false);
		Vector2 temp = rect.anchoredPosition;
		temp.y = originalY;
		rect.anchoredPosition = temp;
	}
}
