/*
 * Warns one hour before the PVP league ends, using the same availability check and unset-date
 * check as the league-ended alert.
 */
using System;

public class NotificationPVPLeagueEndedSoon : Notification
{
    public NotificationPVPLeagueEndedSoon() : base(NotificationType.PVPLeagueEndedSoon, false, true)
    {
    }

    public override void Setup()
    {
        base.Setup();

        WillSchedule = false;
        if (PVPManager.Instance.PVPAvailabilityState != PVPManager.PVPAvailability.FightAvailable ||
            PVPScheduler.Instance.LeagueEndsAt == DateTime.MinValue)
        {
            return;
        }

        // Example: if the league ends 3h from now, FireAfter is 2h. If it ends within the hour,
        // nothing is scheduled.
        if (PVPScheduler.Instance.LeagueEndsAt - TimeSpan.FromMinutes(60) >
            ConfigAndDateLoader.Instance.NTPBasedDate)
        {
            WillSchedule = true;
            FireAfter = PVPScheduler.Instance.LeagueEndsAt - ConfigAndDateLoader.Instance.NTPBasedDate - TimeSpan.FromMinutes(60);
            AlertBody = LocalizationManager.Instance.Get("notification.pvpLeagueEndedSoon");
        }
    }
}
