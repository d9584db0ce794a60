/*
 * Manages a fixed range of map sets numbered 1 to MaxSetCount. It reads each set's star threshold,
 * tile experience and reward text from config, and tracks which set is active. It also persists
 * which sets were shown, which had their completed menu shown and which had their reward claimed.
 * Unlock state is never stored: it is recomputed by comparing MissionsStorage's total earned stars
 * with each threshold. Switching sets runs as a coroutine on MapController that clears the map,
 * redraws the new set in time-sliced chunks, then raises SetChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SaveGame;

public class SetManager : CommonReader, ISaveable
{
	/// <summary>
	/// Starting with an empty delegate lets CoChangeSet invoke SetChanged without a null check when
	/// nobody has subscribed.
	/// </summary>
	public event Action SetChanged = delegate { };
	static public SetManager Instance { get { return instance; } }
	
	public const int MaxSetCount = 8;
	public const int TutorialSetId = 2;
	
	public static int VisibleSetCount { get {return MaxSetCount;} }

	public bool IsViewedOnce { get { return isViewedOnce; } }
	/// <summary>
	/// Zero means OnLoad has not assigned a set yet, so reading it then throws. Values above
	/// VisibleSetCount are clamped down (10 becomes 8), but values below 1 are not clamped.
	/// </summary>
	public int ActiveSet
	{
		get
		{
			if ( activeSet == 0 )
				throw new InvalidOperationException("activeSet is 0");
			
			if ( activeSet > VisibleSetCount )
				activeSet = VisibleSetCount;
			
			return activeSet;
		}
		private set
		{
			activeSet = value <= VisibleSetCount ? value : VisibleSetCount;
		}
	}
	public IEnumerable<int> AllVisibleSetsIds
	{
		get{
			for ( int set = 1; set <= VisibleSetCount; ++set )
				yield return set;
		}
	}
	/// <summary>
	/// Total stars are read once per enumeration, and ids come out in ascending order. Because
	/// evaluation is lazy, every enumeration sees current stars, and Last() gives the highest
	/// unlocked set.
	/// </summary>
	public IEnumerable<int> AvailableSets
	{
		get
		{
			int stars = MissionsStorage.Instance.GetTotalEarnedStars();
			for ( int set = 1; set <= VisibleSetCount; ++set )
				if ( stars >= GetStarsNeeded( set ) )
					yield return set;
		}
	}

	/// <summary>
	/// Each call adds another handler, so calling it twice would prune claimed rewards twice per
	/// load.
	/// </summary>
	public void Init()
	{
		SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
	}

	void OnSaveGameLoaded()
	{
		CheckRewardClaimedState();
	}


	public override void ClearLoadedItems()
	{
		infos = new SortedList<int, SetInfo>();
	}
	
	/// <summary>
	/// infos must already exist from ClearLoadedItems, and running this twice without clearing
	/// would hit a duplicate key in SortedList.Add. If any set from 1 to MaxSetCount is missing,
	/// loading stops and returns false, leaving the earlier sets in infos.
	/// </summary>
	public override bool LoadItems( Dictionary<string, object> dict )
	{
		for ( int setId = 1; setId <= MaxSetCount; ++setId )
		{
			Dictionary<string, object> values = GetValues(dict, "set_"+setId, setId == 1 );
			if ( values == null )
			{
				Debug.LogErrorFormat("Failed to load set {0} from config", setId );
				return false;
			}
			SetInfo info = new SetInfo(setId) { 
				Stars = Convert.ToInt32( GetValue(values, "Stars", 0, true)),
				OpenedTileExp = Convert.ToInt32( GetValue(values, "OpenedTileExp", 1, true)),
				RewardStr = GetValue(values, "Reward", string.Empty, true).ToString()
			};
			infos.Add( setId, info );
		}
		return true;
	}
	
	public int GetStarsNeeded( int set )
	{
		if ( !infos.ContainsKey( set ) )
			throw new Exception( "GetStarsNeeded(). Set not found: " + set );
		
		return infos[set].Stars;
	}

	public int GetExpForOpenedTile( int set )
	{
		if (!infos.ContainsKey(set))
			throw new Exception( "GetExpForOpenedTile(). Set not found: " + set );

		return infos[set].OpenedTileExp;
	}

	public bool IsSetUnlocked( int set )
	{
		int needed = GetStarsNeeded(set);
		int total = MissionsStorage.Instance.GetTotalEarnedStars();
		return total >= needed;
	}

	public void MarkAsViewedOnce()
	{
		isViewedOnce = true;
	}
	/// <summary>
	/// With thresholds 0, 10 and 25 and 12 earned stars, sets 1 and 2 qualify and the result is 2.
	/// If no set is unlocked, Max() throws on the empty list.
	/// </summary>
	public int GetMaxUnlockedSet()
	{
		List<int> availableSets = new List<int>();
		foreach (int infoId in infos.Keys)
		{
			if (IsSetUnlocked(infoId))
				availableSets.Add(infoId);
		}
			
		return availableSets.Max();
	}

	/// <summary>
	/// Joins ids with underscores, so [1, 3, 4] becomes "1_3_4" and an empty list becomes an empty
	/// string. MakeList reverses this.
	/// </summary>
	string BuildString( List<int> list ) 
	{ 
		return string.Join("_", list.Select( i=>i.ToString() ).ToArray<string>());
	}

	/// <summary>
	/// Empty pieces are skipped, and unparseable pieces are logged and dropped, so "1__x_3" yields
	/// [1, 3].
	/// </summary>
	void MakeList( out List<int> list, string list_str )
	{
		list = new List<int>();
		if ( !string.IsNullOrEmpty(list_str) )
		{
			char[] sep = {'_'};
			string[] nums = list_str.Split(sep, StringSplitOptions.RemoveEmptyEntries);
			foreach ( string num_str in nums )
			{
				try {
					int num = Convert.ToInt32(num_str);
					list.Add( num );
				}
				catch( Exception e )
				{
					UnityEngine.Debug.LogWarning( string.Format("Failed to MakeList, cant parse id: {0}; exception: {1}", num_str, e.Message) );
				}
			}
		}
	}

	/// <summary>
	/// Reading ActiveSet here throws if it is still 0, so saving requires a prior load or set
	/// change.
	/// </summary>
	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		saverServer.SaveItem( "SetManager.ActiveSet", ActiveSet );
		saverServer.SaveItem( "SetManager.IsViewedOnce", isViewedOnce );
		saverServer.SaveItem( "SetManager.ShowedSets", BuildString(showedSets) );
		saverServer.SaveItem( "SetManager.ShowedSetCompletedMenu", BuildString(showedSetCompletedMenu) );
		saverServer.SaveItem( "SetManager.ClaimedRewardSets", BuildString(claimedRewardSets) );
	}

	void ISaveable.CleanupBeforeOnLoad()
	{}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		// An absent key yields set 1, and the setter clamps any stored value above
		// VisibleSetCount.
		ActiveSet = loaderServer.LoadItem( "SetManager.ActiveSet", 1 );
		isViewedOnce = loaderServer.LoadItem("SetManager.IsViewedOnce", false);
		string showed_sets_str = loaderServer.LoadItem( "SetManager.ShowedSets", string.Empty );
		string showed_set_completed_menu_str = loaderServer.LoadItem("SetManager.ShowedSetCompletedMenu", string.Empty);
		string claimed_reward_str = loaderServer.LoadItem( "SetManager.ClaimedRewardSets", string.Empty );
		MakeList( out this.showedSets, showed_sets_str );
		MakeList( out this.showedSetCompletedMenu, showed_set_completed_menu_str );
		MakeList( out this.claimedRewardSets, claimed_reward_str );
	}

	public void MarkSetCompletedMenuAsShowed( int set )
	{
		if ( !showedSetCompletedMenu.Contains(set) )
			showedSetCompletedMenu.Add(set);
	}

	public void MarkSetAsShowed( int setId )
	{
		if (!showedSets.Contains(setId))
			showedSets.Add(setId);
	}

	public bool WasSetCompletedMenuShowed( int set )
	{
		return showedSetCompletedMenu.Contains( set );
	}

	public void ChangeSet( int newSet, Action onComplete )
	{
		// The coroutine is hosted by MapController's StartCoroutine.
		MapController.Instance.StartCoroutine( CoChangeSet(newSet, onComplete) );
	}

	/// <summary>
	/// The set is marked as shown even when no switch happens. Passing force redraws the current
	/// set.
	/// </summary>
	public IEnumerator<MapGenerator.DrawMapProgress> CoChangeSet( int newSet, Action onComplete, bool force = false )
	{
		MarkSetAsShowed(newSet);

		if (!force && ActiveSet == newSet)
		{
			if (onComplete != null)
				onComplete();
			yield break;
		}

		CommonMenu current_menu = MenuManager.Instance == null ? null : MenuManager.Instance.CurrentMenu;
		if (current_menu != null)
			current_menu.Lock();

		ActiveSet = newSet;

		// The new set's cells are loaded and cleared once ActiveSet names them; DrawMap refills
		// that collection.
		TilesStorage.Instance.CellCollection.ClearCells();

		MapController.Instance.Map.Clear();
		
		MapController.Instance.MapGenerator.gameObject.SetActive( true );
		MapController.Instance.MapGenerator.UnloadTilesAssetBundle();
		
		// Letting a frame pass after the bundle unload gives the cleared map a frame before
		// drawing starts.
		yield return null;
		
		float timeStart = Time.realtimeSinceStartup;
		
		IEnumerator<MapGenerator.DrawMapProgress> progress = MapController.Instance.MapGenerator.DrawMap(TilesStorage.Instance.CellCollection, newSet);
		
		// MoveNext is called repeatedly within one frame until more than 0.1 s of real time has
		// passed, and only then is progress yielded. Drawing is therefore batched into roughly 100
		// ms chunks per frame rather than one step per frame.
		while ( progress.MoveNext() )
		{
			float time = Time.realtimeSinceStartup;
			
			if ( time - timeStart <= 0.1f )
				continue;
			
			timeStart = time;
			
			yield return progress.Current;
		}
		
		// The order here is draw the map, then missions and rewards, then scroller init, then
		// notify listeners, then the caller's callback.
		MapController.Instance.MapViewer.DrawMissionsAndRewards();
		MapController.Instance.MapScroller.Init();
		
		SetChanged();
		
		if (onComplete != null)
			onComplete();
	}

	public bool IsRequireNotification()
	{
		// find set with not showed notification
		return AvailableSets.Any(id => !showedSets.Contains(id));
	}

	/// <summary>
	/// True when a set has become available that the player has not been shown yet.
	/// </summary>
	public bool DidLoadNewSet()
	{
		return AvailableSets.Any(id => !showedSets.Contains(id));
	}

	/// <summary>
	/// Returns the highest available set, and Last() throws if no set is available.
	/// </summary>
	public int NewAwalibleSet()
	{
		return AvailableSets.Last();
	}

	/// <summary>
	/// Stays true once set 2 is unlocked until it is marked shown, for example by CoChangeSet
	/// switching to it.
	/// </summary>
	public bool IsTutorialActive()
	{
		return !showedSets.Contains(TutorialSetId) && AvailableSets.Contains(TutorialSetId);
	}

	/// <summary>
	/// Runs after a save load, so a set whose earned stars fell below maximum loses its claimed
	/// mark and its reward becomes claimable again.
	/// </summary>
	void CheckRewardClaimedState()
	{
		claimedRewardSets.RemoveAll(setId => !IsSetHaveMaxEarnedStars(setId));
	}
	public bool IsSetRewardClaimed(int setId)
	{
		return claimedRewardSets.Contains(setId);
	}

	/// <summary>
	/// Earned stars above the maximum is treated as corrupt state and throws rather than counting
	/// as complete.
	/// </summary>
	public bool IsSetHaveMaxEarnedStars(int setId)
	{
		int earnedStars = MissionsStorage.Instance.GetEarnedStars(setId);
		int maxStars = MissionsStorage.Instance.GetMaxStars(setId);
		if (earnedStars > maxStars)
			throw new Exception("Earned stars in set > than max stars: " + earnedStars + " > " + maxStars);
		
		return earnedStars == maxStars;
	}
	/// <summary>
	/// The range check comes first, so MissionsStorage is never queried for ids beyond the visible
	/// sets.
	/// </summary>
	public bool IsHaveRewardForClaimNow(int setId)
	{
		if (setId > VisibleSetCount)
			return false;

		if (IsSetRewardClaimed(setId))
			return false;

		if (!IsSetHaveMaxEarnedStars(setId))
			return false;

		return true;
	}
	/// <summary>
	/// Only the upper bound is checked, so an id of 0 or below reaches the infos indexer, which
	/// throws KeyNotFoundException.
	/// </summary>
	public QuestReward ExtractReward(int setId)
	{
		if (setId > MaxSetCount)
			throw new Exception("Can't get reward for set, because set not found: " + setId);

		return QuestReward.Parse(infos[setId].RewardStr, null);
	}
	/// <summary>
	/// Because claimed sets fail IsHaveRewardForClaimNow, a set id cannot be added twice.
	/// </summary>
	public void ClaimReward(int setId)
	{
		if (!IsHaveRewardForClaimNow(setId))
			throw new Exception("Haven't reward for claim from set id: " + setId);
		
		claimedRewardSets.Add(setId);
	}
	
	private class SetInfo
	{
		public int Id { get; private set; }
		public int Stars { get; set; }
		public int OpenedTileExp { get; set; }
		public string RewardStr { get; set; }
		
		public SetInfo( int id ) { this.Id = id; }
	}
	
	public class ComingSoonSets
	{
		public List<int> IDs { get; private set; }
		
		private ComingSoonSets() {}
		
		/// <summary>
		/// Parses space-separated ids, so "3 5  7" gives [3, 5, 7] and null or empty gives an empty
		/// list. Unlike MakeList, a non-numeric entry is not caught, and Convert throws
		/// FormatException.
		/// </summary>
		public static ComingSoonSets Load( object s )
		{
			ComingSoonSets result = new ComingSoonSets();
			result.IDs = new List<int>();
			
			if ( s == null )
				return result;
			
			string str = s.ToString();
			
			if ( string.IsNullOrEmpty( str ) )
				return result;
			
			string[] splitted = str.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
			
			result.IDs.AddRange( splitted.Select( x => Convert.ToInt32(x) ) );
			
			return result;
		}
	}
	
	
	/// <summary>
	/// The id keys are kept in ascending order, so GetMaxUnlockedSet visits sets in order. infos
	/// stays null until ClearLoadedItems runs.
	/// </summary>
	SortedList<int, SetInfo> infos;
	int activeSet = 0;
	bool isViewedOnce;
	/// <summary>
	/// These three lists are null until OnLoad builds them with MakeList.
	/// </summary>
	List<int> showedSets;
	List<int> showedSetCompletedMenu;
	List<int> claimedRewardSets;
	/// <summary>
	/// The single instance is created by the static initializer, so it is not a scene object.
	/// </summary>
	static SetManager instance = new SetManager();
}
