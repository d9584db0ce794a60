/*
 * Shows the weekly event's welcome window. Awake fills every label from localization and wires the
 * buttons, and each Show records the presentation in WeeklyEventManager before adjusting the
 * layout. The layout changes only while the event is running; then the go-to-event button and
 * second text replace the OK button and first text.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventWelcomeScreen : WindowMenu
{
	#region Fields.

	[SerializeField]
	private Button buttonOk;
	[SerializeField]
	private TextV2 buttonOkText;
	[SerializeField]
	private TextV2 title;
	[SerializeField]
	private TextV2 text1;
	[SerializeField]
	private TextV2 eventInfo;
	[SerializeField]
	private TextV2 text2;
	[SerializeField]
	private Button buttonGoToEvent;
	[SerializeField]
	private TextV2 buttonGoToEventText;

	#endregion

	#region Engine methods.

	protected override void Awake()
	{
		base.Awake();

		// The OK button and the fullscreen close handler both close the window the same way.
		buttonOk.onClick.AddListener(RaiseMenuClosed);

		buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");

		title.text = LocalizationManager.Instance.Get("weeklyevent.menu.Xmas");
		eventInfo.text = LocalizationManager.Instance.Get("weeklyevent.menu.XmasInfo");
		text1.text = LocalizationManager.Instance.Get("weeklyevent.welcomeScreen.text1");
		text2.text = LocalizationManager.Instance.Get("weeklyevent.welcomeScreen.text2");
		buttonGoToEventText.text = LocalizationManager.Instance.Get("weeklyevent.welcomeScreen.goToEventButtonText");

		FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
		// Opens WeeklyEventMenu and hides all other menus, including this one.
		buttonGoToEvent.onClick.AddListener(() => {MenuManager.Instance.Present<WeeklyEventMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus); });
	}

	public override void Show()
	{
		base.Show();

		// Only the day part of the NTP-based date is kept, so any presentations on the same day
		// store the same value.
		WeeklyEventManager.Instance.LastScreenPresentationDate = ConfigAndDateLoader.Instance.NTPBasedDate.Date;
		WeeklyEventManager.Instance.PresentationsAmount++;
		WeeklyEventManager.Instance.LastScreenPresentationVersion = 10;

		// Other event states leave the buttons and texts in whatever active state they already
		// have.
		if (WeeklyEventManager.Instance.EventData.EventState == WeeklyEventState.Running)
		{
			buttonOk.gameObject.SetActive(false);
			buttonGoToEvent.gameObject.SetActive(true);
			text1.gameObject.SetActive(false);
			text2.gameObject.SetActive(true);
		}
	}

	#endregion
}
