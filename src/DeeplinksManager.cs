/*
 * Singleton, created in the static constructor, that checks for and opens the DeeplinkDA URL
 * through the iOS plugin and logs an analytics event when opening.
 */
using System;
using UnityEngine;

public class DeeplinksManager
{
    private static DeeplinksManager instance;

    private DeeplinksManager()
    {
    }

    public static DeeplinksManager Instance
    {
        get { return instance; }
    }

    public bool CanOpenDeadahead
    {
        get
        {
            // Only iPhone asks the plugin; every other platform reports false.
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return Plugins.IOSUIApplication.Instance.CanOpenUrl(PlatformConstants.DeeplinkDA);
            }
            return false;
        }
    }

    public void OpenDeadahead()
    {
        switch (Application.platform)
        {
            // On Android only the analytics event is logged; platforms other than Android and
            // iPhone throw.
            case RuntimePlatform.Android:
                Analytics.Instance.LogEventOpenDA();
                break;

            case RuntimePlatform.IPhonePlayer:
                Analytics.Instance.LogEventOpenDA();
                Plugins.IOSUIApplication.Instance.OpenUrl(PlatformConstants.DeeplinkDA);
                break;

            default:
                throw new Exception("DeeplinksManager.OpenDeadahead() unavailable on: " + Application.platform);
        }
    }

    static DeeplinksManager()
    {
        instance = new DeeplinksManager();
    }
}
