/*
 * Announces the end of the current PVP league. Setup schedules it for LeagueEndsAt only when
 * fights are available, the end time is set and that time is still ahead of the NTP-based date.
 * The action counts as completable while PVPScheduler says a notification is needed. Once that
 * turns false, the item raises PossibleActionCompleted and the manager cancels it.
 */
using System;

public class NotificationPVPLeagueEnded : Notification
{
    public NotificationPVPLeagueEnded() : base(NotificationType.PVPLeagueEnded, true, false)
    {
        PVPScheduler.Instance.NeedShowNotificationChanged += OnNeedShowNotificationChanged;
    }

    public override bool CanCompleteAction
    {
        get { return PVPScheduler.Instance.NeedShowNotification; }
    }

    private void OnNeedShowNotificationChanged()
    {
        if (!PVPScheduler.Instance.NeedShowNotification)
            RaisePossibleActionCompleted();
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

        if (PVPScheduler.Instance.LeagueEndsAt > ConfigAndDateLoader.Instance.NTPBasedDate)
        {
            WillSchedule = true;
            FireAfter = PVPScheduler.Instance.LeagueEndsAt - ConfigAndDateLoader.Instance.NTPBasedDate;
            AlertBody = LocalizationManager.Instance.Get("notification.pvpLeagueEnded");
        }
    }
}
