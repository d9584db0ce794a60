/*
 * Slides a panel in from one screen height below and back out, with a black fade behind it. Show
 * and Hide can interrupt each other. Show kills a running hide tween and restores the position
 * saved in hideFrom. Hide completes a running show tween before it captures the resting position.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WideMenu : CommonMenu
{
	[SerializeField]
	private RectTransform movablePart;
	[SerializeField]
	private RawImage fadeImage;
	[SerializeField]
	private Button buttonClose;

	private Tween showTween;
	private Tween hideTween;
	private Vector3 hideFrom;


	public override RawImage FadeImage
	{
		get
		{
			return fadeImage;
		}
	}

	protected Button ButtonClose
	{
		get
		{
			return buttonClose;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		if (buttonClose != null)
		{
			buttonClose.onClick.AddListener(RaiseMenuClosed);
		}
	}

	public override void ShowFade()
	{
		// Black at 0.6 alpha.
		FadeImage.color = new Color(0, 0, 0, 0.6f);
		FadeImage.gameObject.SetActive(true);
	}

	public override void HideFade()
	{
		FadeImage.gameObject.SetActive(false);
	}

	public override void Show()
	{
		base.Show();

		SoundManager.Instance.TryPlayOn<SoundsCommon>((m) => { m.MenuShow(); });

		if (hideTween.IsActive())
		{
			hideTween.Kill();
			movablePart.localPosition = hideFrom;
		}

		Vector3 pos = movablePart.localPosition;
		Vector3 tPos = pos;
		// The panel is offset by Screen.height units, then tweened back to pos over ShowTime.
		tPos.y -= Screen.height;
		movablePart.localPosition = tPos;
		showTween = movablePart.DOLocalMove(pos, ShowTime);
		ShowFade();
	}

	public override void Hide()
	{
		base.Hide();

		SoundManager.Instance.TryPlayOn<SoundsCommon>((m) => { m.MenuShow(); });
		if (showTween.IsActive())
		{
			// Kill(true) completes the tween, so the panel sits at its resting position before
			// from is read.
			showTween.Kill(true);
		}
		Vector3 from = movablePart.localPosition;
		hideFrom = from;
		Vector3 tPos = from;
		tPos.y -= Screen.height;
		hideTween = movablePart.DOLocalMove(tPos, ShowTime).OnComplete(() => {
			// Restores the resting position while the panel is hidden, so the next Show offsets
			// from the right point.
			movablePart.localPosition = from;
			gameObject.SetActive(false);
			RaiseHideFinished();
		});
		HideFade();
	}
}
