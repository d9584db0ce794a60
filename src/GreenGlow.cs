/*
 * Sweeps a glow sprite across this rect in an endless loop. A coroutine waits for layout to give
 * the rect a positive width, then loops a tween from x = 0 to the rect width plus the glow width.
 * The speed is fixed in Awake, so wider rects take longer per pass. Disabling hides the glow and
 * stops both the coroutine and the tween. RefreshWidth restarts the sweep for a new width.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GreenGlow : MonoBehaviour
{
	[SerializeField] private RectMask2D maskGlow;
	[SerializeField] private Image imageGlow;
	[SerializeField] private Sprite glowYellow;
	[SerializeField] private Sprite glowGreen;

	private Sequence tweenerGlow;
	private float velocity;
	private Coroutine coBeginMoving;
	private float baseDistance = 32f;
	private float defaultTime = 0.8f;

	public Colors.CommonEnum Color
	{
		set
		{
			switch (value)
			{
				case Colors.CommonEnum.Green:
					imageGlow.sprite = glowGreen;
					break;
				case Colors.CommonEnum.Yellow:
					imageGlow.sprite = glowYellow;
					break;
				default:
					// Only Green and Yellow have sprites. Any other color throws.
					throw new Exception($"Unexpected color: {value}");
			}
		}
	}

	private void Awake()
	{
		HideImage();
		// The speed makes a 32-unit pass take 0.8 s. For example, a 48-wide glow gives (32 + 48) /
		// 0.8 = 100 units/s, so a 200-wide rect needs 248 units, or 2.48 s.
		velocity = (baseDistance + imageGlow.rectTransform.rect.width) / defaultTime;
	}

	private void OnEnable()
	{
		coBeginMoving = StartCoroutine(CoBeginMoving());
	}

	private void OnDisable()
	{
		StopGlow();
	}

	private IEnumerator CoBeginMoving()
	{
		RectTransform rectTransform = (RectTransform) transform;

		// The width is 0 until layout has run, so the sweep waits frame by frame.
		while (rectTransform.rect.width <= 0)
			yield return null;

		ShowImage();
		Vector3 moveTo = imageGlow.transform.localPosition;
		moveTo.x = 0f;
		imageGlow.transform.localPosition = moveTo;

		// Guards against stacking a second looping tween. Callers must kill the old one first, as
		// StopGlow and RefreshWidth do.
		if (tweenerGlow != null)
			throw new InvalidOperationException("tweenerGlow != null");
		
		float distance = rectTransform.rect.width;
		// Rects narrower than 32 are swept as if they were 32 wide.
		if (distance < baseDistance)
			distance = baseDistance;
		float remainingDistance = distance + imageGlow.rectTransform.rect.width;

		string sender = $"{GetType().Name}_CoBeginMoving_{GetInstanceID()}";
		FpsManager.Instance.PushHighFps(sender);

		tweenerGlow = DOTween.Sequence().SetLoops(-1)
			.Append(imageGlow.transform.DOLocalMoveX(remainingDistance, remainingDistance / velocity))
			.OnKill(() => FpsManager.Instance.PopFps(sender));

		// The handle is cleared once the tween exists, so StopGlow won't stop a coroutine that has
		// already finished.
		coBeginMoving = null;
	}

	private void ShowImage()
	{
		if (maskGlow != null)
		{
			maskGlow.enabled = true;
			imageGlow.gameObject.SetActive(true);
		}
	}

	private void HideImage()
	{
		if (maskGlow != null)
		{
			maskGlow.enabled = false;
			imageGlow.gameObject.SetActive(false);
		}
	}

	private void StopGlow()
	{
		HideImage();
		TweenUtils.KillAndNull(ref tweenerGlow);
		if (coBeginMoving != null)
		{
			StopCoroutine(coBeginMoving);
			coBeginMoving = null;
		}
	}

	public void RefreshWidth()
	{
		// This only restarts a sweep that is already running. If the coroutine is still waiting,
		// it will read the current width itself.
		if (tweenerGlow != null)
		{
			TweenUtils.KillAndNull(ref tweenerGlow);
			coBeginMoving = StartCoroutine(CoBeginMoving());
		}
	}
}
