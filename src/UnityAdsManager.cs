/*
 * Connects an ads SDK wrapper to the game's IAdAdapter interface. Init creates the Android backend
 * outside the editor and the fake backend in the editor, then subscribes to its callbacks. Each
 * AdManager zone maps to one PlacementId, and that member's name is the placement string sent to
 * the SDK. The SDK callbacks carry only placement strings, so ShowAd stores the zone in
 * showingZone, and the start, reward and finish events report that stored zone. Readiness
 * callbacks are cached per placement and forwarded only when they change. Init must run before
 * ShowAd, IsReady or GetPendingRewardZone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityAds;
using UnityEngine;

public class UnityAdsManager : IAdAdapter
{
    public enum PlacementId
    {
        coinsQuest,
        spinsQuest,
        doubleVictoryCoins,
        fuel,
        restartMission,
        skipTimeBoxCoins,
        victoryBreak,
        count, // should be the last one
    }

    private IUnityAds unityAds;
    private AdManager.Zone showingZone;
    /// <summary>
    /// Indexed by (int)PlacementId and starting all false, so the first ready=true callback for a
    /// placement raises availability, while a first ready=false is not forwarded.
    /// </summary>
    private List<bool> readyPlacements = new List<bool>(Enumerable.Repeat(false, (int)PlacementId.count));
    private bool isPlayingAd;
    /// <summary>
    /// Lets a click and a completed view in the same ad report only one reward; it is reset when an
    /// ad starts.
    /// </summary>
    private bool didReportReward;
    private bool isFakeAdZonesOn;

    public event Action<IAdAdapter, bool, AdManager.Zone> AdAvailabilityChanged = (a, b, c) => { };
    public event Action<AdManager.Zone> AdStarted = a => { };
    public event Action<AdManager.Zone> RewardEarned = a => { };
    public event Action<AdManager.Zone> AdFinished = a => { };

    public static bool IsSupported
    {
        get { return Application.isEditor || new UnityAdsAndroid(null).IsSupported; }
    }

    public bool IsFakeAdZonesOn
    {
        // True only with the fake backend after the setter switched zones on; with the real
        // backend the setter does nothing.
        get { return unityAds is UnityAdsFake && isFakeAdZonesOn; }
        set
        {
            var unityAdsFake = unityAds as UnityAdsFake;
            if (unityAdsFake != null)
            {
                isFakeAdZonesOn = value;
                unityAdsFake.ToggleAdsAvailable(value);
            }
        }
    }

    public void Init()
    {
        Debug.Log("UnityAdsManager.Init");

        // The conversion loop and the readyPlacements list both rely on the two enums having the
        // same member count, so a mismatch fails here rather than later.
        if ((int)AdManager.Zone.Count != (int)PlacementId.count)
        {
            throw new Exception("AdManager.Zone.Count != PlacementId.count");
        }

        // A repeated Init reuses the existing backend, so the handlers stay subscribed only once,
        // but Initialize is still called again.
        if (unityAds == null)
        {
            if (!Application.isEditor)
            {
                unityAds = new UnityAdsAndroid(MainThreadQueue.Instance.BeginInvokeOnMainThread);
            }

            if (unityAds == null)
            {
                unityAds = new UnityAdsFake();
            }

            unityAds.AdStarted += OnAdStarted;
            unityAds.AdFinished += OnAdFinished;
            unityAds.AdClicked += OnAdClicked;
            unityAds.AdChangedState += OnAdChangedState;
        }

        string gameId;
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                gameId = "YOUR_IOS_GAME_ID";
                break;

            case RuntimePlatform.Android:
                gameId = "YOUR_ANDROID_GAME_ID";
                break;

            default:
                gameId = "0";
                break;
        }

        bool isDebugVideoZoneOn = Settings.Instance.LocalSave.IsDebugVideoZoneOn;
        unityAds.Initialize(gameId, isDebugVideoZoneOn);
    }

    public void OnConfigLoaded()
    {
    }

    private void OnAdChangedState(string placementId, bool isReady)
    {
        PlacementId placementIdEnum;
        if (TryParsePlacementId(placementId, out placementIdEnum))
        {
            // Repeated reports of an unchanged state are dropped, so listeners only see
            // transitions.
            if (readyPlacements[(int)placementIdEnum] != isReady)
            {
                Debug.LogFormat("UnityAdsManager OnAdChangedState {0} is ready: {1}", placementId, isReady);
                readyPlacements[(int)placementIdEnum] = isReady;

                AdManager.Zone zone = ConvertToZone(placementIdEnum);
                RaiseAdAvailabilityChanged(isReady, zone);
            }
        }
        else
        {
            Plugins.IOSLogger.Log("UnityAdsManager, unknown placementId: " + placementId);
        }
    }

    private void OnAdStarted(string placementId)
    {
        // Further start callbacks during the same playback are ignored, so AdStarted fires once
        // and didReportReward is not cleared in the middle of an ad.
        if (isPlayingAd)
        {
            return;
        }

        isPlayingAd = true;
        didReportReward = false;
        AdStarted(showingZone);
    }

    private void OnAdFinished(string placementId, bool shown)
    {
        Plugins.IOSLogger.Log("UnityAdsManager, OnAdFinished placementId=" + placementId + " shown=" + shown);
        // A completed view and a click both reach RaiseRewardEarned, which reports at most once
        // per ad.
        if (shown)
        {
            RaiseRewardEarned();
        }

        // The flag is cleared even when the ad was not shown, so the next start callback is
        // accepted.
        isPlayingAd = false;
        AdFinished(showingZone);
    }

    private void OnAdClicked(string placementId)
    {
        RaiseRewardEarned();
    }

    private void RaiseRewardEarned()
    {
        if (!didReportReward)
        {
            didReportReward = true;
            RewardEarned(showingZone);
        }
    }

    public void ShowAd(AdManager.Zone zone)
    {
        // This is set before the SDK call because every later callback reports showingZone rather
        // than the placement string it receives.
        showingZone = zone;
        PlacementId placementId = ConvertToPlacementId(zone);
        unityAds.ShowAd(placementId.ToString());
    }

    public AdManager.Zone GetPendingRewardZone()
    {
        var pendingPlacementId = unityAds.GetPendingRewardPlacementId();
        // Returns None when the backend has no pending reward or gives a name that is not a
        // PlacementId member.
        if (string.IsNullOrEmpty(pendingPlacementId)) return AdManager.Zone.None;

        PlacementId placementIdEnum;
        if (!TryParsePlacementId(pendingPlacementId, out placementIdEnum))
        {
            Debug.LogWarningFormat("Failed to parse pending reward placement: {0}", pendingPlacementId);
            return AdManager.Zone.None;
        }

        return ConvertToZone(placementIdEnum);
    }

    private void RaiseAdAvailabilityChanged(bool isAvailable, AdManager.Zone zone)
    {
        Debug.LogFormat("UnityAds zone {0} is{1} available", zone, isAvailable ? string.Empty : " NOT");
        AdAvailabilityChanged(this, isAvailable, zone);
    }

    private bool TryParsePlacementId(string s, out PlacementId placementId)
    {
        try
        {
            placementId = (PlacementId)Enum.Parse(typeof(PlacementId), s);
        }
        catch (Exception)
        {
            // On any parse exception, such as an unknown name, the method returns false with
            // placementId set to count.
            placementId = PlacementId.count;
            return false;
        }

        return true;
    }

    private AdManager.Zone ConvertToZone(PlacementId placementId)
    {
        switch (placementId)
        {
            case PlacementId.coinsQuest:
                return AdManager.Zone.CoinsQuest;
            case PlacementId.spinsQuest:
                return AdManager.Zone.SpinsQuest;
            case PlacementId.doubleVictoryCoins:
                return AdManager.Zone.Victory;
            case PlacementId.fuel:
                return AdManager.Zone.StaminaQuest;
            case PlacementId.restartMission:
                return AdManager.Zone.RestartMission;
            case PlacementId.skipTimeBoxCoins:
                return AdManager.Zone.SkipTimeBoxCoins;
            case PlacementId.victoryBreak:
                return AdManager.Zone.VictoryBreak;
            default:
                throw new ArgumentException("ConvertToZone placementId: " + placementId);
        }
    }

    private PlacementId ConvertToPlacementId(AdManager.Zone zone)
    {
        // Looks up the placement in reverse by passing each placement through ConvertToZone. For
        // example, Zone.Victory matches at i = 2, doubleVictoryCoins. Zones that no placement
        // produces, such as None, throw.
        for (int i = 0; i < (int)PlacementId.count; ++i)
        {
            if (ConvertToZone((PlacementId)i) == zone)
            {
                return (PlacementId)i;
            }
        }

        throw new ArgumentException("ConvertToPlacementId zone: " + zone);
    }

    public bool IsReady(AdManager.Zone zone)
    {
        // Asks the backend directly rather than reading the cached readyPlacements.
        var placementId = ConvertToPlacementId(zone).ToString();
        return unityAds.IsReady(placementId);
    }
}
