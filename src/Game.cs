/*
 * Bootstraps the game as a single persistent object and relays application lifecycle events to the
 * rest of the program. Awake keeps only the first instance and sets up logging, crash reporting,
 * tweening and cloud services. It then registers a fixed list of managers with the save service
 * and only afterwards calls their Init methods. Pause, focus, destroy and terminate callbacks pass
 * through Raise methods that use IsPaused and the quitting event's null state, so each transition
 * fires once. Static members build version strings from the app version and build number, and
 * cache the result of the package signature check.
 */
using Plugins;
using Plugins.Utils;
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using ICSharpCode.SharpZipLib.Zip;

public class Game : MonoBehaviour
{
	/// <summary>
	/// Highest saved launch count at which Android still prompts for Play Games sign-in on entry;
	/// with 1, only launch counts 0 and 1 prompt.
	/// </summary>
	private const int PlayGamesLoginOnEnterAttempts = 1;

    public const string BundleId = "com.torralio.DeadAheadTactics";

    /// <summary>
    /// Cache for ApplicationVersionShort; it stays null until the first successful read.
    /// </summary>
    private static string applicationVersion;
    /// <summary>
    /// Cache for IsModified; null means the signature check has not run yet.
    /// </summary>
    private static bool? isModified;

    #region UnityObjects
	
    [SerializeField]
    private SoundManager soundManagerPrefab;

    [SerializeField]
    private DoNotDestroy unityInitializer;

    [SerializeField]
    private HockeyAppIOS hockeyAppIOS;

	[SerializeField]
	private FlyingRewardAnimator flyingRewardAnimator;

	[SerializeField]
	private LightsStorage lightsStorage;

    [SerializeField]
    private RewardResources rewardResourcesScriptable;
	
	#endregion
	
    /// <summary>
    /// Pending unload coroutine, kept so that a newer request can stop it; it is cleared when the
    /// coroutine finishes.
    /// </summary>
    private Coroutine coUnloadAssets;

    private SceneController sceneController;

	#region Properties
	
    public static Game Instance { get; private set; }

	public bool IsPaused { get; private set; }
	
	/// <summary>
	/// Is this player stopped game due to vital error
	/// IOS support only at the moment
	/// </summary>
	public bool IsCrashed { get; set; }

	public static bool IsProduction
	{
		get { return true; }
	}

	public static bool IsProductionTesting
	{
		get { return false; }
	}
	
	/// <summary>
	/// Can using IAP payments
	/// </summary>
	public static bool IsAppStore 
	{
		get { return IsProduction && !IsProductionTesting; }
	}
	
    /// <summary>
    /// Can used editor features
    /// </summary>
    public static bool IsDevelopment
	{
		get { return !IsProduction; }
	}
	
	/// <summary>
	/// Count of frames since startup, incremented in Update.
	/// </summary>
	public static int Ticks { get; private set; }
	
	public static string ApplicationVersionShort
	{
		// Reads the version once and caches it; outside the editor it comes from a
		// streaming-assets text file. Three-part versions are kept as they are, and macOS players
		// drop a fourth part. Anything else throws and leaves the cache null, so the next read
		// tries again.
		get
		{
			if (applicationVersion == null) 
			{
                var appVersion = Application.isEditor ? Application.version : StreamingAssetsUtils.ReadAllText("Version/app-version.txt");
				var dotCount = appVersion.Count(c => c == '.');
                switch (dotCount)
				{
					case 2:
						applicationVersion = appVersion;
						break;
					case 3 when Application.platform == RuntimePlatform.OSXPlayer:
                        var index = 0;
					    for (var i = 0; i < 3; i++)
					        index = appVersion.IndexOf('.', index) + 1;
					    var correctIndex = index - 1;
                        applicationVersion = appVersion.Substring(0, correctIndex);
						break;
					default:
						throw new InvalidOperationException($"Expected Application.version {appVersion} to contain 2 dots");
				}
			}

			return applicationVersion;
		}
		
        private set
        {
            applicationVersion = value;
        }
	}
	
	public static string ApplicationVersionLong
	{
		get
		{
			var version = ApplicationVersionShort + '.';

			if (IsProduction)
			{
                if (IsProductionTesting)
				{
					version += BuildNumber.Number;
					if (BuildNumber.Number.All(c => !char.IsLetter(c)))
						version += 'p';
            	}
			    else
				{
				    version += BuildNumber.Number;
			    }
            }
			else
			{
				version += BuildNumber.Number;
				if (BuildNumber.Number.All(c => !char.IsLetter(c)))
					version += 'd';
			}
			return version;
		}
	}

    public static bool IsModified
    {
        // The signature check runs at most once per process; when it returns false, IsModified is
        // true and Awake skips crash reporting setup.
        get
        {
            if (!isModified.HasValue)
                isModified = !AndroidSignChecker.CheckPackageSign();

            return isModified.Value;
        }
    }
	
	public IOSMyAppController IOSMyAppController { get; private set; }

	public IOSBackgroundTasks IOSBackgroundTasks { get; private set; }

