/*
 * Reminds the player about the roulette one day after the last launch, at the same time of day. It
 * schedules only when a launch date exists and is earlier than the current local time.
 */
using System;

public class NotificationRoulette : Notification
{
    public NotificationRoulette() : base(NotificationType.Roulette, true, true)
    {
    }


    public override void Setup()
    {
        DateTime? result = RouletteManager.Instance.LastLaunchDate;

        if (!result.HasValue)
        {
            WillSchedule = false;
            return;
        }
        if (result.Value >= TimeManager.Instance.LocalDate)
        {
            WillSchedule = false;
            return;
        }

        // Example: with the last launch yesterday at 18:30 and now at 09:00, the target is
        // tomorrow at 18:30, so FireAfter is 33.5h.
        DateTime nextDayNotification = TimeManager.Instance.LocalDate.AddDays(1).Date + result.Value.TimeOfDay;

        // This guards the computed target. The exception is caught neither here nor in the
        // manager's Setup loop.
        if (nextDayNotification <= TimeManager.Instance.LocalDate)
        {
            string str = string.Format("NotificationRoulette: nextDayNotification {0} <= TimeManager.Instance.LocalDate {1}", nextDayNotification, TimeManager.Instance.LocalDate);
            throw new Exception(str);
        }
            
        WillSchedule = true;
        FireAfter = nextDayNotification - TimeManager.Instance.LocalDate;

        AlertBody = LocalizationManager.Instance.Get("notification.roulette");

    }
}
