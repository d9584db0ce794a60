/// <summary>
/// Schedules the weekly-event-finished alert only when the feature is available, the player has a
/// positive Total and the event is not Inactive. It fires at the event's reward-notification time
/// measured from the NTP-based date, so a time already past gives a negative FireAfter.
/// </summary>
public class NotificationEventFinished : Notification
{
	public NotificationEventFinished() : base(NotificationType.EventFinished, true, true)
	{}

    public override void Setup()
    {
        base.Setup();

        WillSchedule = false;
        if (!WeeklyEventManager.Instance.IsFeatureAvailable)
            return;

        if(WeeklyEventManager.Instance.Me != null && 
            WeeklyEventManager.Instance.Me.Total.HasValue && WeeklyEventManager.Instance.Me.Total.Value > 0 &&
            WeeklyEventManager.Instance.EventData.EventState != WeeklyEventData.EventStates.Inactive)
        {
            WillSchedule = true;
            AlertBody = LocalizationManager.Instance.Get("notification.WeeklyEventFinished");
            FireAfter = WeeklyEventManager.Instance.EventData.TimeToGetRewardNotification - ConfigAndDateLoader.Instance.NTPBasedDate;
        }
    }
}
