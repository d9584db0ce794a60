/*
 * Simulates an ad service without any network. Initialize marks the placement ids 0 to 6 ready.
 * ShowAd starts a coroutine on Game.Instance that raises the start event, hides every placement,
 * waits, and raises the finish event with true. The placements are then re-shown, by default ten
 * seconds later. ToggleAdsAvailable can force all placements off, which also stops the coroutine
 * from restoring them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityAds
{
	/// <summary>
	/// Fake implementation.
	/// </summary>
	internal class UnityAdsFake : IUnityAds
	{
		public UnityAdsFake()
		{
		}

		public override bool IsSupported {
			get {
				return true;
			}
		}

		public override void Initialize (string gameId, bool testMode)
		{
			// Each id from 0 to 6 is cast to UnityAdsManager.PlacementId, and its string form
			// becomes the key, the same way MakeAllZonesAvailable builds it.
			for (int i = 0; i < 7; ++i) {
				MakeZoneAvailable (true, ((UnityAdsManager.PlacementId)i).ToString ());
			}
		}

		public override bool IsReady (string placementId)
		{
			return zonesWithAvailableAds.Contains (placementId);
		}

		public override void ShowAd (string placementId)
		{
			// A second ShowAd while an ad is playing is ignored.
			if (isPlayingAd) {
				return;
			}

			isPlayingAd = true;
			Game.Instance.StartCoroutine (CoPlayVideoAd (placementId));

		}

		public override string GetPendingRewardPlacementId ()
		{
			return null;
		}

		private bool isPlayingAd;

		private System.Collections.IEnumerator CoPlayVideoAd (string placementId)
		{
			if (IsReady (placementId)) {
				RaiseAdStarted (placementId);
				MakeAllZonesAvailable (false);

				yield return new WaitForSeconds (0.5f);

				// In BeforeAdFinish mode, zones return before the finish event and playback takes
				// 2.5 seconds instead of 1.
				if (zoneAvailableReportTime == ZoneAvailableReportTime.BeforeAdFinish) {
					MakeAllZonesAvailable (true);
					yield return new WaitForSeconds (1.5f);
				}

				yield return new WaitForSeconds (0.5f);
				RaiseAdFinished (placementId, true);
				isPlayingAd = false;

				bool startTimer = false;
				if (zoneAvailableReportTime == ZoneAvailableReportTime.AfterAdFinish && !isZoneForcedOff) {
					startTimer = true;
				}

				if (startTimer) {
					Debug.Log ("simulating 3 seconds delay before enabling zone");
					yield return new WaitForSeconds (10.0f);
				}

				// Checked again after the wait, since ToggleAdsAvailable may have forced zones off
				// during it.
				if (!isZoneForcedOff) {
					MakeAllZonesAvailable (true);
				}
			}
		}

		private List<string> zonesWithAvailableAds = new List<string> ();
		private enum ZoneAvailableReportTime
		{
			BeforeAdFinish,
			AfterAdFinish
		}

		private ZoneAvailableReportTime zoneAvailableReportTime = ZoneAvailableReportTime.AfterAdFinish;

		private void MakeZoneAvailable (bool isAvailable, string zoneId)
		{
			// Events fire only when availability actually changes, so repeated calls are silent.
			if (isAvailable) {
				if (!zonesWithAvailableAds.Contains (zoneId)) {
					zonesWithAvailableAds.Add (zoneId);
					RaiseAdChangedState (zoneId, true);
					RaiseAdReady (zoneId);
				}
			} else {
				if (zonesWithAvailableAds.Contains (zoneId)) {
					RaiseAdChangedState (zoneId, false);
					zonesWithAvailableAds.Remove (zoneId);
				}
			}
		}

		private bool IsAdAvailableInZone (string zoneId)
		{
			return zonesWithAvailableAds.Contains (zoneId);
		}

		private bool isZoneForcedOff = false;

		public void ToggleAdsAvailable (bool isAdAvailable)
		{
			// The forced-off state lasts past later ads until this is called with true.
			isZoneForcedOff = !isAdAvailable;
			MakeAllZonesAvailable (isAdAvailable);
		}

		private void MakeAllZonesAvailable (bool isAvailable)
		{
			for (int i = 0; i < 7; ++i) {
				var zoneId = ((UnityAdsManager.PlacementId)i).ToString ();
				MakeZoneAvailable (isAvailable, zoneId);
			}
		}
	}
}
