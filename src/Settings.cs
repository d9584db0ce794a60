/*
 * Holds the game's settings in a single instance that takes part in the save system. The player
 * name goes through the server loader and saver. Everything else lives in the nested
 * LocalSaveData, which goes through the local ones. LocalSaveData is created lazily by Init, the
 * LocalSave getter or the load callback, and its constructor immediately reads every value from
 * the save service's local loader. Outside production, debug and cheat values are read and
 * written. In production they are pinned to fixed defaults on load and skipped on save, while
 * sound, music, tips, notifications, sync and the required-update flag are handled in every build.
 */
using UnityEngine;

public class Settings : SaveGame.ISaveable
{
	/// <summary>
	/// Created eagerly as the single instance; the private constructor keeps other code from making
	/// a second one.
	/// </summary>
	public static readonly Settings Instance = new Settings();

	/// <summary>
	/// Set only by the server loader during OnLoad or through PlayerName; OnLoad assigns the field
	/// directly, so loading raises no PlayerNameChanged.
	/// </summary>
	private string playerName;

	/// <summary>
	/// Null until first requested; LoadLocalSave fills it once, and later calls return the same
	/// object.
	/// </summary>
	private LocalSaveData localSave;

	/// <summary>
	/// Starts with an empty handler, so the setter can invoke it without a null check even when
	/// nothing has subscribed.
	/// </summary>
	public event System.Action<string> PlayerNameChanged = delegate {};

	private Settings()
	{
	}

	/// <summary>
	/// Reading this can construct and load LocalSaveData as a side effect the first time it is
	/// accessed.
	/// </summary>
	public LocalSaveData LocalSave
	{
		get
		{
			return LoadLocalSave();
		}
	}

	void SaveGame.ISaveable.CleanupBeforeOnLoad()
	{
	}

