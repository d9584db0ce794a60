/*
 * Drives the bottom row of menu buttons. Awake wires each button to open its menu or start a
 * platform action, and OnEnable decides which buttons and holders are visible and which tutorial
 * balloon to show. The Check methods recompute visibility and balloon needs on enable, then again
 * whenever the subscribed storage, shop, map, unit or leaderboard events fire; OnDisable removes
 * those handlers. Each Check method reports a need through SetBalloonAvailable, which keeps at
 * most one balloon active. The dictionary must exist before any Check runs, because
 * SetBalloonAvailable rejects unknown types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BottomButtonsPanel : MonoBehaviour
{
    private const int MissionIdToCompleteForRaids = 25;
    
    [SerializeField] private Button googlePlayButton;
    [SerializeField] private Button ktplayButton;
    [SerializeField] private Button busUpgradeButton;
    [SerializeField] private Button shopButton;
    [SerializeField] private Button teamButton;
    [SerializeField] private Button zombiepediaButton;
    [SerializeField] private Button leaderBoardButton;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Transform googlePlayButtonHolder;
    [SerializeField] private Transform ktplayButtonHolder;
    [SerializeField] private Transform teamButtonHolder;
    [SerializeField] private Transform shopButtonHolder;
    [SerializeField] private Transform busButtonHolder;
    [SerializeField] private Transform zombiePediaButtonHolder;
    [SerializeField] private Transform leaderboardButtonHolder;
    
    [SerializeField] private UpgradeNotification upgradeNotification;

    private Dictionary<BalloonShowInfo.BalloonType, BalloonShowInfo> balloonsShowInfos;

    /// <summary>
    /// Read-only accessors expose the serialized buttons to other code; BuffsDestination and
    /// WeeklyEventButton are aliases for the team and leaderboard buttons.
    /// </summary>
    public Button GooglePlayButton
    {
        get { return googlePlayButton; }
    }

    public Button KTPlayButton
    {
        get { return ktplayButton; }
    }

    public Button BusUpgradeButton
    {
        get { return busUpgradeButton; }
    }

    public Button ShopButton
    {
        get { return shopButton; }
    }

    public Button TeamButton
    {
        get { return teamButton; }
    }

    public Button BuffsDestination
    {
        get { return TeamButton; }
    }

    public Button WeeklyEventButton
    {
        get { return leaderBoardButton; }
    }

    public CanvasGroup CanvasGroup
    {
        get { return canvasGroup; }
    }

    public UpgradeNotification UpgradeNotification
    {
        get { return upgradeNotification; }
    }
    
    private void Awake()
    {
        // The Google Play button only gets a click handler on Android; elsewhere
        // CheckGooglePlayButton keeps it hidden.
        if (Utils.Platform.IsAndroid)
        {
            googlePlayButton.onClick.AddListener(OnGooglePlayButtonClicked);
        }

        ktplayButton.onClick.AddListener(OnKTPlayButtonClicked);
        busUpgradeButton.onClick.AddListener(OnBusUpgradeButtonClicked);
        shopButton.onClick.AddListener(OnShopButtonClicked);
        teamButton.onClick.AddListener(OnTeamButtonClicked);
        zombiepediaButton.onClick.AddListener(OnZombiepediaButtonClicked);
        leaderBoardButton.onClick.AddListener(OnPVPButtonClicked);
    }
    
    private void OnEnable()
    {

        // Built once on first enable and reused on later enables, so each BalloonShowInfo keeps
        // its current message across disable and enable. SetBalloonAvailable walks these entries
        // in the dictionary's enumeration order, and the first available one wins.
        if (balloonsShowInfos == null)
        {
            balloonsShowInfos = new Dictionary<BalloonShowInfo.BalloonType, BalloonShowInfo>
            {
                {
                    BalloonShowInfo.BalloonType.unitBuy,
                    new BalloonShowInfo(() => CommonBalloonSpawn("gui.balloon.buyUnitTutorial.bottomButtonsPanel", teamButtonHolder))
                },
                {
                    BalloonShowInfo.BalloonType.unitUpgrade, new BalloonShowInfo(()=>CommonBalloonSpawn("gui.balloon.upgradetutorial.btn.team",teamButtonHolder))
                },
                {
                    BalloonShowInfo.BalloonType.ktplay, new BalloonShowInfo(()=>CommonBalloonSpawn("gui.balloon.ktplaytutorial.btn.show",ktplayButtonHolder))
                },
                {
                    BalloonShowInfo.BalloonType.shop, new BalloonShowInfo(()=>CommonBalloonSpawn("gui.balloon.upgradetutorial.btn.shop", shopButtonHolder))
                },
                {
                    BalloonShowInfo.BalloonType.pvp, new BalloonShowInfo(() => CommonBalloonSpawn("gui.balloon.pvp", leaderboardButtonHolder))
                },
            };
        }
        
        // The checks run only after the dictionary exists, since each of them ends in
        // SetBalloonAvailable, which throws for a missing type.
        CheckGooglePlayButton();
        CheckKTPlayButton();
        CheckFirstPackBalloon();
        CheckUnitTutorialsBalloons();
        CheckZombiepediaButton();
        CheckPVPButton();

        // Handlers added here are removed one for one in OnDisable, so repeated enable and disable
        // does not stack subscriptions.
        MapController.Instance.UnitUpgradeBalloonController.StateChanged += CheckUnitTutorialsBalloons;
        Shop.Instance.AssistantPacksCountChanged += CheckFirstPackBalloon;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
        TutorialStorage.Instance.TutorialPassed += OnTutorialPassed;

        if (Utils.Platform.IsAndroid)
        {
            Leaderboards.LeaderboardService.Instance.AuthenticationChanged += CheckGooglePlayButton;
        }

        UnitsManager.Instance.UnitLockingChanged += OnUnitLockingChanged;

        // These run after the checks, so right after enabling, the Google Play and shop buttons
        // and their holders are hidden whatever the checks decided. On Android a later
        // AuthenticationChanged event can show the Google Play button again.
        googlePlayButton.gameObject.SetActive(false);
        shopButton.gameObject.SetActive(false);
        shopButtonHolder.gameObject.SetActive(false);
        googlePlayButtonHolder.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        // Only MapController is null-checked here, so disabling still completes when its instance
        // is already gone.
        if (MapController.Instance != null)
        {
            MapController.Instance.UnitUpgradeBalloonController.StateChanged -= CheckUnitTutorialsBalloons;
        }
        Shop.Instance.AssistantPacksCountChanged -= CheckFirstPackBalloon;
        MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
        TutorialStorage.Instance.TutorialPassed -= OnTutorialPassed;

        if (Utils.Platform.IsAndroid)
        {
            Leaderboards.LeaderboardService.Instance.AuthenticationChanged -= CheckGooglePlayButton;
        }

        UnitsManager.Instance.UnitLockingChanged -= OnUnitLockingChanged;
    }
    
    /// <summary>
    /// Looks up the localized text for the key and asks the map's balloon manager to place it at
    /// the given button, by default at its bottom corner; the spawned message is returned.
    /// </summary>
    public BalloonMessage CommonBalloonSpawn(string localizationKey, Transform button, Corners.CornerType cornerType = Corners.CornerType.Bottom)
    {
        var m = LocalizationManager.Instance.Get(localizationKey);
        var msg = MapController.Instance.BalloonMsgManager.SpawnBalloon( m, button, cornerType);
        return msg;
    }

    private void SetBalloonAvailable(BalloonShowInfo.BalloonType type, bool activated)
    {
        // Any type not in the dictionary, such as none, throws InvalidOperationException.
        if (!balloonsShowInfos.ContainsKey(type))
            throw new InvalidOperationException($"Unexpected type for change balloon activation state: {type}");

        balloonsShowInfos[type].ActivationAvailable = activated;

        // Recomputes every entry after one flag changes. Only the first entry with
        // ActivationAvailable is activated, and all others are told to deactivate. Example: ktplay
        // and shop are available, unitBuy and unitUpgrade are not, and entries are enumerated as
        // inserted. Then ktplay is activated and shop is deactivated until ktplay's flag drops.
        bool firstAvailableFinctionFound = false;
        foreach (var keyValuePair in balloonsShowInfos)
        {
            var showInfo = keyValuePair.Value;
            bool activate = showInfo.ActivationAvailable && !firstAvailableFinctionFound;
            if (activate)
                firstAvailableFinctionFound = true;

            showInfo.Update(activate);
        }
    }

    private void CheckGooglePlayButton()
    {
        // Either serialized reference may be unassigned; then the button is left as it is.
        if (googlePlayButton == null || googlePlayButtonHolder == null)
            return;

        if (Utils.Platform.IsAndroid)
        {
            // On Android the button is shown only while the player is not authenticated; on other
            // platforms it is always hidden.
            SetButtonState(googlePlayButton, googlePlayButtonHolder,!Leaderboards.LeaderboardService.Instance.IsAuthenticated);
        }
        else
        {
            SetButtonState(googlePlayButton, googlePlayButtonHolder, false);
        }
    }

    private void CheckKTPlayButton()
    {
        bool buttonIsAvailable = KTPlayManager.Instance.IsFeatureAvailable;
        SetButtonState(ktplayButton, ktplayButtonHolder, buttonIsAvailable);

        // The balloon is wanted only when the feature is available and the tutorialKTPlay step is
        // not passed; OnTutorialPassed re-runs this check when that step is passed.
        bool youDidntKtplayGame = !TutorialStorage.Instance.IsTutorialPassed("tutorialKTPlay");
        bool needShowBalloon = buttonIsAvailable && youDidntKtplayGame;

        SetBalloonAvailable(BalloonShowInfo.BalloonType.ktplay, needShowBalloon);
    }

    private void CheckFirstPackBalloon()
    {
        var isTutorialNotPassed = !Shop.Instance.IsTutorialCompleted;
        // Only Shop_Box1 packs count: the balloon needs the shop tutorial unfinished and at least
        // one such pack unopened.
        var hasUnopenedAssistantPack = Shop.Instance.GetUnopenedAssistantPacksCount(Shop.Box.Shop_Box1) > 0;
        bool needShowBalloon = isTutorialNotPassed && hasUnopenedAssistantPack;
        SetBalloonAvailable(BalloonShowInfo.BalloonType.shop, needShowBalloon);
    }

    private void CheckUnitTutorialsBalloons()
    {
        // Buy and upgrade needs are set in that order. Each call recomputes all entries, so the
        // second call can change which balloon is active.
        bool needShowBalloonBuy = MapController.Instance.UnitUpgradeBalloonController.NeedBuyBalloonForAnyHumanPerson();
        SetBalloonAvailable(BalloonShowInfo.BalloonType.unitBuy, needShowBalloonBuy);

        bool needShowBalloonUpgrade = MapController.Instance.UnitUpgradeBalloonController.NeedUpgradeBalloonForAnyHumanPerson();
        SetBalloonAvailable(BalloonShowInfo.BalloonType.unitUpgrade, needShowBalloonUpgrade);
    }

    private void CheckZombiepediaButton()
    {
        bool zombiepediaAvailable = ZombiepediaManager.Instance.Available;
        SetButtonState(zombiepediaButton, zombiePediaButtonHolder, zombiepediaAvailable);
    }

    private void CheckPVPButton()
    {
        // The button shows in any availability state except Unavailable, but the balloon needs
        // FightAvailable and PVP not yet studied.
        SetButtonState(leaderBoardButton,leaderboardButtonHolder ,PVPManager.Instance.PVPAvailabilityState != PVPManager.PVPAvailability.Unavailable);
        SetBalloonAvailable(BalloonShowInfo.BalloonType.pvp, PVPManager.Instance.PVPAvailabilityState == PVPManager.PVPAvailability.FightAvailable && !PVPManager.Instance.PVPStudied);
    }

    private void OnGooglePlayButtonClicked()
    {
        // CheckGooglePlayButton is passed as the callback so visibility can be refreshed after the
        // sign-in attempt.
        Leaderboards.LeaderboardService.Instance.AuthenticateWithUI(CheckGooglePlayButton);
    }

    private void OnKTPlayButtonClicked()
    {
        // The tutorial step is updated before the coroutine starts, so it is already set when
        // CoShowKTPlay saves user data.
        TutorialStorage.Instance.UpdateTutorial("tutorialKTPlay", 1);
        StartCoroutine(CoShowKTPlay());
    }

    private IEnumerator CoShowKTPlay()
    {
        // The button stays disabled through the one-frame wait, the save to local and server
        // storage, and the KTPlay show request, then is enabled again.
        ktplayButton.interactable = false;
        yield return null;
        SaveGame.SaveGameService.Instance.SaveUserData("BottomButtonsPanel.OnKTPlayButtonClicked", SaveGame.SaveGameService.SaveMode.LocalAndServer);
        KTPlayManager.Instance.RequestShow();
        ktplayButton.interactable = true;
    }

    private void OnBusUpgradeButtonClicked()
    {
        MenuManager.Instance.Present<BusUpgradeMenu>();
    }

    private void OnShopButtonClicked()
    {
        Debug.Log("BottomButtonsPanel.OnShopButtonClicked::::::");
        MenuManager.Instance.Present<AssistantPackShopMenu>(m => m.Init(AssistantPackShopMenu.OpenState.ShopButton, false));
    }

    private void OnTeamButtonClicked()
    {
        MenuManager.Instance.Present<TeamMenu>(m => m.Init());
    }
    
    private void OnZombiepediaButtonClicked()
    {
        MenuManager.Instance.Present<ZombiepediaMenu>();
    }
    
    private void OnPVPButtonClicked()
    {
        // Only FightAvailable leads to authentication and the PVP menu; any other state opens
        // PVPAvailableMenu instead.
        if (PVPManager.Instance.PVPAvailabilityState == PVPManager.PVPAvailability.FightAvailable)
            AuthenticateAndShowPVPMenu();
        else
            MenuManager.Instance.Present<PVPAvailableMenu>(m => m.Init());
    }
    
    public void AuthenticateAndShowPVPMenu()
    {
        Leaderboards.LeaderboardService.Instance.AuthenticateAndExecuteActionOrShowWarning(()=>ShowPVPMenu());
        
    }

    /// <summary>
    /// Presents PVPMenu only when already authenticated, hiding all other menus, and returns
    /// whether it did. The init callback re-runs CheckPVPButton so the button and balloon follow
    /// the current PVP state.
    /// </summary>
    private bool ShowPVPMenu()
    {
        if (Leaderboards.LeaderboardService.Instance.IsAuthenticated)
        {
            MenuManager.Instance.Present<PVPMenu>(m =>
            {
                m.Init();
                CheckPVPButton();
            }, MenuManager.PresentMenuOptions.HideAllMenus);
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Button and holder are always toggled together, so hiding a button also hides its holder.
    /// </summary>
    private void SetButtonState(Button button, Transform holderTransform , bool state)
    {
        button.gameObject.SetActive(state);
        holderTransform.gameObject.SetActive(state);
    }

    private void OnTutorialPassed(string name)
    {
        if (string.Equals(name, "tutorialKTPlay"))
        {
            CheckKTPlayButton();
        }
    }

    /// <summary>
    /// Both star counts are ignored; any change just re-evaluates the KTPlay and PVP buttons.
    /// </summary>
    private void OnTotalEarnedStarsChanged(int _, int __)
    {
        CheckKTPlayButton();
        CheckPVPButton();
    }

    private void OnUnitLockingChanged()
    {
        CheckPVPButton();
    }

    /// <summary>
    /// Pairs one balloon type's spawner with its current message and the availability flag that
    /// SetBalloonAvailable sets.
    /// </summary>
    private class BalloonShowInfo
    {
        public enum BalloonType
        {
            none = 0,
            shop = 1,
            ktplay = 2,
            unitUpgrade = 3,
            unitBuy = 4,
            pvp = 6
        }

        private BalloonMessage message;
        private Func<BalloonMessage> spawner;

        public BalloonShowInfo(Func<BalloonMessage> spawner)
        {
            this.spawner = spawner;
            ActivationAvailable = false;
        }

        public bool ActivationAvailable { get; set; }

        public void Update(bool activate)
        {
            // SetBalloonAvailable never triggers this, since it activates only entries whose
            // ActivationAvailable is set.
            if (!ActivationAvailable && activate)
            {
                throw new InvalidOperationException("Balloon unavailable but trying to activate");
            }
            
            // message is passed by ref so CheckBalloon can update the stored balloon, with spawner
            // available to create one.
            MapController.Instance.BalloonMsgManager.CheckBalloon(activate, ref message, spawner);
        }
    }
}
