/*
 * Lazily created singleton that exposes a notification-received event and a launch payload string.
 * A nested handler forwards each received payload to OnNotificationReceived and stores a launch
 * payload in LaunchNotificationUserInfo. Init clears that payload and creates the handler.
 */
using System;
using UnityEngine;

public class AndroidNotificationManager
{
	private class NotificationCallbackHandler
	{
		public NotificationCallbackHandler()
		{
		}

		public void RaiseLocalNotificationReceived(int id, string eventData)
		{
			instance.OnNotificationReceived(eventData);
		}

		private void HandleLocalNotificationOnLaunch(int id, string eventData)
		{
			instance.LaunchNotificationUserInfo = eventData;
		}
	}

	private static AndroidNotificationManager instance;

	private NotificationCallbackHandler handler;

	/// <summary>
	/// Starts with an empty delegate, so raising it needs no null check.
	/// </summary>
	public event Action<string> OnNotificationReceived = delegate
	{
	};

	public static AndroidNotificationManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new AndroidNotificationManager();
			}
			return instance;
		}
	}

	public string LaunchNotificationUserInfo
	{
		get;
		private set;
	}

	private AndroidNotificationManager()
	{
	}

	public void Init()
	{
		LaunchNotificationUserInfo = string.Empty;
		handler = new NotificationCallbackHandler();
	}

	public void Schedule(NotificationType type, string text, string eventData, double delay)
	{
	}

	public void Cancel(NotificationType type)
	{
	}
}
