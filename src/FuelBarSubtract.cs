/*
 * Shows a "-N" label that slides down 40 units and fades out, replaying one paused DOTween
 * sequence that Awake builds and each PlaySubtractAnimation call restarts.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FuelBarSubtract : MonoBehaviour 
{
	[SerializeField] private TextV2 countToSubstract;
	[SerializeField] private CanvasGroup canvasGroup;

	private Vector3 initialPos;

	private Sequence subtractAnim;
	private void Awake()
	{
		initialPos = transform.localPosition;
		// Auto-kill is off so Restart can replay the same sequence, and SetUpdate(true) runs it on
		// unscaled time.
		subtractAnim = DOTween.Sequence().SetAutoKill(false).SetUpdate(true).Pause();
		subtractAnim.Insert(0f, transform.DOLocalMoveY(initialPos.y - 40f, 0.5f));
		subtractAnim.Insert(0.25f, canvasGroup.DOFade(0f, 0.4f));
	}

	private void OnDestroy()
	{
		subtractAnim.Kill();
	}

	public void PlaySubtractAnimation(int count)
	{
		countToSubstract.text = "-" + count;
		// Alpha and position are reset first, so a replay starts visible and in place even if the
		// last one was cut off.
		canvasGroup.alpha = 1f;
		transform.localPosition = initialPos;
		subtractAnim.Restart();
	}
}
