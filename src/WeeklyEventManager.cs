/*
 * Runs a recurring competitive event. It tracks event state and two seasonal windows, exchanges
 * JSON commands with a leaderboard server, caches the returned standings and persists progress
 * through the save system. A battle needs two commands in order. A "start" command carries
 * platform identity proof (a Game Center signature or a Google Play ID token) and returns a token.
 * A "post" command then sends the kill count, the deck and that token. Rewards use a "reward"
 * command keyed by eventIdForGiveReward. Server data lands in shared fields such as Top, Me,
 * GlobalKills and friendsResults, and the change is announced through the public events. Init must
 * run before any handlers react to authentication, config, save-load or clock changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public partial class WeeklyEventManager : SaveGame.ISaveable
{
	/// <summary>
	/// Sent in Auth.Bid with "start" and "reward" commands on non-Android platforms only.
	/// </summary>
	private const string Bid = "com.torralio.DeadAheadTactics";

	/// <summary>
	/// Created by the static constructor and exposed through Instance.
	/// </summary>
	private static WeeklyEventManager instance;

	private static WeeklyEventRewardsStorage rewards;

	/// <summary>
	/// Supplies EventData, which every state check in this class reads.
	/// </summary>
	private static PRILEVIO.WeeklyEvent.ConfigReaders.GeneralReader config;

	/// <summary>
	/// Halloween window start. It differs between production and non-production builds and is read
	/// by ItsTimeToHalloween as an inclusive lower bound.
	/// </summary>
	private readonly DateTime startHalloween;

	private readonly DateTime endHalloween;

	private readonly DateTime startXmas;

	/// <summary>
	/// Sent as "ver" with every command. OnLoad also compares it with the saved
	/// LastScreenPresentationVersion to decide whether presentation data is restored.
	/// </summary>
	public const int WeeklyEventVersion = 10;

	/// <summary>
	/// Appended to the save key of MaxXmasRewardStageReceived, so a different year value reads and
	/// writes a different key.
	/// </summary>
	private const int XmasYear = 2018;

	private readonly DateTime endXmas;

	/// <summary>
	/// Facebook friends' results ordered by descending score. AddFriendsResults rebuilds it after
	/// each successful "top" or "post" response.
	/// </summary>
	private Dictionary<FbFriend, TopListPlayer> friendsResults;

	/// <summary>
	/// Lock flag for h_berserker; h_lester uses isLesterLocked. Both start locked and fall back to
	/// locked when the save has no value.
	/// </summary>
	private bool isUnitLocked;

	private bool isLesterLocked;

	/// <summary>
	/// False after each cache clear. While false, the next RequestLeaderBoardInfo forces both
	/// requests past their guards.
	/// </summary>
	private bool leaderBoardCacheWasRequested;

	/// <summary>
	/// NTP time of the last successful "top" response, used for the cooldown in RequestTop. Setting
	/// it to DateTime.MinValue makes the next request pass the cooldown.
	/// </summary>
	private DateTime lastTopRequestDateTime;

	/// <summary>
	/// Returned by a successful "start" and sent back with the following "post". It is emptied
	/// after a successful post and during load cleanup.
	/// </summary>
	private string authenticationToken;

	/// <summary>
	/// AllCommandsExecuted reports true only when this list is empty.
	/// </summary>
	private List<string> activeCommands;

	public const int TopListPositionsAmount = 200;

	/// <summary>
	/// The player's own server record. It is null after a cache clear until a "me", "post" or start
	/// attempt fills it.
	/// </summary>
	private MeTemplate me;

	private TopListPlayer[] top;

	private int globalKills;

	private int currentPlayerTopPosition;

	private int totalUsers;

	private int barricadeLevelsPassed;

	private int barricadeLevelsPassedEventId;

	/// <summary>
	/// Id of the event the player is owed a reward for. int.MaxValue means nothing is pending,
	/// which makes both reward tests in NeedShowRewardMenu fail.
	/// </summary>
	private int eventIdForGiveReward;

	/// <summary>
	/// Id of the event whose leaderboard menu was last shown. Load cleanup sets it to int.MinValue.
	/// </summary>
	private int eventIdForShowNotification;

	/// <summary>
	/// Copy of Me taken when a "start" command is built. Its Attempt is sent as seq with the
	/// following "post", so later updates to Me do not change it.
	/// </summary>
	private MeTemplate startMe;

	/// <summary>
	/// NTP date that freeAttemptsUsedCount belongs to. CheckFreeAttemptsTrackedDate resets the
	/// count when the day changes.
	/// </summary>
	private DateTime freeAttemptsTrackedDate;

	private int freeAttemptsUsedCount;

	/// <summary>
	/// Identity captured at battle start. SendEventBattleResults posts with these values rather
	/// than the current leaderboard identity.
	/// </summary>
	private string startLocalPlayerGoogleIdToken;

	private string startLocalPlayerId;

	private string startLocalPlayerAlias;

	/// <summary>
	/// Web requests in flight. CleanupBeforeOnLoad aborts and clears them.
	/// </summary>
	private List<UnityEngine.Networking.UnityWebRequest> activeRequestsStorage;


	/// <summary>
	/// One leaderboard row. All four properties are Required.Always, so ToObject throws if a row
	/// lacks any of them; FromJObject is the lenient path.
	/// </summary>
	public class TopListPlayer
	{
		[JsonPropertyAttribute("score", Required = Required.Always)]
		public int Score { get; set; }

		[JsonPropertyAttribute("nick", Required = Required.Always)]
		public string Nick { get; set; }

		[JsonPropertyAttribute("best", Required = Required.Always)]
		public int Best { get; set; }

		[JsonPropertyAttribute("deck", Required = Required.Always)]
		public int[] Deck { get; set; }

		/// <summary>
		/// Reads score, best and deck only when each key exists and leaves defaults otherwise.
		/// AddFriendsResults uses it for friends' entries.
		/// </summary>
		public static WeeklyEventManager.TopListPlayer FromJObject(Newtonsoft.Json.Linq.JObject obj)
		{
			WeeklyEventManager.TopListPlayer player = new WeeklyEventManager.TopListPlayer();
			JToken token = null;
			if (obj.TryGetValue("score", out token))
			{
				player.Score = token.ToObject<int>();
			}
			if (obj.TryGetValue("best", out token))
			{
				player.Best = token.ToObject<int>();
			}
			if (obj.TryGetValue("deck", out token))
			{
				player.Deck = token.ToObject<int[]>();
			}
			return player;
		}
	}

	/// <summary>
	/// Attempt is required, while best and total are nullable and stay null when the server omits
	/// them.
	/// </summary>
	public class MeTemplate
	{
		[JsonPropertyAttribute("attempt", Required = Required.Always)]
		public int Attempt { get; set; }

		[JsonPropertyAttribute("best", Required = Required.Default)]
		public int? Best { get; set; }

		[JsonPropertyAttribute("total", Required = Required.Default)]
		public int? Total { get; set; }

		/// <summary>
		/// Shallow copy. Every member is an int or int?, so the clone shares no state with the
		/// source.
		/// </summary>
		public WeeklyEventManager.MeTemplate GetClone()
		{
			return (WeeklyEventManager.MeTemplate)MemberwiseClone();
		}
	}

	/// <summary>
	/// JSON body of every command the server receives; each command fills its own subset of Auth
	/// and Data.
	/// </summary>
	public class CommandTemplate
	{
		[JsonPropertyAttribute("cmd")]
		public string Cmd { get; set; }

		[JsonPropertyAttribute("auth")]
		public WeeklyEventManager.Auth Auth { get; set; }

		[JsonPropertyAttribute("data")]
		public WeeklyEventManager.Data Data { get; set; }

		[JsonPropertyAttribute("ver")]
		public int Version { get; set; }

		[JsonPropertyAttribute("overrideEventDuration")]
		public int[] OverrideEventDuration { get; private set; }

		[JsonPropertyAttribute("fakeError")]
		public int? FakeError { get; private set; }

		/// <summary>
		/// In non-production builds, attaches a duration override picked by the current event
		/// state. Reading the state goes through WeeklyEventManager.Instance and its config.
		/// </summary>
		public CommandTemplate()
		{
			if (!Game.IsProduction)
			{
				switch (WeeklyEventManager.Instance.EventData.EventState)
				{
					case WeeklyEventData.EventStates.Active:
					case WeeklyEventData.EventStates.RewardWaiting:
						OverrideEventDuration = new int[] { 1, 0, 0, 0, 23, 59, 0, 23, 59 };
						break;
					case WeeklyEventData.EventStates.Inactive:
						OverrideEventDuration = new int[] { 0, 23, 59, 1, 0, 0, 0, 23, 59 };
						break;
					case WeeklyEventData.EventStates.Preparation:
						OverrideEventDuration = new int[] { 0, 23, 59, 0, 23, 59, 1, 0, 0 };
						break;
				}
			}
			// Stamped in every build so the server can check the client's event version.
			Version = WeeklyEventVersion;
		}
	}

	/// <summary>
	/// Identity proof for a command. Android fills GoogleIdToken, while other platforms fill Id
	/// plus the signature fields Url, Sig, Slt, Ts and Bid.
	/// </summary>
	public class Auth
	{
		[JsonPropertyAttribute("id")]
		public string Id { get; set; }

		[JsonPropertyAttribute("googleIdToken")]
		public string GoogleIdToken { get; set; }

		[JsonPropertyAttribute("bid")]
		public string Bid { get; set; }

		[JsonPropertyAttribute("url")]
		public string Url { get; set; }

		[JsonPropertyAttribute("sig")]
		public string Sig { get; set; }

		[JsonPropertyAttribute("slt")]
		public string Slt { get; set; }

		[JsonPropertyAttribute("ts")]
		public ulong? Ts { get; set; }

		[JsonPropertyAttribute("token")]
		public string Token { get; set; }

		[JsonPropertyAttribute("fbAccessToken")]
		public string FbAccessToken { get; set; }
	}

	/// <summary>
	/// Command payload: "start" sets Seq, "post" sets Nick, Seq, Score and Deck, "reward" sets
	/// EventId, and "top"/"me" set identity fields.
	/// </summary>
	public class Data
	{
		[JsonPropertyAttribute("fbAccessToken")]
		public string FbAccessToken { get; set; }

		[JsonPropertyAttribute("id")]
		public string Id { get; set; }

		[JsonPropertyAttribute("googleIdToken")]
		public string GoogleIdToken { get; set; }

		[JsonPropertyAttribute("seq")]
		public int? Seq { get; set; }

		[JsonPropertyAttribute("nick")]
		public string Nick { get; set; }

		[JsonPropertyAttribute("dontBan")]
		public bool? DontBan { get; set; }

		[JsonPropertyAttribute("score")]
		public int? Score { get; set; }

		[JsonPropertyAttribute("deck")]
		public int[] Deck { get; set; }

		[JsonPropertyAttribute("eventId")]
		public int? EventId { get; set; }

		[JsonPropertyAttribute("fbids")]
		public string[] Fbids { get; set; }
	}

	public enum EventTypes
	{
		CornFarm = 0,
		WallMart = 1,
		Halloween = 2,
		Xmas = 3,
		Rage = 4
	}

	/// <summary>
	/// Receives the server-reported rank position and global kill count from a successful "reward"
	/// response.
	/// </summary>
	public delegate void EventReward(int position, int globalKills);

	/// <summary>
	/// Each event starts with an empty delegate, so raising it needs no null check even with no
	/// subscribers.
	/// </summary>
	public event Action StartWaitingIndicator = delegate { };

	public event Action StopWaitingIndicator = delegate { };

	public event Action NotificationUpgraded = delegate { };

	public event Action<bool> StartEventBattleAuthorized = delegate { };

	public event Action StartEventBattleAuthorizeFail = delegate { };

	public event Action ResultsSuccessfullySent = delegate { };

	public event Action ResultsSendFail = delegate { };

	public event Action TopUpdated = delegate { };

	public event Action MeUpdated = delegate { };

	public event EventReward GiveRewardForParticipationInEvent = delegate { };

	public event Action CloseWeeklyEventMenu = delegate { };

	public event Action UnitAvailableForUnlockingChanged = delegate { };

	public static WeeklyEventManager Instance => instance;

	public static WeeklyEventRewardsStorage EventRewards => rewards;

	public static PRILEVIO.WeeklyEvent.ConfigReaders.GeneralReader Config => config;

	/// <summary>
	/// Me.Total captured at battle start (0 when null); saved to and loaded from the server save.
	/// </summary>
	public int RememberedTotal { get; set; }

	/// <summary>
	/// Daily allowance minus attempts used. It goes negative past the allowance because the start
	/// handler keeps counting; for example, an allowance of 3 and four starts gives -1.
	/// </summary>
	public int FreeAttemptsLeft => EventData.FreeAttemptsPerDay - freeAttemptsUsedCount;

	public string OnStartEventBattleLocalPlayerAlias => startLocalPlayerAlias;

	public bool AllCommandsExecuted => activeCommands.Count == 0;

	/// <summary>
	/// False on WSA; otherwise the player's earned mission stars must reach the configured unlock
	/// threshold. For example, 40 earned against 40 required gives true.
	/// </summary>
	public bool IsFeatureAvailable
	{
		get
		{
			if (Utils.Platform.IsWSA)
			{
				return false;
			}
			int earnedStars = MissionsStorage.Instance.GetTotalEarnedStars();
			int requiredStars = WebConfigParams.Instance.WeeklyEventsUnlockStars;
			return earnedStars >= requiredStars;
		}
	}

	/// <summary>
	/// TimeSpan.MinValue means no countdown: either the event is not Active or its reward
	/// notification time comes before the next midnight. At 22:30, midnight is 1:30 away; a
	/// notification 1 hour away yields MinValue, and one 3 hours away yields 1:30.
	/// </summary>
	public TimeSpan TimeToResetFreeAttempts
	{
		get
		{
			if (EventData.EventState != WeeklyEventData.EventStates.Active)
			{
				return TimeSpan.MinValue;
			}
			DateTime now = ConfigAndDateLoader.Instance.NTPBasedDate;
			TimeSpan timeToNextDay = now.AddDays(1d).Date - ConfigAndDateLoader.Instance.NTPBasedDate;
			if (EventData.TimeToGetRewardNotification - ConfigAndDateLoader.Instance.NTPBasedDate <= timeToNextDay)
			{
				return TimeSpan.MinValue;
			}
			return timeToNextDay;
		}
	}

	/// <summary>
	/// True when the reward is for the current event and that event has left Active and
	/// RewardWaiting, or when it is for an earlier event. With CurrentEventId 12 and
	/// eventIdForGiveReward 11, it is true in any state. RequestReward repeats this test, so both
	/// must change together.
	/// </summary>
	public bool NeedShowRewardMenu => (EventData.EventState != WeeklyEventData.EventStates.Active && EventData.EventState != WeeklyEventData.EventStates.RewardWaiting && eventIdForGiveReward == EventData.CurrentEventId) || eventIdForGiveReward < EventData.CurrentEventId;

	/// <summary>
	/// Also true while the current event is Active and its leaderboard menu has not been opened for
	/// this event id.
	/// </summary>
	public bool NeedShowNotification => NeedShowRewardMenu || (eventIdForShowNotification != EventData.CurrentEventId && EventData.EventState == WeeklyEventData.EventStates.Active);

	public MeTemplate StartMe => startMe;

	/// <summary>
	/// The setter only logs the new value. Callers raise MeUpdated themselves where needed.
	/// </summary>
	public MeTemplate Me
	{
		get
		{
			return me;
		}
		set
		{
			me = value;
			Debug.LogFormat("<color=purple>WeeklyEventManager.MeUpdated at {1}\nto {0}</color>\n", me != null ? JObject.FromObject(me) : null, DateTime.Now);
		}
	}

	public Dictionary<FbFriend, TopListPlayer> FbFriendsResults
	{
		get
		{
			return friendsResults;
		}
		set
		{
			friendsResults = value;
		}
	}

	/// <summary>
	/// The setter only logs. TopUpdated is raised separately by RequestTop and
	/// ClearLeaderboardCache.
	/// </summary>
	public TopListPlayer[] Top
	{
		get
		{
			return top;
		}
		set
		{
			top = value;
			Debug.LogFormat("<color=purple>WeeklyEventManager.TopUpdated at {1}\nto {0}</color>\n", top != null ? JArray.FromObject(top) : null, DateTime.Now);
		}
	}

	public int GlobalKills
	{
		get
		{
			return globalKills;
		}
		set
		{
			globalKills = value;
			Debug.LogFormat("<color=purple>WeeklyEventManager.GlobalKillsUpdated at {1}\nto {0}</color>\n", globalKills, DateTime.Now);
		}
	}

	public int TotalUsers
	{
		get
		{
			return totalUsers;
		}
		set
		{
			totalUsers = value;
			Debug.LogFormat("<color=purple>WeeklyEventManager.TotalUsersUpdated at {1}\nto {0}</color>\n", totalUsers, DateTime.Now);
		}
	}

	public int CurrentPlayerTopPosition
	{
		get
		{
			return currentPlayerTopPosition;
		}
		set
		{
			currentPlayerTopPosition = value;
			Debug.LogFormat("<color=purple>WeeklyEventManager.CurrentPlayerTopPositionUpdated at {1}\nto {0}</color>\n", currentPlayerTopPosition, DateTime.Now);
		}
	}

	public int BarricadeLevelsPassed
	{
		get
		{
			return barricadeLevelsPassed;
		}
		set
		{
			barricadeLevelsPassed = value;
			Debug.LogFormat("<color=purple>WeeklyEventManager.BarricadeLevelsPassedUpdated at {1}\nto {0}</color>\n", barricadeLevelsPassed, DateTime.Now);
		}
	}

	public int BarricadeLevelsPassedEventId
	{
		get
		{
			return barricadeLevelsPassedEventId;
		}
		set
		{
			barricadeLevelsPassedEventId = value;
			Debug.LogFormat("<color=purple>WeeklyEventManager.BarricadeLevelsPassedEventIdUpdated at {1}\nto {0}</color>\n", barricadeLevelsPassedEventId, DateTime.Now);
		}
	}

	public WeeklyEventData EventData => config.EventData;

	public int PresentationsAmount { get; set; }

	public DateTime LastScreenPresentationDate { get; set; }

	public int LastScreenPresentationVersion { get; set; }

	public int MaxXmasRewardStageReceived { get; set; }

	/// <summary>
	/// All of these must hold: the feature is unlocked, the time falls in the Xmas window, the
	/// current event is not yet marked as seen, and the presentation was not shown on today's NTP
	/// date. Then the screen is shown only in the Active or Preparation state.
	/// </summary>
	public bool NeedShowScreen
	{
		get
		{
			if (IsFeatureAvailable && ItsTimeToXmas() && eventIdForShowNotification != EventData.CurrentEventId && ConfigAndDateLoader.Instance.NTPBasedDate.Date != LastScreenPresentationDate)
			{
				return EventData.EventState == WeeklyEventData.EventStates.Active || EventData.EventState == WeeklyEventData.EventStates.Preparation;
			}
			return false;
		}
	}

	/// <summary>
	/// Builds the singleton, the rewards storage and the config reader the first time the class is
	/// touched.
	/// </summary>
	static WeeklyEventManager()
	{
		instance = new WeeklyEventManager();
		rewards = new WeeklyEventRewardsStorage();
		config = new PRILEVIO.WeeklyEvent.ConfigReaders.GeneralReader();
	}

	/// <summary>
	/// Sets the seasonal windows, with non-production builds using earlier start dates and the same
	/// end dates. Both event units start locked, and the collections are created empty.
	/// </summary>
	public WeeklyEventManager()
	{
		startHalloween = Game.IsProduction ? new DateTime(2018, 10, 25, 1, 0, 0) : new DateTime(2018, 10, 4, 1, 0, 0);
		endHalloween = new DateTime(2018, 11, 8, 1, 0, 0);
		startXmas = Game.IsProduction ? new DateTime(XmasYear, 12, 20, 1, 0, 0) : new DateTime(XmasYear, 12, 6, 1, 0, 0);
		endXmas = new DateTime(2019, 1, 3, 1, 0, 0);
		friendsResults = new Dictionary<FbFriend, TopListPlayer>();
		isUnitLocked = true;
		isLesterLocked = true;
		activeCommands = new List<string>();
		activeRequestsStorage = new List<UnityEngine.Networking.UnityWebRequest>();
	}

	/// <summary>
	/// Combines the environment segment, an Android-only segment and either the rewards or the top
	/// path into the endpoint address.
	/// </summary>
	private string GetURL(bool isRewardRequest)
	{
		return string.Format("https://weekly-events.example/{0}{1}/{2}", Game.IsProduction ? "prod" : "test", Utils.Platform.IsAndroid ? "/gplay" : string.Empty, isRewardRequest ? "rewards" : "top");
	}

	/// <summary>
	/// Only h_lester and h_berserker have lock flags; any other unit type is ignored.
	/// </summary>
	public void SetEventUnitLocked(CreatureTemplate.CreatureType unitType, bool value)
	{
		if (unitType == CreatureTemplate.CreatureType.h_lester)
		{
			isLesterLocked = value;
		}
		else if (unitType == CreatureTemplate.CreatureType.h_berserker)
		{
			isUnitLocked = value;
		}
	}

	/// <summary>
	/// Resets the pending reward to the int.MaxValue sentinel, so NeedShowRewardMenu turns false
	/// until SendEventBattleResults records a new one.
	/// </summary>
	public void WeeklyEventRewardClaimed()
	{
		eventIdForGiveReward = int.MaxValue;
		NotificationUpgraded();
	}

	/// <summary>
	/// Marks the current event as seen, which clears the Active-event part of NeedShowNotification.
	/// </summary>
	public void LeaderBoardMenuShown()
	{
		eventIdForShowNotification = EventData.CurrentEventId;
		NotificationUpgraded();
	}

	/// <summary>
	/// Leaderboard cache and request time go to the local save only. Unlock flags, reward and
	/// notification ids, barricade progress, free-attempt tracking and presentation data go to the
	/// server save. Keys here must match those read in OnLoad.
	/// </summary>
	void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		JObject leaderBoardCache = new JObject
		{
			{ "top", Top != null ? JToken.FromObject(Top) : null },
			{ "globalKills", JToken.FromObject(GlobalKills) },
			{ "position", JToken.FromObject(CurrentPlayerTopPosition) },
			{ "me", Me != null ? JToken.FromObject(Me) : null },
			{ "users", JToken.FromObject(TotalUsers) }
		};
		saverLocal.SaveItem("WeeklyEventManager.LeaderBoardCache", leaderBoardCache);
		saverLocal.SaveItem("WeeklyEventManager.LastTopRequestDateTime", lastTopRequestDateTime);
		saverServer.SaveItem("WeeklyEventManager.EventUnitLocked", isUnitLocked);
		saverServer.SaveItem("WeeklyEventManager.IsLesterLocked", isLesterLocked);
		saverServer.SaveItem("WeeklyEventManager.eventIdForGiveReward", eventIdForGiveReward);
		saverServer.SaveItem("WeeklyEventManager.eventIdForShowNotification", eventIdForShowNotification);
		saverServer.SaveItem("WeeklyEventManager.BarricadeLevelsPassed", barricadeLevelsPassed);
		saverServer.SaveItem("WeeklyEventManager.BarricadeLevelsPassedEventId", barricadeLevelsPassedEventId);
		saverServer.SaveItem("WeeklyEventManager.freeAttemptsTrackedDate", freeAttemptsTrackedDate);
		saverServer.SaveItem("WeeklyEventManager.freeAttemptsUsedCount", freeAttemptsUsedCount);
		saverServer.SaveItem("WeeklyEventManager.LastScreenPresentationDate", LastScreenPresentationDate);
		saverServer.SaveItem("WeeklyEventManager.PresentationsAmount", PresentationsAmount);
		saverServer.SaveItem("WeeklyEventManager.LastScreenPresentationVersion", LastScreenPresentationVersion);
		saverServer.SaveItem("WeeklyEventManager.MaxXmasRewardStageReceived" + XmasYear, MaxXmasRewardStageReceived);
		saverServer.SaveItem("WeeklyEventManager.RememberedTotal", RememberedTotal);
	}

	/// <summary>
	/// Resets session-only state before a load. In-flight requests are aborted so they belong to no
	/// loaded save. ClearLeaderboardCache then raises MeUpdated and TopUpdated with emptied data.
	/// </summary>
	void SaveGame.ISaveable.CleanupBeforeOnLoad()
	{
		lastTopRequestDateTime = DateTime.MinValue;
		authenticationToken = string.Empty;
		activeCommands.Clear();
		eventIdForShowNotification = int.MinValue;
		eventIdForGiveReward = int.MaxValue;
		startLocalPlayerGoogleIdToken = string.Empty;
		startLocalPlayerId = string.Empty;
		startLocalPlayerAlias = string.Empty;
		RememberedTotal = 0;
		foreach (UnityEngine.Networking.UnityWebRequest request in activeRequestsStorage)
		{
			request.Abort();
		}
		activeRequestsStorage.Clear();
		ClearLeaderboardCache();
	}

	/// <summary>
	/// Presentation date and count are restored only when the saved version equals
	/// WeeklyEventVersion. Otherwise they keep their current values.
	/// </summary>
	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		LastScreenPresentationVersion = loaderServer.LoadItem("WeeklyEventManager.LastScreenPresentationVersion", 0);
		if (LastScreenPresentationVersion == WeeklyEventVersion)
		{
			LastScreenPresentationDate = loaderServer.LoadItem("WeeklyEventManager.LastScreenPresentationDate", DateTime.MaxValue);
			PresentationsAmount = loaderServer.LoadItem("WeeklyEventManager.PresentationsAmount", 0);
		}
		// -1 is the default when no stage has been received for this year.
		MaxXmasRewardStageReceived = loaderServer.LoadItem("WeeklyEventManager.MaxXmasRewardStageReceived" + XmasYear, -1);
		// Keys with the WeeklyEventsManager prefix supply fallbacks only when the matching
		// WeeklyEventManager keys are absent. If any zombies were killed, the current event counts
		// as owed a reward; otherwise nothing is pending.
		bool anyZombiesKilled = loaderServer.LoadItem("WeeklyEventsManager.anyZombiesKilled", false);
		eventIdForGiveReward = loaderServer.LoadItem("WeeklyEventManager.eventIdForGiveReward", anyZombiesKilled ? EventData.CurrentEventId : int.MaxValue);
		int lastEventId = loaderServer.LoadItem("WeeklyEventsManager.lastEventId", int.MinValue);
		eventIdForShowNotification = loaderServer.LoadItem("WeeklyEventManager.eventIdForShowNotification", lastEventId);
		lastTopRequestDateTime = loaderLocal.LoadItem("WeeklyEventManager.LastTopRequestDateTime", DateTime.MinValue);
		// A missing cache yields an empty JObject, so every TryGetValue below fails and the fields
		// keep the values set by cleanup.
		JObject leaderBoardCache = loaderLocal.LoadItem("WeeklyEventManager.LeaderBoardCache", new JObject());
		JToken token;
		if (leaderBoardCache.TryGetValue("top", out token))
		{
			Top = token.ToObject<TopListPlayer[]>();
		}
		if (leaderBoardCache.TryGetValue("globalKills", out token))
		{
			GlobalKills = token.ToObject<int>();
		}
		if (leaderBoardCache.TryGetValue("position", out token))
		{
			CurrentPlayerTopPosition = token.ToObject<int>();
		}
		if (leaderBoardCache.TryGetValue("me", out token))
		{
			Me = token.ToObject<MeTemplate>();
		}
		if (leaderBoardCache.TryGetValue("users", out token))
		{
			TotalUsers = token.ToObject<int>();
		}
		barricadeLevelsPassed = loaderServer.LoadItem("WeeklyEventManager.BarricadeLevelsPassed", 0);
		barricadeLevelsPassedEventId = loaderServer.LoadItem("WeeklyEventManager.BarricadeLevelsPassedEventId", 0);
		isUnitLocked = loaderServer.LoadItem("WeeklyEventManager.EventUnitLocked", true);
		isLesterLocked = loaderServer.LoadItem("WeeklyEventManager.IsLesterLocked", true);
		freeAttemptsTrackedDate = loaderServer.LoadItem("WeeklyEventManager.freeAttemptsTrackedDate", DateTime.MinValue);
		freeAttemptsUsedCount = loaderServer.LoadItem("WeeklyEventManager.freeAttemptsUsedCount", 0);
		RememberedTotal = loaderServer.LoadItem("WeeklyEventManager.RememberedTotal", 0);
	}

	/// <summary>
	/// If today's NTP date differs from the tracked date, the used count returns to 0 and the
	/// tracked date becomes today. For example, yesterday with 3 used becomes today with 0 used.
	/// MeUpdated then lets the UI refresh FreeAttemptsLeft.
	/// </summary>
	private void CheckFreeAttemptsTrackedDate()
	{
		DateTime now = ConfigAndDateLoader.Instance.NTPBasedDate;
		if (now.Date != freeAttemptsTrackedDate)
		{
			freeAttemptsUsedCount = 0;
			freeAttemptsTrackedDate = ConfigAndDateLoader.Instance.NTPBasedDate.Date;
			MeUpdated();
		}
	}

	/// <summary>
	/// Half-open window: true from the start instant up to, but not including, the end instant.
	/// </summary>
	public bool ItsTimeToHalloween()
	{
		return ConfigAndDateLoader.Instance.NTPBasedDate >= startHalloween && ConfigAndDateLoader.Instance.NTPBasedDate < endHalloween;
	}

	public bool ItsTimeToXmas()
	{
		return ConfigAndDateLoader.Instance.NTPBasedDate >= startXmas && ConfigAndDateLoader.Instance.NTPBasedDate < endXmas;
	}

	public bool IsXmasZombie(CreatureTemplate.CreatureType creatureType)
	{
		switch (creatureType)
		{
			case CreatureTemplate.CreatureType.z_xmasCop:
			case CreatureTemplate.CreatureType.z_xmasNaked:
			case CreatureTemplate.CreatureType.z_xmasNakedRun:
			case CreatureTemplate.CreatureType.z_xmasGirl:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Always refreshes notifications and unit availability. The cache is dropped on entering
	/// Preparation, or when the current event id is newer than the last one whose menu was seen, so
	/// standings from an earlier event are not shown.
	/// </summary>
	public void OnEventStateChanged(WeeklyEventData.EventStates state)
	{
		NotificationUpgraded();
		UnitAvailableForUnlockingChanged();
		if (state == WeeklyEventData.EventStates.Preparation || EventData.CurrentEventId > eventIdForShowNotification)
		{
			ClearLeaderboardCache();
		}
	}

	/// <summary>
	/// Also resets leaderBoardCacheWasRequested, so the next RequestLeaderBoardInfo forces both
	/// "me" and "top".
	/// </summary>
	private void ClearLeaderboardCache()
	{
		leaderBoardCacheWasRequested = false;
		Top = null;
		GlobalKills = 0;
		CurrentPlayerTopPosition = 0;
		Me = null;
		TotalUsers = 0;
		MeUpdated();
		TopUpdated();
	}

	/// <summary>
	/// Subscribes the handlers. Each call adds another subscription, so it is meant to run once.
	/// </summary>
	public void Init()
	{
		Leaderboards.LeaderboardService.Instance.AuthenticationChanged += GameCenter_AuthenticationChanged;
		ConfigAndDateLoader.Instance.Loaded += Instance_Loaded;
		SaveGame.SaveGameService.Instance.LoadedMultiple += OnSaveLoaded;
		ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
	}

	private void OnSaveLoaded()
	{
		CheckFreeAttemptsTrackedDate();
	}

	private void OnNTPDateChanged(DateTime obj)
	{
		CheckFreeAttemptsTrackedDate();
	}

	/// <summary>
	/// Facebook handlers are attached only after config and date have loaded.
	/// </summary>
	private void Instance_Loaded()
	{
		FacebookManager.FbFriends.FriendListStateChanged += FbFriends_FriendListStateChanged;
		FacebookManager.FbLogin.SessionStateChanged += FbLogin_SessionStateChanged;
	}

	/// <summary>
	/// After login, finds an entry whose name, id and picture are all "fb". It re-keys the first
	/// one found to the logged-in user and keeps its result.
	/// </summary>
	private void FbLogin_SessionStateChanged(FbLogin.LoginState state)
	{
		if (state == FbLogin.LoginState.LoggedIn)
		{
			KeyValuePair<FbFriend, TopListPlayer> placeholderResult = friendsResults.FirstOrDefault(x => x.Key.Name.Equals("fb", StringComparison.InvariantCulture) && x.Key.Id.Equals("fb", StringComparison.InvariantCulture) && x.Key.PictureUrl.Equals("fb", StringComparison.InvariantCulture));
			if (placeholderResult.Key != null)
			{
				TopListPlayer result = placeholderResult.Value;
				FbFriend currentUser = new FbFriend(FacebookManager.FbLogin.UserName, FacebookManager.FbLogin.UserId, FacebookManager.FbLogin.UserPictureUrl);
				friendsResults.Remove(placeholderResult.Key);
				friendsResults.Add(currentUser, result);
			}
		}
	}

	/// <summary>
	/// Clears the request time so the next RequestTop skips the cooldown and picks up results for
	/// the changed friend list.
	/// </summary>
	private void FbFriends_FriendListStateChanged(bool hasList)
	{
		lastTopRequestDateTime = DateTime.MinValue;
	}

	/// <summary>
	/// Acts only when a WeeklyEventMenu getter exists. It always clears the cache so the previous
	/// account's data is dropped, and fetches new data only if now authenticated while the menu is
	/// showing.
	/// </summary>
	private void GameCenter_AuthenticationChanged()
	{
		if (MenuManager.Instance == null)
		{
			return;
		}
		ICommonMenuGetter menuGetter = MenuManager.Instance.FindMenuGetter(typeof(WeeklyEventMenu));
		if (menuGetter == null)
		{
			return;
		}
		ClearLeaderboardCache();
		if (Leaderboards.LeaderboardService.Instance.IsAuthenticated && menuGetter.GetMenu(MenuManager.MenuPriority.Normal).IsShowing)
		{
			RequestLeaderBoardInfo();
		}
	}

	/// <summary>
	/// The first call after a clear forces both requests. Later calls pass false, so RequestMe
	/// returns at once and RequestTop applies its cooldown.
	/// </summary>
	public void RequestLeaderBoardInfo()
	{
		RequestMe(!leaderBoardCacheWasRequested);
		RequestTop(!leaderBoardCacheWasRequested);
		leaderBoardCacheWasRequested = true;
	}

	/// <summary>
	/// Layout is [player level, type0, level0, type1, level1, …]. For example, player level 15 with
	/// two selected units gives an array of length 5.
	/// </summary>
	private int[] GetBattleDeckInfo()
	{
		List<CreatureTemplate.CreatureType> units = UnitsManager.Instance.UnitsSelectedForBattle.ToList();
		int[] deck = new int[1 + units.Count * 2];
		deck[0] = RankStorage.Instance.PlayerLevel;
		for (int i = 0; i < units.Count; i++)
		{
			deck[i * 2 + 1] = (int)units[i];
			// Human persons use their upgrade rank (0 with no record), items use their item level,
			// and anything else gets -1.
			int level;
			if (UnitsManager.IsHumanPerson(units[i]))
			{
				UnitUpgradeManager.UnitUpgradeRecord record = UnitUpgradeManager.Instance.GetRecord(units[i]);
				level = record != null ? record.CurrentRank : 0;
			}
			else if (UnitsManager.IsHumanItem(units[i]))
			{
				level = BattleItemUpgradeManager.Instance.GetCurrentLevel(units[i]);
			}
			else
			{
				level = -1;
			}
			deck[i * 2 + 2] = level;
		}
		return deck;
	}

	/// <summary>
	/// 401 and 403 share a message, as do 500 and 503. Any other code shows the unknown-error text
	/// followed by the numeric code.
	/// </summary>
	private void ShowErrorNativeAlert(long responseCode)
	{
		switch (responseCode)
		{
			case 400L:
				NativeAlert.Instance.Show(LocalizationManager.Instance.Get("weeklyevent.menu.badRequest"), null, null, null, false);
				break;
			case 401L:
			case 403L:
				NativeAlert.Instance.Show(LocalizationManager.Instance.Get("weeklyevent.menu.accessDenied"), null, null, null, false);
				break;
			case 404L:
				NativeAlert.Instance.Show(LocalizationManager.Instance.Get("weeklyevent.menu.dataNotFound"), null, null, null, false);
				break;
			case 500L:
			case 503L:
				NativeAlert.Instance.Show(LocalizationManager.Instance.Get("weeklyevent.menu.serverError"), null, null, null, false);
				break;
			default:
				NativeAlert.Instance.Show(string.Format("{0} Response code: {1}", LocalizationManager.Instance.Get("weeklyevent.menu.unknownError"), responseCode), null, null, null, false);
				break;
		}
	}

	/// <summary>
	/// Records the current event as owed a reward if a reward was already pending or this battle
	/// killed zombies. A battle with 0 kills and nothing pending leaves the sentinel in place.
	/// </summary>
	public void SendEventBattleResults(int zombiesKilled)
	{
		if (eventIdForGiveReward < int.MaxValue || zombiesKilled > 0)
		{
			eventIdForGiveReward = EventData.CurrentEventId;
		}
		// Without a preceding start, startMe is a fresh template, so seq is sent as 0.
		if (startMe == null)
		{
			startMe = new MeTemplate();
		}
		CommandTemplate command = new CommandTemplate
		{
			Cmd = "post",
			Auth = new Auth
			{
				Id = Utils.Platform.IsAndroid ? null : startLocalPlayerId,
				GoogleIdToken = Utils.Platform.IsAndroid ? startLocalPlayerGoogleIdToken : null,
				Token = authenticationToken,
				FbAccessToken = !string.IsNullOrEmpty(FacebookManager.FbLogin.AccessToken) ? FacebookManager.FbLogin.AccessToken : null
			},
			Data = new Data
			{
				Nick = startLocalPlayerAlias,
				Seq = startMe.Attempt,
				Score = zombiesKilled,
				Deck = GetBattleDeckInfo()
			}
		};
		// Non-production posts ask the server not to ban.
		if (!Game.IsProduction)
		{
			command.Data.DontBan = true;
		}
		// Standings are applied only while still authenticated. The start token is emptied either
		// way, so another post needs a new "start".
		Action<JObject> onSuccess = jObj =>
		{
			if (Leaderboards.LeaderboardService.Instance.IsAuthenticated)
			{
				JToken token;
				if (jObj.TryGetValue("globalKills", out token))
				{
					GlobalKills = token.ToObject<int>();
				}
				if (jObj.TryGetValue("top", out token))
				{
					Top = token.ToObject<TopListPlayer[]>();
				}
				if (jObj.TryGetValue("position", out token))
				{
					CurrentPlayerTopPosition = token.ToObject<int>();
				}
				if (jObj.TryGetValue("me", out token))
				{
					Me = token.ToObject<MeTemplate>();
				}
				if (jObj.TryGetValue("users", out token))
				{
					TotalUsers = token.ToObject<int>();
				}
				AddFriendsResults(jObj);
			}
			authenticationToken = string.Empty;
			ResultsSuccessfullySent();
		};
		Action<long> onBadRequest = responseCode =>
		{
			ShowErrorNativeAlert(responseCode);
			ResultsSendFail();
		};
		// Runs the request as a coroutine hosted by Game.Instance.
		Game.Instance.StartCoroutine(CoExecuteCommand(command, onSuccess, onBadRequest));
	}

	/// <summary>
	/// Rebuilds the friends' results from the "fbResults" object, keyed by Facebook id. A missing
	/// key leaves an empty dictionary.
	/// </summary>
	private void AddFriendsResults(Newtonsoft.Json.Linq.JObject response)
	{
		if (friendsResults != null)
		{
			friendsResults.Clear();
			friendsResults = null;
		}
		friendsResults = new Dictionary<FbFriend, TopListPlayer>();
		JToken fbResults = null;
		if (response.TryGetValue("fbResults", out fbResults))
		{
			JObject results = (JObject)fbResults;
			foreach (KeyValuePair<string, JToken> pair in results)
			{
				// Ids not in the friend list are attributed to the logged-in user, which is how
				// the player's own entry appears.
				FbFriend friend = FacebookManager.FbFriends.GetFriendById(pair.Key);
				if (friend == null)
				{
					friend = new FbFriend(FacebookManager.FbLogin.UserName, FacebookManager.FbLogin.UserId, FacebookManager.FbLogin.UserPictureUrl);
				}
				TopListPlayer player = TopListPlayer.FromJObject((JObject)pair.Value);
				friendsResults.Add(friend, player);
			}
		}
		// Orders entries from highest to lowest score before storing them.
		friendsResults = friendsResults.OrderByDescending(x => x.Value.Score).ToDictionary(x => x.Key, x => x.Value);
	}

	/// <summary>
	/// Requires an Active event and authentication. With Google Play Games, success means a
	/// non-empty ID token and no signature fields are passed. With Game Center, the handler is
	/// subscribed before the signature is requested. Any other platform sends nothing.
	/// </summary>
	public void RequestStartEventBattle()
	{
		if (EventData.EventState != WeeklyEventData.EventStates.Active || !Leaderboards.LeaderboardService.Instance.IsAuthenticated)
		{
			Debug.LogWarning("Invalid try start event battle.");
			return;
		}
		if (Leaderboards.LeaderboardService.Instance.IsGooglePlayGames)
		{
			(Leaderboards.LeaderboardService.Instance.Leaderboard as Leaderboards.GooglePlayGames).GetIdToken(token => OnVerificationSignatureGenerated(!string.IsNullOrEmpty(token), null, null, null, 0ul));
			return;
		}
		if (Leaderboards.LeaderboardService.Instance.IsGameCenter)
		{
			Leaderboards.IGameCenter gameCenter = Leaderboards.LeaderboardService.Instance.Leaderboard as Leaderboards.IGameCenter;
			gameCenter.IdentityVerificationSignatureGeneratedIos += OnVerificationSignatureGenerated;
			gameCenter.GenerateIdentityVerificationSignature();
		}
	}

	/// <summary>
	/// Unsubscribes first so one Game Center signature triggers one start. Me is ensured non-null
	/// before the failure check so Me.Attempt can be read below.
	/// </summary>
	private void OnVerificationSignatureGenerated(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp)
	{
		Leaderboards.ILeaderboard leaderboard = Leaderboards.LeaderboardService.Instance.Leaderboard;
		if (Leaderboards.LeaderboardService.Instance.IsGameCenter)
		{
			(leaderboard as Leaderboards.IGameCenter).IdentityVerificationSignatureGeneratedIos -= OnVerificationSignatureGenerated;
		}
		Me = Me ?? new MeTemplate();
		if (!success)
		{
			Debug.LogError("IdentityVerificationSignature error");
			StartEventBattleAuthorizeFail();
			return;
		}
		CommandTemplate command = new CommandTemplate
		{
			Cmd = "start",
			Auth = new Auth
			{
				Id = Utils.Platform.IsAndroid ? null : leaderboard.LocalPlayerId,
				Url = Utils.Platform.IsAndroid ? null : publicKeyUrl,
				Sig = Utils.Platform.IsAndroid ? null : signatureBase64,
				Slt = Utils.Platform.IsAndroid ? null : saltBase64,
				Ts = Utils.Platform.IsAndroid ? (ulong?)null : timestamp,
				Bid = Utils.Platform.IsAndroid ? null : Bid,
				FbAccessToken = !string.IsNullOrEmpty(FacebookManager.FbLogin.AccessToken) ? FacebookManager.FbLogin.AccessToken : null,
				GoogleIdToken = Utils.Platform.IsAndroid ? (leaderboard as Leaderboards.GooglePlayGames).IdToken : null
			},
			Data = new Data
			{
				Seq = Me.Attempt
			}
		};
		// Snapshot and identity are captured before the request, and SendEventBattleResults reuses
		// them.
		startMe = Me.GetClone();
		startLocalPlayerAlias = leaderboard.LocalPlayerAlias;
		startLocalPlayerId = leaderboard.LocalPlayerId;
		RememberedTotal = Me.Total ?? 0;
		if (Leaderboards.LeaderboardService.Instance.IsGooglePlayGames)
		{
			startLocalPlayerGoogleIdToken = (leaderboard as Leaderboards.GooglePlayGames).IdToken;
		}
		Action<JObject> onSuccess = jObject =>
		{
			JToken token;
			if (jObject.TryGetValue("token", out token))
			{
				authenticationToken = token.ToObject<string>();
			}
			// Counts this attempt and reports whether it is still within the free allowance. With
			// an allowance of 2 and 1 used, the count becomes 2 and 2<=2 gives true; the next
			// start gives 3 and false.
			StartEventBattleAuthorized(++freeAttemptsUsedCount <= EventData.FreeAttemptsPerDay);
			if (leaderboard.IsAuthenticated)
			{
				// Keeps the local attempt number in step with the server's, which the next start
				// sends as seq.
				Me.Attempt += 1;
				Debug.LogFormat("<color=purple>Attempts incremented after start request. Current value = {0}</color>", Me.Attempt);
			}
		};
		// 400 re-fetches Me without an alert. 403 drops the cache and the pending reward and then
		// alerts. Every failure raises StartEventBattleAuthorizeFail.
		Action<long> onBadRequest = responseCode =>
		{
			if (responseCode == 400L)
			{
				RequestMe(true);
			}
			else if (responseCode == 403L)
			{
				ClearLeaderboardCache();
				eventIdForGiveReward = int.MaxValue;
				ShowErrorNativeAlert(responseCode);
			}
			else
			{
				ShowErrorNativeAlert(responseCode);
			}
			StartEventBattleAuthorizeFail();
		};
		Game.Instance.StartCoroutine(CoExecuteCommand(command, onSuccess, onBadRequest));
	}

	/// <summary>
	/// Same condition as NeedShowRewardMenu. Identity proof is then obtained exactly as in
	/// RequestStartEventBattle.
	/// </summary>
	public void RequestReward()
	{
		if ((EventData.EventState != WeeklyEventData.EventStates.Active && EventData.EventState != WeeklyEventData.EventStates.RewardWaiting && eventIdForGiveReward == EventData.CurrentEventId) || eventIdForGiveReward < EventData.CurrentEventId)
		{
			if (Leaderboards.LeaderboardService.Instance.IsGooglePlayGames)
			{
				(Leaderboards.LeaderboardService.Instance.Leaderboard as Leaderboards.GooglePlayGames).GetIdToken(token => OnRewardVerificationSignatureGenerated(!string.IsNullOrEmpty(token), null, null, null, 0ul));
				return;
			}
			if (Leaderboards.LeaderboardService.Instance.IsGameCenter)
			{
				Leaderboards.IGameCenter gameCenter = Leaderboards.LeaderboardService.Instance.Leaderboard as Leaderboards.IGameCenter;
				gameCenter.IdentityVerificationSignatureGeneratedIos += OnRewardVerificationSignatureGenerated;
				gameCenter.GenerateIdentityVerificationSignature();
			}
		}
	}

	/// <summary>
	/// On failure it only logs, and no event tells the UI.
	/// </summary>
	private void OnRewardVerificationSignatureGenerated(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp)
	{
		Leaderboards.ILeaderboard leaderboard = Leaderboards.LeaderboardService.Instance.Leaderboard;
		if (Leaderboards.LeaderboardService.Instance.IsGameCenter)
		{
			(leaderboard as Leaderboards.IGameCenter).IdentityVerificationSignatureGeneratedIos -= OnRewardVerificationSignatureGenerated;
		}
		if (!success)
		{
			Debug.LogError("IdentityVerificationSignature error");
			return;
		}
		CommandTemplate command = new CommandTemplate
		{
			Cmd = "reward",
			Auth = new Auth
			{
				Id = Utils.Platform.IsAndroid ? null : leaderboard.LocalPlayerId,
				Url = Utils.Platform.IsAndroid ? null : publicKeyUrl,
				Sig = Utils.Platform.IsAndroid ? null : signatureBase64,
				Slt = Utils.Platform.IsAndroid ? null : saltBase64,
				Ts = Utils.Platform.IsAndroid ? (ulong?)null : timestamp,
				Bid = Utils.Platform.IsAndroid ? null : Bid,
				GoogleIdToken = Utils.Platform.IsAndroid ? (leaderboard as Leaderboards.GooglePlayGames).IdToken : null
			},
			Data = new Data
			{
				EventId = eventIdForGiveReward
			}
		};
		// A missing position or globalKills is reported as 0.
		Action<JObject> onSuccess = jObject =>
		{
			JToken token;
			int position = 0;
			int kills = 0;
			if (jObject.TryGetValue("position", out token))
			{
				position = token.ToObject<int>();
			}
			if (jObject.TryGetValue("globalKills", out token))
			{
				kills = token.ToObject<int>();
			}
			GiveRewardForParticipationInEvent(position, kills);
			UnitAvailableForUnlockingChanged();
		};
		Action<long> onBadRequest = responseCode =>
		{
			ShowErrorNativeAlert(responseCode);
			CloseWeeklyEventMenu();
		};
		Game.Instance.StartCoroutine(CoExecuteCommand(command, onSuccess, onBadRequest));
	}

	/// <summary>
	/// Skipped in Preparation. Otherwise it is skipped within the cooldown unless forced: with a
	/// 5-minute cooldown and a response 3 minutes ago, an unforced call returns. Authentication is
	/// not required, so identity fields may be null.
	/// </summary>
	private void RequestTop(bool force)
	{
		if (EventData.EventState == WeeklyEventData.EventStates.Preparation || (ConfigAndDateLoader.Instance.NTPBasedDate - lastTopRequestDateTime < WebConfigParams.Instance.WeeklyEventsTopRequestCooldown && !force))
		{
			return;
		}
		CommandTemplate command = new CommandTemplate
		{
			Cmd = "top",
			Data = new Data
			{
				Id = Utils.Platform.IsAndroid ? null : Leaderboards.LeaderboardService.Instance.Leaderboard.LocalPlayerId,
				GoogleIdToken = Utils.Platform.IsAndroid && Leaderboards.LeaderboardService.Instance.IsAuthenticated ? (Leaderboards.LeaderboardService.Instance.Leaderboard as Leaderboards.GooglePlayGames).IdToken : null,
				FbAccessToken = !string.IsNullOrEmpty(FacebookManager.FbLogin.AccessToken) ? FacebookManager.FbLogin.AccessToken : null
			}
		};
		Action<JObject> onSuccess = jObject =>
		{
			JToken token;
			if (jObject.TryGetValue("top", out token))
			{
				Top = token.ToObject<TopListPlayer[]>();
			}
			if (jObject.TryGetValue("position", out token))
			{
				CurrentPlayerTopPosition = token.ToObject<int>();
			}
			if (jObject.TryGetValue("globalKills", out token))
			{
				GlobalKills = token.ToObject<int>();
			}
			if (jObject.TryGetValue("users", out token))
			{
				TotalUsers = token.ToObject<int>();
			}
			AddFriendsResults(jObject);
			TopUpdated();
			// Updated only on success, so a failed request does not start the cooldown.
			lastTopRequestDateTime = ConfigAndDateLoader.Instance.NTPBasedDate;
		};
		Action<long> onBadRequest = responseCode =>
		{
			ShowErrorNativeAlert(responseCode);
		};
		Game.Instance.StartCoroutine(CoExecuteCommand(command, onSuccess, onBadRequest));
	}

	/// <summary>
	/// Runs only when forced, authenticated and not in Preparation.
	/// </summary>
	private void RequestMe(bool force)
	{
		if (EventData.EventState == WeeklyEventData.EventStates.Preparation || !Leaderboards.LeaderboardService.Instance.IsAuthenticated || !force)
		{
			return;
		}
		CommandTemplate command = new CommandTemplate
		{
			Cmd = "me",
			Data = new Data
			{
				Id = Utils.Platform.IsAndroid ? null : Leaderboards.LeaderboardService.Instance.Leaderboard.LocalPlayerId,
				GoogleIdToken = Utils.Platform.IsAndroid && Leaderboards.LeaderboardService.Instance.IsAuthenticated ? (Leaderboards.LeaderboardService.Instance.Leaderboard as Leaderboards.GooglePlayGames).IdToken : null
			}
		};
		Action<JObject> onSuccess = jObject =>
		{
			if (Leaderboards.LeaderboardService.Instance.IsAuthenticated)
			{
				JToken token;
				if (jObject.TryGetValue("me", out token))
				{
					Me = token.ToObject<MeTemplate>();
				}
				MeUpdated();
			}
		};
		Action<long> onBadRequest = responseCode =>
		{
			// 404 means the server has no record, so Me becomes a fresh template with Attempt 0
			// and no alert is shown.
			if (responseCode == 404L)
			{
				Me = new MeTemplate();
			}
			else
			{
				ShowErrorNativeAlert(responseCode);
			}
		};
		Game.Instance.StartCoroutine(CoExecuteCommand(command, onSuccess, onBadRequest));
	}

	/// <summary>
	/// Only h_berserker and h_lester can be locked; every other unit reports unlocked.
	/// </summary>
	public bool GetIsUnitLocked(CreatureTemplate.CreatureType unit)
	{
		switch (unit)
		{
			case CreatureTemplate.CreatureType.h_berserker:
				return isUnitLocked;
			case CreatureTemplate.CreatureType.h_lester:
				return isLesterLocked;
			default:
				return false;
		}
	}

	/// <summary>
	/// h_berserker is tied to the Halloween window and h_lester to the Xmas window. Both also need
	/// the feature unlocked and an Active event.
	/// </summary>
	public bool IsUnitAvailableForUnlocking(CreatureTemplate.CreatureType unit)
	{
		switch (unit)
		{
			case CreatureTemplate.CreatureType.h_berserker:
				return IsFeatureAvailable && ItsTimeToHalloween() && EventData.EventState == WeeklyEventData.EventStates.Active;
			case CreatureTemplate.CreatureType.h_lester:
				return IsFeatureAvailable && ItsTimeToXmas() && EventData.EventState == WeeklyEventData.EventStates.Active;
			default:
				return false;
		}
	}
}
