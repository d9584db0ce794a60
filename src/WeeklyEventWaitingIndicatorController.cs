/*
 * Shows a foreground fade and the green animation while the weekly event manager reports waiting,
 * and plays idle when it stops. It listens only while enabled, and OnDisable removes both
 * handlers.
 */
using UnityEngine;
using UnityEngine.UI;

class WeeklyEventWaitingIndicatorController : MonoBehaviour
{
    [SerializeField] private Animator animator;
	[SerializeField] private RawImage fadeFg;

	void OnEnable()
	{
		WeeklyEventManager.Instance.StartWaitingIndicator += Instance_StartWaitingIndicator;
		WeeklyEventManager.Instance.StopWaitingIndicator += Instance_StopWaitingIndicator;
	}

	void Instance_StopWaitingIndicator()
	{
		fadeFg.gameObject.SetActive(false);
		animator.Play(ClipData.HashIdle);
	}

	void Instance_StartWaitingIndicator()
	{
		fadeFg.gameObject.SetActive(true);
		animator.Play(ClipData.HashGreen);
	}

	void OnDisable()
	{
		WeeklyEventManager.Instance.StartWaitingIndicator -= Instance_StartWaitingIndicator;
		WeeklyEventManager.Instance.StopWaitingIndicator -= Instance_StopWaitingIndicator;
	}
}
