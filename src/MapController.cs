/*
 * Runs the map scene. Awake publishes the static Instance and prepares shared UI resources. Start
 * builds the load screen presenter and loads a logo from a streaming-assets bundle before loading
 * begins. When the load screen reports that it has finished and the map loader is still inactive,
 * the map is activated (menu, camera zoom, black camera, map loader); once the loader is active,
 * the event is passed on to it. Resuming the application shows the load screen again. The Load
 * methods write the battle mode and mission into GameController.Settings and then switch to the
 * Battle scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Valdavio;

public class MapController : SceneController
{
	/// <summary>
	/// It is set in Awake and cleared in OnDestroy, so it is null outside this scene's lifetime;
	/// Map.Clear and MapGenerator.DrawMap read it.
	/// </summary>
	public static MapController Instance { get; private set; }

	[SerializeField]
	private LoadScreen loadScreen;

	[SerializeField]
	private Camera blackCamera;

	[SerializeField]
	private MapLoader mapLoader;

	[SerializeField]
	private UIBlocker uiBlocker;
	
	public Camera BlackCamera
	{
		get { return blackCamera; }
	}

	public Camera GuiCamera
	{
		get { return guiCamera;}
	}
	
	public Camera BusCamera
	{
		get { return busCamera;}
	}
	
	[SerializeField]
	private Camera guiCamera;

	[SerializeField]
	private Camera busCamera;

	[SerializeField]
	private ZombiepediaCamera zombiepediaCameraPrefab;
	[SerializeField]
	private MapGenerator mapGenerator;
	[SerializeField]
	private Map map;
	[SerializeField]
	private MapViewer mapViewer;
	[SerializeField]
	private ScrollMap mapScroller;
	[SerializeField]
	private BalloonMessageManager ballonMessageManager;
	[SerializeField]
	private RectTransform canvasMapGUI;

	[SerializeField]
	private Materials materials;

	[SerializeField]
	private Shaders shaders;

	[SerializeField]
	private CommonUIPrefabs commonUIPrefabs;

	[SerializeField]
	private Canvas canvasDebug;

	[SerializeField]
	private SpriteHolder spriteHolderMissionIcons;
	
	public MapGenerator MapGenerator
	{
		get { return mapGenerator; }
	}

	/// <summary>
	/// The generator that draws the map's cells; MapLoader waits on it before showing the map.
	/// </summary>
	public MapGenerator MapContentGenerator
	{
		get { return mapGenerator; }
	}

	public Map Map
	{
		get { return map; }
	}

	public MapViewer MapViewer
	{
		get { return mapViewer; }
	}

	public ScrollMap MapScroller
	{
		get { return mapScroller; }
	}
	
	public BalloonMessageManager BalloonMsgManager
	{
		get { return ballonMessageManager; }
	}

	public RectTransform MapGUI
	{
		get { return canvasMapGUI; }
	}

	public UnitUpgradeBalloonController UnitUpgradeBalloonController { get; private set; }

	public Canvas CanvasDebug
	{
		get { return canvasDebug; }
	}

	public SpriteHolder SpriteHolderMissionIcons
	{
		get { return spriteHolderMissionIcons; }
	}

	[SerializeField]
	private FxBlackSmoke fxBlackSmokePrefab;

	/// <summary>
	/// The value -1 marks ScaleFactor as not yet computed. The first read caches the result for the
	/// life of this instance, and a screen resize is handled by reloading the scene instead.
	/// </summary>
	private float scaleFactor = -1f;

	public bool PreparingForBattleLoad { get; private set; }

	private MapUIStates MapUIState { get; set; }

	private DestroyListener HudDestroyListener { get; set; }

	private LoadScreenPresenter loadScreenPresenter;
	public LoadScreenPresenter Presenter
	{
		get { return loadScreenPresenter; }
	}

	private ZombiepediaCamera zombiepediaCameraInstance;

	/// <summary>
	/// It is static, so it outlives the scene: it stays true only until the first MapController is
	/// destroyed, and every later map load passes false to BeginLoading.
	/// </summary>
	private static bool isFirstStart = true;

	public bool IsFirstStart
	{
		get { return isFirstStart; }
	}

	public FxBlackSmoke FxBlackSmokePrefab
	{
		get { return fxBlackSmokePrefab; }
	}

	public ZombiepediaCamera ZombiepediaCamera
	{
		get
		{
			// The camera is created on first access and then kept, parented under the same
			// transform as the main camera.
			if (zombiepediaCameraInstance == null)
			{
				zombiepediaCameraInstance = Instantiate(zombiepediaCameraPrefab);
				zombiepediaCameraInstance.transform.SetParent(MainCamera.transform.parent);
			}

			return zombiepediaCameraInstance;
		}
	}

	public float ScaleFactor
	{
		get {
			// Screens up to 700 pixels wide get 0.5. Wider screens use integer division before the
			// float conversion: 1080 / 1400 = 0 gives 1, and 2800 / 1400 = 2 gives 3.
			if (scaleFactor == -1)
			{
				int allowedMaxWidth = 700;
				if (Screen.width <= allowedMaxWidth)
				{
					scaleFactor = 0.5f;
				}
				else
				{
					scaleFactor = Screen.width / (allowedMaxWidth * 2) + 1;
				}
			}
			return scaleFactor;
		}
	}

	private void ScreenResizeCompleted()
	{
		// The scene is reloaded rather than rescaled in place, so a fresh instance computes
		// ScaleFactor again from the new width.
		SceneSwitcher.Instance.ReloadScene();
	}
	
	protected override void Awake()
	{
		Debug.Log("MapController.Awake");
		base.Awake();

		// Instance is set in Awake so that other components can reach the map through it from
		// their own Start.
		Instance = this;
		commonUIPrefabs.Init();

		CanvasHUD.gameObject.SetActive(false);
		SoundManager.Instance.ResetBattleSounds();

		materials.Init();
		shaders.Init();

		HudDestroyListener = CanvasHUD.gameObject.GetComponent<DestroyListener>();

		// This is unsubscribed in OnDestroy, so the long-lived Game instance does not keep calling
		// into a destroyed controller.
		Game.Instance.ScreenResizeCompleted += ScreenResizeCompleted;
	}

	// Use this for initialization
	void Start ()
	{
		SyncManager.Instance.IsAllowedToWriteLocalOnSync = true;
		YAdsController.ShowBanner("POSITION_TOP");

		// The presenter must exist before LoadLogoImage runs, because both of its branches call
		// BeginLoading. OnLoadScreenFinished is subscribed first so the first finish is not
		// missed.
		loadScreenPresenter = new LoadScreenPresenter(loadScreen);
		loadScreen.Presenter = loadScreenPresenter;
		loadScreenPresenter.Finished += OnLoadScreenFinished;

		StartCoroutine(LoadLogoImage());
	}

	protected override void OnDestroy()
	{
		Debug.Log("MapController.OnDestroy...");
		
		Game.Instance.ScreenResizeCompleted -= ScreenResizeCompleted;
		
		isFirstStart = false;

		if (UnitUpgradeBalloonController != null)
		{
			UnitUpgradeBalloonController.Dispose();
		}

		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsMap);
		}

		// Cleared so that code reading MapController.Instance after the scene unloads gets null.
		Instance = null;

		SyncManager.Instance.IsAllowedToWriteLocalOnSync = false;
		
		Billing.StoreService.Instance.SetBlocker(null);
		
		base.OnDestroy ();
		Debug.Log("MapController.OnDestroy done");
	}

	void OnEnable()
	{
		// Each subscription is undone in OnDisable, so a disabled controller reacts to neither
		// pause, resume nor sync blocking.
		Game.Instance.ApplicationPaused += OnApplicationPaused;
		Game.Instance.ApplicationResumed += OnApplicationResumed;
		SyncManager.Instance.UIBlockRequested += OnSyncManagerUIBlockRequested;
	}

	void OnDisable()
	{
		Game.Instance.ApplicationPaused -= OnApplicationPaused;
		Game.Instance.ApplicationResumed -= OnApplicationResumed;
		SyncManager.Instance.UIBlockRequested -= OnSyncManagerUIBlockRequested;
	}

	private void OnApplicationPaused()
	{
		// The pause is passed on only while a load screen is showing.
		if (loadScreen.gameObject.activeSelf)
		{
			loadScreenPresenter.OnApplicationPaused();
		}
	}

	private void OnApplicationResumed()
	{
		ShowLoadScreen();
	}

	/// <summary>
	/// Unsubscribes itself so each loading run delivers one call; ShowLoadScreen subscribes it
	/// again before the next run. Until a finish has activated the map, the map loader is inactive
	/// and the map is activated. Once the loader is active, later finishes are handed over to it.
	/// </summary>
	private void OnLoadScreenFinished()
	{
		loadScreenPresenter.Finished -= OnLoadScreenFinished;

		if (!mapLoader.gameObject.activeSelf)
		{
			ActivateMap();
		}
		else
		{
			mapLoader.OnLoadScreenFinished();
		}
	}

	public void LoadWallMartEvent()
	{
		// The event modes set Mission to null, so a campaign mission left by an earlier LoadBattle
		// is not carried into the event battle.
		GameController.Settings.Mode = GameController.Mode.WallMart;
		GameController.Settings.Mission = null;

		SceneSwitcher.Instance.LoadScene("Battle", null, true);
	}

	public void LoadCornFarmEvent()
	{
		GameController.Settings.Mode = GameController.Mode.CornFarm;
		GameController.Settings.Mission = null;

		SceneSwitcher.Instance.LoadScene("Battle", null, true);
	}
	
	public void LoadRageEvent()
	{
		GameController.Settings.Mode = GameController.Mode.Rage;
		GameController.Settings.Mission = null;

		SceneSwitcher.Instance.LoadScene("Battle", null, true);
	}

	public void LoadXmasEvent()
	{
		GameController.Settings.Mode = GameController.Mode.Xmas;
		GameController.Settings.Mission = null;

		SceneSwitcher.Instance.LoadScene("Battle", null, true);
	}

	public void LoadBattle(MissionInfo mission)
	{
		GameController.Settings.Mode = GameController.Mode.Campaign;
		GameController.Settings.Mission = mission;

		SceneSwitcher.Instance.LoadScene("Battle", null, true);
	}

	public void LoadPvP(PVPBattleSettings pvpSettings)
	{
		// Records the PVP menu request on MapLoader before the scene switch, alongside the PVP
		// settings and a fixed mission taken from MissionsStorage.
		MapLoader.RequestMenu(MapLoader.RequestedMenu.PVPMenu);

		GameController.Settings.PVPSettings = pvpSettings;
		GameController.Settings.Mode = GameController.Mode.PvP;

		GameController.Settings.Mission = MissionsStorage.Instance.GetMission(194);

		SceneSwitcher.Instance.LoadScene("Battle", null, true);
	}

	/// <summary>
	/// Called from OnLoadScreenFinished while the map loader is still inactive. Turning the loader
	/// on last means later finishes are forwarded to it. The zoom sets the orthographic size: with
	/// a 1920-pixel-high screen and ScaleFactor 1 the size is 960, one pixel per world unit; with
	/// ScaleFactor 3 it is 320.
	/// </summary>
	private void ActivateMap()
	{
		// The bottom buttons panel reads the balloon controller when the menu enables it.
		UnitUpgradeBalloonController = new UnitUpgradeBalloonController();

		MenuManager.gameObject.SetActive(true);

		// установим зум только после запуска меню, в котором включается zoom ограничение
		MainCamera.orthographicSize = Screen.height / (2f * ScaleFactor);

		blackCamera.gameObject.SetActive(true);

		mapLoader.gameObject.SetActive(true);
	}

	private void OnSyncManagerUIBlockRequested(bool needBlock)
	{
		SetUIBlockerEnabled(needBlock, "Synchronizing...");
	}

	/// <summary>
	/// The text is written only when blocking, with null becoming an empty string; unblocking
	/// leaves the last text in place.
	/// </summary>
	public void SetUIBlockerEnabled(bool enabled, string text = null)
	{
		uiBlocker.SetBlocked(enabled);

		if (enabled)
		{
			uiBlocker.Text = text ?? string.Empty;
		}
	}

	public void ShowLoadScreen()
	{
		// Skipped while a load screen is already showing, which also keeps OnLoadScreenFinished
		// from being subscribed twice.
		if (!loadScreen.gameObject.activeSelf)
		{
			loadScreenPresenter.Finished += OnLoadScreenFinished;
			loadScreenPresenter.BeginLoading(true);
		}
	}

	/// <summary>
	/// Sorts the children by world z in ascending order and gives the lowest z the highest sibling
	/// index, so it is drawn last, on top. For z values 5, 1 and 3 the order becomes 1, 3, 5, and
	/// those children get indices 2, 1 and 0.
	/// </summary>
	public void UpdateSiblingByZ(Transform x)
	{
		List<RectTransform> children = new List<RectTransform>();
		foreach (var child in x)
		{
			var c = (RectTransform)(Transform)child;
			if (c != null)
			{
				children.Add(c);
			}
		}
		var ordered = children.OrderBy(c => c.position.z).ToList();
		for (int i = 0; i < ordered.Count; i++)
		{
			ordered[i].SetSiblingIndex(ordered.Count - 1 - i);
		}
	}

	/// <summary>
	/// Created lazily by SetInvisibleUIBlockerActive and then kept, so later calls only toggle it.
	/// </summary>
	private RectTransform invisibleUIBlocker;

	public void SetInvisibleUIBlockerActive(bool active)
	{
		if (active)
		{
			if (invisibleUIBlocker == null)
			{
				// A copy of the empty prefab under the HUD canvas, stretched with anchors 0 to 1
				// and a zero size delta so it covers the whole canvas.
				var blocker = Instantiate(CommonUIPrefabs.Instance.Empty, CanvasHUD.transform, false);
				blocker.gameObject.name = "InvisibleUIBlocker";
				blocker.anchorMin = blocker.pivot = blocker.sizeDelta = Vector2.zero;
				blocker.anchorMax = Vector2.one;
				blocker.gameObject.AddComponent<TextV2>();

				invisibleUIBlocker = blocker;
				blocker.gameObject.SetActive(true);
			}

			// Moved to the end of the sibling list each time it is turned on, so it sits above HUD
			// elements added after it was created.
			invisibleUIBlocker.SetAsLastSibling();
		}
		// Turning it off before it has ever been created does nothing.
		if (invisibleUIBlocker != null)
		{
			invisibleUIBlocker.gameObject.SetActive(active);
		}
	}

	Color guiCameraOriginalColor;
	
	public void ToggleUI(MapUIStates state)
	{
		// Repeating the current state does nothing, which also stops a second BlackCamera call
		// from saving black over the stored background colour.
		if (MapUIState == state) return;

		MapUIState = state;

		switch (state)
		{
			case MapUIStates.Default:

				MainCamera.enabled = true;
				GuiCamera.backgroundColor = guiCameraOriginalColor;
				GuiCamera.clearFlags = CameraClearFlags.Depth;
			
				// If the HUD canvas has been destroyed, only the cameras are restored and the menu
				// objects are left alone.
				if (!HudDestroyListener.Destroyed)
				{
					MenuManager.BottomButtonsPanel.gameObject.SetActive(true);
					MenuManager.SetChangeButton.gameObject.SetActive(true);
					MenuManager.BackBars.gameObject.SetActive(true);
					MenuManager.QuestsPanelsGroup.alpha = 1;
				}
				break;

			case MapUIStates.BlackCamera:
				MainCamera.enabled = false;
				// The colour saved here is what Default puts back.
				guiCameraOriginalColor = GuiCamera.backgroundColor;
				GuiCamera.backgroundColor = Color.black;
				GuiCamera.clearFlags = CameraClearFlags.SolidColor;
				break;
			// Turns the main camera off and hides the map menus, but leaves the GUI camera
			// unchanged.
			case MapUIStates.HideBgUI:
				MainCamera.enabled = false;
				MenuManager.BottomButtonsPanel.gameObject.SetActive(false);
				MenuManager.SetChangeButton.gameObject.SetActive(false);
				MenuManager.BackBars.gameObject.SetActive(false);
				MenuManager.QuestsPanelsGroup.alpha = 0;
				break;

			// Any state without a case, such as None, throws.
			default:
				throw new Exception("Unexpected Map UI state: " + state);
		}
	}

	public void PrepareForBattleLoad()
	{
		// Nothing in this class resets the flag; a new instance of the scene starts with it false.
		PreparingForBattleLoad = true;
	}

	public void ShowTraderSellMenu()
	{
		Debug.Log(":::::::::MapController.ShowTraderSellMenu::::::::::::");
	}

	public enum MapUIStates
	{
		None,
		Default,
		BlackCamera,
		HideBgUI,
		KTPLAY_CLOSED,
		KTPLAY_SHOWN
	}

	public Sprite logoSprite ;
	private IEnumerator LoadLogoImage(){	
		var path = Application.streamingAssetsPath+"/logo";
		Debug.Log("path::::::::::"+path);
		// Each branch ends with a single call to BeginLoading with isFirstStart, so loading starts
		// whether or not the logo loads.
		WWW loadab= new WWW(path);
		yield return loadab;
		if(loadab.error!=null){
			Debug.Log("loadab.error:::::::  ");
			Debug.Log(loadab.error);
			loadScreenPresenter.BeginLoading(isFirstStart);
			
		}else{
			Debug.Log("LoadAsset:::::::::::::::");
			var asstBundleManiFest = loadab.assetBundle.LoadAsset("logo_zwarfareDA");
		
			Debug.Log("asstBundleManiFest:::::::::::::::" + asstBundleManiFest);
			
			var imagee = asstBundleManiFest as Texture2D;

			Debug.Log("Image:::::::::::::::" + imagee);
			
			
			// The sprite covers the whole texture, with its pivot at the bottom-left corner.
			Sprite sp=Sprite.Create(imagee, new Rect(0f, 0f, imagee.width, imagee.height), Vector2.zero);
			// Unload(false) frees the bundle but keeps the texture already loaded from it, which
			// the sprite still uses.
			loadab.assetBundle.Unload(false);
			logoSprite=sp;
		
			loadScreen.SetLogo(sp);
			
			// When the bundle loaded, the load screen starts only after the logo is set.
			loadScreenPresenter.BeginLoading(isFirstStart);
		}
	}
}