	public FlyingRewardAnimator FlyingRewardAnimator
	{
		get { return flyingRewardAnimator;}
	}
	
	public FontsController FontsController {get { return FontsController.Instance; }}
	
	public LightsStorage LightsStorage
	{
		get { return lightsStorage; }
	}

    public RewardResources RewardResources
    {
        get { return rewardResourcesScriptable; }
    }

    /// <summary>
    /// Assigning the same controller again is ignored, so SceneControllerChanged fires only on a
    /// real change.
    /// </summary>
    public SceneController SceneController 
	{
		get 
		{
			return sceneController;
		}
		set
		{
			if (sceneController == value)
				return;
			sceneController = value;
            SceneControllerChanged(value);
		}
	}
	#endregion
	
	#region Events

    /// <summary>
    /// Each event starts with an empty handler so it can be invoked without a null check;
    /// ApplicationQuitting is later set to null to mark that quitting has already been raised.
    /// </summary>
    public event Action ApplicationPaused = () => { };
    public event Action ApplicationResumed = () => { };

    public event Action ApplicationQuitting = () => { };

    public event Action ScreenResizing = () => { };
    public event Action ScreenResizeCompleted = () => { };
    public event Action Updated = () => { };
	
	public event Action<SceneController> SceneControllerChanged = a => {};
	
	#endregion
	
	/// <summary>
	/// Keeps the first instance alive across scene loads and destroys later copies before they
	/// initialize anything. MainThreadQueue is set up before IOSMyAppController, which is given its
	/// BeginInvokeOnMainThread delegate.
	/// </summary>
	private void Awake()
	{
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}

        DontDestroyOnLoad(gameObject);
        Game.Instance = this;
        MainThreadQueue.Init();
        LogCollector.Instance.Init();

        Debug.Log($"Game.Awake v.{ApplicationVersionShort}/{ApplicationVersionLong}");

        ZipStrings.CodePage = 0;

        AndroidAdvertisingId.Init();

        // Crash reporting and the HockeyApp object are set up only when the package signature
        // check passed.
        if (!IsModified)
        {
            CrashHandler.Instance.Init();

            hockeyAppIOS.gameObject.SetActive(true);
            hockeyAppIOS.Init();
        }

        Time.timeScale = 1;

        // DOTween is initialized with recycling, safe mode and verbose logging, then given
        // capacity for 200 tweeners and 125 sequences.
        DOTween.Init(true, true, LogBehaviour.Verbose);
        DOTween.SetTweensCapacity(200, 125);

        Amazon.UnityInitializer.AttachToGameObject(unityInitializer.gameObject);
        unityInitializer.gameObject.SetActive(true);

        Input.multiTouchEnabled = false;


        IOSMyAppController = new IOSMyAppController(MainThreadQueue.Instance.BeginInvokeOnMainThread);
        IOSMyAppController.ApplicationWillTerminate += OnApplicationWillTerminate;

		IOSBackgroundTasks = new IOSBackgroundTasks();
	
		AudioPlayer.Instance.Init(this);

		Amazon.AWSConfigs.HttpClient = Amazon.AWSConfigs.HttpClientOption.UnityWebRequest;

