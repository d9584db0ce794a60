/*
 * Fades the localized ad-break text in over 0.5 s and, half a real-time second later, asks
 * AdBreakManager to show an ad while the text fades out. MenuClosed fires when the manager reports
 * the ad finished, and that report is only heard while this object is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class AdBreakMenu : MonoBehaviour
{
	[SerializeField] private TextV2 text;

	public event Action MenuClosed = () => { };

	private void Awake()
	{
		text.text = LocalizationManager.Instance.Get("gui.menu.AdBreak.text");
	}

	private void OnEnable()
	{
		AdBreakManager.Instance.AdFinished += OnAdFinished;
	}

	private void OnDisable()
	{
		AdBreakManager.Instance.AdFinished -= OnAdFinished;
	}

	public void ShowMenu()
	{
		text.SetAlpha(0f);
		text.DOFade(1f, 0.5f).OnComplete(ShowAd);
	}

	private void ShowAd()
	{
		StartCoroutine(CoShowAd());
	}

	private IEnumerator CoShowAd()
	{
		// A real-time wait still elapses when Time.timeScale is zero, which a scaled wait would
		// not.
		yield return new WaitForSecondsRealtime(0.5f);
		AdBreakManager.Instance.ShowAd();
		text.DOFade(0f, 0.5f);
	}

	private void OnAdFinished()
	{
		MenuClosed();
	}
}
