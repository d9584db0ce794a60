/*
 * Slides two stripe images in by 36 units from above and below over 0.3 s of unscaled time, and
 * back out, after which the object is deactivated. Awake builds both sequences once, paused and
 * with auto-kill off, so Show and Hide can replay them. OnDestroy kills them. While the object is
 * enabled, TutorialManager.IsStripesAreShown is true.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Stripes : MonoBehaviour
{
	private const float Height = 36f;

	private const float Duration = 0.3f;

	[SerializeField]
	private Image topStripe;

	[SerializeField]
	private Image bottomStripe;

	private Sequence sequenceShow;

	private Sequence sequenceHide;

	private void Awake()
	{
		sequenceShow = DOTween.Sequence().SetAutoKill(false).Pause()
			.SetUpdate(true)
			.Insert(0f, topStripe.rectTransform.DOAnchorPos(Vector2.zero, Duration).ChangeStartValue(new Vector2(0f, 36f)))
			.Insert(0f, bottomStripe.rectTransform.DOAnchorPos(Vector2.zero, Duration).ChangeStartValue(new Vector2(0f, -36f)));
		sequenceHide = DOTween.Sequence().SetAutoKill(false).Pause()
			.SetUpdate(true)
			.Insert(0f, topStripe.rectTransform.DOAnchorPos(new Vector2(0f, 36f), Duration).ChangeStartValue(Vector2.zero))
			.Insert(0f, bottomStripe.rectTransform.DOAnchorPos(new Vector2(0f, -36f), Duration).ChangeStartValue(Vector2.zero))
			.AppendCallback(delegate
			{
				base.gameObject.SetActive(false);
			});
	}

	private void OnDestroy()
	{
		sequenceShow.Kill();
		sequenceHide.Kill();
	}

	/// <summary>
	/// Pausing both sequences stops a running show and hide from fighting over the same anchored
	/// positions.
	/// </summary>
	private void StopTweens()
	{
		sequenceShow.Pause();
		sequenceHide.Pause();
	}

	public void Hide(bool animate)
	{
		StopTweens();
		if (animate)
		{
			sequenceHide.Restart(true);
		}
		else
		{
			// Complete jumps to the end, so the callback deactivates the object at once.
			sequenceHide.Complete();
		}
	}

	public void Show(bool animate)
	{
		base.gameObject.SetActive(true);
		StopTweens();
		if (animate)
		{
			sequenceShow.Restart(true);
		}
		else
		{
			sequenceShow.Complete();
		}
	}

	private void OnEnable()
	{
		TutorialManager.IsStripesAreShown = true;
	}

	private void OnDisable()
	{
		TutorialManager.IsStripesAreShown = false;
	}
}
