/// <summary>
/// Schedules the weekly-event-started alert whenever the feature is available, without checking the
/// player. Its delay is the event-start notification time minus the NTP-based date.
/// </summary>
public class NotificationEventStarted : Notification
{
	public NotificationEventStarted() : base(NotificationType.EventStarted, true, true)
	{}

    public override void Setup()
    {
        base.Setup();

        if (!WeeklyEventManager.Instance.IsFeatureAvailable)
        {
            WillSchedule = false;
            return;
        }

        WillSchedule = true;
        AlertBody = LocalizationManager.Instance.Get("notification.WeeklyEventStarted");
        FireAfter = WeeklyEventManager.Instance.EventData.TimeToEventStartedNotification - ConfigAndDateLoader.Instance.NTPBasedDate;
    }
}
