/*
 * Warns two hours before an active value pack's discount ends. With no active pack, or 2h or less
 * left, nothing is scheduled. Example: 10h left gives a FireAfter of 8h.
 */
using System;
using static Discount;


public class NotificationValuePackEnd : Notification
{
	public NotificationValuePackEnd() : base(NotificationType.ValuePackEnd, true, true)
	{}

	public override void Setup()
	{
		WillSchedule = false;
		if (Shop.Instance.ActiveValuePack == ShopValuePackType.None)
			return;

		TimeSpan timeReserve = TimeSpan.FromHours(2);
		TimeSpan timeLeft = DiscountsManager.Instance.GetTimeLeft(ServiceTypes.ValuePack, Shop.ShopBundleType.None);
		if (timeLeft <= timeReserve)
			return;

		WillSchedule = true;
		FireAfter = timeLeft - timeReserve;

		AlertBody = LocalizationManager.Instance.Get("notification.ValuePackEnd");
		
	}

}
