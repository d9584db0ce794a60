/*
 * Shows a native alert saying the server requires an update; its one button opens the download
 * link and, when quitGame is true, also quits the game.
 */
using UnityEngine;

public static class Alerts
{
	public static void ShowUpdateRequiredAlert(bool quitGame)
	{
		string message = LocalizationManager.Instance.Get("alert.updateRequiredByServer");
		NativeAlertCallback clickHandler = delegate(NativeAlertButton btn)
		{
			Application.OpenURL(PlatformConstants.DownloadDAZW);
			if (quitGame)
			{
				Game.Quit();
			}
		};
		NativeAlert.Instance.Show(message, clickHandler, LocalizationManager.Instance.Get("gui.btn.updateConfirm"), null, false);
	}
}
