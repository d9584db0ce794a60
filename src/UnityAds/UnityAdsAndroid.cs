using System;
using UnityEngine;

namespace UnityAds
{
	/// <summary>
	/// Unity Ads through the Android plugin, whose callbacks are passed to the main thread. There
	/// is no Android plugin here: the service is unsupported, no placement is ever ready, and an ad
	/// asked for anyway ends at once as not shown.
	/// </summary>
	public class UnityAdsAndroid : IUnityAds
	{
		private readonly Action<Action> invokeOnMainThread;

		public UnityAdsAndroid(Action<Action> invokeOnMainThread)
		{
			this.invokeOnMainThread = invokeOnMainThread;
		}

		public override bool IsSupported
		{
			get { return false; }
		}

		public override void Initialize(string gameId, bool testMode)
		{
			Debug.LogFormat("UnityAdsAndroid.Initialize {0}, testMode {1}: not supported here", gameId, testMode);
		}

		public override bool IsReady(string placementId)
		{
			return false;
		}

		public override void ShowAd(string placementId)
		{
			Debug.Log("UnityAdsAndroid.ShowAd " + placementId + ": no ad");
			Action finish = () => RaiseAdFinished(placementId, false);
			if (invokeOnMainThread != null)
			{
				invokeOnMainThread(finish);
			}
			else
			{
				finish();
			}
		}

		public override string GetPendingRewardPlacementId()
		{
			return null;
		}
	}
}
