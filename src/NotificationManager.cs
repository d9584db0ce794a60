/*
 * Singleton that owns every notification object and drives local notifications through the Android
 * notification manager and the iOS plugin calls. Init must run first: it builds the list,
 * subscribes to each item's PossibleActionCompleted and reads the user info of any notification
 * that launched the app. Pause and resume are hooked only after the config loads. On pause, every
 * Setup runs, already-active notifications are cancelled or kept, the icon badge is set and the
 * rest are scheduled in order of delay. On resume, items flagged CancelOnGameResume are cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json.Linq;

public class NotificationManager : SaveGame.ISaveable
{
    public event Action PermissionChanged = delegate { };

    public static NotificationManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// This returns true unconditionally. As a result, CanSendNotifications depends only on the
    /// settings flag, TryShowNotificationRequestMenu always returns early and RequestPermission
    /// does nothing.
    /// </summary>
    public bool HavePermission
    {
        get { return true; }
    }

    public bool DidShowSystemPermissionRequest { get; private set; }

    public bool CanSendNotifications
    {
        get { return Settings.Instance.LocalSave.IsNotificationsEnabled && HavePermission; }
    }

    public NotificationType LaunchNotificationToHandle
    {
        // Gives None if no launch notification was parsed or once SetLaunchNotificationHandled has
        // run; otherwise it gives the type of the notification that launched the app.
        get { return launchNotificationToHandle == NotificationType.None || isLaunchNotificationHandled ? NotificationType.None : launchNotificationToHandle; }
    }

    private const string UserInfoIdKey = "id";
    private const string SAVE_KEY_NOTIFICATION_REGISTRATION = "NotificationManager.systemRegistrationWasShowed";
    private static NotificationManager instance = new NotificationManager();

    private NotificationType launchNotificationToHandle = NotificationType.None;

    private List<Notification> notifications;

    private bool isLaunchNotificationHandled;

    private NotificationManager()
    {
    }

    /// <summary>
    /// Expects the shape Schedule writes, for example {"id":"Roulette"}, which gives Roulette.
    /// Null, empty or malformed JSON, and an id that is missing or not a string, all give None.
    /// </summary>
    private static NotificationType ParseNotificationTypeFromJson(string userInfoJson)
    {
        if(string.IsNullOrEmpty(userInfoJson))
            return NotificationType.None;

        JObject userInfo;
        try
        {
            userInfo = JObject.Parse(userInfoJson);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning(e);
            return NotificationType.None;
        }

        JToken idToken;
        if(userInfo.TryGetValue(UserInfoIdKey, out idToken) && idToken.Type == JTokenType.String)
            return Notification.ParseType((string)idToken);

        return NotificationType.None;
    }

    public void Init()
    {
        PrintLocalNotifications();

        // This order is the order of Setup calls and badge checks. Items with equal FireAfter also
        // keep this order when scheduled, because OrderBy is stable.
        notifications = new List<Notification>
        {
            new NotificationStaminaFull(),
            new NotificationClaimTimeBox(),
            new NotificationEventStarted(),
            new NotificationEventFinished(),
            new NotificationNoOneEventTry(),
            new NotificationRoulette(),
            new NotificationPVPLeagueEnded(),
            new NotificationPVPLeagueEndedSoon(),
            new NotificationShopBundleEnd(),
            new NotificationValuePackEnd()
        };

        foreach (var notification in notifications)
        {
            notification.PossibleActionCompleted += OnPossibleActionCompleted;
        }

        // Pause and resume handlers are attached only when config has loaded, so no pause before
        // that point schedules anything.
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        Game.Instance.IOSMyAppController.UserNotificationSettingsChanged += OnUserNotificationSettingsChanged;
        
        AndroidNotificationManager.Instance.Init();
        // check for delayed launch from notification
        string userInfoJson = AndroidNotificationManager.Instance.LaunchNotificationUserInfo;
        // The launch type is captured once, here; LaunchNotificationToHandle keeps reporting it
        // until SetLaunchNotificationHandled is called.
        launchNotificationToHandle = ParseNotificationTypeFromJson(userInfoJson);
        AndroidNotificationManager.Instance.OnNotificationReceived += OnApplicationDidReceiveLocalNotification;
        
    }

    private void OnConfigLoaded()
    {
        Game.Instance.ApplicationResumed += OnGameResumed;
        Game.Instance.ApplicationPaused += OnGamePaused;
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // The permission-request flag is the only state saved, and it goes only to the local
        // saver.
        saverLocal.SaveItem(SAVE_KEY_NOTIFICATION_REGISTRATION, DidShowSystemPermissionRequest);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // Falls back to false when nothing has been saved locally.
        DidShowSystemPermissionRequest = loaderLocal.LoadItem(SAVE_KEY_NOTIFICATION_REGISTRATION, false);
    }

    private void OnPossibleActionCompleted(Notification notification)
    {
        // Re-checks the live state before cancelling, so if the action is completable again by now
        // the notification stays in place.
        if (!notification.CanCompleteAction)
            CancelNotification(notification.Type);
    }

    private void OnUserNotificationSettingsChanged()
    {
        PermissionChanged();
    }

    public void PrintLocalNotifications()
    {
        global::Plugins.IOSUIApplication.Instance.PrintLocalNotifications();
    }

    private void OnApplicationDidReceiveLocalNotification(string userInfoJson)
    {
    }


    public void TryShowNotificationRequestMenu()
    {
        if(DidShowSystemPermissionRequest || HavePermission)
            return;

        MenuManager.Instance.Present<NotificationMenu>();
    }

    private void OnGamePaused()
    {
        ScheduleNotificationsAndUpdateBadgeNumber();
    }

    private void OnGameResumed()
    {
        // Only subtypes built with cancelOnGameResume true are cancelled here. The claim-time-box
        // and PVP-league-ended notifications stay pending across a resume.
        foreach(var n in notifications.Where(n => n.CancelOnGameResume))
            CancelNotification(n.Type);

        // Raised on every resume so listeners re-read the permission state.
        PermissionChanged();
    }

    public void ClearNotifications()
    {
        global::Plugins.IOSUIApplication.Instance.CancelAllLocalNotifications();
        global::Plugins.IOSUIApplication.Instance.SetApplicationIconBadgeNumber(0);
    }

    public void RequestPermission()
    {
        if(!UnityEngine.Application.isMobilePlatform || HavePermission)
            return;

        Settings.Instance.LocalSave.IsNotificationsEnabled = true;

        // The first call only records that the system request was shown. Later calls show a
        // localized alert instead and raise PermissionChanged from its callback.
        if(!DidShowSystemPermissionRequest)
            DidShowSystemPermissionRequest = true;
        else
        {
            string text = LocalizationManager.Instance.Get("notification.alert");
            NativeAlert.Instance.Show(text, b => { PermissionChanged(); });
        }
    }

    public void ScheduleNotificationsAndUpdateBadgeNumber()
    {
        // With notifications off, every pending local notification is cancelled and the badge is
        // reset to zero before returning.
        if(!CanSendNotifications)
        {
            ClearNotifications();
            return;
        }
        PrintLocalNotifications();
        // Every item's Setup must run before WillSchedule and FireAfter are read below.
        foreach (var notification in notifications)
        {
            notification.Setup();
        }
        var activeNotifications = GetActiveNotifications();
        var notificationsToSchedule = notifications.Where(n => n.WillSchedule).ToList();
        int activeAndScheduledNoticicationCount = 0;
        // Each active type is handled once. Types about to be rescheduled are cancelled so they
        // are not duplicated. Of the rest, those that don't increment the badge or whose action is
        // no longer completable are cancelled. The remainder are kept and counted.
        foreach (NotificationType activeNotif in activeNotifications)
        {
            if (notificationsToSchedule.Exists(n => n.Type == activeNotif))
            {
                Plugins.IOSLogger.Log("Cancelling notification " + activeNotif + " for reschedule");
                CancelNotification(activeNotif);
            }
            else
            {
                Notification notification = notifications.Find(n => n.Type == activeNotif);
                if (!notification.IncrementsBadgeNumber)
                {
                    Plugins.IOSLogger.Log("Cancelling notification " + activeNotif + " that does not change the badge number");
                    CancelNotification(activeNotif);
                }
                else if (!notification.CanCompleteAction)
                {
                    Plugins.IOSLogger.Log("Cancelling outdated notification " + activeNotif);
                    CancelNotification(activeNotif);
                }
                else
                {
                    Plugins.IOSLogger.Log("Notification " + activeNotif + " remains active");
                    activeAndScheduledNoticicationCount++;
                }
            }
        }
        // At this point the badge counts only the notifications that were kept.
        Plugins.IOSUIApplication.Instance.SetApplicationIconBadgeNumber(activeAndScheduledNoticicationCount);

        // Items are taken in delay order so their numbers rise with fire time. Example: with 1
        // kept notification and badge-incrementing items due in 2h and 5h, they get 2 and 3; a
        // non-incrementing item gets 0.
        foreach (var notification in notificationsToSchedule.OrderBy(n => n.FireAfter))
        {
            if(notification.IncrementsBadgeNumber)
                Schedule(notification, ++activeAndScheduledNoticicationCount);
            else
                Schedule(notification);
        }
    }

    private void CancelNotification(NotificationType type)
    {
        AndroidNotificationManager.Instance.Cancel(type);
    }

    private List<NotificationType> GetActiveNotifications()
    {
        // The plugin returns a JSON array of the id values from active notifications' user info.
        // Ids that don't parse become None and are dropped.
        string result = global::Plugins.IOSUIApplication.Instance.GetActiveLocalNotificationsUserInfoValues(UserInfoIdKey);
        var array = JArray.Parse(result);
        List<string> stringsFromUserInfo = array.ToObject<List<string>>();
        return stringsFromUserInfo.Select(Notification.ParseType).Where(t => t != NotificationType.None).ToList();
    }

    private void Schedule(Notification notification, int badgeNumber = 0)
    {
        // Writes user info as {"id":"<type name>"}, the same shape ParseNotificationTypeFromJson
        // reads back at launch.
        string userInfoJson = JObject.FromObject(new Dictionary<string, string> {{UserInfoIdKey, notification.Type.ToString()}}).ToString(Newtonsoft.Json.Formatting.None);

        string message = string.Format("Scheduling notification userInfo: {0}; text:\'{1}\'; FireAfter: {2}s = {3:0.00}h; badgeNumber: {4}",
                                        userInfoJson, notification.AlertBody, notification.FireAfter.TotalSeconds, notification.FireAfter.TotalHours, badgeNumber);
        Plugins.IOSLogger.Log(message);
        // FireAfter is passed as total seconds, so 2h 30m gives 9000. The badge number appears
        // only in the log message above.
        AndroidNotificationManager.Instance.Schedule(notification.Type, notification.AlertBody, userInfoJson, notification.FireAfter.TotalSeconds);
    }

    public void SetLaunchNotificationHandled()
    {
        // The flag is one-way; nothing in this class resets it.
        isLaunchNotificationHandled = true;
    }
}
