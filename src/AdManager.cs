/*
 * Picks one ad adapter once configuration loads, tracks which zones that adapter reports as ready,
 * and passes its ad lifecycle events on to game listeners through a shared instance. Init must run
 * first so that OnConfigLoaded is subscribed. OnConfigLoaded weighs the supported adapters,
 * creates and wires up the chosen one, announces the zones already available and reports any
 * pending reward. Adapter callbacks pause audio when an ad starts, pass on at most one reward per
 * ad, and resume audio and log analytics when it finishes. They also keep the ready-zone list
 * current, so availability events fire only when a zone's state actually flips.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class AdManager {
	public enum Zone {
		/// <summary>
		/// None is the value checked for "no pending reward" and is skipped by the zone loop, which
		/// starts at CoinsQuest.
		/// </summary>
		None = -1,

		CoinsQuest,
		SpinsQuest,
		Victory,
		StaminaQuest,  
		RestartMission,
		SkipTimeBoxCoins,
		VictoryBreak,

		/// <summary>
		/// Count is not a real zone; it bounds the availability loop in OnConfigLoaded.
		/// </summary>
		Count
	}

	private enum AdapterType {
		None,

		UnityAds,
	}

	private class AdAdapterInfo {
		public List<Zone> ReadyZones { get; private set; }
		public int Weight { get; set; }

		public AdAdapterInfo() {
			ReadyZones = new List<Zone>();
		}

		public bool CanShowAd(Zone zone) {
			return ReadyZones.Contains(zone);
		}
	}

	private bool isConfigLoaded;
	private AdapterType activeAdapterType = AdapterType.None;
	private IAdAdapter activeAdapter;
	private AdAdapterInfo activeAdapterInfo;
	private static AdManager instance = new AdManager();

	private bool didSuspendAudio;
	private bool didEarnReward = false;

	public event Action<Zone> AdStarted = delegate { };
	public event Action<Zone> RewardEarned = delegate { };
	public event Action<Zone> PendingRewardEarned = delegate { };
	public event Action<Zone> AdFinished = delegate { };
	public delegate void AdAvailabilityChangedDelegate(bool isAvailable, Zone zone);
	public event AdAvailabilityChangedDelegate AdAvailabilityChanged = delegate { };

	public static AdManager Instance {
		get { return instance; }
	}

	public UnityAdsManager UnityAdsManager { get; private set; }

	public void Init() {
		// The statically created instance is replaced by whichever object Init runs on.
		instance = this;
		ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
		AdBreakManager.Instance.Init();
	}

	private IAdAdapter CreateAdapter(AdapterType type) {
		switch (type) {
			case AdapterType.UnityAds:
				UnityAdsManager = new UnityAdsManager();
				return UnityAdsManager;
			default:
				throw new Exception("CreateAdapter " + type);
		}
	}

	public void OnConfigLoaded() {
		SortedList<AdapterType, int> weights = new SortedList<AdapterType, int>();

		int unityWeight = WebConfigParams.Instance.AdWeightUnityAds;
		// Unity Ads joins the weighting only when it is supported and its configured weight is
		// nonzero.
		if (UnityAdsManager.IsSupported && unityWeight != 0) { weights[AdapterType.UnityAds] = unityWeight; }

		// With no entries or a zero total, no adapter is created, so IsAdAvailable stays false for
		// every zone.
		if (weights.Count == 0 || weights.Values.Sum() == 0) {
			activeAdapterType = AdapterType.None;
			Debug.Log("AdManager.OnConfigLoaded, weight sum is 0");
		} else if (weights.Count == 1) {
			activeAdapterType = weights.Keys[0];
			Debug.Log("AdManager.OnConfigLoaded, single adapterType: " + activeAdapterType);
		} else {
			// A weighted random draw is made only when more than one adapter type has weight.
			activeAdapterType = DropManager.GenerateDrop(weights.Count, i => weights.Keys[i], i => weights.Values[i]);
			Debug.Log("AdManager.OnConfigLoaded, chosen adapterType: " + activeAdapterType);
		}

		if (activeAdapterType == AdapterType.None) { return; }

		activeAdapter = CreateAdapter(activeAdapterType);
		activeAdapterInfo = new AdAdapterInfo();

		activeAdapter.AdStarted += OnAdStarted;
		activeAdapter.RewardEarned += OnRewardEarned;
		activeAdapter.AdFinished += OnAdFinished;
		activeAdapter.AdAvailabilityChanged += OnAdAvailabilityChanged;

		activeAdapter.Init();
		activeAdapter.OnConfigLoaded();
		// The flag is set after the adapter's Init and OnConfigLoaded run. Availability reports
		// made during those calls update ReadyZones, but RaiseAdAvailabilityChanged drops them;
		// the loop below announces those zones instead.
		isConfigLoaded = true;

		for (Zone zone = Zone.CoinsQuest; zone < Zone.Count; ++zone) {
			if (IsAdAvailable(zone)) { RaiseAdAvailabilityChanged(true, zone); }
		}

		Zone pendingRewardZone = activeAdapter.GetPendingRewardZone();
		if (pendingRewardZone != Zone.None) {
			Debug.Log("AdManager.OnConfigLoaded, detected pending reward zone: " + pendingRewardZone);
			PendingRewardEarned(pendingRewardZone);
		}
	}

	private void OnAdStarted(Zone zone) {
		SuspendAudio();
		// Resetting here lets OnRewardEarned pass on exactly one reward per ad, even if the
		// adapter reports it several times.
		didEarnReward = false;
		AdStarted(zone);
	}

	private void OnRewardEarned(Zone zone) {
		if (!didEarnReward) {
			didEarnReward = true;
			RewardEarned(zone);
		}
	}

	private void OnAdFinished(Zone zone) {
		AdFinished(zone);
		// Listeners see AdFinished before music and sounds resume.
		ResumeAudio();

		if (!Application.isEditor) {
			string mediation = "Unity";
			// The streak count is logged only for CoinsQuest; every other zone logs 0.
			int rewardsClaimedInARow = (zone == Zone.CoinsQuest ? SpecialQuestManager.Instance.CoinsVideo.RewardsClaimedInARow : 0);
			Analytics.Instance.LogEventVideoWatched(mediation, zone.ToString(), didEarnReward, rewardsClaimedInARow);
		}
	}

	private void OnAdAvailabilityChanged(IAdAdapter adapter, bool isAvailable, Zone zone) {
		// Availability is captured before the list changes. A repeated add or the removal of an
		// absent zone returns early without raising an event.
		bool isAdAvailable = IsAdAvailable(zone);

		bool changed = false;
		List<Zone> readyZones = this.activeAdapterInfo.ReadyZones;
		if (isAvailable) {
			if (!readyZones.Contains(zone)) {
				readyZones.Add(zone);
				changed = true;
			}
		} else {
			if (readyZones.Remove(zone)) { changed = true; }
		}
		if (!changed) { return; }

		bool isAdAvailableNow = IsAdAvailable(zone);
		if (isAdAvailable != isAdAvailableNow) { RaiseAdAvailabilityChanged(isAdAvailableNow, zone); }
	}

	public bool IsAdAvailable(Zone zone) {
		// This is false before config loads or when no adapter was chosen; activeAdapterInfo is
		// created together with activeAdapter.
		return activeAdapter != null && activeAdapterInfo.CanShowAd(zone);
	}

	/// <summary>
	/// True only means the request went to the adapter, not that the ad played or a reward was
	/// earned.
	/// </summary>
	public bool ShowAd(Zone zone) {
		bool isAdAvailable = IsAdAvailable(zone);
		if (!isAdAvailable) {
			Debug.LogWarning("AdManager.ShowAd, ad is not ready");
			return false;
		}

		activeAdapter.ShowAd(zone);
		return true;
	}

	private void RaiseAdAvailabilityChanged(bool isAvailable, Zone zone) {
		if (!isConfigLoaded) { return; }
		Debug.LogFormat("AdManager.AdAvailabilityChanged zone {0}: {1}", zone, isAvailable);
		AdAvailabilityChanged(isAvailable, zone);
	}

	private void SuspendAudio() {
		// The flag pairs each pause and counter increment with one resume, so overlapping starts
		// don't stack the suspend counter.
		if (!didSuspendAudio) {
			AudioPlayer.Instance.PauseMusic();
			SoundManager.Instance.IncreaseSuspendSoundsCounter();
			didSuspendAudio = true;
		}
	}

	private void ResumeAudio() {
		if (didSuspendAudio) {
			AudioPlayer.Instance.ResumeMusic();
			SoundManager.Instance.DecreaseSuspendSoundsCounter();
			didSuspendAudio = false;
		}
	}
}
