/*
 * Singleton that sets up AppsFlyer once the config loader raises Loaded, then logs app launches
 * and resumes for unmodified builds, sends purchase events, and forwards conversion data to
 * analytics. Init subscribes the setup to that event. Conversion data that arrives before loading
 * is queued in a delegate and replayed after setup.
 */
using System;
using System.Collections.Generic;

public class AppsFlyerManager
{
    public AppsFlyerManager()
    {
    }

    public static AppsFlyerManager Instance { get { return instance; } }

    public void Init()
    {
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
    }

    private void OnConfigLoaded()
    {
        // Stops a repeated Loaded event from running setup, the resume subscription and the queued
        // callbacks a second time.
        if (isConfigLoaded)
            return;

        isConfigLoaded = true;

        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID("YOUR_APP_ID");
        AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks");
        AppsFlyer.setIsDebug(!Game.IsProduction);
        AppsFlyer.setIsSandbox(!Game.IsProduction);
        AppsFlyer.getConversionData ();
        if (!Game.IsModified)
        {
            AppsFlyer.trackAppLaunch();
        }

        Game.Instance.ApplicationResumed += OnApplicationResumed;
        // Replays the queued conversion data, then drops those handlers so they run only once.
        onConfigLoaded();
        onConfigLoaded = null;
    }

    private void OnApplicationResumed()
    {
        if (!Game.IsModified)
        {
            AppsFlyer.trackAppLaunch();
        }
    }

    public void TrackIapIos(string productIdentifier, string price, string currency, string transactionId)
    {
        Dictionary<string, string> purchaseEvent = new Dictionary<string, string>();
        purchaseEvent.Add("af_revenue", price);
        purchaseEvent.Add("af_content_id", productIdentifier);
        purchaseEvent.Add("af_currency", currency);
        purchaseEvent.Add("af_receipt_id", transactionId);
        AppsFlyer.trackRichEvent("af_purchase", purchaseEvent);
    }

	public void OnConversionDataReceived(string conversionData)
	{
		if (!isConfigLoaded)
		{
			// Keeps the data in a closure so this call runs again after OnConfigLoaded sets
			// isConfigLoaded.
			onConfigLoaded += () => { OnConversionDataReceived(conversionData); };
			return;
		}
		Analytics.Instance.LogEventConversionData(conversionData);
	}

    private static AppsFlyerManager instance = new AppsFlyerManager();
    private bool isConfigLoaded = false;
    /// <summary>
    /// Starts as an empty delegate so the call in OnConfigLoaded still works when nothing was
    /// queued.
    /// </summary>
    private Action onConfigLoaded = delegate { };
}