	/// <summary>
	/// The loaderLocal argument is not read here; local values come from the save service's loader
	/// when LocalSaveData is first created, and a later load reuses the existing object without
	/// reading again.
	/// </summary>
	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		LoadLocalSave();
		// When the server save has no name, the localized standard player name is the default.
		playerName = loaderServer.LoadItem("Settings.PlayerName", LocalizationManager.Instance.Get("gui.player.standardName"));
	}

	void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		// Goes through the LocalSave getter, so saving before any load still creates and loads the
		// local data before writing it.
		LocalSave.OnSave(saverLocal);
		saverServer.SaveItem("Settings.PlayerName", playerName);
	}

	private LocalSaveData LoadLocalSave()
	{
		// The first call constructs the object, which runs LocalSaveData.OnLoad; every later call
		// returns the cached instance.
		return localSave ?? (localSave = new LocalSaveData());
	}

	/// <summary>
	/// Forces the local settings to be read now rather than at their first access.
	/// </summary>
	public void Init()
	{
		LoadLocalSave();
	}

	public string PlayerName
	{
		get
		{
			return playerName;
		}
		// Every assignment fires PlayerNameChanged, even when the new value equals the current
		// name.
		set
		{
			playerName = value;
			PlayerNameChanged(value);
		}
	}

	/// <summary>
	/// Device-local settings, loaded during construction and written by OnSave to whichever saver
	/// is passed in.
	/// </summary>
	public class LocalSaveData
	{
		public LocalSaveData()
		{
			// Takes the loader from SaveGameService.Instance, so that service must exist before
			// the first LocalSaveData is built.
			OnLoad(SaveGame.SaveGameService.Instance.LocalLoader);
		}

		public bool DebugSimulation
		{
			get;
			set;
		}

		public bool IsSavingDisabled
		{
			get;
			set;
		}

		public bool IsAnalyticsDisabled
		{
			get;
			set;
		}

		public int FailIAPValidationCounter
		{
			get;
			set;
		}

		public bool IgnoreRequiredUpdate
		{
			get;
			set;
		}

		public bool UseProductionConfig
		{
			get;
			set;
		}

		public string FailedIAPID
		{
			get;
			set;
		}

		public bool IsMissionPasserOn
		{
			get;
			set;
		}

		public bool IsTimeFromDeviceOn
		{
			get;
			set;
		}

		public bool IsSoundOn
		{
			get;
			set;
		}

		public bool IsMusicOn
		{
			get;
			set;
		}

		public bool IsTipsEnabled
		{
			get;
			set;
		}

		public bool IsNotificationsEnabled
		{
			get;
			set;
		}

		public bool IsSyncOn
		{
			get;
			set;
		}

		public int LastDebugTabIndex
		{
			get;
			set;
		}

		public string LastDebugCurrencySelected
		{
			get;
			set;
		}

		public bool IsDebugVideoZoneOn
		{
			get;
			set;
		}

		public int CheatStarsDelta
		{
			get;
			set;
		}

		public bool IsDebugEffectsOn
		{
			get;
			set;
		}

		public bool IsImmortalBasesOn
		{
			get;
			set;
		}

		public int LastDebugMissionToStartId
		{
			get;
			set;
		}

		public bool IsDebugDiscounts
		{
			get;
			set;
		}

		public System.DateTime DebugDiscountsTime
		{
			get;
			set;
		}

		public System.TimeSpan DebugLocalTimeOffset
		{
			get;
			set;
		}

		public System.TimeSpan DebugTimeZoneOffset
		{
			get;
			set;
		}

		public bool DebugLocalTimeActive
		{
			get;
			set;
		}

		public string DebugMenuRewardsList
		{
			get;
			set;
		}

		public bool VictoryMenuDebugRewards
		{
			get;
			set;
		}

		public bool EnableRedBarrel
		{
			get;
			set;
		}

		public bool MillionHP
		{
			get;
			set;
		}

		public bool IsPremEnabled
		{
			get;
			set;
		}

		public bool DebugUnitStatsEnabled
		{
			get;
			set;
		}

		public bool DebugShowHP
		{
			get;
			set;
		}

		public bool DebugTestRareRandom
		{
			get;
			set;
		}

		/// <summary>
		/// Most values follow one pattern: in production the stored value is ignored and a fixed
		/// value applies, otherwise the stored value or its default is read. For example, with
		/// IsProduction true, DebugSimulation becomes false even though its non-production default
		/// is true.
		/// </summary>
		public void OnLoad(SaveGame.ILoader loaderLocal)
		{
			DebugSimulation = (!Game.IsProduction && loaderLocal.LoadItem("Settings.DebugSimulation", true));
			IsSavingDisabled = (!Game.IsProduction && loaderLocal.LoadItem("Settings.IsSavingDisabled", false));
			IsAnalyticsDisabled = (!Game.IsProduction && loaderLocal.LoadItem("Settings.IsAnalyticsDisabled", false));
			FailIAPValidationCounter = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.FailIAPValidationCounter", 0) : 0);
			// Read in every build, unlike the debug values around it.
			IgnoreRequiredUpdate = loaderLocal.LoadItem("Settings.IgnoreRequiredUpdate", false);
			// The gate works the other way here: production always gets true, while other builds
			// read the stored value with a default of false.
			UseProductionConfig = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.UseProductionConfig", false) : true);
			FailedIAPID = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.FailedIAPID", string.Empty) : string.Empty);
			IsMissionPasserOn = (!Game.IsProduction && loaderLocal.LoadItem("Settings.IsMissionPasserOn", false));
			IsTimeFromDeviceOn = (!Game.IsProduction && loaderLocal.LoadItem("Settings.IsTimeFromDeviceOn", false));
			// Production gets -1 rather than the non-production default of 0;
			// LastDebugMissionToStartId follows the same rule.
			LastDebugTabIndex = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.LastDebugTabIndex", 0) : (-1));
			// Production gets null, while other builds default to an empty string;
			// DebugMenuRewardsList follows the same rule.
			LastDebugCurrencySelected = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.LastDebugCurrencySelected", string.Empty) : null);
			IsDebugVideoZoneOn = (!Game.IsProduction && loaderLocal.LoadItem("Settings.IsDebugVideoZoneOn", true));
			CheatStarsDelta = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.CheatStarsDelta", 0) : 0);
			IsDebugEffectsOn = (!Game.IsProduction && loaderLocal.LoadItem("Settings.IsDebugEffectsOn", false));
			IsImmortalBasesOn = (!Game.IsProduction && loaderLocal.LoadItem("Settings.IsImmortalBasesOn", false));
			LastDebugMissionToStartId = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.LastDebugMissionToStartId", 0) : (-1));
			IsDebugDiscounts = (!Game.IsProduction && loaderLocal.LoadItem("Settings.IsDebugDiscounts", false));
			DebugDiscountsTime = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.DebugDiscountsTime", System.DateTime.MinValue) : System.DateTime.MinValue);
			DebugLocalTimeOffset = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.DebugLocalTimeOffset", System.TimeSpan.Zero) : System.TimeSpan.Zero);
			DebugTimeZoneOffset = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.DebugTimeZoneOffset", System.TimeSpan.Zero) : System.TimeSpan.Zero);
			DebugLocalTimeActive = (!Game.IsProduction && loaderLocal.LoadItem("Settings.DebugLocalTimeActive", false));
			DebugMenuRewardsList = ((!Game.IsProduction) ? loaderLocal.LoadItem("Settings.DebugMenuRewardsList", string.Empty) : null);
			VictoryMenuDebugRewards = (!Game.IsProduction && loaderLocal.LoadItem("Settings.VictoryMenuDebugRewards", false));
			EnableRedBarrel = (!Game.IsProduction && loaderLocal.LoadItem("Settings.EnableRedBarrel", false));
			MillionHP = (!Game.IsProduction && loaderLocal.LoadItem("Settings.MillionHP", false));
			IsPremEnabled = (!Game.IsProduction && loaderLocal.LoadItem("Settings.IsPremEnabled", false));
			DebugUnitStatsEnabled = (!Game.IsProduction && loaderLocal.LoadItem("Settings.DebugUnitStatsEnabled", false));
			DebugShowHP = (!Game.IsProduction && loaderLocal.LoadItem("Settings.DebugShowHP", false));
			DebugTestRareRandom = (!Game.IsProduction && loaderLocal.LoadItem("Settings.DebugTestRareRandom", false));
			// Runs after every debug time field, including both offsets, has been assigned; in
			// production DebugLocalTimeActive is forced false, so this never runs there.
			if (DebugLocalTimeActive)
			{
				TimeManager.ActivateDebug();
			}
			// Player-facing preferences are read in every build and default to on.
			IsSoundOn = loaderLocal.LoadItem("Settings.IsSoundOn", true);
			IsMusicOn = loaderLocal.LoadItem("Settings.IsMusicOn", true);
			IsTipsEnabled = loaderLocal.LoadItem("Settings.IsTipsEnabled", true);
			IsNotificationsEnabled = loaderLocal.LoadItem("Settings.IsNotificationsEnabled", true);
			// Outside production, a SyncOff key in PlayerPrefs turns sync off for this load, and
			// the key is then deleted and PlayerPrefs saved. The stored IsSyncOn is not read in
			// that case.
			if (!Game.IsProduction && PlayerPrefs.HasKey("SyncOff"))
			{
				IsSyncOn = false;
				PlayerPrefs.DeleteKey("SyncOff");
				PlayerPrefs.Save();
			}
			else
			{
				IsSyncOn = loaderLocal.LoadItem("Settings.IsSyncOn", true);
			}
		}

		public void OnSave(SaveGame.ISaver saverLocal)
		{
			// Production builds write none of the debug values, which matches the fixed values
			// OnLoad applies there.
			if (!Game.IsProduction)
			{
				saverLocal.SaveItem("Settings.DebugSimulation", DebugSimulation);
				saverLocal.SaveItem("Settings.IsSavingDisabled", IsSavingDisabled);
				saverLocal.SaveItem("Settings.IsAnalyticsDisabled", IsAnalyticsDisabled);
				saverLocal.SaveItem("Settings.FailIAPValidationCounter", FailIAPValidationCounter);
				saverLocal.SaveItem("Settings.UseProductionConfig", UseProductionConfig);
				saverLocal.SaveItem("Settings.FailedIAPID", FailedIAPID);
				saverLocal.SaveItem("Settings.IsMissionPasserOn", IsMissionPasserOn);
				saverLocal.SaveItem("Settings.IsTimeFromDeviceOn", IsTimeFromDeviceOn);
				saverLocal.SaveItem("Settings.LastDebugTabIndex", LastDebugTabIndex);
				saverLocal.SaveItem("Settings.LastDebugCurrencySelected", LastDebugCurrencySelected);
				saverLocal.SaveItem("Settings.IsDebugVideoZoneOn", IsDebugVideoZoneOn);
				saverLocal.SaveItem("Settings.CheatStarsDelta", CheatStarsDelta);
				saverLocal.SaveItem("Settings.IsDebugEffectsOn", IsDebugEffectsOn);
				saverLocal.SaveItem("Settings.IsImmortalBasesOn", IsImmortalBasesOn);
				saverLocal.SaveItem("Settings.LastDebugMissionToStartId", LastDebugMissionToStartId);
				saverLocal.SaveItem("Settings.IsDebugDiscounts", IsDebugDiscounts);
				saverLocal.SaveItem("Settings.DebugDiscountsTime", DebugDiscountsTime);
				saverLocal.SaveItem("Settings.DebugLocalTimeOffset", DebugLocalTimeOffset);
				saverLocal.SaveItem("Settings.DebugTimeZoneOffset", DebugTimeZoneOffset);
				saverLocal.SaveItem("Settings.DebugLocalTimeActive", DebugLocalTimeActive);
				saverLocal.SaveItem("Settings.DebugMenuRewardsList", DebugMenuRewardsList);
				saverLocal.SaveItem("Settings.VictoryMenuDebugRewards", VictoryMenuDebugRewards);
				saverLocal.SaveItem("Settings.EnableRedBarrel", EnableRedBarrel);
				saverLocal.SaveItem("Settings.MillionHP", MillionHP);
				saverLocal.SaveItem("Settings.IsPremEnabled", IsPremEnabled);
				saverLocal.SaveItem("Settings.DebugUnitStatsEnabled", DebugUnitStatsEnabled);
				saverLocal.SaveItem("Settings.DebugShowHP", DebugShowHP);
				saverLocal.SaveItem("Settings.DebugTestRareRandom", DebugTestRareRandom);
			}
			saverLocal.SaveItem("Settings.IsSoundOn", IsSoundOn);
			saverLocal.SaveItem("Settings.IsMusicOn", IsMusicOn);
			saverLocal.SaveItem("Settings.IsTipsEnabled", IsTipsEnabled);
			saverLocal.SaveItem("Settings.IsNotificationsEnabled", IsNotificationsEnabled);
			saverLocal.SaveItem("Settings.IsSyncOn", IsSyncOn);
			// The required-update flag is written only when it is true.
			if (IgnoreRequiredUpdate)
			{
				saverLocal.SaveItem("Settings.IgnoreRequiredUpdate", IgnoreRequiredUpdate);
			}
		}
	}
}
