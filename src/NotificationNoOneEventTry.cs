using UnityEngine;

public class NotificationNoOneEventTry : Notification
{
	public NotificationNoOneEventTry() : base(NotificationType.NoOneEventTry, true, true)
	{}

    /// <summary>
    /// True while the player has made no attempt in this week's event.
    /// </summary>
    public override bool CanCompleteAction
    {
        get
        {
            return (WeeklyEventManager.Instance.Me != null && 
                WeeklyEventManager.Instance.Me.Attempt <= 0);
        }
    }

    public override void Setup()
    {
        base.Setup();

        if (!WeeklyEventManager.Instance.IsFeatureAvailable)
        {
            WillSchedule = false;
            return;
        }

        WillSchedule = true;
        AlertBody = LocalizationManager.Instance.Get("notification.WeeklyEventLeftTwelveHours");
        // Scheduled whenever the feature is available; the attempt check happens only at cancel
        // time.
        FireAfter = WeeklyEventManager.Instance.EventData.TimeToSoonToBeCompletedNotification - ConfigAndDateLoader.Instance.NTPBasedDate;
    }
}
