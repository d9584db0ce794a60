using System;

/// <summary>
/// One video ad provider as AdManager drives it: zones become available or not, and a shown ad
/// reports its start, its reward and its end by zone.
/// </summary>
public interface IAdAdapter
{
    event Action<IAdAdapter, bool, AdManager.Zone> AdAvailabilityChanged;
    event Action<AdManager.Zone> AdStarted;
    event Action<AdManager.Zone> RewardEarned;
    event Action<AdManager.Zone> AdFinished;

    void Init();

    void OnConfigLoaded();

    void ShowAd(AdManager.Zone zone);

    bool IsReady(AdManager.Zone zone);

    /// <summary>
    /// The zone of an ad that was watched to the end but not yet rewarded (for example when the
    /// app was closed during the ad), or Zone.None.
    /// </summary>
    AdManager.Zone GetPendingRewardZone();
}
