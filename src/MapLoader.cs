using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapLoader : MonoBehaviour
{
    public enum RequestedMenu
    {
        None,
        TimeBoxes,
        TeamMenu,
        LeaderboardMenu,
        PVPMenu
    }

    public static MapLoader Instance { get; private set; }
    public static int? KTPlaySetDiscussionRequested { get; set; }

    public bool IsShowUnlockablesFinished => showUnlockablesCoroutinesCount == 0;
    private static RequestedMenu staticRequestedMenu;

    [SerializeField] CameraScroller cameraScroller;
    [SerializeField] PrefabInstance questPanelsInstance;
    [SerializeField] LoadingMapEffect loadingMapEffect;

    bool mapScaleAnimationComplete;
    int showUnlockablesCoroutinesCount;
    bool isShowingRankGainedMenu;
    Coroutine coWaitForUnlockablesAfterLoadScreen;
    List<QuestsPanel> questPanels;
    bool didHandleBattleLoadOnStart;
    bool mapLoadingEffectStarted;
    bool offerMenuWasPresented;

    public static void RequestMenu(RequestedMenu menu) => staticRequestedMenu = menu;

    void Awake()
    {
        Instance = this;
        AudioPlayer.Instance.PlayMusic(AudioPlayer.MusicTrack.Menu);
        var questsContainer = questPanelsInstance.GetInstance<RectTransform>();
        questPanels = new List<QuestsPanel>();
        for (int i = 0; i < questsContainer.childCount; i++)
        {
            questPanels.Add(questsContainer.GetChild(i).GetComponent<QuestsPanel>());
        }
        ApplySafeAreaInset();
    }

    void OnDestroy() => Instance = null;

    void OnEnable()
    {
        RankStorage.Instance.LevelGained += OnLevelGained;
        MenuManager.Instance.AllMenusClosed += OnAllMenusClosed;
    }

    void OnDisable()
    {
        RankStorage.Instance.LevelGained -= OnLevelGained;
        if (MenuManager.Instance != null)
        {
            MenuManager.Instance.AllMenusClosed -= OnAllMenusClosed;
        }
    }

    void Start()
    {
        if(!ConfigAndDateLoader.Instance.IsConfigLoaded)
            throw new UnityException("config is not loaded");

        didHandleBattleLoadOnStart = !MapController.Instance.IsFirstStart;

        DiscountsManager.Instance.ProcessDiscounts(Discount.ProcessReasons.MapLoader);
        cameraScroller.gameObject.SetActive(true);
        ShowUnlockables();
    }

    public void ShowUnlockables()
    {
        StartCoroutine(CoShowUnlockables());
    }

    IEnumerator CoShowUnlockables()
    {
        ++showUnlockablesCoroutinesCount;

        var missionToLoad = GetMissionToLoad();

        StartMapLoadingEffect();
        while (!mapScaleAnimationComplete || !MapController.Instance.MapContentGenerator.AreAllTilesInitialized)
        {
            yield return null;
        }
        MapController.Instance.MapViewer.Highlighter.SwitchToOverviewMode();

        --showUnlockablesCoroutinesCount;
        MapController.Instance.MapViewer.gameObject.SetActive(true);


        if (missionToLoad == null)
        {
            yield return StartCoroutine(CoShowWeeklyEventWelcomeScreen());
            DiscountsManager.Instance.ConsumeUnlockables();
            Unlockables.ProcessUnlockables();
            yield return StartCoroutine(ExitGames.UtilityScripts.DeeplinkManager.Instance.CoProcessDeeplinkOnScreenLoaded());
            yield return StartCoroutine(CoAwaitSyncAndConsumePromoIAPs());
        }

        StartMapLoadingEffect();

        var kTPlayDeeplinkProcess = KTPlayDeeplink.Instance.HasOpeningProcess
                                            ? KTPlayDeeplink.Instance.BeginOpeningProcess()
                                            : (KTPlayDeeplink.OpeningProcess)null;

        if (missionToLoad != null)
        {
            ++showUnlockablesCoroutinesCount;
            yield return StartCoroutine(CoShowMigrationMenu());
            DiscountsManager.Instance.ConsumeUnlockables();
            Unlockables.ProcessUnlockables();
            yield return StartCoroutine(ExitGames.UtilityScripts.DeeplinkManager.Instance.CoProcessDeeplinkOnScreenLoaded());
            MenuManager.Instance.PresentBattlePlay(missionToLoad);
            --showUnlockablesCoroutinesCount;
        }
        else
        {
            var selectedQuestsPanelIndex = QuestsManager.Instance.ActiveCategoryIndex.Value;
            if(MissionsStorage.Instance.DidLastSeasonEnd)
            {
                SeasonsStorage.Instance.SelectSeason(SeasonsStorage.Instance.CurrentSeasonNumber);
                selectedQuestsPanelIndex = SeasonsStorage.Instance.IsBaseSeasonActive(SeasonsStorage.Instance.GetSeasonNumberBySetId(SetManager.Instance.ActiveSet)) ? 1 : 0;
            }
            if (SetManager.Instance.DidLoadNewSet())
            {
                SeasonsStorage.Instance.LoadMostProgressedSeason();
                selectedQuestsPanelIndex = 1;
            }
            if (selectedQuestsPanelIndex >= questPanels.Count) {
                selectedQuestsPanelIndex = questPanels.Count - 1;
            }
            for (int i = 0; i < questPanels.Count; i++)
            {
                QuestsPanel panel = questPanels[i];
                panel.ClearQuests();
                panel.IsExpanded = i == selectedQuestsPanelIndex;
            }
            yield return StartCoroutine(MapController.Instance.MapViewer.CoAnimateCompletedMission());
            yield return StartCoroutine(CoAnimateLastOpenedNonMissionTile());
            if(TutorialsStorage.Instance.GetNumberOfTutorialsPerformed() != TutorialsStorage.Instance.GetNumberOfTutorials())
            {
                Debug.Log(":::::::::::::::::::CoShowUnlockables NumberOfTutorialsPerformed::::::::::::::::::::" + TutorialsStorage.Instance.GetNumberOfTutorialsPerformed());
                Debug.Log(":::::::::::::::::::CoShowUnlockables NumberOfTutorials::::::::::::::::::::" + TutorialsStorage.Instance.GetNumberOfTutorials());
                TutorialsManager.Instance.InitiateTutorials();
            }
            else
            {
                yield return StartCoroutine(CoShowRankMenuOnLevelGained());
            }
            yield return StartCoroutine(CoShowOfferMenu());
        }

#if QA_BUILD
        if (UFOManager.Instance.UFOIsForceToStart)
        {
            yield return StartCoroutine(LoadingScreen.CoShowUFO(true, true));
            ++showUnlockablesCoroutinesCount;
            yield return StartCoroutine(MapController.Instance.MapViewer.CoAnimateLoadingUI(false));
            yield return DownloadScreen.CoDownloadMissionIfNeeded(MissionsStorage.Instance.FirstMission);
            var info = UFOManager.Instance.SelectedMissionInfo ?? MissionsStorage.Instance.GetMission(UFOManager.Instance.ForcedMissionPackId);

            MenuManager.Instance.PresentBattlePlay(info);
            --showUnlockablesCoroutinesCount;
        }
#endif
        yield return WaitForKTPDeeplinkProcessing(kTPlayDeeplinkProcess);
    }

    private void StartMapLoadingEffect()
    {
        if (mapLoadingEffectStarted) return;
        mapLoadingEffectStarted = true;

        var loadingEffect = Instantiate(loadingMapEffect);
        loadingEffect.transform.SetParent(MapController.Instance.CanvasHUD.transform, false);
        loadingEffect.StartEffect(MapController.Instance.MainCamera, () => mapScaleAnimationComplete = true);
    }

    MissionInfo GetMissionToLoad()
    {
        if (!didHandleBattleLoadOnStart)
        {
            didHandleBattleLoadOnStart = true;
            if(!Game.IsProduction && Settings.Instance.LocalSave.LastDebugMissionToStartId > 0)
            {
                return MissionsStorage.Instance.GetMission(Settings.Instance.LocalSave.LastDebugMissionToStartId);
            }

            bool addingFirstMissionForRMT = Migration.Instance.PacksToRefund == 0 &&
                MissionsStorage.Instance.GetMissionData(MissionsStorage.Instance.FirstMission.Id, true).Attempts == 0;

            if (addingFirstMissionForRMT)
            {
                return MissionsStorage.Instance.FirstMission;
            }
        }

        return null;
    }



    IEnumerator CoAwaitSyncAndConsumePromoIAPs()
    {
        bool syncStarted = false;
        if(!string.IsNullOrEmpty(Leaderboards.LeaderboardService.Instance.PlayerId) || FacebookManager.FbLogin.State != FbLogin.LoginState.LoggedOut)
        {
            bool fbChecked = false;
            FacebookManager.FbLogin.CheckFBAccessTokenValidity(possibleSync => {
                if(possibleSync) {
                    SyncManager.Instance.Synchronize(true);
                    syncStarted = true;
                }
                fbChecked = true;
            });
            yield return new WaitUntil(() => fbChecked);
        }

        if(syncStarted)
            yield return new WaitUntil(() => SyncManager.Instance.DidFullSyncAtLeastOnce);

        yield return Billing.StoreService.Instance.ProcessPromoIAPs();
    }

    /// <summary>
    /// process is null when no deeplink is being opened: the load screen is hidden at once.
    /// </summary>
    IEnumerator WaitForKTPDeeplinkProcessing(KTPlayDeeplink.OpeningProcess process)
    {
        for (int secondsWaited = 0; process != null && process.Status == KTPlayDeeplink.OpeningStatus.Processing && secondsWaited < 15;)
        {
            if (!process.IsProcessing(KTPlayDeeplink.ProcessingStage.LoggingIn) || !Leaderboards.LeaderboardService.Instance.LoginIsBeingPresented)
            {
                secondsWaited++;
            }

            yield return new WaitForSecondsRealtime(1);
        }
        if (!Game.IsProduction && process != null && process.Status == KTPlayDeeplink.OpeningStatus.Failed)
        {
            WarningMessageManager.Instance.ShowMessage(process.ToString());
        }
        while (process != null && process.Status == KTPlayDeeplink.OpeningStatus.InsideKTPlay)
        {
            yield return null;
        }
        
        MapController.Instance.Presenter.View.Hide();
    }

    public IEnumerator CoAnimateLastOpenedNonMissionTile()
    {
        // Before the first win or tile tap (a map loaded after an unwon battle) no tile has opened.
        if (!TilesStorage.Instance.CellCollection.TappedTiles.Any())
            yield break;
        ++showUnlockablesCoroutinesCount;
        MapController.Instance.MapViewer.GiveExpFromOpenedTiles();
        yield return StartCoroutine(MapController.Instance.MapViewer.CoAnimateLastOpenedTile());
        --showUnlockablesCoroutinesCount;
    }

    void OnLevelGained() { StartCoroutine(CoShowRankMenuOnLevelGained()); }

    IEnumerator CoShowRankMenuOnLevelGained()
    {
        while (MapController.Instance.MapViewer.IsAnimatingReward || !IsShowUnlockablesFinished)
        {
            yield return new WaitForSeconds(0.2f);
        }
        yield return StartCoroutine(CoShowRankGainedMenu());
    }

    IEnumerator CoShowRankGainedMenu()
    {
        if (isShowingRankGainedMenu) yield break;
        isShowingRankGainedMenu = true;
        while(RankStorage.Instance.NeedTakeReward)
        {
            yield return MenuManager.Instance.CoPresentMenuAndWaitUntilFinished<RankGainedMenu>();
        }
        isShowingRankGainedMenu = false;
    }

    IEnumerator CoShowSetCompletedMenu()
    {
        if (!SetManager.Instance.IsSetHaveMaxEarnedStars(SetManager.Instance.ActiveSet) ||
            SetManager.Instance.WasSetCompletedMenuShowed(SetManager.Instance.ActiveSet))
        {
            yield break;
        }
        yield return MenuManager.Instance.CoPresentMenuAndWaitUntilFinished<SetCompletedMenu>();
    }

    IEnumerator CoShowMigrationMenu()
    {
        if (Migration.Instance.PacksToRefund != 0)
        {
            yield return MenuManager.Instance.CoPresentMenuAndWaitUntilFinished<NewUpdateMenu>(m => m.Init(Migration.Instance.IsPayingUser, Migration.Instance.PacksToRefund));
        }
    }

    IEnumerator CoShowWeeklyEventWelcomeScreen()
    {
        if(WeeklyEventManager.Instance.NeedShowScreen)
        {
            yield return MenuManager.Instance.CoPresentMenuAndWaitUntilFinished<WeeklyEventWelcomeScreen>(null, MenuManager.PresentMenuOptions.HideAllMenus);
        }
    }

    IEnumerator CoShowWeeklyEventReward()
    {
        if(WeeklyEventManager.Instance.NeedShowRewardMenu && !WeeklyEventManager.Instance.EventData.EventButtonVisible)
        {
            yield return MenuManager.Instance.CoPresentMenuAndWaitUntilFinished<WeeklyEventMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus);
        }
    }

    IEnumerator CoShowOfferMenu()
    {
        var offerMenuAgressiveActivation = DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].RequireAgressiveBanner;
        if(offerMenuAgressiveActivation && Shop.Instance.ActiveShopBundle != BundleTypes.ShopBundleType.None)
        {
            offerMenuWasPresented = true;
            Debug.Log("MapLoader.CoShowOfferMenu:::");
            yield return MenuManager.Instance.CoPresentMenuAndWaitUntilFinished<OfferMenu>(m => m.InitActiveShopBundle(), MenuManager.PresentMenuOptions.HideAllMenus);
        }
    }

    public void OnLoadScreenFinished()
    {
        SyncManager.Instance.Synchronize();
        FacebookManager.FbRequests.LoadInbox();

        if(coWaitForUnlockablesAfterLoadScreen == null)
        {
            coWaitForUnlockablesAfterLoadScreen = StartCoroutine(CoWaitForUnlockablesAfterLoadScreen());
        }
    }

    private IEnumerator CoWaitForUnlockablesAfterLoadScreen()
    {
        while(!IsShowUnlockablesFinished)
        {
            yield return null;
        }

        HandleLaunchNotification();

        coWaitForUnlockablesAfterLoadScreen = null;
    }

    bool HandleLaunchNotification()
    {
        NotificationType notificationType = NotificationManager.Instance.LaunchNotificationToHandle;
        if (notificationType == NotificationType.None) return false;

        NotificationManager.Instance.SetLaunchNotificationHandled();
        switch (notificationType)
        {
            case NotificationType.ClaimTimeBox:
                if (!TimeBoxes.Instance.IsFeatureAvailable)
                    return false;
                PresentTimeBoxesMenu();
                return true;
            case NotificationType.PVPLeagueEnded:
            case NotificationType.PVPLeagueEndedSoon:
                if (PVPManager.Instance.PVPAvailabilityState != PVPManager.PVPAvailability.FightAvailable)
                    return false;
                PresentPVPMenu();
                return true;
            case NotificationType.EventStarted:
            case NotificationType.EventFinished:
            case NotificationType.NoOneEventTry:
                if (!WeeklyEventManager.Instance.IsFeatureAvailable)
                    return false;
                PresentWeeklyEventMenu();
                return true;
            case NotificationType.ShopBundleEnd:
                if(!offerMenuWasPresented && Shop.Instance.ActiveShopBundle != BundleTypes.ShopBundleType.None)
                {
                    offerMenuWasPresented = true;
                    PresentOfferMenu();
                    return true;
                }
                return false;
            case NotificationType.ValuePackEnd:
                if(Shop.Instance.ActiveValuePack != BundleTypes.ShopBundleType.None)
                {
                    PresentValuePacks();
                    return true;
                }
                return false;
        }
        return false;
    }

    void PresentValuePacks()
    {
        Debug.Log(":::::MapLoader.PresentValuePacks:::::::::::::::");
        if (!MenuManager.Instance.GetMenu<AssistantPackShopMenu>().IsShowing)
            MenuManager.Instance.Present<AssistantPackShopMenu>(m =>
            {
                m.Init(AssistantPackShopMenu.OpenState.ValuePack, false);
            }, MenuManager.PresentMenuOptions.HideAllMenus);
    }

    void PresentWeeklyEventMenu()
    {
        if (!MenuManager.Instance.GetMenu<WeeklyEventMenu>().IsShowing)
            MenuManager.Instance.Present<WeeklyEventMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus);
    }

    void PresentOfferMenu()
    {
        Debug.Log("MapLoader.PresentOfferMenu");
    }

    void PresentTimeBoxesMenu()
    {
        if (!MenuManager.Instance.GetMenu<TimeBoxesMenu>().IsShowing)
            MenuManager.Instance.Present<TimeBoxesMenu>(m => m.Init(), MenuManager.PresentMenuOptions.HideAllMenus);
    }

    void PresentPVPMenu()
    {
        if (!MenuManager.Instance.GetMenu<PVPMenu>().IsShowing)
            MenuManager.Instance.Present<PVPMenu>(m => m.Init(), MenuManager.PresentMenuOptions.HideAllMenus);
    }

    void OnAllMenusClosed()
    {
        foreach (var panel in questPanels)
        {
            StartCoroutine(panel.CoAnimateCompletedAndNewQuests());
        }
    }

    void ApplySafeAreaInset()
    {
        if (questPanels.Count >= 1)
        {
            int leftShift = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Left);
            questPanels[0].transform.SetLocalX(questPanels[0].transform.localPosition.x + leftShift);
        }

        if (questPanels.Count >= 2)
        {
            int rightShift = ScreenUtils.GetSafeAreaInsetForHUD(ScreenUtils.Edge.Right);
            questPanels[1].transform.SetLocalX(questPanels[1].transform.localPosition.x - rightShift);
        }
    }
}
