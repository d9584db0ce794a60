/*
 * Shows or hides a fade overlay and an animator together; Show starts a clip by its hash, and Hide
 * deactivates both and stops playback.
 */
using PRILEVIO.Blending;
using UnityEngine;
using UnityEngine.UI;

public class WaitingIndicator : MonoBehaviour{
	[SerializeField] RawImage fadeFg;
	[SerializeField] Animator animator;

	public void Show() {
		fadeFg.gameObject.SetActive(true);

		animator.gameObject.SetActive(true);
		animator.Play(ClipData.HashGreen);
	}

	public void Hide() {
        fadeFg.gameObject.SetActive(false);

		animator.gameObject.SetActive(false);
		animator.StopPlayback();
	}
}
