/*
 * Pops up a text message that fades in while rising 26 units, holds, fades out and then
 * deactivates itself. The sequence is built once with auto-kill off and restarted for later
 * messages. High FPS is requested while the object is active.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WarningMessage : MonoBehaviour {
	[SerializeField] TextV2 message;
	[SerializeField] CanvasGroup canvasGroup;

	private Tween tweener;

	public void Init(string txt) {
		gameObject.SetActive(true);
		message.text = txt;

		if (tweener == null) {
			canvasGroup.alpha = 0;
			// Captured only once, so every restart rises from the same starting height.
			var y = transform.localPosition.y;
			tweener = DOTween.Sequence()
				.SetAutoKill(false)
				.Append(canvasGroup.DOFade(1.0f, 0.2f))
				.Insert(0, transform.DOLocalMoveY(y + 26f, 0.5f).SetEase(Ease.OutQuad))
				.AppendInterval(0.5f)
				.Append(canvasGroup.DOFade(0, 0.2f))
				.OnComplete(() => { gameObject.SetActive(false); });
		} else {
			tweener.Restart(true);
		}
	}

	void OnEnable() {
		FpsManager.Instance.PushHighFps(GetType().Name);
	}

	void OnDisable() {
		FpsManager.Instance.PopFps(GetType().Name);
	}

    void OnDestroy() {
        TweenUtils.KillAndNull(ref tweener, false);
    }
}
