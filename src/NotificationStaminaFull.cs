/// <summary>
/// Tells the player that stamina is full, scheduling only when more than one second of refill
/// remains. It never increments the badge and is cancelled on resume.
/// </summary>
public class NotificationStaminaFull : Notification
{
	public NotificationStaminaFull() : base(NotificationType.StaminaFull, false, true)
	{
	}

	public override void Setup()
	{
        var timeLeft = StaminaManager.Instance.GetTimeUntilStaminaFill();
        if (timeLeft > System.TimeSpan.FromSeconds(1))
        {
            WillSchedule = true;
            FireAfter = timeLeft;

            AlertBody = LocalizationManager.Instance.Get("notification.staminaFull");
        }
        else
        {
            WillSchedule = false;
        }
	}
}
