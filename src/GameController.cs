/*
 * Runs one battle scene. Awake sets timing, cameras and asset loaders, then builds teams, managers
 * and the HUD according to the static Settings.Mode (campaign, PvP or one of the event modes), and
 * Start records the start time and binds the HUD bars. During play FixedUpdate advances Tick and
 * the morale, noise and buff managers, then raises FixedUpdateEvent. The base-destroyed,
 * empty-team and final-mission unit-death handlers each set BattleState once and go through
 * RaiseBattleEnded, where OnBattleEnded stops the spawners and starts the mode's ending coroutine;
 * those coroutines wait on flags set by the explosion and loot callbacks before opening a result
 * menu. ExitFromBattle then leaves for the map, an ad break or a reload, and OnDestroy disposes
 * managers and resets global timing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using ZaltaTor.Battle;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using PRILEVIO.WeeklyEvent.Battle;
using PRILEVIO.WeeklyEvent.ConfigReaders;
using PRILEVIO.WeeklyEvent;
using Leaderboards;

public partial class GameController : SceneController {
    #region Properties

    /// <summary>
    /// Set in Awake before any team or manager is built, so objects created during setup can reach
    /// the controller; cleared in OnDestroy.
    /// </summary>
    public static GameController Instance {
        get;
        private set;
    }

    /// <summary>
    /// Backed by a static field, so its values survive scene loads and reloads; Awake, Start and
    /// OnBattleEnded read Mode, Mission and PVPSettings from it, and the PvP room flow advances it
    /// before reloading this scene.
    /// </summary>
    public static GameControllerSettings Settings {
        get {
            return settings;
        }
    }

    public Camera CameraScroller {
        get {
            return cameraScroller;
        }
    }

    public Camera CameraHUD {
        get {
            return cameraHUD;
        }
    }

    public ScrollBattle Scroller {
        get {
            return scroller;
        }
    }

    public LeafManager LeafManager {
        get {
            return leafManager;
        }
    }

    public CameraController CameraController {
        get {
            return cameraController;
        }
    }

    public BattleEffects BattleEffects {
        get {
            return battleEffects;
        }
    }

    public Bullet Bullet {
        get {
            return bulletPrefab;
        }
    }

    public Explosions Explosions {
        get {
            return explosions;
        }
    }

    public FinalStrikeUI FinalStrikeUI {
        get {
            return finalStrikeUI;
        }
    }

    public BattleStateEnum BattleState {
        get;
        private set;
    }

    public TeamContent LeftTeam {
        get;
        private set;
    }

    /// <summary>
    /// Casts the left team's base to the bus; in PvP the left team is built without a base, so this
    /// gives null there.
    /// </summary>
    public BusBehaviour HumanBase {
        get {
            return (BusBehaviour)LeftTeam.Base;
        }
    }

    public BattleBus BattleBus {
        get;
        private set;
    }

    public TeamContent RightTeam {
        get;
        private set;
    }

    /// <summary>
    /// Assumes the right team's spawner is a ZombieSpawner. In the bandit truck mission it is a
    /// BanditSpawner, which is a ZombieSpawner too.
    /// </summary>
    public ZombieSpawner ZombieSpawner {
        get {
            return (ZombieSpawner)RightTeam.Spawner;
        }
    }

    public CommonBaseBehaviour ZombieBase {
        get {
            return RightTeam.Base;
        }
    }

    public TeamContent NeutralTeam {
        get;
        private set;
    }

    public float BattleSpeed {
        get {
            return battleSpeed;
        }

        set {
            // Zero is refused because IsBattlePaused treats a timeScale of 0 as paused, so pausing
            // has its own property.
            if (value == 0) {
                throw new InvalidOperationException("Do not set BattleSpeed to 0. Use IsBattlePaused instead.");
            }

            // Values above MaxBattleSpeed are clamped, e.g. 250 becomes 100; an unchanged value
            // returns early without raising BattleSpeedChanged.
            value = Math.Min(MaxBattleSpeed, value);
            if (value == battleSpeed) {
                return;
            }

            battleSpeed = value;
            // While paused only the stored speed changes; timeScale stays 0 and the unpause branch
            // of IsBattlePaused applies the stored speed later.
            if (!IsBattlePaused) {
                Time.timeScale = value;
            }

            BattleSpeedChanged(value);
        }
    }

    public bool IsBattlePaused {

        // Paused is derived from Time.timeScale, so anything else that sets timeScale to 0 also
        // reads as paused here.
        get {
            return Time.timeScale == 0;
        }

        set {
            // The setter does not compare with the current state, so setting the same value again
            // still repeats the sound calls and raises BattlePausedChanged.
            if (value) {
                Time.timeScale = 0;
                // The screen may sleep while paused; resuming sets NeverSleep again, as Awake
                // does.
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                SoundManager.Instance.PauseBattleSounds();
            } else {
                // Resuming restores the stored battleSpeed, clamped again to MaxBattleSpeed.
                Time.timeScale = Math.Min(MaxBattleSpeed, battleSpeed);
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                SoundManager.Instance.ResumeBattleSounds();
            }

            BattlePausedChanged();
        }
    }

    /// <summary>
    /// Measured in scaled fixed time from battleStartTime, which Start records; a battle speed of 2
    /// makes it grow twice as fast per real second, and paused time does not add to it.
    /// </summary>
    public float BattleDuration {
        get {
            return Time.fixedTime - battleStartTime;
        }
    }

    /// <summary>
    /// Counts FixedUpdate calls since Awake reset it to 0; the current value is passed to
    /// MoraleV2Manager each step.
    /// </summary>
    public int Tick {
        get;
        private set;
    }

    /// <summary>
    /// Set by InitFinalWave and not cleared again within the battle.
    /// </summary>
    public bool WasFinalWave {
        get;
        private set;
    }

    public UnitRegister UnitRegister {
        get;
        private set;
    }

    public ExtraCarsManager ExtraCarsManager {
        get;
        private set;
    }

    public BattleLoot BattleLoot {
        get;
        private set;
    }

    public MoraleV2Manager MoraleV2Manager {
        get;
        private set;
    }

    public NoiseManager NoiseManager {
        get;
        private set;
    }

    public WallMartCoinsDropController WallMartCoinsDropController {
        get;
        private set;
    }

    public CornFarmBarricadeController CornFarmBarricadeController {
        get;
        private set;
    }

    public XmasBoxesDropController XmasBoxesDropController {
        get;
        private set;
    }

    public RageEventController RageEventController {
        get;
        private set;
    }

    public IEventCounter EventCounter {
        get;
        private set;
    }

    public CooldownManager CooldownManager {
        get;
        private set;
    }

    public VictoryLootPresenter VictoryLootPresenter {
        get;
        private set;
    }

    public CorpseManager CorpseManager {
        get;
        private set;
    }

    public PushManager PushManager {
        get;
        private set;
    }

    public PoisonManager PoisonManager {
        get;
        private set;
    }

    public AssetBundleLoader<CreatureTemplate.CreatureType, UnitDataScriptableObject> AssetBundleLoaderUnitData {
        get;
        private set;
    }

    public AssetBundleLoader<string, BanditTruckScriptableObject> AssetBundleLoaderBanditTruck {
        get;
        private set;
    }

    public AssetBundleLoader<string, SetBattleResourcesScriptable> AssetBundleLoaderSetBattleResources {
        get;
        set;
    }

    public AssetBundleLoader<string, BanditsBaseScriptable> AssetBundleLoaderBanditsBase {
        get;
        set;
    }

    public AssetBundleLoader<string, CornFarmResourcesScriptable> AssetBundleLoaderCornFarmBase {
        get;
        set;
    }

    public Transform DecalsRoot {
        get {
            return decalsRoot;
        }
    }

    public BattleFadeController FadeController {
        get {
            return fadeController;
        }
    }

    public DebugManager DebugManager {
        get {
            return debugManager;
        }
    }

    public BuffActionsManager BuffActionsManager {
        get;
        private set;
    }

    public Transform BloodHolder {
        get {
            return bloodHolder;
        }
    }

    public ScreenGlow ScreenGlow {
        get {
            return screenGlow;
        }
    }

    public Transform EffectsParent {
        get {
            return effectsParent;
        }
    }

    public PrefabsHolder HolderActionDrops {
        get {
            return holderActionDrops;
        }
    }

    public GeneratorBehaviour GeneratorPrefab {
        get {
            return generatorPrefab;
        }
    }

    public TurretBehaviour TurretPrefab {
        get {
            return turretPrefab;
        }
    }

    public GrenadeBehaviour GrenadePrefab {
        get {
            return grenadePrefab;
        }
    }

    public RageEventGrenadeBehaviour RageEventGrenadePrefab {
        get {
            return rageGrenadePrefab;
        }
    }

    public FireManager FireManager {
        get;
        private set;
    }

    public MissionObjectsManager MissionObjectsManager {
        get;
        private set;
    }

    public FreezeManager FreezeManager {
        get;
        private set;
    }

    public CanvasHudBattle CanvasHudBattle {
        get {
            return canvasHudBattle;
        }
    }

    public TutorialManager TutorialManager {
        get {
            return tutorialManager;
        }
    }

    public BattleUnit BattleUnitPrefab {
        get {
            return battleUnitPrefab;
        }
    }

    public BackgroundManager BackgroundManager {
        get {
            return backgroundManager;
        }
    }

    public SpriteHolder SpriteHolderUnits {
        get {
            return spriteHolderUnits;
        }
    }

    public SpriteHolder SpriteHolderBattleItems {
        get {
            return spriteHolderBattleItems;
        }
    }

    public PrefabsHolder ExtraCarsPrefab {
        get {
            return extraCarsPrefab;
        }
    }

    public PVPBattleJudge PVPJudge {
        get;
        private set;
    }

    public PVPBattleGui PVPBattleGui {
        get;
        private set;
    }

    public PVPInBattleItemsController PVPItemsController {
        get;
        private set;
    }

    public FireZonesTracker FireZonesTracker {
        get;
        set;
    }
    public ScreenColorOverlay MainCameraOverlay {
        get;
        private set;
    }

    public WeatherManager Weather {
        get;
        private set;
    }

    /// <summary>
    /// Created on first access and parented under the HUD camera's parent, keeping its world
    /// position.
    /// </summary>
    public ZombiepediaCamera ZombiepediaCamera {
        get {
            if (zombiepediaCameraInstance == null) {
                zombiepediaCameraInstance = Instantiate<ZombiepediaCamera>(zombiepediaCameraPrefab);
                zombiepediaCameraInstance.transform.SetParent(CameraHUD.transform.parent, true);
            }
            return zombiepediaCameraInstance;
        }
    }

    /// <summary>
    /// Created on first access under CanvasHUD and shifted right by the left safe-area inset, e.g.
    /// an anchored x of 20 with an inset of 44 becomes 64; later reads return the same instance.
    /// </summary>
    public NewUnitBattleButton NewUnitBattleButton {
        get {
            if (newUnitBattleButtonInstance == null) {
                newUnitBattleButtonInstance = Instantiate<NewUnitBattleButton>(newUnitBattleButtonPrefab);
                newUnitBattleButtonInstance.transform.SetParent(CanvasHUD.transform, false);
                int safeAreaInset = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Left);
                var buttonRect = (RectTransform)newUnitBattleButtonInstance.transform;
                TransformExtensions.SetAnchoredPosX(buttonRect, buttonRect.anchoredPosition.x + safeAreaInset);
                newUnitBattleButtonInstance.gameObject.SetActive(true);
            }
            return newUnitBattleButtonInstance;
        }
    }

    /// <summary>
    /// Created on first access under EffectsParent; the stack holds up to StackEffectsCapacity
    /// (1000) entries spread over z from 200 to 200 + StackEffectsZoneSize, that is 200 to 210.
    /// </summary>
    public OffsetsStack StackedEffects {
        get {
            if (timeOrderEffectsParent == null) {
                var orderEffectsGO = new GameObject("TimeOrderEffectsParent");
                orderEffectsGO.transform.SetParent(EffectsParent, false);
                timeOrderEffectsParent = orderEffectsGO.AddComponent<OffsetsStack>();
                var min = new Vector3(0, 0, 200f);
                var max = min + new Vector3(0, 0, StackEffectsZoneSize);
                timeOrderEffectsParent.Init(StackEffectsCapacity, min, max);
            }
            return timeOrderEffectsParent;
        }
    }

    /// <summary>
    /// Created on first access under the managers parent and loaded with FireZonesTracker, which
    /// Awake creates, so it is meant to be read only after Awake has run.
    /// </summary>
    public AoeStorage_Templates AoeTemplates {
        get {
            if (aoeTemplates == null) {
                aoeTemplates = Instantiate(aoeTemplatesPrefab) as AoeStorage_Templates;
                aoeTemplates.transform.SetParent(
                    GetManagersParent(),
                    false
                );
                aoeTemplates.Load(this.FireZonesTracker);
            }
            return aoeTemplates;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Shared parent for runtime manager objects such as the MissionObjectsManager instance and the
    /// AoE templates.
    /// </summary>
    Transform GetManagersParent() {
        // tutorialManager is supposed to be child of managers holder
        return tutorialManager.transform.parent;
    }

    /// <summary>
    /// Guarded by Inited, so repeated calls initialise and enable the shader only once.
    /// </summary>
    public void InitDisplacementShader()
    {
        if (!displacementShader.Inited)
        {
            displacementShader.Init();
            displacementShader.enabled = true;
        }
    }

    /// <summary>
    /// Order matters: base setup and MenuManager activation come first, then Instance and global
    /// timing, then the systems every mode uses (UnitRegister, CorpseManager, fire and freeze
    /// managers) before the mode branch builds teams and managers that reference them. It ends by
    /// setting BattleState to InProgress and Tick to 0.
    /// </summary>
    protected override void Awake()
    {
        UnityEngine.Debug.Log("GameController.Awake");


        base.Awake();

        this.MenuManager.gameObject.SetActive(true); // MenuManager's Awake should be called

        // Paired with PopFps in OnDestroy under the same type-name key.
        FpsManager.Instance.PushHighFps(GetType().Name);

        Instance = this;
        // A fixed step of 1/60 s; with maximumDeltaTime 0.05 one frame runs at most three fixed
        // steps (0.05 / 0.01667), so on slow frames game time falls behind real time instead of
        // piling up steps.
        Time.fixedDeltaTime = 0.016666668f;
        Time.maximumDeltaTime = 0.05f;
        // Resets any pause or speed-up left over from a previous scene.
        Time.timeScale = 1;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // The overlay component sits on the main camera; the Set...Overlay methods configure it
        // per mode.
        MainCameraOverlay = MainCamera.GetComponent<ScreenColorOverlay>();

        // Applied now and again on each screen resize; the handler is removed in OnDestroy.
        ApplyBattleCameraZoom();
        Game.Instance.ScreenResizing += ApplyBattleCameraZoom;

        // Unit data and bandit truck assets come from one bundle and the background resources from
        // another; all five loaders are disposed in OnDestroy.
        AssetBundleLoaderUnitData = new AssetBundleLoaderUnitsData("battleunits");
        AssetBundleLoaderBanditTruck = new AssetBundleLoader<string, BanditTruckScriptableObject>("battleunits");
        AssetBundleLoaderSetBattleResources = new AssetBundleLoader<string, SetBattleResourcesScriptable>("backgroundmanager");
        AssetBundleLoaderBanditsBase = new AssetBundleLoader<string, BanditsBaseScriptable>("backgroundmanager");
        AssetBundleLoaderCornFarmBase = new AssetBundleLoader<string, CornFarmResourcesScriptable>("backgroundmanager");

        XRayManager.Instance.InitForBattle();
        UnitsManager.Instance.ClaimAndViewUnitsSelectedForBattle();

        decalsRoot = new GameObject("Decals").transform;

        // CorpseManager takes the register, so the register must exist first.
        UnitRegister = new UnitRegister();
        CorpseManager = new CorpseManager(UnitRegister);

        fadeController.gameObject.SetActive(true);
        SoundManager.Instance.ResetBattleSounds();
        scroller.Init(false, backgroundManager, MainCamera);

        // Created for every mode; AoeTemplates later loads FireZonesTracker.
        FireManager = new FireManager();
        FireZonesTracker = new FireZonesTracker();
        FreezeManager = new FreezeManager();

        // Campaign: teams are built before the managers because the ZombieSpawner property, used
        // by NoiseManager and BeginSpawn below, reads RightTeam.
        if (Settings.Mode == Mode.Campaign)
        {
            Analytics.Instance.BeginEventLevelAchieved(Settings.Mission.Id);

            // insert mission overlay
            SetCampaingOverlay();

            // teams creation and game content initialiazation
            InitCampaignTeams();

            // init tutorial
            tutorialManager.gameObject.SetActive(true);

            // buses move from the fence
            LeftTeam.BattleBus.ShowWithBill(LeftTeam.WaterManager);

            // Only the campaign creates ExtraCarsManager and BattleLoot; OnDestroy copes with them
            // being absent in other modes.
            ExtraCarsManager = new ExtraCarsManager();

            // battle loot handling
            BattleLoot = new BattleLoot(Settings.Mission.InBattleReward);

            // sets bacground for mission
            backgroundManager.InitCampaign(Settings.Mission);

            // Weather is parented under the background's level transform and initialised from the
            // same mission.
            Weather = Instantiate(weatherManagerPrefab, backgroundManager.LevelTransform, false);
            Weather.Init(Settings.Mission);

            NoiseManager = new NoiseManager(UnitRegister, ZombieSpawner);

            // The cooldown manager gets the units selected for battle and BattleParams'
            // StartingCooldownSkipSeconds as its starting time spent.
            float startingTimeSpentSeconds = BattleParams.Instance.StartingCooldownSkipSeconds;
            CooldownManager = new CooldownManager(UnitsManager.Instance.UnitsSelectedForBattle, startingTimeSpentSeconds);
            PushManager = new PushManager();
            PoisonManager = new PoisonManager(UnitRegister);
            MoraleV2Manager = new MoraleV2Manager(UnitRegister);
            VictoryLootPresenter = new VictoryLootPresenter();
            BuffActionsManager = new BuffActionsManager(buffPanel);
            // The manager sits under the managers parent, while the objects it spawns go under a
            // new root holder.
            MissionObjectsManager = Instantiate(missionObjectsManagerPrefab, GetManagersParent(), false);
            var missionObjectsHolder = new GameObject("MissionObjectsHolder");
            MissionObjectsManager.SpawnObjects(Settings.Mission, missionObjectsHolder.transform);

            // starts to create waves from config
            if (!global::TutorialManager.IsTutorialMission) {
                // Tutorial missions skip this call, so no waves start here for them.
                ZombieSpawner.BeginSpawn(Settings.Mission.ZombieStartWave, Settings.Mission.SpawnUnderTheRoad, Settings.Mission.ZombieMainWave, Settings.Mission.ZombieFinalWave, Settings.Mission.MissionTimeSeconds);
            }

            // Only the final mission listens for unit deaths, which lets OnUnitDied end the battle
            // when a CephalopodaBehaviour unit dies.
            if (MissionsStorage.Instance.IsFinalMission(Settings.Mission)) {
                UnitRegister.UnitDied += OnUnitDied;
            }
            MissionsStorage.Instance.LastPlayedMissionId = Settings.Mission.Id;

            // The units panel shares the left team's water manager and the cooldown manager with
            // the units selected for battle.
            CanvasHudBattle.UnitsPanel.gameObject.SetActive(true);
            CanvasHudBattle.UnitsPanel.Init(
                UnitsManager.Instance.UnitsSelectedForBattle,
                LeftTeam.WaterManager,
                dropAreaViewer,
                CooldownManager
            );

        }
        else if (Settings.Mode == Mode.PvP)
        {
            // PvP: the mission background is used, but no noise, cooldown, morale or buff managers
            // are created, so FixedUpdate and OnDestroy null-check them.
            backgroundManager.InitCampaign(Settings.Mission);
            // The second argument is true only when the current enemy's user id is not in
            // UsersWithDroppedItems.
            PVPItemsController = new PVPInBattleItemsController(
                Settings.PVPSettings.CurrentLeague,
                !PVPManager.Instance.UsersWithDroppedItems.Contains(Settings.PVPSettings.CurrentEnemy.UserId));
            PVPBattleGui = Instantiate<PVPBattleGui>(pvpBattleGuiProt, canvasHudBattle.transform);
            PVPBattleGui.ShowBattleStart(
                LeaderboardService.Instance.PlayerAlias,
                Settings.PVPSettings.CurrentEnemy.Nick,
                Settings.PVPSettings.CurrentBattleNumber,
                Settings.PVPSettings.WonBattles.Count,
                Settings.PVPSettings.InstaPromoteWins,
                Settings.PVPSettings.CurrentEnemy.AlreadyDefeated
            );

            InitPVPTeams();

            FadeController.SetFadeDuration(duration: 0.4f);

            // The enemy's user id seeds the bus look; see InitPVPBuses.
            InitPVPBuses(Settings.PVPSettings.CurrentEnemy.BusPaint, Settings.PVPSettings.CurrentEnemy.EquippedParts, Settings.PVPSettings.CurrentEnemy.UserId);
            SoundManager.Instance.TryGetSoundManager<SoundsBattle>();

            // No BuffActionsManager is created in PvP, and the buff panel is hidden to match.
            buffPanel.gameObject.SetActive(false);

            // Moved last among its siblings, which in Unity UI draws it above them.
            CanvasHudBattle.TopLeftPanels.transform.SetAsLastSibling();
        }
        else if (Settings.Mode == Mode.CornFarm)
        {
            // Corn farm: the controller receives CreateEventBanditBill and CreateBarricade so it
            // can create bills and barricades itself, along with the number of barricade levels
            // already passed.
            SetCornFarmOverlay();

            InitHumanBus();
            CreateEventBanditBill();
            InitNeutralSpawner();

            LeftTeam.BattleBus.ShowWithBill(LeftTeam.WaterManager);

            // A missing player entry or a null Total both count as a starting score of 0.
            var startingEventScore = 0;
            if (WeeklyEventManager.Instance.Me != null)
            {
                startingEventScore = WeeklyEventManager.Instance.Me.Total ?? 0;
            }


            CornFarmBarricadeController = new CornFarmBarricadeController(
                WeeklyEventManager.Instance.BarricadeLevelsPassed,
                CreateEventBanditBill,
                CreateBarricade,
                WeeklyEventManager.Config.CornFarm,
                this,
                WeeklyEventManager.Instance
            );

            EventCounter = new CornFarmScoreController(
                this,
                Events.Instance,
                startingEventScore,
                WeeklyEventManager.Config.CornFarm.PersonalScoreForLootBox
                );


            // Event modes replace the stamina bar with the event counter bar.
            this.MenuManager.StaminaBar.gameObject.SetActive(false);

            this.MenuManager.EventCounterBar.gameObject.SetActive(true);
            this.MenuManager.EventCounterBar.Init(EventCounter, "common");

            backgroundManager.InitCornFarm();

            // RightTeam is assigned in this branch only by the CreateBarricade callback handed to
            // the controller above; ZombieSpawner here and CancelStartWave below need it.
            NoiseManager = new NoiseManager(UnitRegister, ZombieSpawner);

            float startingTimeSpentSeconds = BattleParams.Instance.StartingCooldownSkipSeconds;
            CooldownManager = new CooldownManager(UnitsManager.Instance.UnitsSelectedForBattle, startingTimeSpentSeconds);
            PushManager = new PushManager();
            PoisonManager = new PoisonManager(UnitRegister);
            MoraleV2Manager = new MoraleV2Manager(UnitRegister);
            VictoryLootPresenter = new VictoryLootPresenter();
            BuffActionsManager = new BuffActionsManager(buffPanel);

            // No start wave runs in this mode.
            ZombieSpawner.CancelStartWave();

            CanvasHudBattle.UnitsPanel.gameObject.SetActive(true);
            CanvasHudBattle.UnitsPanel.Init(
                UnitsManager.Instance.UnitsSelectedForBattle,
                LeftTeam.WaterManager,
                dropAreaViewer,
                CooldownManager
            );
        }
        else if (Settings.Mode == Mode.WallMart)
        {
            // Wall Mart: a spawner without a barricade forms the right team, and the coin drop
            // controller gets the configured run-away drop chance and coin count.
            SetWallMartOverlay();

            InitHumanBus();
            InitNoBarricadeEventZombieSpawner();

            LeftTeam.BattleBus.ShowWithBill(LeftTeam.WaterManager);

            var startingEventScore = 0;
            if (WeeklyEventManager.Instance.Me != null)
            {
                startingEventScore = WeeklyEventManager.Instance.Me.Total ?? 0;
            }

            WallMartCoinsDropController = new WallMartCoinsDropController(
                this,
                WeeklyEventManager.Config.WallMart.OnHumanRunAwayCoinsDropChance,
                WeeklyEventManager.Config.WallMart.OnHumanRunAwayCoinsCount
                );

            EventCounter = new WallMartScoreController(
                this,
                Events.Instance,
                startingEventScore,
                WeeklyEventManager.Config.WallMart.PersonalScoreForLootBox
                );

            this.MenuManager.StaminaBar.gameObject.SetActive(false);

            this.MenuManager.EventCounterBar.gameObject.SetActive(true);
            this.MenuManager.EventCounterBar.Init(EventCounter, "common");
            backgroundManager.InitWallMart();

            NoiseManager = new NoiseManager(UnitRegister, ZombieSpawner);

            float startingTimeSpentSeconds = BattleParams.Instance.StartingCooldownSkipSeconds;
            CooldownManager = new CooldownManager(UnitsManager.Instance.UnitsSelectedForBattle, startingTimeSpentSeconds);
            PushManager = new PushManager();
            PoisonManager = new PoisonManager(UnitRegister);
            MoraleV2Manager = new MoraleV2Manager(UnitRegister);
            VictoryLootPresenter = new VictoryLootPresenter();
            BuffActionsManager = new BuffActionsManager(buffPanel);

            // Each configured wave is repeated IterationsCount times into one space-separated
            // string, e.g. waves A twice and B once give "A A B " with a trailing space.
            var waveString = string.Empty;
            foreach (var waveData in WeeklyEventManager.Config.WallMart.Waves)
            {
                for(var i = 0; i < waveData.IterationsCount; i++)
                {
                    waveString += waveData.Wave + " ";
                }
            }

            // Passed as the main wave list, with null in place of SpawnUnderTheRoad and 0 in place
            // of the mission time.
            ZombieSpawner.BeginSpawn(WeeklyEventManager.Config.WallMart.StartWave, null, waveString
                                     , WeeklyEventManager.Config.WallMart.FinalWave, 0);

           
            CanvasHudBattle.UnitsPanel.gameObject.SetActive(true);
            CanvasHudBattle.UnitsPanel.Init(
                UnitsManager.Instance.UnitsSelectedForBattle,
                LeftTeam.WaterManager,
                dropAreaViewer,
                CooldownManager
            );
        }
        else if (Settings.Mode == Mode.Rage)
        {
            // Rage: the player can place only the five items listed below; that list replaces the
            // units selected for battle in both the cooldown manager and the units panel.
            InitHumanBus();
            InitNoBarricadeEventZombieSpawner();

            LeftTeam.BattleBus.ShowWithBill(LeftTeam.WaterManager);

            var startingEventScore = 0;
            if (WeeklyEventManager.Instance.Me != null)
            {
                startingEventScore = WeeklyEventManager.Instance.Me.Total ?? 0;
            }

            IEnumerable<CreatureTemplate.CreatureType> availibleUnits = new List<CreatureTemplate.CreatureType>()
            {
                CreatureTemplate.CreatureType.item_barrel,
                CreatureTemplate.CreatureType.item_red_barrel,
                CreatureTemplate.CreatureType.item_molotov,
                CreatureTemplate.CreatureType.item_nitrogen,
                CreatureTemplate.CreatureType.item_turret
            };

            // The rage controller gets a second zombie spawner placed 50 units beyond
            // BarricadePosition, at (291, 0, 0).
            RageEventController = new RageEventController(
                (ZombieSpawner)Instantiate(
                    zombieSpawnerPrefab,
                    BarricadePosition + new Vector3(50,0,0),
                    Quaternion.identity
                ));

            EventCounter = new RageScoreController(
                this,
                RageEventController,
                startingEventScore,
                WeeklyEventManager.Config.Rage.PersonalScoreForLootBox
                );

            this.MenuManager.StaminaBar.gameObject.SetActive(false);

            this.MenuManager.EventCounterBar.gameObject.SetActive(true);
            this.MenuManager.EventCounterBar.Init(EventCounter, "rage");
            backgroundManager.InitRage();

            NoiseManager = new NoiseManager(UnitRegister, ZombieSpawner);

            float startingTimeSpentSeconds = BattleParams.Instance.StartingCooldownSkipSeconds;
            CooldownManager = new CooldownManager(availibleUnits, startingTimeSpentSeconds);
            PushManager = new PushManager();
            PoisonManager = new PoisonManager(UnitRegister);
            MoraleV2Manager = new MoraleV2Manager(UnitRegister);
            VictoryLootPresenter = new VictoryLootPresenter();
            BuffActionsManager = new BuffActionsManager(buffPanel);

            var waveString = string.Empty;
            foreach (var waveData in WeeklyEventManager.Config.Rage.Waves)
            {
                for(var i = 0; i < waveData.IterationsCount; i++)
                {
                    waveString += waveData.Wave + " ";
                }
            }

            // Unlike the other event modes, no final wave or time is passed here.
            this.ZombieSpawner.BeginSpawn(WeeklyEventManager.Config.Rage.StartWave, null, waveString);


            CanvasHudBattle.UnitsPanel.gameObject.SetActive(true);
            CanvasHudBattle.UnitsPanel.Init(
                availibleUnits,
                LeftTeam.WaterManager,
                dropAreaViewer,
                CooldownManager
            );
        }
        else if (Settings.Mode == Mode.Halloween)
        {
            // It wasn't realized in this game version 
        }
        else if (Settings.Mode == Mode.Xmas)
        {
            // Xmas: boxes drop with the configured chance up to a per-battle maximum, and the
            // score counter reads from that drop controller.
            SetXmasOverlay();

            InitHumanBus();
            InitNoBarricadeEventZombieSpawner();

            LeftTeam.BattleBus.ShowWithBill(LeftTeam.WaterManager);

            XmasBoxesDropController = new XmasBoxesDropController(
                this,
                WeeklyEventManager.Config.Xmas.BoxDropChance,
                WeeklyEventManager.Config.Xmas.MaxBoxesPerBattle
                );

            EventCounter = new XmasScoreController(XmasBoxesDropController);

            this.MenuManager.StaminaBar.gameObject.SetActive(false);

            this.MenuManager.EventCounterBar.gameObject.SetActive(true);
            this.MenuManager.EventCounterBar.Init(EventCounter, "xmas");

            backgroundManager.InitXmas();

            NoiseManager = new NoiseManager(UnitRegister, ZombieSpawner);

            float startingTimeSpentSeconds = BattleParams.Instance.StartingCooldownSkipSeconds;
            CooldownManager = new CooldownManager(UnitsManager.Instance.UnitsSelectedForBattle, startingTimeSpentSeconds);
            PushManager = new PushManager();
            PoisonManager = new PoisonManager(UnitRegister);
            MoraleV2Manager = new MoraleV2Manager(UnitRegister);
            VictoryLootPresenter = new VictoryLootPresenter();
            BuffActionsManager = new BuffActionsManager(buffPanel);

            var waveString = string.Empty;
            foreach (var waveData in WeeklyEventManager.Config.Xmas.Waves)
            {
                for(var i = 0; i < waveData.IterationsCount; i++)
                {
                    waveString += waveData.Wave + " ";
                }
            }

            ZombieSpawner.BeginSpawn(WeeklyEventManager.Config.Xmas.StartWave, null, waveString
                                    , WeeklyEventManager.Config.Xmas.FinalWave, 0);
            
            CanvasHudBattle.UnitsPanel.gameObject.SetActive(true);
            CanvasHudBattle.UnitsPanel.Init(
                UnitsManager.Instance.UnitsSelectedForBattle,
                LeftTeam.WaterManager,
                dropAreaViewer,
                CooldownManager
            );
        }
        else
        {
            // Any mode not handled above aborts setup before BattleState is set.
            throw new Exception(string.Format("Unexpected game mode. {0}", Settings.Mode));
        }

        // Shared tail for all modes: BattleState starts as InProgress here, which every end
        // handler checks.
        UnitReplics.Instance.Init();

        BattleState = BattleStateEnum.InProgress;
        Tick = 0;
    }

    /// <summary>
    /// Uses the mission's own overlay colour when set, otherwise the colour named "Set" plus the
    /// set id, e.g. set 3 looks up "Set3"; intensity is always 1.
    /// </summary>
    void SetCampaingOverlay()
    {
        MainCameraOverlay.enabled = true;
        if (Settings.Mission.CameraOverlayColor != null)
        {
            MainCameraOverlay.overlayColor = Settings.Mission.CameraOverlayColor.Value;
        }
        else
        {
            MainCameraOverlay.overlayColor = setsColors.GetColor("Set" + Settings.Mission.SetId);
        }
        MainCameraOverlay.intensity = 1.0f;
    }

    /// <summary>
    /// Fixed tint for the corn farm at full intensity; the Wall Mart and Xmas versions below differ
    /// only in colour.
    /// </summary>
    void SetCornFarmOverlay()
    {
        MainCameraOverlay.enabled = true;
        MainCameraOverlay.overlayColor =  new Color32(0xA2, 0x69, 0x37, 0xFF);
        MainCameraOverlay.intensity = 1.0f;
    }

    void SetWallMartOverlay()
    {
        MainCameraOverlay.enabled = true;
        MainCameraOverlay.overlayColor = new Color32(0x4E, 0x94, 0x96, 0xFF);
        MainCameraOverlay.intensity = 1.0f;
    }

    void SetXmasOverlay()
    {
        MainCameraOverlay.enabled = true;
        MainCameraOverlay.overlayColor = new Color32(0x80, 0x80, 0x80, 0xff);
        MainCameraOverlay.intensity = 1.0f;
    }

    /// <summary>
    /// orthographicSize is half the view height in world units, so height / (2 * zoom) makes one
    /// world unit span zoom pixels, e.g. 1080 px at zoom 2 gives 270 and a view 540 units tall.
    /// </summary>
    void ApplyBattleCameraZoom()
    {
        float zoom = ScreenUtils.GetZoomForBattleCamera();
        MainCamera.orthographicSize = (Screen.height / (2.0f * zoom));
    }

    /// <summary>
    /// Builds a b_bill unit on the right team at (234, 0, 250) with an EventBillBehaviour;
    /// CornFarmBarricadeController also receives this method as a factory.
    /// </summary>
    EventBillBehaviour CreateEventBanditBill()
    {
        var battleUnit = Instantiate<BattleUnit>(battleUnitPrefab);
        battleUnit.Init(CreatureTemplate.CreatureType.b_bill, Colors.DefaultUnitColor);

        var behaviour = battleUnit.gameObject.AddComponent<EventBillBehaviour>();
        behaviour.InitHuman(UnitTeam.Right, CreatureTemplate.CreatureType.b_bill, battleUnit);
        battleUnit.transform.position = new Vector3(234f, 0.0f, 250f);

        battleUnit.SpriteScale =  new Vector3(1.0f, 1.0f, 1.0f);
        return behaviour;
    }

    /// <summary>
    /// PvP has three spawner-only teams, none with a base, water or bus; the judge, not a base,
    /// ends the battle through TeamBecomeEmpty.
    /// </summary>
    void InitPVPTeams() {

        PVPJudge = new PVPBattleJudge();
        PVPJudge.TeamBecomeEmpty += PVPOnTeamBecomeEmpty;

        ZombieSpawner leftTeamSpawner = Instantiate<ZombieSpawner>(zombieSpawnerPrefab);
        leftTeamSpawner.gameObject.name = "leftTeamSpawner";
        LeftTeam = new TeamContent(UnitTeam.Left, leftTeamSpawner, null, null, null);
        leftTeamSpawner.InitZombieSpawner(UnitTeam.Left);

        ZombieSpawner rightTeamSpawner = Instantiate<ZombieSpawner>(zombieSpawnerPrefab);
        rightTeamSpawner.gameObject.name = "rightTeamSpawner";
        RightTeam = new TeamContent(UnitTeam.Right, rightTeamSpawner, null, null, null);
        rightTeamSpawner.InitZombieSpawner(UnitTeam.Right);

        ZombieSpawner neutralSpawner = Instantiate<ZombieSpawner>(zombieSpawnerPrefab);
        neutralSpawner.gameObject.name = "neutralTeamSpawner";
        NeutralTeam = new TeamContent(UnitTeam.Neutral, neutralSpawner, null, null, null);
        neutralSpawner.InitZombieSpawner(UnitTeam.Neutral);


        // Each deck entry's slot is mapped by PVPManager to a position on that team's side and
        // spawned there with the default colour.
        List<PVPUnit> playerDeck = Settings.PVPSettings.CurrentPlayerDeck;
        for(int i = 0; i < playerDeck.Count; i++)
        {
            Vector3 unitPosition = PVPManager.Instance.GetUnitPosition(playerDeck[i].Position, UnitTeam.Left);
            leftTeamSpawner.SpawnUnit(playerDeck[i].CreatureType, unitPosition.x, unitPosition.z, 1, Colors.DefaultUnitColor);
        }

        int currentBattleNumber = Settings.PVPSettings.CurrentBattleNumber;
        List<PVPUnit> enemyDeck = Settings.PVPSettings.CurrentEnemy.Deck;
        for(int i = 0; i < enemyDeck.Count; i++)
        {
            Vector3 unitPosition = PVPManager.Instance.GetUnitPosition(enemyDeck[i].Position, UnitTeam.Right);
            rightTeamSpawner.SpawnUnit(enemyDeck[i].CreatureType, unitPosition.x, unitPosition.z, 1, Colors.DefaultUnitColor);
        }
    }

    /// <summary>
    /// Throws if the battle already ended, so the judge must report at most one empty team per
    /// battle; an empty right team means the left won and vice versa.
    /// </summary>
    void PVPOnTeamBecomeEmpty(UnitTeam emptyTeam) {
        if (BattleState != BattleStateEnum.InProgress) {
            throw new InvalidOperationException("Battle is already finished");
        }

        if (emptyTeam == UnitTeam.Right) {
            BattleState = BattleStateEnum.LeftTeamWon;
        }
        if (emptyTeam == UnitTeam.Left) {
            BattleState = BattleStateEnum.RightTeamWon;
        }
        RaiseBattleEnded();
    }

    /// <summary>
    /// Two presenters are placed: a default one at x = -300 and one built from the opponent's paint
    /// and parts at x = 300. The RNG seeded from enemyName's hash (the caller passes the enemy's
    /// user id) gives the skin seed (0 to 2499), plate count seed (0 to 19) and plate colour seed
    /// (2 to 54), so the same id gets the same look within a run.
    /// </summary>
    void InitPVPBuses(PaintManager.Paint opponentPaint, List<OwnedPart> enemyParts, string enemyName) {
        BusPresenter enemyBus = BusPresenter.Create(busPresenterPrefab);
        enemyBus.transform.position = new Vector3(-300f, 141f, 145f);
        System.Random rndEnemyInit = new System.Random(enemyName.GetHashCode());
        enemyBus = BusPresenter.Create(busPresenterPrefab,
            paint: opponentPaint, partsDescriptions: enemyParts,
            skinSeed: rndEnemyInit.Next( 2500),
            numPlatesSeed: rndEnemyInit.Next(20),
            plateColorSeed: rndEnemyInit.Next(2,55)
            );
        enemyBus.transform.position = new Vector3(300f, 141f, 145f);
    }

    /// <summary>
    /// Builds the left team from a BattleBus instance: its spawner, its bus as the base and a new
    /// water manager. The water gain speed is BattleParams' per-10-seconds value divided by
    /// StackEffectsZoneSize (10), e.g. 30 gives 3. The bus's destroyed and explosions-finished
    /// events drive the defeat path.
    /// </summary>
    void InitHumanBus() {
        var team = UnitTeam.Left;
        var battleBus = Instantiate<BattleBus>(busPrefab);
        BattleBus = battleBus;
        battleBus.Init(busPresenterPrefab);
        // CarSlowsFinished starts the barrel drop below when its conditions hold.
        battleBus.CarSlowsFinished += BusCarSlowsFinished;
        var spawner = battleBus.Spawner;
        var bus = battleBus.BusBehaviour;
        var water = new WaterManager(BattleParams.Instance.WaterGainSpeedPer10Seconds / StackEffectsZoneSize);
        water.SetActive(true);
        LeftTeam = new TeamContent(team, spawner, bus, water, battleBus);
        spawner.InitHumanSpawner(team, battleBus, water);
        bus.Init(team);
        bus.BaseDestroyed += OnLeftBaseDestroyed;
        bus.ExplosionsFinished += OnLeftBaseExplosionsFinished;
    }

    /// <summary>
    /// Right team for modes without a barricade: a bare zombie spawner with no base, water manager
    /// or bus, and no base events subscribed.
    /// </summary>
    void InitNoBarricadeEventZombieSpawner() {
        var zombieSpawner = Instantiate<ZombieSpawner>(zombieSpawnerPrefab);
        zombieSpawner.InitZombieSpawner(UnitTeam.Right);
        zombieSpawner.gameObject.name = "ZombieSpawner";
        RightTeam = new TeamContent(UnitTeam.Right, zombieSpawner, null, null, null);
    }

    /// <summary>
    /// Neutral team spawner, created in the campaign and corn farm modes.
    /// </summary>
    void InitNeutralSpawner() {
        UnitTeam team = UnitTeam.Neutral;

        var zombieSpawner = Instantiate<ZombieSpawner>(zombieSpawnerPrefab);
        zombieSpawner.gameObject.name = "NeutralSpawner";
        NeutralTeam = new TeamContent(team, zombieSpawner, null, null, null);
        zombieSpawner.InitZombieSpawner(team);
    }

    /// <summary>
    /// Mission 808 uses a spawner without a barricade, the configured bandit-truck mission uses the
    /// truck, and all others use a barricade without random zombies; the neutral team is added in
    /// every case.
    /// </summary>
    void InitCampaignTeams() {
        InitHumanBus();

        var uniteTeam = UnitTeam.Right;
        if (Settings.Mission.Id == 808) {
            InitNoBarricadeEventZombieSpawner();
        } else if (IsBanditsTruckMission()) {
            InitBanditsTruck(uniteTeam);
        } else {
            CreateBarricade(uniteTeam, false).InitCampaignBarricade(uniteTeam);
        }

        InitNeutralSpawner();
    }

    /// <summary>
    /// Runs only outside production builds and when the local save enables the red barrel.
    /// </summary>
    void BusCarSlowsFinished() {
        if (!Game.IsProduction && global::Settings.Instance.LocalSave.EnableRedBarrel)
        {
            StartCoroutine(StartSpawnBarrel());
        }
    }

    IEnumerator StartSpawnBarrel() {
        // Idea is to avoid spawn barrel in the middle of newly spawned units
        // also it makes more interesting appearance
        yield return new WaitForSeconds(0.5f);
        var p = dropAreaViewer;
        var landmarks = new List<Vector3>();
        // Landmarks form a jittered grid over the right half of the drop area, with columns every
        // 26 plus or minus 1 units from the centre and rows every 16 plus or minus 1 from MinZ.
        // E.g. X 0 to 200 and Z 0 to 92 give horCount 100 / 27 = 3 and verCount 92 / 17 = 5, so 1
        // + 15 = 16 entries.
        var xCenter = (p.MinX + p.MaxX) / 2;
        var xMax = p.MaxX;
        var zMin = p.MinZ;
        var zMax = p.MaxZ;
        var horCount = (int)(Mathf.Abs(xMax - xCenter) / 27);
        var verCount = (int)(Mathf.Abs(zMax - zMin) / 17);

        float x = xCenter;
        float z = zMin;
        landmarks.Add(new Vector3(x, 0.0f, z));
        for (int i = 0; i < verCount; i++)
        {
            for (int j = 0; j < horCount; j++)
            {
                landmarks.Add(new Vector3(x, 0.0f, z));
                x += 26 + Random.Range(-1f, 1f);
            }
            x = xCenter;
            z += 16 + Random.Range(-1f, 1f);
        }

        // Six barrels fall at random intervals of 0 to 0.3 s; each chosen landmark entry is
        // removed so it is not picked again.
        for (int i = 0; i < 6; i++)
        {
            yield return new WaitForSeconds(Random.Range(0.0f, 0.3f));
            var landmarkIndex = Random.Range(0, landmarks.Count);
            var barrelObject = HumanSpawner.Instance.SpawnAction(CreatureTemplate.CreatureType.item_red_barrel, landmarks[landmarkIndex], true);
            var barrel = barrelObject.GetComponent<BarrelBehaviour>();
            if (barrel != null)
            {
                barrel.IsBuffObject = true;
            }
            landmarks.RemoveAt(landmarkIndex);
        }
    }

    bool IsBanditsTruckMission() {
        return Settings.Mission.Id == BattleParams.Instance.BanditTruckMissionId;
    }

    /// <summary>
    /// Creates a barricade at BarricadePosition and makes it the right team, replacing any earlier
    /// RightTeam. When no callbacks are given, the default handlers declare a left win and set the
    /// explosions flag.
    /// </summary>
    BarricadeBehaviour CreateBarricade(
        UnitTeam team,
        bool allowSpawnRandomZombies = false,
        Action onBaseDestroyed = null,
        Action<BarricadeBehaviour> onExplosionsFinished = null
    ) {
        BarricadeBehaviour barricade = Instantiate<BarricadeBehaviour>(barricadeBehaviourPrefab, BarricadePosition, Quaternion.identity);
        ZombieSpawner zombiesSpawner = barricade.ZombieSpawner;
        RightTeam = new TeamContent(team, zombiesSpawner, barricade, null, null);
        zombiesSpawner.InitZombieSpawner(team, barricade.transform, allowSpawnRandomZombies);
        barricade.BaseDestroyed += onBaseDestroyed ?? OnRightBaseDestroyed;
        barricade.ExplosionsFinished += onExplosionsFinished ?? OnRightBaseExplosionsFinished;

        return barricade;
    }

    /// <summary>
    /// Subscribed only in the final mission. When a CephalopodaBehaviour unit dies while the battle
    /// is in progress, the left team wins, the right explosions flag is set directly, and the end
    /// is raised once.
    /// </summary>
    void OnUnitDied(ICommonBehaviour beh) {
        if (BattleState != BattleStateEnum.InProgress) {
            return;
        }
        var cephalopoda = beh as CephalopodaBehaviour;
        if (cephalopoda != null) {
            BattleState = BattleStateEnum.LeftTeamWon;
            OnRightBaseExplosionsFinished(null);
            RaiseBattleEnded();
        }
    }

    /// <summary>
    /// Loads the bandit truck controller from the "bandittruck" bundle entry; its bandit spawner
    /// and truck behaviour form the right team, with the truck's hit points taken from the mission.
    /// </summary>
    void InitBanditsTruck(UnitTeam team) {
        BanditTruckScriptableObject assets = AssetBundleLoaderBanditTruck.LoadBundle("bandittruck");
        BanditTruckController banditTruckController = Instantiate(assets.Controller);
        BanditSpawner banditSpawner = banditTruckController.Spawner;
        this.RightTeam = new TeamContent(team, banditSpawner, banditTruckController.Behaviour, null, null);
        banditSpawner.InitBanditSpawner(team, banditTruckController);

        banditTruckController.Behaviour.InitTruck(team, (int)Settings.Mission.HP);
        banditTruckController.Behaviour.BaseDestroyed += OnRightBaseDestroyed;
        // The truck's event carries no sender, so a wrapper forwards it to
        // OnRightBaseExplosionsFinished.
        banditTruckController.Behaviour.ExplosionsFinished += OnBanditTruckExplosionsFinished;
    }

    /// <summary>
    /// Runs after every Awake, so teams and managers exist; the battle clock starts here, and HUD
    /// bars are bound to the left team's water manager where one exists.
    /// </summary>
    void Start() {
        if (Settings.Mode == Mode.Campaign)
        {
            InitLeafManager();
            Events.Instance.RaiseBattleStart(Settings.Mission.Id);
        }

        battleStartTime = Time.fixedTime;

        if (Settings.Mode == Mode.Campaign || Settings.Mode == Mode.CornFarm || Settings.Mode == Mode.WallMart || Settings.Mode == Mode.Xmas)
        {
            this.MenuManager.WaterBar.Init(LeftTeam.WaterManager.Water);
            this.MenuManager.RageBar.Init(LeftTeam.WaterManager.Rage);
        }
        else if (Settings.Mode == Mode.PvP)
        {
            // PvP has no water manager, so the resource bars are hidden.
            this.MenuManager.WaterBar.gameObject.SetActive(false);
            this.MenuManager.RageBar.gameObject.SetActive(false);
            this.MenuManager.CoinsBar.gameObject.SetActive(false);
        }
        else if (Settings.Mode == Mode.Rage)
        {
            this.MenuManager.WaterBar.gameObject.SetActive(false);
            this.MenuManager.RageBar.Init(LeftTeam.WaterManager.Rage);
            // Rage shows only the rage bar, moved into the water bar's place.
            this.MenuManager.RageBar.transform.localPosition = this.MenuManager.WaterBar.transform.localPosition;
        }

        // Xmas has its own track; PvP starts no music here.
        if (Settings.Mode == Mode.Xmas)
        {
            AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.Xmas);
        } else if (Settings.Mode != Mode.PvP) {
            AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.Battle);
        }

        SittingCrowsPlace.TrySpawn(this.crowsPlacePrefab);
    }

    /// <summary>
    /// Restores timeScale to 1 so the next scene is neither paused nor sped up. Managers that only
    /// some modes create are null-checked; CorpseManager and the asset loaders are disposed
    /// directly because Awake creates them before the mode branch.
    /// </summary>
    protected override void OnDestroy() {
        Time.timeScale = 1;
        if (BuffActionsManager != null) {
            BuffActionsManager.Dispose();
            BuffActionsManager = null;
        }

        if (LeftTeam.WaterManager != null) {
            LeftTeam.WaterManager.Dispose();
        }

        if (RightTeam.WaterManager != null) {
            RightTeam.WaterManager.Dispose();
        }

        if (MoraleV2Manager != null) {
            MoraleV2Manager.Dispose();
            MoraleV2Manager = null;
        }

        if (NoiseManager != null) {
            NoiseManager.Dispose();
            NoiseManager = null;
        }

        CorpseManager.Dispose();
        CorpseManager = null;

        this.PushManager = null;

        if (BattleLoot != null) {
            BattleLoot.Dispose();
            BattleLoot = null;
        }

        this.ExtraCarsManager = null;

        if (PoisonManager != null) {
            PoisonManager.Dispose();
            PoisonManager = null;
        }

        WallMartCoinsDropController = null;
        CornFarmBarricadeController = null;
        RageEventController = null;
        EventCounter = null;

        AssetBundleLoaderUnitData.Dispose();
        AssetBundleLoaderBanditTruck.Dispose();
        AssetBundleLoaderSetBattleResources.Dispose();
        AssetBundleLoaderBanditsBase.Dispose();
        AssetBundleLoaderCornFarmBase.Dispose();

        if (PVPJudge != null) {
            PVPJudge.Dispose();
        }

        this.UnitRegister = null;

        if (SoundManager.Instance != null) {
            SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsBattle);
        }
        if (PVPItemsController != null) {
            PVPItemsController.Dispose();
        }

        Game.Instance.ScreenResizing -= ApplyBattleCameraZoom;

        Instance = null;

        base.OnDestroy();

        // Matches the PushHighFps from Awake.
        FpsManager.Instance.PopFps(GetType().Name);

        UnityEngine.Debug.Log("GameController.OnDestroy done");
    }

    /// <summary>
    /// Tick is incremented first, so the first step passes 1 to MoraleV2Manager. Managers absent in
    /// PvP are skipped, and FixedUpdateEvent subscribers run after them.
    /// </summary>
    void FixedUpdate() {
        ++Tick;

        if (MoraleV2Manager != null) {
            MoraleV2Manager.Update(Tick);
        }
        if (NoiseManager != null)
        {
            NoiseManager.FixedUpdate(Time.fixedDeltaTime);
        }
        if (BuffActionsManager != null) {
            BuffActionsManager.FixedUpdate(Time.fixedDeltaTime);
        }


        FixedUpdateEvent();
    }

    /// <summary>
    /// The leaf manager is activated only for missions in set 1.
    /// </summary>
    void InitLeafManager() {
        if (Settings.Mission.SetId == 1)
            leafManager.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only the first end of a battle counts: once BattleState leaves InProgress, later base losses
    /// are ignored.
    /// </summary>
    void OnLeftBaseDestroyed() {
        if (BattleState != BattleStateEnum.InProgress) {
            return;
        }

        BattleState = BattleStateEnum.RightTeamWon;
        RaiseBattleEnded();
    }

    /// <summary>
    /// Mirror of OnLeftBaseDestroyed for the right base.
    /// </summary>
    void OnRightBaseDestroyed() {
        if (BattleState != BattleStateEnum.InProgress) {
            return;
        }

        BattleState = BattleStateEnum.LeftTeamWon;
        RaiseBattleEnded();
    }

    /// <summary>
    /// Does nothing when CanvasHUD is null; otherwise runs the internal end logic before notifying
    /// BattleEnded subscribers.
    /// </summary>
    void RaiseBattleEnded() {
        if (CanvasHUD == null)
            return;

        OnBattleEnded();

        BattleEnded();
    }

    /// <summary>
    /// Only human units move out of the bus's way; other units are left as they are.
    /// </summary>
    void MoveHumansAwayFromBusWay(IEnumerable<ICommonBehaviour> units) {
        foreach (var u in units) {
            var human = u as CommonHumanBehaviour;
            if (human != null) {
                human.MoveAwayFromBusWay();
            }
        }
    }

    /// <summary>
    /// In the final mission the cut scene coroutine is stepped by hand and each yielded value
    /// passed on, so it runs inside this coroutine. Otherwise humans clear the bus's way, loot is
    /// presented at the right base, and the bus starts its victory move once both the base
    /// explosions and the loot presentation have finished. Either way the victory menu opens 0.4 s
    /// of fixed time later.
    /// </summary>
    IEnumerator CoHumansWonScenario() {
        if (MissionsStorage.Instance.IsFinalMission(Settings.Mission)) {
            var cutSceneGO = new GameObject("finalCutScene");
            var finalCutScene = cutSceneGO.AddComponent<FinalCutScene>();
            var coStartFinalCutScene = finalCutScene.CoStartScene();
            while (coStartFinalCutScene.MoveNext()) {
                yield return coStartFinalCutScene.Current;
            }
        } else {
            MoveHumansAwayFromBusWay(UnitRegister.LeftUnits);
            // Subscribed before PresentLoot so a Finished raised during that call is not missed.
            VictoryLootPresenter.Finished += () => {
                victoryLootPresenterFinished = true;
            };
            VictoryLootPresenter.PresentLoot(RightTeam.Base.transform.position);
            while (!rightBaseExplosionsFinished) {
                yield return WaitFor.FixedUpdate;
            }
            while (!victoryLootPresenterFinished) {
                yield return WaitFor.FixedUpdate;
            }

            HumanBase.BeginVictoryMove();
        }

        var startTime = Time.fixedTime;
        while (Time.fixedTime - startTime < 0.4f) {
            yield return WaitFor.FixedUpdate;
        }

        global::MenuManager.Instance.Show<VictoryMenu>(m => m.Init());
    }

    /// <summary>
    /// Requests a fresh date when the date is paused, then waits for the bus explosions before the
    /// defeat menu.
    /// </summary>
    IEnumerator CoZombiesWonScenario() {
        if (ConfigAndDateLoader.Instance.IsDatePaused) {
            NTP.Instance.RequestDate();
        }
        while (!leftBaseExplosionsFinished) {
            yield return WaitFor.FixedUpdate;
        }

        global::MenuManager.Instance.Show<DefeatMenu>(m => m.Init(true));
    }


    /// <summary>
    /// Shows the Xmas result once the bus explosions finish, with this battle's counter value, the
    /// stored best (0 if none), and the player's alias and level.
    /// </summary>
    IEnumerator CoXmasTryFinished() {
        if (ConfigAndDateLoader.Instance.IsDatePaused) {
            NTP.Instance.RequestDate();
        }
        while (!leftBaseExplosionsFinished) {
            yield return WaitFor.FixedUpdate;
        }

        var currentBest = 0;
        if (WeeklyEventManager.Instance.Me != null)
        {
            currentBest = WeeklyEventManager.Instance.Me.Best ?? 0;
        }

        var nick = LeaderboardService.Instance.PlayerAlias;
        var rank = RankStorage.Instance.PlayerLevel.ToString();

        global::MenuManager.Instance.Show<XmasBattleMenu>(m =>
        {
            m.Init(EventCounter.Value, currentBest, nick, rank);
        });
    }

    /// <summary>
    /// Like the Xmas result, but the menu also gets the total before this battle and the score
    /// needed for a loot box.
    /// </summary>
    IEnumerator CoRageTryFinished() {
        if (ConfigAndDateLoader.Instance.IsDatePaused) {
            NTP.Instance.RequestDate();
        }
        while (!leftBaseExplosionsFinished) {
            yield return WaitFor.FixedUpdate;
        }

        var beforeBattleScore = 0;
        if (WeeklyEventManager.Instance.Me != null)
        {
            beforeBattleScore = WeeklyEventManager.Instance.Me.Total ?? 0;
        }

        var currentBest = 0;
        if (WeeklyEventManager.Instance.Me != null)
        {
            currentBest = WeeklyEventManager.Instance.Me.Best ?? 0;
        }

        var nick = LeaderboardService.Instance.PlayerAlias;
        var rank = RankStorage.Instance.PlayerLevel.ToString();

        global::MenuManager.Instance.Show<RageBattleMenu>(m =>
        {
            m.Init(beforeBattleScore, EventCounter.Value, WeeklyEventManager.Config.Rage.PersonalScoreForLootBox, currentBest, nick, rank);
        });
    }

    /// <summary>
    /// Same flow as the rage result, with the Wall Mart menu and its loot box score.
    /// </summary>
    IEnumerator CoWallMartTryFinished() {
        if (ConfigAndDateLoader.Instance.IsDatePaused) {
            NTP.Instance.RequestDate();
        }
        while (!leftBaseExplosionsFinished) {
            yield return WaitFor.FixedUpdate;
        }

        var beforeBattleScore = 0;
        if (WeeklyEventManager.Instance.Me != null)
        {
            beforeBattleScore = WeeklyEventManager.Instance.Me.Total ?? 0;
        }

        var currentBest = 0;
        if (WeeklyEventManager.Instance.Me != null)
        {
            currentBest = WeeklyEventManager.Instance.Me.Best ?? 0;
        }

        var nick = LeaderboardService.Instance.PlayerAlias;
        var rank = RankStorage.Instance.PlayerLevel.ToString();

        global::MenuManager.Instance.Show<WallMartBattleMenu>(m =>
        {
            m.Init(beforeBattleScore, EventCounter.Value, WeeklyEventManager.Config.WallMart.PersonalScoreForLootBox, currentBest, nick, rank);
        });
    }

    /// <summary>
    /// Same flow as the rage result, with the corn farm menu and its loot box score.
    /// </summary>
    IEnumerator CoCornFarmTryFinished() {
        if (ConfigAndDateLoader.Instance.IsDatePaused) {
            NTP.Instance.RequestDate();
        }
        while (!leftBaseExplosionsFinished) {
            yield return WaitFor.FixedUpdate;
        }

        var beforeBattleScore = 0;
        if (WeeklyEventManager.Instance.Me != null)
        {
            beforeBattleScore = WeeklyEventManager.Instance.Me.Total ?? 0;
        }

        var currentBest = 0;
        if (WeeklyEventManager.Instance.Me != null)
        {
            currentBest = WeeklyEventManager.Instance.Me.Best ?? 0;
        }

        var nick = LeaderboardService.Instance.PlayerAlias;
        var rank = RankStorage.Instance.PlayerLevel.ToString();

        global::MenuManager.Instance.Show<CornFarmBattleMenu>(m =>
        {
            m.Init(beforeBattleScore, EventCounter.Value, WeeklyEventManager.Config.CornFarm.PersonalScoreForLootBox, currentBest, nick, rank);
        });
    }

    /// <summary>
    /// Polled by the defeat and event-result coroutines.
    /// </summary>
    void OnLeftBaseExplosionsFinished() {
        leftBaseExplosionsFinished = true;
    }

    void OnBanditTruckExplosionsFinished() {
        OnRightBaseExplosionsFinished(null);
    }

    /// <summary>
    /// sender is ignored; the flag releases the wait in CoHumansWonScenario.
    /// </summary>
    void OnRightBaseExplosionsFinished(BarricadeBehaviour sender) {
        rightBaseExplosionsFinished = true;
    }

    /// <summary>
    /// Stops both spawners and fades battle sounds, then branches by mode. A campaign win computes
    /// the loot, records stars from the remaining bus HP together with the HP percent, and then
    /// runs the victory coroutine.
    /// </summary>
    void OnBattleEnded() {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        UnityEngine.Debug.Log(String.Format("battle ended, time: {0}, ticks: {1}", BattleDuration, Tick));
        LeftTeam.Spawner.Stop();
        RightTeam.Spawner.Stop();

        SoundManager.Instance.FadeBattleSounds();

        var defeatedCurrentEnemy = BattleState == BattleStateEnum.LeftTeamWon;

        if (Settings.Mode == Mode.Campaign) {
            if (defeatedCurrentEnemy) {
                BattleLoot.CalcActualMissionReward(Settings.Mission);
                int starCount = MissionsStorage.Instance.GetStarCountForBusHP(LeftTeam.Base.HealthPoints, Settings.Mission);
                MissionsStorage.Instance.AddMissionWin(Settings.Mission.Id,
                    starCount, (int)LeftTeam.Base.HealthPoints.CurrentInPercent);

                StartCoroutine(CoHumansWonScenario());
            }
            else {
                StartCoroutine(CoZombiesWonScenario());
            }
        }
        else if (Settings.Mode == Mode.PvP) {
            // User battles log 1 for a win and 0 otherwise, then show the result followed by the
            // end menu.
            if (Settings.PVPSettings.CurrentMode == PVPBattleSettings.BattleMode.User) {
                Analytics.Instance.LogEventPVPBattle(Settings.PVPSettings, defeatedCurrentEnemy == true ? 1 : 0);

                PVPBattleGui.ShowBattleResult(BattleState, () => {
                    PVPBattleGui.gameObject.SetActive(false);
                    global::MenuManager.Instance.Show<EndPVPBattleMenu>((m) => {
                        m.UserFightInit(BattleState, Settings.PVPSettings.CurrentLeague);
                    });
                }
                );
            }
            if (Settings.PVPSettings.CurrentMode == PVPBattleSettings.BattleMode.Room) {
                // Battle numbers are zero-based: with 3 enemies, battle 2 is the last and shows
                // the room summary; earlier battles advance PVPSettings and reload this scene,
                // whose Awake reads the next enemy from the static settings.
                if (Settings.PVPSettings.CurrentBattleNumber == Settings.PVPSettings.Enemies.Count - 1) {
                    Settings.PVPSettings.FinishLastBattle(defeatedCurrentEnemy);
                    Analytics.Instance.LogEventPVPBattle(Settings.PVPSettings, Settings.PVPSettings.WonBattles.Count);
                    PVPBattleGui.ShowBattleResult(BattleState, () => {
                        PVPBattleGui.gameObject.SetActive(false);
                        global::MenuManager.Instance.Show<EndPVPBattleMenu>(m => m.RoomFightInit(Settings.PVPSettings.PrevDefeatedUserIds, Settings.PVPSettings.NewDefeatedUserIds, BattleState == BattleStateEnum.LeftTeamWon, Settings.PVPSettings.CurrentLeague));
                    }
                    );
                }
                else {
                    PVPBattleGui.ShowBattleResult(BattleState, () => {
                        FadeController.ShowFinalFade(() => {
                            Settings.PVPSettings.NextBattle(defeatedCurrentEnemy);
                            SceneSwitcher.Instance.ReloadScene();
                        });
                    }
                    );
                }
            }
        }
        else if (Settings.Mode == Mode.WallMart) {
            StartCoroutine(CoWallMartTryFinished());
        }
        else if (Settings.Mode == Mode.CornFarm) {
            StartCoroutine(CoCornFarmTryFinished());
        }
        else if (Settings.Mode == Mode.Rage) {
            StartCoroutine(CoRageTryFinished());
        }
        else if (Settings.Mode == Mode.Xmas) {
            StartCoroutine(CoXmasTryFinished());
        }
    }

    /// <summary>
    /// Pauses before reloading the active scene; the new scene's Awake sets timeScale back to 1.
    /// </summary>
    public void RestartBattle() {
        BattleSpeed = 1;
        IsBattlePaused = true;
        SceneSwitcher.Instance.LoadScene(SceneManager.GetActiveScene().name, null, true);
    }

    /// <summary>
    /// Neutral is valid here but not in GetOtherTeam; any other value throws.
    /// </summary>
    public TeamContent GetTeam(UnitTeam team) {
        switch (team) {
            case UnitTeam.Left:
                return LeftTeam;
            case UnitTeam.Right:
                return RightTeam;
            case UnitTeam.Neutral:
                return NeutralTeam;
        }
        throw new UnityException();
    }

    /// <summary>
    /// Only left and right have opponents; Neutral throws.
    /// </summary>
    public TeamContent GetOtherTeam(UnitTeam team) {
        switch (team) {
            case UnitTeam.Left:
                return RightTeam;
            case UnitTeam.Right:
                return LeftTeam;
        }
        throw new UnityException();
    }

    /// <summary>
    /// Neutral never counts as a winner.
    /// </summary>
    public bool IsTeamWon(UnitTeam team) {
        if (team == UnitTeam.Left)
            return BattleState == BattleStateEnum.LeftTeamWon;
        if (team == UnitTeam.Right)
            return BattleState == BattleStateEnum.RightTeamWon;

        return false;
    }

    /// <summary>
    /// Runs at most once per battle; later calls are ignored even with other arguments.
    /// ExitProcessBegin fires before the optional callback and the fade. The event result menus
    /// call it by the flags they care about only (no verdict screen, menus to load on the map,
    /// battle stats to send); this exit has no such steps of its own, so those calls take the
    /// plain exit to the map with the fade.
    /// </summary>
    public void ExitFromBattle(bool restart = false, bool showFade = true, Action beforeFade = null,
        bool verdictGUI = true, bool startLoadMenus = false, bool needShowCommonWindows = true, bool isNeedToSendBattleStat = false) {
        if (ExitProcessStarted) {
            return;
        }
        ExitProcessStarted = true;
        ExitProcessBegin();
        if (beforeFade != null) {
            beforeFade();
        }
        // Without the fade, the music stops at once before leaving.
        if (showFade) {
            FadeController.ShowFinalFade(() => {
                CompleteExitFromBattle(restart);
            });
        } else {
            AudioPlayer.Instance.StopMusic();
            CompleteExitFromBattle(restart);
        }
    }

    /// <summary>
    /// After a win the ad break scene loads when AdBreakManager allows an ad; otherwise the map
    /// loads.
    /// </summary>
    void CompleteExitFromBattle(bool restart) {
        if (restart)
        {
            RestartBattle();
        }
        else
        {
            // Start show ad if needed
            if (BattleState == BattleStateEnum.LeftTeamWon && AdBreakManager.Instance.CanShowAd)
            {
                SceneSwitcher.Instance.LoadScene("AdBreak", null, false);
            }
            else
            {
                SceneSwitcher.Instance.LoadScene("Map", null, true);
            }
        }
    }

    /// <summary>
    /// Marks the final wave and has the leaf manager spawn leaves for it.
    /// </summary>
    public void InitFinalWave() {
        WasFinalWave = true;
        LeafManager.SpawnForFinalWave();
    }

    #endregion

    #region Static

    /// <summary>
    /// Also the anchor for the rage mode's second spawner.
    /// </summary>
    public static readonly Vector3 BarricadePosition = new Vector3(241f, 0f, 0f);

    /// <summary>
    /// Static, so it persists when the battle scene is reloaded.
    /// </summary>
    static GameControllerSettings settings = new GameControllerSettings();

    #endregion

    #region Events

    /// <summary>
    /// Events start with empty handlers, so they can be raised without null checks.
    /// </summary>
    public event Action<float> BattleSpeedChanged = (a) => { };

    public event Action BattleEnded = () => { };

    public event Action BattlePausedChanged = () => {};

    public event Action FixedUpdateEvent = () => { };

    public event Action ExitProcessBegin = () => { };

    #endregion

    #region Fields

    public const float RoadMinZ = 0f;

    public const float RoadMaxZ = 92f;

    /// <summary>
    /// Midpoint of RoadMinZ and RoadMaxZ.
    /// </summary>
    public const float RoadMiddleZ = 46f;

    /// <summary>
    /// Set once by ExitFromBattle; later exit calls return at once.
    /// </summary>
    public bool ExitProcessStarted {
        get;
        private set;
    }

    [SerializeField]
    Camera cameraScroller;

    [SerializeField]
    Camera cameraHUD;

    [SerializeField]
    ScrollBattle scroller;

    [SerializeField]
    LeafManager leafManager;

    [SerializeField]
    CameraController cameraController;

    [SerializeField]
    BattleEffects battleEffects;

    [SerializeField]
    Bullet bulletPrefab;

    [SerializeField]
    Explosions explosions;

    [SerializeField]
    BattleBus busPrefab;

    /// <summary>
    /// Fixed time when Start ran; BattleDuration is measured from it.
    /// </summary>
    float battleStartTime;

    [SerializeField]
    BarricadeBehaviour barricadeBehaviourPrefab;

    [SerializeField]
    TutorialManager tutorialManager;

    /// <summary>
    /// Size and capacity for StackedEffects; StackEffectsZoneSize also divides the water gain speed
    /// in InitHumanBus.
    /// </summary>
    const float StackEffectsZoneSize = 10.0f;
    const int StackEffectsCapacity = 1000;
    [SerializeField]
    ZombieSpawner zombieSpawnerPrefab;

    [SerializeField]
    BackgroundManager backgroundManager;

    /// <summary>
    /// Kept apart from timeScale so unpausing can restore it; starts at normal speed.
    /// </summary>
    float battleSpeed = 1;

    /// <summary>
    /// Upper limit applied by the BattleSpeed setter and on unpause.
    /// </summary>
    public const float MaxBattleSpeed = 100;

    [SerializeField]
    BattleFadeController fadeController;

    [SerializeField]
    DebugManager debugManager;

    /// <summary>
    /// End-of-battle flags set by callbacks and polled by the ending coroutines; each new scene
    /// instance starts with them false.
    /// </summary>
    bool leftBaseExplosionsFinished;

    bool rightBaseExplosionsFinished;

    bool victoryLootPresenterFinished;
    [SerializeField]
    Transform bloodHolder;

    /// <summary>
    /// Created in Awake as a root object named Decals.
    /// </summary>
    Transform decalsRoot;

    [SerializeField]
    ScreenGlow screenGlow;

    [SerializeField]
    Transform effectsParent;

    [SerializeField]
    BuffPanel_v2 buffPanel;

    [SerializeField]
    PrefabsHolder holderActionDrops;

    [SerializeField]
    GeneratorBehaviour generatorPrefab;

    [SerializeField]
    TurretBehaviour turretPrefab;

    [SerializeField]
    GrenadeBehaviour grenadePrefab;

    [SerializeField]
    RageEventGrenadeBehaviour rageGrenadePrefab;

    [SerializeField]
    ZombiepediaCamera zombiepediaCameraPrefab;

    /// <summary>
    /// Created on first access by the ZombiepediaCamera and NewUnitBattleButton properties.
    /// </summary>
    ZombiepediaCamera zombiepediaCameraInstance;
    NewUnitBattleButton newUnitBattleButtonInstance;

    [SerializeField]
    NewUnitBattleButton newUnitBattleButtonPrefab;

    [SerializeField]
    SittingCrowsPlace crowsPlacePrefab;

    [SerializeField]
    AoeStorage_Templates aoeTemplatesPrefab;

    /// <summary>
    /// Created on first access by AoeTemplates.
    /// </summary>
    AoeStorage_Templates aoeTemplates;

    [SerializeField]
    MissionObjectsManager missionObjectsManagerPrefab;

    [SerializeField]
    CanvasHudBattle canvasHudBattle;

    [SerializeField]
    BattleUnit battleUnitPrefab;

    [SerializeField]
    DisplacementShader displacementShader;

    [SerializeField]
    PVPBattleGui pvpBattleGuiProt;

    [SerializeField]
    SpriteHolder spriteHolderUnits;

    [SerializeField]
    SpriteHolder spriteHolderBattleItems;

    /// <summary>
    /// Bounds of the drop area, used for barrel landmarks and by the units panel.
    /// </summary>
    [SerializeField]
    DropAreaViewer dropAreaViewer;

    [SerializeField]
    BusPresenter busPresenterPrefab;

    [SerializeField]
    FinalStrikeUI finalStrikeUI;

    [SerializeField]
    WeatherManager weatherManagerPrefab;

    /// <summary>
    /// Colours keyed by "Set" plus the set id, used when a mission has no overlay colour of its
    /// own.
    /// </summary>
    [SerializeField]
    ColorContainer setsColors;

    [SerializeField]
    PrefabsHolder extraCarsPrefab;

    /// <summary>
    /// Created on first access by StackedEffects.
    /// </summary>
    OffsetsStack timeOrderEffectsParent;

    #endregion
}
