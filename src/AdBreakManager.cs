/*
 * Decides whether to show a victory-break video ad after a won mission and signals when the break
 * is over. CanShowAd combines a star threshold, the last mission result, the previous star record
 * captured from MissionWon, IAP purchases, a cooldown from web config and ad availability. ShowAd
 * raises AdFinished at once when no ad plays; otherwise AdManager's finish event for this zone
 * stamps the cooldown and raises it, so listeners get AdFinished either way.
 */
using System;
using Billing;

public class AdBreakManager
{
    /// <summary>
    /// The empty default delegate lets AdFinished be raised without a null check.
    /// </summary>
    public event Action AdFinished = delegate() {};
    private static AdBreakManager instance = new AdBreakManager();
    private DateTime lastShowTime = DateTime.MinValue;
    /// <summary>
    /// Zero until the web config loads, so no cooldown applies before then.
    /// </summary>
    private TimeSpan cooldown;
    private AdManager.Zone zone = AdManager.Zone.VictoryBreak;
    private int prevWonMissionStarsRecord;

    public AdBreakManager()
    {
    }

    public static AdBreakManager Instance
    {
        get
        {
            return instance;
        }
    }

    public bool CanShowAd
    {
        get
        {
            if (NotEnoughStars())
                return false;
            
            if (MissionsStorage.Instance.LastMissionResult != MissionsStorage.MissionResult.Win)
            {
                UnityEngine.Debug.Log("AdBreakManager, did not win mission");
                return false;
            }

            // Only missions that already had three stars before this win qualify.
            if (prevWonMissionStarsRecord != 3)
            {
                UnityEngine.Debug.LogFormat("AdBreakManager, did not have 3 stars on mission before winning mission");
                return false;
            }

            if (StoreService.Instance.BoughtIAPCount > 0)
            {
                UnityEngine.Debug.Log("AdBreakManager, has bought any IAP");
                return false;
            }

            // Duration makes the elapsed time absolute, so a clock set backwards still has to pass
            // the full cooldown.
            TimeSpan timePassed = DateTime.UtcNow - lastShowTime;
            if (timePassed.Duration() < cooldown)
            {
                UnityEngine.Debug.LogFormat("AdBreakManager, on cooldown, passed {0} < cooldown {1}, remaining {2}", timePassed, cooldown, cooldown - timePassed);
                return false;
            }

            if (!AdManager.Instance.IsAdAvailable(AdManager.Zone.VictoryBreak))
            {
                UnityEngine.Debug.Log("AdBreakManager, zone is unavailable");
                return false;
            }

            return true;
        }
    }

    public void Init()
    {
        AdManager.Instance.AdFinished += OnVideoFinished;
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        MissionsStorage.Instance.MissionWon += OnMissionWon;
    }

    private void OnConfigLoaded()
    {
        cooldown = WebConfigParams.Instance.AdVictoryBreakCooldownMinutes;
    }

    private void OnVideoFinished(AdManager.Zone zone)
    {
        if (zone != this.zone)
            return;

        lastShowTime = DateTime.UtcNow;
        AdFinished();
    }

    private void OnMissionWon(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
    {
        prevWonMissionStarsRecord = oldStarsRecord;
    }

    private bool NotEnoughStars()
    {
        int hasStars = MissionsStorage.Instance.GetTotalEarnedStars();
        int needStars = WebConfigParams.Instance.VideoUnlockStars;
        if (hasStars < needStars)
        {
            UnityEngine.Debug.LogFormat("AdBreakManager, need more stars, hasStars {0} < needStars {1}", hasStars, needStars);
            return true;
        }

        return false;
    }

    public void ShowAd()
    {
        if (!CanShowAd || !AdManager.Instance.ShowAd(zone))
        {
            AdFinished();
        }
    }
}
