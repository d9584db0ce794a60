using System;
using UnityEngine;

/// <summary>
/// Offers an app update when the store has a newer version than the running one. The store's
/// version comes from the platform's store service.
/// </summary>
public static class ATAppUpdater
{
    public static event Action<string, string, string, string> UpdateOffered = delegate { };

    /// <summary>
    /// Compares the store's version with Application.version and, when the store's is newer,
    /// offers the update with the given (already localised) texts.
    /// </summary>
    public static void CheckVersion(string locale, string confirmButtonText, string cancelButtonText, string descriptionText, string titleText, bool isAppStore)
    {
        var storeVersion = NativeBilling.NativeStore.GetStoreAppVersion();
        if (string.IsNullOrEmpty(storeVersion))
        {
            Debug.Log("ATAppUpdater: store version unknown (" + (isAppStore ? "App Store" : "store") + ", " + locale + ")");
            return;
        }

        if (CompareVersions(storeVersion, Application.version) > 0)
        {
            Debug.Log("ATAppUpdater: update " + Application.version + " -> " + storeVersion);
            UpdateOffered(titleText, descriptionText, confirmButtonText, cancelButtonText);
        }
    }

    /// <summary>
    /// Compares dotted versions part by part ("1.10" is newer than "1.9"); missing or non-numeric
    /// parts count as 0.
    /// </summary>
    public static int CompareVersions(string a, string b)
    {
        var partsA = a.Split('.');
        var partsB = b.Split('.');
        var count = Math.Max(partsA.Length, partsB.Length);
        for (var i = 0; i < count; i++)
        {
            int x, y;
            int.TryParse(i < partsA.Length ? partsA[i] : "0", out x);
            int.TryParse(i < partsB.Length ? partsB[i] : "0", out y);
            if (x != y)
            {
                return x.CompareTo(y);
            }
        }
        return 0;
    }
}
