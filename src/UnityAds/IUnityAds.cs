using System;

namespace UnityAds
{
	/// <summary>
	/// The Unity Ads service by placement id: readiness per placement and the start, click and end
	/// of a shown ad.
	/// </summary>
	public abstract class IUnityAds
	{
		public event Action<string> AdStarted = delegate { };
		/// <summary>
		/// The flag is true when the ad was watched to the end.
		/// </summary>
		public event Action<string, bool> AdFinished = delegate { };
		public event Action<string> AdClicked = delegate { };
		/// <summary>
		/// The flag is the placement's new readiness.
		/// </summary>
		public event Action<string, bool> AdChangedState = delegate { };
		public event Action<string> AdReady = delegate { };

		public abstract bool IsSupported { get; }

		public abstract void Initialize(string gameId, bool testMode);

		public abstract bool IsReady(string placementId);

		public abstract void ShowAd(string placementId);

		/// <summary>
		/// Placement of an ad finished in an earlier session whose reward was not given, or null.
		/// </summary>
		public abstract string GetPendingRewardPlacementId();

		protected void RaiseAdStarted(string placementId)
		{
			AdStarted(placementId);
		}

		protected void RaiseAdFinished(string placementId, bool shown)
		{
			AdFinished(placementId, shown);
		}

		protected void RaiseAdClicked(string placementId)
		{
			AdClicked(placementId);
		}

		protected void RaiseAdChangedState(string placementId, bool isReady)
		{
			AdChangedState(placementId, isReady);
		}

		protected void RaiseAdReady(string placementId)
		{
			AdReady(placementId);
		}
	}
}