        // Every manager is registered with the save service here, before any of the Init calls
        // that follow.
        SaveGame.SaveGameService.Instance.RegisterSaveable(SyncManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(LocalizationManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(TimeManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(MoneyManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(MissionsStorage.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(Settings.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(CarPartsManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(TilesStorage.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(Analytics.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(ItemStorage.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(Shop.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(StaminaManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(RankStorage.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(UnitsManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(UnitUpgradeManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(BattleItemUpgradeManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(UnitsHeadPartsManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(TutorialStorage.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(NotificationManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(SellerManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(SpecialQuestManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(SetManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(RateGame.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(Migration.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(BusManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(PaintManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(BuffManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(ZombiepediaManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(TimeBoxes.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(DailyQuestManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(WebConfigABTest.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(Billing.StoreService.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(KTPlayManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(WeeklyEventManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(DiscountsManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(RouletteManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(DropManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(FacebookManager.FbRequests);
        SaveGame.SaveGameService.Instance.RegisterSaveable(PVPScheduler.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(PVPManager.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(PVPServerPasswordHandler.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(AchievementService.Instance);
        SaveGame.SaveGameService.Instance.RegisterSaveable(PrivacyManager.Instance);
        
        LocalizationManager.Instance.Init();

        if (!Utils.Platform.IsWSA)
	        AdManager.Instance.Init();

        Leaderboards.LeaderboardService.Instance.Init();
        SyncManager.Instance.Init();

		// call after other Managers
		ConfigAndDateLoader.Instance.Init();

        if (Utils.Platform.IsAndroid)
        {
            // The launch count is read from the local save with a default of 0, so a fresh install
            // counts as an early launch; null is passed as the authentication callback.
            int launchCount = SaveGame.SaveGameService.Instance.LocalLoader.LoadItem("Analytics.launchCount", 0);
            if (!Leaderboards.LeaderboardService.Instance.IsAuthenticated && launchCount <= PlayGamesLoginOnEnterAttempts)
                Leaderboards.LeaderboardService.Instance.AuthenticateWithUI(null);
        }

        MissionsStorage.Instance.Init();
		StaminaManager.Instance.Init();
		RankStorage.Instance.Init();
		TilesStorage.Instance.Init();
		UnitsManager.Instance.Init();
		UnitUpgradeManager.Instance.Init();
		UnitsHeadPartsManager.Instance.Init();
		Billing.StoreService.Instance.Init();
		Analytics.Instance.Init();
		NotificationManager.Instance.Init();
		SellerManager.Instance.Init();
		RateGame.Instance.Init();
		BuffManager.Instance.Init();
		ZombiepediaManager.Instance.Init();
		ItemStorage.Instance.Init();
		CarPartsManager.Instance.Init();
		TimeBoxes.Instance.Init();
		SpecialQuestManager.Instance.Init();
		FpsManager.Instance.Init(this);
		PaintManager.Instance.Init();
		Shop.Instance.Init();
		MoneyManager.Instance.Init();
		SetManager.Instance.Init();
		WeeklyEventManager.Instance.Init();
		DiscountsManager.Instance.Init();
		RouletteManager.Instance.Init();
        if (!Utils.Platform.IsWSA)
            FacebookManager.Instance.Init();
        PVPScheduler.Instance.Init();
        PVPServerPasswordHandler.Instance.Init();
        AchievementService.Instance.Init();

        // The sound manager is instantiated from its prefab last, after the manager Init calls
        // above.
        Instantiate(soundManagerPrefab).Init();        
	}
    
    #region Application events callbacks
	/// <summary>
	/// Native termination and OnDestroy both lead to RaiseApplicationQuitting, which runs its
	/// handlers only once.
	/// </summary>
	private void OnApplicationWillTerminate()
	{
		Debug.Log("Game.OnApplicationWillTerminate");
		RaiseApplicationQuitting();
	}

	private void OnDestroy()
	{
        // Only the registered instance raises quitting; copies destroyed in Awake skip it.
        if (Game.Instance == this)
        {
            Debug.Log("Game.OnDestroy");
            RaiseApplicationQuitting();
        }
	}

	/// <summary>
	/// Pause and focus changes feed the same pair of Raise methods. If the app loses focus and then
	/// pauses, ApplicationPaused is raised only once because of the IsPaused guard.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			RaiseApplicationPaused();
		}
		else
		{
			RaiseApplicationResumed();
		}
	}
	
	private void OnApplicationFocus(bool focused)
    {
        if (!focused)
        {
            RaiseApplicationPaused();
        }
        else
        {
            RaiseApplicationResumed();
        }
    }
    #endregion Application events
    
    #region Raising events
    /// <summary>
    /// PlayerPrefs are saved after the handlers run, so values they write are flushed when the app
    /// goes to the background.
    /// </summary>
    private void RaiseApplicationPaused()
    {
        if (this.IsPaused)
            return;

        this.IsPaused = true;

        this.ApplicationPaused();

        PlayerPrefs.Save();
    }

    private void RaiseApplicationResumed()
    {
        if (!this.IsPaused)
            return;
        
        this.IsPaused = false;
        
        // Once IsCrashed is set, returning to the foreground quits the player instead of raising
        // ApplicationResumed; in the editor the game keeps running.
        if(this.IsCrashed && !Application.isEditor)
        {
            Game.Quit();
            return;
        }
        this.ApplicationResumed();        
    }

    private void RaiseApplicationQuitting()
    {
        // The event stays non-null until this block sets it to null. The handlers and the disposal
        // of the iOS controller, crash handler and log collector therefore happen once, even if
        // both terminate and destroy arrive.
        if (ApplicationQuitting != null)
        {
            Debug.Log("Game.ApplicationQuitting begin");
            this.ApplicationQuitting();
            
            this.IOSMyAppController.Dispose();

            this.ApplicationQuitting = null;
            
            Debug.Log("Game.ApplicationQuitting end");

            CrashHandler.Instance.Dispose();
            LogCollector.Instance.Dispose();
        }
    }
	#endregion
	
    public static void Quit()
    {
        Debug.Log("Game.Quit");
        Application.Quit();
    }

    private void Update()
    {
        this.Updated.Invoke();
        
        Game.Ticks++;
    }

    /// <summary>
    /// Yielding null defers the unload and the garbage collection to the next frame.
    /// </summary>
    private IEnumerator CoUnloadUnusedAssetsInNextFrame()
    {
        yield return null;

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        coUnloadAssets = null;
    }

    /// <summary>
    /// Stops any pending unload before starting a new one, so several requests in one frame produce
    /// a single unload. It does nothing when no Game instance exists.
    /// </summary>
    public void UnloadUnusedAssetsInNextFrame()
    {
        if (Instance == null)
            return;

        if (this.coUnloadAssets != null)
            this.StopCoroutine(this.coUnloadAssets);

        this.coUnloadAssets = this.StartCoroutine(this.CoUnloadUnusedAssetsInNextFrame());
    }
}
