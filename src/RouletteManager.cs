/*
 * Decides when the daily roulette can be played, picks the winning reward and turns it into a
 * wheel angle. Init loads the reward table and subscribes to config, date and star-total events.
 * Each of those events reruns CheckFeatureAvailable, which updates the flag, resets the roulette
 * quest and raises FeatureAvailableChanged only when the result flips. The pending reward ID, its
 * angle offset and the last launch date are written through the server saver. A selected but
 * unclaimed reward is therefore restored on load. Callers select a reward, ask for its angle, and
 * clear it once it has been handed out.
 */
using System;
using System.Collections.Generic;

public class RouletteManager : CommonReader, SaveGame.ISaveable {
	public const DropManager.RandomSeed RandomSeed = DropManager.RandomSeed.Roulette;
	/// <summary>
	/// Marks that no reward is pending; real reward IDs start at 1, as the mapping comments below
	/// show.
	/// </summary>
	public const int UndefinedID = -1;
	private RouletteManager(string itemPrefix) : base(itemPrefix) {}
	public event Action FeatureAvailableChanged = delegate { };
	#region Singleton
	private static RouletteManager instance = new RouletteManager("roulette_");
	public static RouletteManager Instance { get { return instance; } }
	#endregion
	public bool IsFeatureAvailable { get; private set; }
	public PossibleRewards RewardsConfig { get; private set; }
	public int NextWinRewardID { get; private set; }
	/// <summary>
	/// Offset in degrees, kept within -12..12 and added to the target angle. A segment is 30
	/// degrees, so the pointer stays inside the winning segment's 15-degree half width.
	/// </summary>
	private float NextWinRewardRandomDelta { get; set; }
	public DateTime? LastLaunchDate { get; private set; }
	/// <summary>
	/// Must run before LoadItems or ClearLoadedItems, because both use RewardsConfig, which is
	/// created here.
	/// </summary>
	public void Init() {
		RewardsConfig = new PossibleRewards("rouletteReward");
		RewardsConfig.Init(PossibleRewards.LoadMode.RewardWeightColumns);
		RewardsConfig.Generator = new PossibleRewards.SimpleRewardGenerator();

		ConfigAndDateLoader.Instance.NTPDateChanged += OnDateChanged;
		MissionsStorage.Instance.TotalEarnedStarsChanged += OnStarsChanged;
		ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
	}
	private void OnConfigLoaded() {
		CheckFeatureAvailable();
	}
	private void OnStarsChanged(int oldTotalStars, int newTotalStars) {
		CheckFeatureAvailable();
	}
	private void OnDateChanged(DateTime date) {
		CheckFeatureAvailable();
	}
	/// <summary>
	/// A recomputation that gives the same result does nothing, so repeated events do not reset the
	/// quest again.
	/// </summary>
	private void CheckFeatureAvailable() {
		bool oldAvailable = IsFeatureAvailable;
		bool available = GetFeatureAvailable();
		if (oldAvailable != available) {
			IsFeatureAvailable = available;
			SpecialQuestManager.Instance.RouletteQuest.ResetQuest();
			FeatureAvailableChanged();
		}
	}
	/// <summary>
	/// Compares whole day indexes, not elapsed hours. A launch at 23:59 on day 100 allows another
	/// at 00:00 on day 101. The caller must make sure LastLaunchDate is not null.
	/// </summary>
	private bool IsNextDayToLaunch() {
		int curDayInd = TimeManager.DayIndexByDate(TimeManager.Instance.LocalDate);
		int lastDayInd = TimeManager.DayIndexByDate(LastLaunchDate.Value);
		return curDayInd > lastDayInd;
	}
	/// <summary>
	/// The order matters. A pending reward keeps the feature open even on the launch day so it can
	/// still be claimed; only then do the once-per-day limit and the star threshold apply.
	/// </summary>
	private bool GetFeatureAvailable() {
		if (NextWinRewardID != UndefinedID) {
			return true;
		}
		if (LastLaunchDate != null && !IsNextDayToLaunch()) {
			return false;
		}
		if (WebConfigParams.Instance.RouletteUnlockStrars > MissionsStorage.Instance.GetTotalEarnedStars()) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// The menu selects a reward before calling this, so the pending ID keeps the feature available
	/// until the reward is cleared.
	/// </summary>
	public void SetLastLaunchNow() {
		LastLaunchDate = TimeManager.Instance.LocalDate;
		CheckFeatureAvailable();
	}
	public override void ClearLoadedItems() {
		RewardsConfig.ClearLoadedItems();
	}
	public override bool LoadItems(Dictionary<string, object> dict) {
		RewardsConfig.LoadItems(dict);
		// The angle math assumes exactly 12 segments of 30 degrees, so any other count is
		// rejected.
		if (RewardsConfig.Count != 12) {
			throw new Exception("RouletteManager.RewardsConfig.Count != " + 12);
		}
		return true;
	}
	/// <summary>
	/// Resets to defaults first, so keys missing from the loader leave no reward pending and no
	/// launch date.
	/// </summary>
	void SaveGame.ISaveable.CleanupBeforeOnLoad() {
		ClearNextReward();
		LastLaunchDate = null;
	}
	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer) {
		NextWinRewardID = loaderServer.LoadItem("RouletteManager.NextWinRewardID", UndefinedID);
		NextWinRewardRandomDelta = loaderServer.LoadItem("RouletteManager.NextWinRewardRandomDelta", 0.0f);
		DateTime lastLaunchDate;
		// The date is assigned only when the loader reports the key was read; otherwise it stays
		// null from cleanup.
		if (loaderServer.LoadItem("RouletteManager.LastLaunchDate", out lastLaunchDate, DateTime.MinValue)) {
			LastLaunchDate = lastLaunchDate;
		}
	}
	void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer) {
		saverServer.SaveItem("RouletteManager.NextWinRewardID", NextWinRewardID);
		saverServer.SaveItem("RouletteManager.NextWinRewardRandomDelta", NextWinRewardRandomDelta);
		// A null date is not written, so loading it back leaves the key absent and the date null.
		if (LastLaunchDate != null) {
			saverServer.SaveItem("RouletteManager.LastLaunchDate", LastLaunchDate.Value);
		}
	}
	public void SelectNextReward() {
		PossibleRewards.ConfigData data = RewardsConfig.GenerateOne(DropManager.RandomSeed.Roulette);
		NextWinRewardID = data.ID;
		// With an ID now set, GetFeatureAvailable returns true.
		CheckFeatureAvailable();
		DebugUtils.Log("Selected reward:", NextWinRewardID);
		NextWinRewardRandomDelta = DropManager.Instance.RandomFloat(
			-12.0f, 12.0f, DropManager.RandomSeed.Roulette); // The difference between segments is 30.
	}
	public void ClearNextReward() {
		DebugUtils.Log();
		NextWinRewardID = UndefinedID;
		NextWinRewardRandomDelta = 0.0f;
		CheckFeatureAvailable();
	}
	/// <summary>
	/// Example: reward ID 3 with 5 full rotations gives 12 - 3 = 9 parts and 5 * 12 + 9 = 69 steps.
	/// That is 69 * 30 + 15 = 2085 degrees plus the offset. With 0 rotations it is 285 degrees plus
	/// the offset.
	/// </summary>
	public float GetDestinationAngleForNextReward(int fullRotationsCount) {
		int rotationParts = NextRewardIDToRotationParts();
		int rotationCount = fullRotationsCount * 12 + rotationParts;
		float destinationAngle = rotationCount * 30.0f + 15.0f;
		destinationAngle += NextWinRewardRandomDelta;
		return destinationAngle;
	}
	/// <summary>
	/// Throws when no reward is pending, so callers must select one first.
	/// </summary>
	private int NextRewardIDToRotationParts() {
		if (NextWinRewardID == UndefinedID) {
			throw new Exception("RouletteManager.NextRewardIDToRotationParts(): NextWinRewardID is UndefinedID");
		}
		// RewardID & SegmentID: 1,2,3 ...
		// RotationParts       : 11,10,9...
		return 12 - NextWinRewardID;
	}
	public int NextRewardIDToSegmentIndex() {
		if (NextWinRewardID == UndefinedID) {
			throw new Exception("RouletteManager.NextRewardIDToSegmentIndex(): NextWinRewardID is UndefinedID");
		}
		// RewardID    : 1,2,3,4,5,6...
		// SegmentIndex: 0,1,2,3,4,5...
		return NextWinRewardID - 1;
	}
}
