/*
 * Tracks a repeating event cycle against the network-synced clock. When the date loader raises
 * Loaded, the phase lengths are summed into cycle offsets, and the current state, event type and
 * notification times are computed. On each clock tick, the remaining times are sent to listeners,
 * and the state is recomputed once its change time has passed. The cycle runs Active,
 * RewardWaiting, Inactive, Preparation, counted from a fixed anchor date, with a separate anchor
 * during holiday periods. Dispose detaches the instance from the loader's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class WeeklyEventData : IDisposable
{
	#region Private Fields

	private TimeSpan rewardWaitingAfter;
	private TimeSpan finishAfter;
	private TimeSpan preparationAfter;
	private TimeSpan startAfter;
	private TimeSpan fullCycleDuration;

	/// <summary>
	/// In production the four phases sum to exactly 7 days (3d6h + 1h30m + 2d16h30m + 1d). Outside
	/// production they sum to 2 hours (1h45m + 1m + 4m + 10m), so a whole cycle passes quickly.
	/// </summary>
	private TimeSpan defaultActiveStateDuration = Game.IsProduction ? new TimeSpan(3, 6, 00, 00) : new TimeSpan(1, 45, 00); //72 часа + 6 часов
	/// <summary>
	/// Holiday active phases are one week longer, so a production holiday cycle is 14 days.
	/// </summary>
	private TimeSpan halloweenActiveStateDuration = Game.IsProduction ? new TimeSpan(10, 6, 00, 00) : new TimeSpan(1, 45, 00);
	private TimeSpan xmasActiveStateDuration = Game.IsProduction ? new TimeSpan(10, 6, 00, 00) : new TimeSpan(1, 45, 00);
	private TimeSpan defaultRewardWaitingStateDuration = Game.IsProduction ? new TimeSpan(1, 30, 00) : new TimeSpan(0, 1, 00);
	private TimeSpan defaultInactiveStateDuration = Game.IsProduction ? new TimeSpan(2, 16, 30, 00) : new TimeSpan(0, 4, 00);
	private TimeSpan defaultPreparationStateDuration = Game.IsProduction ? new TimeSpan(1, 00, 00, 00) : new TimeSpan(0, 10, 00);

	private EventStates eventState;

	/// <summary>
	/// Moment of the next phase change. Ticks compare the clock against it to decide when to
	/// recompute, and every notification time is derived from it.
	/// </summary>
	private DateTime nextEventStateChangedDateTime;

	/// <summary>
	/// Number of whole cycles since the anchor date. It drives the event type rotation and serves
	/// as the event id outside production holidays.
	/// </summary>
	private int currentCycle;

	#endregion Private Fields

	/// <summary>
	/// A missing key throws from the dictionary indexer. State stays uncomputed until the loader
	/// raises Loaded.
	/// </summary>
	public WeeklyEventData(Dictionary<string, object> dict)
	{
		KillsToComplete = Convert.ToInt32(dict["KillsToComplete"]);
		StartCost = Convert.ToInt32(dict["StartCost"]);
		FreeAttemptsPerDay = Convert.ToInt32(dict["FreeAttempts"]);
		StartingTimePoint = new DateTime(2017, 06, 23, 1, 0, 0);
		XmasStartingTimePoint = Game.IsProduction ? new DateTime(2018, 12, 19, 1, 0, 0) : new DateTime(2018, 12, 6, 1, 0, 0);
		HalloweenStartingTimePoint = Game.IsProduction ? new DateTime(2018, 10, 24, 1, 0, 0) : new DateTime(2018, 10, 4, 1, 0, 0);
		ConfigAndDateLoader.Instance.Loaded += OnDateLoaded;
		ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
	}

	#region Events

	public event Action Initialized = delegate { };

	public event Action<EventStates> EventStateChanged = delegate { };

	public event Action<TimeSpan> TimerUpdated = delegate { };
	public event Action<TimeSpan> TimerToNextEvent = delegate { };

	public event Action<bool> EventVisibleStateChanged = delegate { };

	#endregion Events

	#region Public

	public WeeklyEventManager.EventTypes EventType { get; private set; }

	/// <summary>
	/// Production holidays use fixed ids, so the id stays the same across cycles for the whole
	/// holiday period.
	/// </summary>
	public int CurrentEventId
	{
		get
		{
			if (WeeklyEventManager.Instance.ItsTimeToXmas() && Game.IsProduction)
				return 78;
			if (WeeklyEventManager.Instance.ItsTimeToHalloween() && Game.IsProduction)
				return 70;
			return currentCycle;
		}
	}
	public int KillsToComplete { get; private set; }
	public int StartCost { get; private set; }
	public int FreeAttemptsPerDay { get; private set; }
	/// <summary>
	/// True only while a hide time is set and still ahead of the synced clock; MaxValue means no
	/// hide is pending.
	/// </summary>
	public bool EventButtonVisible => TimeToHideButton < DateTime.MaxValue && TimeToHideButton > ConfigAndDateLoader.Instance.NTPBasedDate;
	private DateTime StartingTimePoint { get; set; }
	private DateTime XmasStartingTimePoint { get; set; }
	private DateTime HalloweenStartingTimePoint { get; set; }

	public TimeSpan ActiveStateDuration
	{
		get
		{
			// Halloween is checked first, so if both holiday checks held, Halloween's length would
			// be used.
			if (WeeklyEventManager.Instance.ItsTimeToHalloween())
				return halloweenActiveStateDuration;

			if (WeeklyEventManager.Instance.ItsTimeToXmas())
				return xmasActiveStateDuration;

			return defaultActiveStateDuration;
		}
	}

	public TimeSpan RewardWaitingStateDuration => defaultRewardWaitingStateDuration;
	public TimeSpan InactiveStateDuration => defaultInactiveStateDuration;
	public TimeSpan PreparationStateDuration => defaultPreparationStateDuration;

	public EventStates EventState
	{
		get
		{
			return eventState;
		}

		// Every assignment raises EventStateChanged, even when the value is unchanged.
		set
		{
			eventState = value;
			EventStateChanged(eventState);
		}
	}

	public DateTime TimeToSoonToBeCompletedNotification { get; private set; }
	public DateTime TimeToEventStartedNotification { get; private set; }
	public DateTime TimeToGetRewardNotification { get; private set; }
	public DateTime TimeToHideButton { get; private set; }

	#endregion Public

	#region Private and Protected

	private void OnDateLoaded()
	{
		// Turns phase lengths into cumulative offsets within a cycle; with production defaults
		// these are 3d6h, 3d7h30m, 6d and 7d. They are fixed here, using whichever holiday check
		// holds at load time.
		rewardWaitingAfter = ActiveStateDuration;
		finishAfter = rewardWaitingAfter + RewardWaitingStateDuration;
		preparationAfter = finishAfter + InactiveStateDuration;
		startAfter = preparationAfter + PreparationStateDuration;
		fullCycleDuration = startAfter;

		SetEventState();
		Debug.LogFormat("{0}. Event state changed from WeeklyEvent.OnDateLoaded(). Current state: {1}. Next state change dateTime: {2}", GetType(), EventState, nextEventStateChangedDateTime);

		Initialized();
	}

	private void OnNTPDateChanged(DateTime currentDateTime)
	{
		// This value is negative once the change time has passed, and listeners receive it before
		// the state is recomputed below.
		var durationToNextEvent = nextEventStateChangedDateTime - currentDateTime;
		TimerUpdated(durationToNextEvent);

		var durationToEventStarted = TimeToEventStartedNotification - currentDateTime;
		TimerToNextEvent(durationToEventStarted);

		if (durationToNextEvent.TotalSeconds <= 0)
		{
			SetEventState();
			if(eventState == EventStates.Active)
				EventVisibleStateChanged(true);
			Debug.LogFormat("{0}. Event state changed from WeeklyEvent.OnNTPDateChanged(). Current state: {1}. Next state change dateTime: {2}", GetType(), EventState, nextEventStateChangedDateTime);
		}

		// Resetting to MaxValue makes this branch fire once per hide time. The button stays
		// visible while the reward menu still needs showing.
		if ((TimeToHideButton - currentDateTime).TotalSeconds <= 0)
		{
			TimeToHideButton = DateTime.MaxValue;
			if (!WeeklyEventManager.Instance.NeedShowRewardMenu)
				EventVisibleStateChanged(false);
		}
	}

	public void TryHideButton()
	{
		// When the hide time is MaxValue, the difference is positive and nothing is hidden.
		if ((TimeToHideButton - ConfigAndDateLoader.Instance.NTPBasedDate).TotalSeconds <= 0)
			EventVisibleStateChanged(false);
	}

	private void SetEventState()
	{
		TimeSpan durationFromStartingTimepoint;
		if (WeeklyEventManager.Instance.ItsTimeToXmas())
			durationFromStartingTimepoint = ConfigAndDateLoader.Instance.NTPBasedDate - XmasStartingTimePoint;
		else if (WeeklyEventManager.Instance.ItsTimeToHalloween())
			durationFromStartingTimepoint = ConfigAndDateLoader.Instance.NTPBasedDate - HalloweenStartingTimePoint;
		else
			durationFromStartingTimepoint = ConfigAndDateLoader.Instance.NTPBasedDate - StartingTimePoint;

		// Before the anchor date, the whole wait counts as Preparation and ends at the anchor. The
		// notification times are not updated on this path.
		if (durationFromStartingTimepoint.TotalSeconds < 0)
		{
			EventState = EventStates.Preparation;
			nextEventStateChangedDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Add(durationFromStartingTimepoint.Negate());
			return;
		}

		// Example with the 7-day production cycle: 15 days after the anchor gives cycle 2 (Rage)
		// and an offset of 1 day, which is Active with 2d6h left.
		currentCycle = Mathf.FloorToInt((float) (durationFromStartingTimepoint.TotalSeconds / fullCycleDuration.TotalSeconds));

		if (currentCycle % 3 == 0)
			EventType = WeeklyEventManager.EventTypes.CornFarm;
		else if (currentCycle % 3 == 1)
			EventType = WeeklyEventManager.EventTypes.WallMart;
		else
			EventType = WeeklyEventManager.EventTypes.Rage;

		// Xmas overrides the three-way rotation for the whole holiday period.
		if (WeeklyEventManager.Instance.ItsTimeToXmas())
			EventType = WeeklyEventManager.EventTypes.Xmas;

		// Barricade progress resets whenever the event id changes, so it carries over within one
		// event and restarts at zero in the next.
		if (WeeklyEventManager.Instance.EventData.CurrentEventId != WeeklyEventManager.Instance.BarricadeLevelsPassedEventId)
		{
			WeeklyEventManager.Instance.BarricadeLevelsPassedEventId = WeeklyEventManager.Instance.EventData.CurrentEventId;
			WeeklyEventManager.Instance.BarricadeLevelsPassed = 0;
		}

		var durationToIncrement = TimeSpan.FromSeconds(durationFromStartingTimepoint.TotalSeconds - fullCycleDuration.TotalSeconds*currentCycle);
		if (durationToIncrement < rewardWaitingAfter)
		{
			EventState = EventStates.Active;
			nextEventStateChangedDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Add(rewardWaitingAfter - durationToIncrement);
		}
		else if (durationToIncrement < finishAfter)
		{
			EventState = EventStates.RewardWaiting;
			nextEventStateChangedDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Add(finishAfter- durationToIncrement);
		}
		else if (durationToIncrement < preparationAfter)
		{
			EventState = EventStates.Inactive;
			nextEventStateChangedDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Add(preparationAfter- durationToIncrement);
		}
		else
		{
			EventState = EventStates.Preparation;
			nextEventStateChangedDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Add(startAfter - durationToIncrement);
		}

		SetTimeToBeCompletedNotification();
		SetTimeToEventStartedNotification();
		SetTimeToGetRewardNotification();
		SetTimeToHideButton();
	}

	/// <summary>
	/// Warns the configured lead time before Active ends. From Preparation, the next change is the
	/// Active start, so one Active length is added. In Active, a moment already past disables the
	/// warning.
	/// </summary>
	private void SetTimeToBeCompletedNotification()
	{
		TimeToSoonToBeCompletedNotification = nextEventStateChangedDateTime.Add(WebConfigParams.Instance.WeeklyEventSoonToBeCompleted.Negate());
		switch (EventState)
		{
			case EventStates.Preparation:
				TimeToSoonToBeCompletedNotification = TimeToSoonToBeCompletedNotification + ActiveStateDuration;
				break;
			case EventStates.Active:
				if (TimeToSoonToBeCompletedNotification <= ConfigAndDateLoader.Instance.NTPBasedDate)
					TimeToSoonToBeCompletedNotification = DateTime.MaxValue;
				break;
			case EventStates.Inactive:
			case EventStates.RewardWaiting:
				TimeToSoonToBeCompletedNotification = DateTime.MaxValue;
				break;
		}
	}

	/// <summary>
	/// Targets the next Active start by adding the lengths of the phases that remain after the next
	/// change.
	/// </summary>
	private void SetTimeToEventStartedNotification()
	{
		TimeToEventStartedNotification = nextEventStateChangedDateTime;
		switch (EventState)
		{
			case EventStates.Preparation:
				break;
			case EventStates.Active:
				TimeToEventStartedNotification = TimeToEventStartedNotification + RewardWaitingStateDuration + InactiveStateDuration + PreparationStateDuration;
				break;
			case EventStates.RewardWaiting:
				TimeToEventStartedNotification = TimeToEventStartedNotification + InactiveStateDuration + PreparationStateDuration;
				break;
			case EventStates.Inactive:
				TimeToEventStartedNotification = TimeToEventStartedNotification + PreparationStateDuration;
				break;
		}
	}

	/// <summary>
	/// Targets the end of RewardWaiting, which is the next change itself while in that phase.
	/// </summary>
	private void SetTimeToGetRewardNotification()
	{
		TimeToGetRewardNotification = nextEventStateChangedDateTime;
		switch (EventState)
		{
			case EventStates.Preparation:
				TimeToGetRewardNotification = TimeToGetRewardNotification + ActiveStateDuration + RewardWaitingStateDuration;
				break;
			case EventStates.Active:
				TimeToGetRewardNotification = TimeToGetRewardNotification + RewardWaitingStateDuration;
				break;
			case EventStates.RewardWaiting:
				break;
			case EventStates.Inactive:
				TimeToGetRewardNotification = TimeToGetRewardNotification + PreparationStateDuration + ActiveStateDuration + RewardWaitingStateDuration;
				break;
		}
	}

	/// <summary>
	/// Aims one minute after RewardWaiting ends. In Inactive, the next change is the end of
	/// Inactive, so subtracting its length lands on this cycle's reward end. That moment has
	/// already passed, so the next tick hides the button.
	/// </summary>
	private void SetTimeToHideButton()
	{
		TimeToHideButton = nextEventStateChangedDateTime;
		switch (EventState)
		{
			case EventStates.Preparation:
				TimeToHideButton = DateTime.MaxValue;
				break;
			case EventStates.Active:
				TimeToHideButton = TimeToHideButton + RewardWaitingStateDuration + TimeSpan.FromMinutes(1);
				break;
			case EventStates.RewardWaiting:
				TimeToHideButton = TimeToHideButton + TimeSpan.FromMinutes(1);
				break;
			case EventStates.Inactive:
				TimeToHideButton = TimeToHideButton - InactiveStateDuration + TimeSpan.FromMinutes(1);
				break;
		}
	}

	public void Dispose()
	{
		ConfigAndDateLoader.Instance.Loaded -= OnDateLoaded;
		ConfigAndDateLoader.Instance.NTPDateChanged -= OnNTPDateChanged;
	}

	/// <summary>
	/// The declared order differs from the cycle order, which is Active, RewardWaiting, Inactive,
	/// Preparation.
	/// </summary>
	public enum EventStates
	{
		Active,
		Inactive,
		RewardWaiting,
		Preparation
	}
	#endregion Private and Protected
}
