// Stand-in for the KTPlay community SDK (KTPlay, KTAccountManager, KTUser, KTError, KTPlayReward): the service is not available and nobody is logged in; calls answer through their callbacks with an error.
using System.Collections;
using UnityEngine;

public class KTUser
{
    public string userId;
    public string nickname;
    public string snsUserId;
}

public class KTError
{
    public long code;
    public string description;

    public KTError(long code, string description)
    {
        this.code = code;
        this.description = description;
    }

    internal static KTError NotAvailable() { return new KTError(-1, "KTPlay is not available"); }
}

public class KTPlayRewardsItem
{
    public string name;
    public string typeId;
    public long value;
}

public class KTPlayReward
{
    public string gameUserId;
    public string ktUserId;
    public string messageId;
    /// <summary>KTPlayRewardsItem entries.</summary>
    public ArrayList items = new ArrayList();
}

/// <summary>The SDK's scene component; its static calls answer "not enabled, not showing".</summary>
public class KTPlay : MonoBehaviour
{
    public delegate void Callback();
    public delegate void AvailabilityChangedDelegate(bool isEnabled);
    public delegate void DidDispatchRewardsDelegate(KTPlayReward reward);
    public delegate void ActivityStatusChangedDelegate(bool hasNewActivity);

    public static bool NotificationEnabled { get; private set; }

    public static void SetNotificationEnabled(bool enabled) { NotificationEnabled = enabled; }
    /// <summary>
    /// Always false; the SDK reports whether its service is available.
    /// </summary>
    public static bool IsEnabled() { return false; }
    public static bool IsShowing() { return false; }
    /// <summary>Not enabled, so nothing opens and the appear delegate is never called.</summary>
    public static void Show() { }
    public static void Dismiss() { }
    public static void OpenDeepLink(string deepLinkId) { }

    /// <summary>
    /// These setters drop their callbacks, so none is ever called; the SDK keeps them for its
    /// events.
    /// </summary>
    public static void SetViewDidAppearDelegate(Callback callback) { }
    public static void SetViewDidDisappearDelegate(Callback callback) { }
    public static void SetAvailabilityChangedDelegate(AvailabilityChangedDelegate callback) { }
    public static void SetDidDispatchRewardsDelegate(DidDispatchRewardsDelegate callback) { }
    public static void SetActivityStatusChangedDelegate(ActivityStatusChangedDelegate callback) { }
}

public static class KTAccountManager
{
    public delegate void KTLoginStatusChangedDelegate(bool isLoggedIn, KTUser user);
    public delegate void KTLoginDelegate(KTUser user, KTError error);
    public delegate void KTUpdateProfileDelegate(bool isSuccess, KTUser user, KTError error);

    public static bool isLoggedIn() { return false; }

    public static void SetLoginStatusChangeDelegate(KTLoginStatusChangedDelegate callback) { }

    /// <summary>
    /// Answers at once, with a null user and an error, instead of logging the user in through the
    /// SDK's service.
    /// </summary>
    public static void LoginWithGameUser(string gameUserId, KTLoginDelegate callback)
    {
        if (callback != null) callback(null, KTError.NotAvailable());
    }

    public static void UpdateProfile(string nickname, string avatarPath, int gender, KTUpdateProfileDelegate callback)
    {
        if (callback != null) callback(false, null, KTError.NotAvailable());
    }

    public static void Logout() { }
}
