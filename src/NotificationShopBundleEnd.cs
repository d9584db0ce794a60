/*
 * Warns two hours before the current shop-bundle discount ends. Its text is chosen by the bundle,
 * and nothing is scheduled without a current bundle element.
 */
using System;
using static Discount;


public class NotificationShopBundleEnd : Notification
{
	public NotificationShopBundleEnd() : base(NotificationType.ShopBundleEnd, true, true)
	{
	}

	public override void Setup()
	{
		WillSchedule = false;
		var current = DiscountsManager.Instance.Services[ServiceTypes.ShopBundle].Current;
		if (current == null)
		{
			return;
		}
		var saving = current.Element as DiscountElementShopBundle;
		if (saving == null)
		{
			return;
		}
		// Example: 5h left gives a FireAfter of 3h; with 2h or less left, nothing is scheduled.
		TimeSpan timeReserve = TimeSpan.FromHours(2.0);
		TimeSpan timeLeft = DiscountsManager.Instance.GetTimeLeft(ServiceTypes.ShopBundle, Shop.ShopBundleType.None);
		if (timeLeft <= timeReserve)
		{
			return;
		}
		string key = "notification.ShopBundleEnd." + saving.Bundle;
		// A bundle with no localized text gets no notification.
		if (!LocalizationManager.Instance.Contains(key))
		{
			return;
		}
		WillSchedule = true;
		FireAfter = timeLeft - timeReserve;
		AlertBody = LocalizationManager.Instance.Get(key);
	}
}
