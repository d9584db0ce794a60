/*
 * This component finishes KTPlayManager initialization on the frame after Start and then raises
 * Complete. Call Init or InitLBLoginBeforeTryShow before Start runs, because the behaviour they
 * store is read only when initialization completes.
 */
using System;
using System.Collections;
using UnityEngine;

public class KTPlayStarter : MonoBehaviour
{
	public enum OnCompleteBehaviour
	{
		None,
		LBLoginBeforeTryShow,
		LoginIfNeeded
	}

	private OnCompleteBehaviour onCompleteBehaviour;

	/// <summary>
	/// Starting with an empty delegate lets Complete be raised without a null check.
	/// </summary>
	public event Action Complete = delegate
	{
	};

	public void Init()
	{
		KTPlayManager.Log("KTPlayStarter Init");
		onCompleteBehaviour = OnCompleteBehaviour.None;
	}

	public void InitLBLoginBeforeTryShow()
	{
		KTPlayManager.Log("KTPlayStarter InitLBLoginBeforeTryShow");
		onCompleteBehaviour = OnCompleteBehaviour.LBLoginBeforeTryShow;
	}

	private void Start()
	{
		KTPlayManager.Log("KTPlayStarter.Start(). Behaviour: " + onCompleteBehaviour);
		StartCoroutine(WaitOneFrame());
	}

	private IEnumerator WaitOneFrame()
	{
		yield return null;
		CompleteInitialization();
	}

	private void CompleteInitialization()
	{
		KTPlayManager.Log("KTPlayStarter. CompleteInitialization(). Behaviour: " + onCompleteBehaviour);
		KTPlayManager.Instance.CompleteInitialization();
		// Only LBLoginBeforeTryShow adds a step here. Any other value goes straight to raising
		// Complete.
		switch (onCompleteBehaviour)
		{
		case OnCompleteBehaviour.None:
			break;
		case OnCompleteBehaviour.LBLoginBeforeTryShow:
			KTPlayManager.Instance.LBLoginBeforeTryShow();
			break;
		}
		this.Complete();
	}
}
