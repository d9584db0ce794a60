/// <summary>
/// Reminds the player that a time box can be claimed. Setup schedules it for TimeUntilClaim unless
/// the feature is off or that time is exactly zero. When TimeBoxes reports that claiming is no
/// longer possible, it raises PossibleActionCompleted, and the manager then cancels the pending
/// notification.
/// </summary>
public class NotificationClaimTimeBox : Notification
{
    public NotificationClaimTimeBox() : base(NotificationType.ClaimTimeBox, true, false)
    {
        TimeBoxes.Instance.CanClaimStateChanged += OnCanClaimStateChanged;
    }

    public override bool CanCompleteAction
    {
        get { return TimeBoxes.Instance.CanClaim; }
    }

    public override void Setup()
    {
        WillSchedule = false;
        if (!TimeBoxes.Instance.IsFeatureAvailable)
            return;

        var t = TimeBoxes.Instance.TimeUntilClaim;
        if(t.Ticks == 0)
            return;

        WillSchedule = true;
        FireAfter = t;
        AlertBody = LocalizationManager.Instance.Get("notification.claimTimeBox");
    }

    private void OnCanClaimStateChanged(bool canClaim)
    {
        if (!canClaim)
            RaisePossibleActionCompleted();
    }
}
