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

        WillSchedule = WeeklyEventManager.Instance.Me == null || CanCompleteAction;
        AlertBody = LocalizationManager.Instance.Get("notification.WeeklyEventLeftTwelveHours");
        // Scheduled unless the player is known to have made an attempt; the attempt check also
        // happens at cancel time.
        FireAfter = WeeklyEventManager.Instance.EventData.TimeToSoonToBeCompletedNotification - ConfigAndDateLoader.Instance.NTPBasedDate;
    }
}
