// Stand-in for the AppsFlyer Unity plug-in (class AppsFlyer): sends nothing; keeps the tracked events in a list a run or test can read.
using System.Collections.Generic;

public class AppsFlyer
{
    /// <summary>Every trackRichEvent / trackAppLaunch call, in order (name and a copy of its values).</summary>
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static string DevKey { get; private set; }
    public static string AppId { get; private set; }
    public static bool IsDebug { get; private set; }
    public static bool IsSandbox { get; private set; }

    public static void setAppsFlyerKey(string key) { DevKey = key; }
    public static void setAppID(string appId) { AppId = appId; }
    public static void setIsDebug(bool isDebug) { IsDebug = isDebug; }
    public static void setIsSandbox(bool isSandbox) { IsSandbox = isSandbox; }

    /// <summary>No conversion data comes from a server here, so no callback object is ever called.</summary>
    public static void loadConversionData(string callbackObject) { }
    public static void getConversionData() { }

    public static void trackAppLaunch()
    {
        Keep("af_app_launch", null);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Keep(eventName, eventValues);
    }

    /// <summary>A device-local id, fixed for the run.</summary>
    public static string getAppsFlyerId() { return "standin-appsflyer-id"; }

    private static void Keep(string name, Dictionary<string, string> values)
    {
        lock (TrackedEvents)
            TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(name, values == null ? new Dictionary<string, string>() : new Dictionary<string, string>(values)));
    }
}
