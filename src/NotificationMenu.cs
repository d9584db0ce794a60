/*
 * Asks the player about notifications: Yes logs acceptance and requests permission, No logs
 * refusal and closes.
 */
using UnityEngine;

public class NotificationMenu : YesNoMenu
{
	protected override void SetTexts()
	{
		Description.text = LocalizationManager.Instance.Get("notification.menu");
	}

	protected override void OnClickClose()
	{
		Analytics.Instance.LogEventNotification(false);
	}

	protected override void OnClickNo()
	{
		// No reuses the close handler's refusal logging, then closes.
		OnClickClose();
		RaiseMenuClosed();
	}

	protected override void OnClickYes()
	{
		Analytics.Instance.LogEventNotification(true);
		NotificationManager.Instance.RequestPermission();
        RaiseMenuClosed();
    }
}
