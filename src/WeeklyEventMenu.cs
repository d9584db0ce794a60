/*
 * Runs the weekly event window. Awake loads the localized labels, picks the holiday or regular
 * header, applies the current event type's texts, icons and colours, and wires the bottom panel's
 * buttons. Each time the menu is enabled it subscribes to WeeklyEventManager and event-data
 * notifications, requests leaderboard info, loads the Facebook friend list and lays out the view
 * for the current event state. OnDisable removes those same handlers. A start button asks the
 * manager to start a battle and shows a waiting indicator; when the start is authorized, a
 * foreground image fades in and the map for the event type loads.
 */
using System;
using DG.Tweening;
using Facebook.Unity;
using JetBrains.Annotations;
using Leaderboards;
using UnityEngine;
using UnityEngine.UI;

[UsedImplicitly]
internal class WeeklyEventMenu : WindowMenu
{
    /// <summary>
    /// Hands back no initializer and no post-present action, and leaves stopSavingState false, so
    /// this menu adds nothing to a saved menu state.
    /// </summary>
    public override void SaveState(out System.Action<CommonMenu> initializer, out System.Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        initializer = null;
        actionAfterPresent = null;
        stopSavingState = false;
    }
    
    /// <summary>
    /// Width of the global-kills bar when the goal is reached. The filler width is the completed
    /// fraction times this value, clamped to 0..320.
    /// </summary>
    private const int GlobalKillsCounterFillerWidth = 320;
    /// <summary>
    /// Holds zero. It serves as the scroll reset coordinate, the filler's sizeDelta height and the
    /// lower clamp for the filler width.
    /// </summary>
    private const int ScrollContentDefaultPosition = 0;
    [SerializeField]
    private TextV2 timerText;
    [SerializeField]
    private Image barFiller;
    [SerializeField]
    private TextV2 globalKillsCounter;
    [SerializeField]
    private WeeklyEventMenuPanelsController panels;
    [SerializeField]
    private WeeklyEventMenuFriendsPanelsConstoller friendsPanels;
    [SerializeField]
    private TextV2 nickText;
    [SerializeField]
    private TextV2 bestText;
    [SerializeField]
    private TextV2 totalText;
    [SerializeField]
    private TextV2 friendsNickText;
    [SerializeField]
    private TextV2 friendsBestText;
    [SerializeField]
    private TextV2 friendsTotalText;
    [SerializeField]
    private TextV2 globalEventGoalText;
    [SerializeField]
    private TextV2 wallMart;
    [SerializeField]
    private WeeklyEventBottomPanel bottomPanel;
    [SerializeField]
    private RectTransform scrollContent;
    [SerializeField] 
    private Animator animator;
    [SerializeField] 
    private RawImage fadeFg;
    [SerializeField]
    private Image barBackground;
    [SerializeField]
    private Mask barMask;
    [SerializeField]
    private TextV2 eventResults;
    [SerializeField]
    private SpriteHolder heads;
    [SerializeField]
    private SpriteHolder eventIcons;
    [SerializeField]
    private Image headImage;
    [SerializeField]
    private Image blood;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Image iconLight;
    [SerializeField]
    private TextV2 noFriendsText;
    [SerializeField]
    private TextV2 infoText;
    [SerializeField]
    private GameObject infoPanel;
    [SerializeField]
    private GameObject noFriendsPanel;
    [SerializeField]
    private RectTransform commonHead;
    [SerializeField]
    private WeeklyEventMenuXmasHead xmasHead;
    /// <summary>
    /// Event type whose visuals were last applied by ApplyEventType. OnEnable compares it with the
    /// live type and re-applies only when they differ.
    /// </summary>
    private WeeklyEventManager.EventTypes currentEventType;
    /// <summary>
    /// These prefixes stay empty until Awake fills them from localization.
    /// </summary>
    private string timeLeftPrefix = string.Empty;
    private string timeToStartPrefix = string.Empty;
    private string timeToClaimReward = string.Empty;
    private string eventResultsText = string.Empty;
    /// <summary>
    /// Picks the timer label prefix for the live event state. Inactive gives an empty prefix, so
    /// the timer text then begins with ": ". Any state value not listed throws.
    /// </summary>
    private string ActivePrefix
    {
        get
        {
            switch (WeeklyEventManager.Instance.EventData.EventState)
            {
                case WeeklyEventData.EventStates.Active:
                    return this.timeLeftPrefix;
                case WeeklyEventData.EventStates.RewardWaiting:
                    return this.timeToClaimReward;
                case WeeklyEventData.EventStates.Inactive:
                    return string.Empty;
                case WeeklyEventData.EventStates.Preparation:
                    return this.timeToStartPrefix;
                default:
                    throw new Exception();
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // The fullscreen close button closes the menu through the same RaiseMenuClosed path that
        // CloseWeeklyEventMenu uses.
        FullscreenCloseButtonClicked.AddListener(this.RaiseMenuClosed);
        // Format string; UpdateLeaderBoardCacheReferenses fills its {0} with TotalUsers.
        eventResultsText = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.eventResult");
        nickText.text = LocalizationManager.Instance.Get("weeklyevent.menu.nick");
        bestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
        totalText.text = LocalizationManager.Instance.Get("weeklyevent.menu.total");
        friendsNickText.text = LocalizationManager.Instance.Get("weeklyevent.menu.nick");
        friendsBestText.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
        friendsTotalText.text = LocalizationManager.Instance.Get("weeklyevent.menu.total");

        noFriendsText.text = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.noFriends");
        this.timeLeftPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.timeLeft");
        this.timeToStartPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.timeToStart");
        this.timeToClaimReward = LocalizationManager.Instance.Get("weeklyevent.menu.timeToClaimReward");

        // Only one header is visible at a time: the Xmas header during the Xmas period, the common
        // one otherwise.
        if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            commonHead.gameObject.SetActive(false);
            xmasHead.gameObject.SetActive(true);
        }
        else
        {
            commonHead.gameObject.SetActive(true);
            xmasHead.gameObject.SetActive(false);
        }

        // The type is recorded before the visuals are applied, so OnEnable can later tell whether
        // the event type changed while the menu was hidden.
        this.currentEventType = WeeklyEventManager.Instance.EventData.EventType;
        this.ApplyEventType();
        // Paid start: builds a coin cost equal to StartCost. Only if TrySpendCurrency returns true
        // does it show the waiting indicator and request the battle. The coins are removed with
        // RemoveCurrency in WeeklyEventManager_StartEventBattleAuthorized when the start is not
        // free.
        bottomPanel.OnPaidStartButtonClicked.AddListener(() =>
        {
            var cost = new QuestReward();
            cost.Currencies[InGameCurrencies.Coins] = WeeklyEventManager.Instance.EventData.StartCost;
            if (!Billing.ShopUtils.TrySpendCurrency(cost, true, false))
            {
                return;
            }
                
            Instance_StartWaitingIndicator();
            WeeklyEventManager.Instance.RequestStartEventBattle();

        });
        // Free start: turns off local writes on sync before requesting the battle.
        // WeeklyEventManager_StartEventBattleFailed turns them back on.
        bottomPanel.OnFreeStartButtonClicked.AddListener(() =>
        {
            Instance_StartWaitingIndicator();                
            SyncManager.Instance.IsAllowedToWriteLocalOnSync = false;                
            WeeklyEventManager.Instance.RequestStartEventBattle();
        });

        // Runs leaderboard authentication with an empty follow-up action, so nothing happens here
        // after it succeeds.
        bottomPanel.OnGCLoginButtonClicked.AddListener(() =>
        {
            LeaderboardService.Instance.AuthenticateAndExecuteActionOrShowWarning(() =>
            {
            });
        });
        bottomPanel.OnFBLoginButtonClicked.AddListener(() =>
        {
            FacebookManager.FbLogin.LoginWithDefaultReadPermissions();
        });

        // Overall tab: shows the leaderboard panels when there is any top entry or the player has
        // at least one attempt, otherwise the info panel. Both friends views are hidden in either
        // case. This is the same test as isWeInTop in UpdateLeaderBoardCacheReferenses.
        bottomPanel.OnOverallButtonClicked.AddListener(() =>
        {
            if ((WeeklyEventManager.Instance.Top != null && WeeklyEventManager.Instance.Top.Length > 0) || (WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0))
            {
                panels.gameObject.SetActive(true);
            }
            else
            {
                infoPanel.gameObject.SetActive(true);
            }
            friendsPanels.gameObject.SetActive(false);
            noFriendsPanel.gameObject.SetActive(false);
        });
        // Friends tab: shows the friends list only if there is at least one friend result,
        // otherwise the no-friends panel. Both overall views are hidden.
        bottomPanel.OnFriendsButtonClicked.AddListener(() =>
        {
            if (WeeklyEventManager.Instance.FbFriendsResults != null && WeeklyEventManager.Instance.FbFriendsResults.Count > 0)
            {
                friendsPanels.gameObject.SetActive(true);
            }
            else
            {
                noFriendsPanel.gameObject.SetActive(true);
            }
            infoPanel.gameObject.SetActive(false);
            panels.gameObject.SetActive(false);
        });

        // Subscribed in Awake and removed in OnDestroy rather than in OnEnable and OnDisable, so
        // login changes are heard even while the menu is disabled.
        FacebookManager.FbLogin.SessionStateChanged += OnFBSessionStateChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        FacebookManager.FbLogin.SessionStateChanged -= OnFBSessionStateChanged;
    }

    /// <summary>
    /// After a Facebook login change it switches back to the overall panels, but only when there is
    /// leaderboard data to show. Otherwise it leaves the visible panels unchanged.
    /// </summary>
    private void OnFBSessionStateChanged(FbLogin.LoginState state)
    {
        if ((WeeklyEventManager.Instance.Top != null && WeeklyEventManager.Instance.Top.Length > 0) || (WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0))
        {
            panels.gameObject.SetActive(true);
            friendsPanels.gameObject.SetActive(false);
        } 
    }
    
    /// <summary>
    /// Each subscription here has a matching unsubscription in OnDisable. That pairing keeps
    /// handlers from stacking up when the menu is shown more than once.
    /// </summary>
    private void OnEnable()
    {
        WeeklyEventManager.Instance.LeaderBoardMenuShown();
        if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            SoundManager.Instance.TryPlayOn<SoundsMap>(m =>
            {
                m.XmasBells();
            });
        }
        // Re-applies visuals only when the event type has changed since Awake or since the last
        // time the menu was shown.
        if (this.currentEventType != WeeklyEventManager.Instance.EventData.EventType)
        {
            this.currentEventType = WeeklyEventManager.Instance.EventData.EventType;
            this.ApplyEventType();
        }
        // Refreshes the displayed start price on every show, since StartCost is read from the live
        // event data.
        bottomPanel.SetStartCost.SetCost(InGameCurrencies.Coins, WeeklyEventManager.Instance.EventData.StartCost);

        WeeklyEventManager.Instance.MeUpdated += this.WeeklyEventManager_MeUpdated;
        WeeklyEventManager.Instance.TopUpdated += this.WeeklyEventManager_TopUpdated;

        WeeklyEventManager.Instance.StartEventBattleAuthorized += this.WeeklyEventManager_StartEventBattleAuthorized;
        WeeklyEventManager.Instance.StartEventBattleAuthorizeFail += WeeklyEventManager_StartEventBattleFailed;

        WeeklyEventManager.Instance.EventData.TimerUpdated += this.EventData_TimerUpdated;
        WeeklyEventManager.Instance.EventData.EventStateChanged += this.UpdateMenuView;
        WeeklyEventManager.Instance.StartWaitingIndicator += Instance_StartWaitingIndicator;
        WeeklyEventManager.Instance.StopWaitingIndicator += Instance_StopWaitingIndicator;
        WeeklyEventManager.Instance.GiveRewardForParticipationInEvent += Instance_GiveRewardForParticipationInEvent;
        WeeklyEventManager.Instance.CloseWeeklyEventMenu += Instance_CloseWeeklyEventMenu;

        // The requests below answer asynchronously; their results arrive through the MeUpdated and
        // TopUpdated handlers subscribed above.
        WeeklyEventManager.Instance.RequestLeaderBoardInfo();

        FacebookManager.FbFriends.LoadFriendList();
                             
        // Lays out the view once for the current state, because EventStateChanged fires only on
        // later changes.
        UpdateMenuView(WeeklyEventManager.Instance.EventData.EventState);
    }

    private void Instance_CloseWeeklyEventMenu()
    {
        RaiseMenuClosed();
    }

    /// <summary>
    /// Opens the reward menu and passes it the player's position and the global kill count.
    /// </summary>
    private void Instance_GiveRewardForParticipationInEvent(int position, int globalKills)
    {
        MenuManager.Instance.Present<WeeklyEventRewardMenu>(m =>
        {
            m.Init(position, globalKills);
        }, MenuManager.PresentMenuOptions.None);
    }

    /// <summary>
    /// Undoes the sync write block set by the free start button and hides the waiting indicator.
    /// </summary>
    private void WeeklyEventManager_StartEventBattleFailed()
    {
        SyncManager.Instance.IsAllowedToWriteLocalOnSync = true;
        Instance_StopWaitingIndicator();
    }

    private void OnDisable()
    {
        // Checks SoundManager.Instance for null before use. The bells are stopped on every
        // disable, whether or not it is the Xmas period.
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.TryPlayOn<SoundsMap>(m =>
            {
                m.StopXmasBells();
            });                
        }
        WeeklyEventManager.Instance.MeUpdated -= this.WeeklyEventManager_MeUpdated;
        WeeklyEventManager.Instance.TopUpdated -= this.WeeklyEventManager_TopUpdated;
        
        WeeklyEventManager.Instance.StartEventBattleAuthorized -= this.WeeklyEventManager_StartEventBattleAuthorized;
        WeeklyEventManager.Instance.StartEventBattleAuthorizeFail -= WeeklyEventManager_StartEventBattleFailed;

        WeeklyEventManager.Instance.EventData.TimerUpdated -= this.EventData_TimerUpdated;
        WeeklyEventManager.Instance.EventData.EventStateChanged -= this.UpdateMenuView;
        WeeklyEventManager.Instance.StartWaitingIndicator -= Instance_StartWaitingIndicator;
        WeeklyEventManager.Instance.StopWaitingIndicator -= Instance_StopWaitingIndicator;
        WeeklyEventManager.Instance.GiveRewardForParticipationInEvent -= Instance_GiveRewardForParticipationInEvent;
        WeeklyEventManager.Instance.CloseWeeklyEventMenu -= Instance_CloseWeeklyEventMenu;
    }

    /// <summary>
    /// The waiting indicator is the fadeFg overlay together with an animator clip. Stopping it
    /// hides the overlay and returns the animator to idle.
    /// </summary>
    private void Instance_StopWaitingIndicator()
    {
        fadeFg.gameObject.SetActive(false);
        animator.Play(ClipData.HashIdle);
    }

    private void Instance_StartWaitingIndicator()
    {
        fadeFg.gameObject.SetActive(true);
        animator.Play(ClipData.HashGreen);
    }

    /// <summary>
    /// Moves fadeFg under the menu's parent (keeping its world position) and makes it the last
    /// sibling, so it draws over the menu and its siblings. It then fades to full alpha over 0.5 s
    /// with OutQuad. Only after the fade completes does it load the map for the event type;
    /// unlisted types fall back to LoadBattle(null).
    /// </summary>
    private void StartBattle()
    {
        fadeFg.transform.SetParent(this.transform.parent, true);
        fadeFg.transform.SetAsLastSibling();
        fadeFg.gameObject.SetActive(true);
        fadeFg.DOFade(1f, 0.5f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            switch (WeeklyEventManager.Instance.EventData.EventType)
            {
                case WeeklyEventManager.EventTypes.CornFarm:
                    MapController.Instance.LoadCornFarmEvent();
                    break;
                case WeeklyEventManager.EventTypes.WallMart:
                    MapController.Instance.LoadWallMartEvent();
                    break;
                case WeeklyEventManager.EventTypes.Rage:
                    MapController.Instance.LoadRageEvent();
                    break;
                case WeeklyEventManager.EventTypes.Xmas:
                    MapController.Instance.LoadXmasEvent();
                    break;
                default:
                    MapController.Instance.LoadBattle(null);
                    break;
            }
        });
    }

    /// <summary>
    /// For a paid start the coins are removed here, after authorization. A free start skips the
    /// charge.
    /// </summary>
    private void WeeklyEventManager_StartEventBattleAuthorized(bool free)
    {
        if (!free)
        {
            MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, WeeklyEventManager.Instance.EventData.StartCost);
        }
        this.StartBattle();
    }

    /// <summary>
    /// The text is "prefix: duration", with GetDurationText given 2 as its second argument. For
    /// example, in the Active state it is the time-left prefix followed by the remaining time.
    /// </summary>
    private void EventData_TimerUpdated(TimeSpan currentTime)
    {
        this.timerText.text = string.Format("{0}: {1}", ActivePrefix, TimeUtils.GetDurationText(currentTime, 2));
    }
    
    /// <summary>
    /// The state argument is not used; the switch reads the live EventState instead. RewardWaiting
    /// and Inactive show the same layout: no timer, no goal text, results visible. Preparation
    /// hides the filler but keeps the goal. When the player is authenticated, every call also
    /// requests the reward.
    /// </summary>
    private void UpdateMenuView(WeeklyEventData.EventStates state)
    {
        this.UpdateLeaderBoardCacheReferenses();
        switch (WeeklyEventManager.Instance.EventData.EventState)
        {
            case WeeklyEventData.EventStates.Active:
                this.timerText.gameObject.SetActive(true);
                this.barFiller.gameObject.SetActive(true);
                this.globalKillsCounter.gameObject.SetActive(true);
                this.barBackground.enabled = true;
                this.barMask.gameObject.SetActive(true);
                this.eventResults.gameObject.SetActive(false);
                this.globalEventGoalText.gameObject.SetActive(true);
                blood.gameObject.SetActive(false);
                break;
            case WeeklyEventData.EventStates.RewardWaiting:
                this.timerText.gameObject.SetActive(false);
                this.barFiller.gameObject.SetActive(true);
                this.globalKillsCounter.gameObject.SetActive(true);
                this.barBackground.enabled = false;
                this.barMask.gameObject.SetActive(false);
                this.eventResults.gameObject.SetActive(true);
                this.globalEventGoalText.gameObject.SetActive(false);
                blood.gameObject.SetActive(true);
                break;
            case WeeklyEventData.EventStates.Inactive:
                this.timerText.gameObject.SetActive(false);
                this.barFiller.gameObject.SetActive(true);
                this.globalKillsCounter.gameObject.SetActive(true);
                this.barBackground.enabled = false;
                this.barMask.gameObject.SetActive(false);
                this.eventResults.gameObject.SetActive(true);
                this.globalEventGoalText.gameObject.SetActive(false);
                blood.gameObject.SetActive(true);
                break;
            case WeeklyEventData.EventStates.Preparation:
                this.timerText.gameObject.SetActive(false);
                this.barFiller.gameObject.SetActive(false);
                this.globalKillsCounter.gameObject.SetActive(true);
                this.barBackground.enabled = false;
                this.barMask.gameObject.SetActive(false);
                this.eventResults.gameObject.SetActive(false);
                this.globalEventGoalText.gameObject.SetActive(true);
                blood.gameObject.SetActive(true);
                break;
        }
        if (LeaderboardService.Instance.IsAuthenticated)
        {
            WeeklyEventManager.Instance.RequestReward();
        }
    }

    private void WeeklyEventManager_MeUpdated()
    {
        this.UpdateLeaderBoardCacheReferenses();
    }

    private void WeeklyEventManager_TopUpdated()
    {
        this.UpdateLeaderBoardCacheReferenses();
    }

    /// <summary>
    /// Refreshes the results text, the choice of panels and the kill bar from the manager's cached
    /// leaderboard data. Example: 250,000 kills of a 1,000,000 goal gives a fill of 0.25 and a
    /// filler width of 80. A fill of 1.5 gives 480, which is clamped to 320. It also resets the
    /// scroll to the top and hides both friends views, so any leaderboard update switches back to
    /// the overall view.
    /// </summary>
    private void UpdateLeaderBoardCacheReferenses()
    {
        // True when the player has at least one attempt or the top list has any entry. It does not
        // check that the player is actually in the top list.
        var isWeInTop = (WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0) || (WeeklyEventManager.Instance.Top != null && WeeklyEventManager.Instance.Top.Length > 0);
        // Both values are cast to float. A zero goal with any kills gives infinity, which the
        // clamp below turns into the full width.
        var fill = (float)WeeklyEventManager.Instance.GlobalKills / (float)WeeklyEventManager.Instance.EventData.KillsToComplete;
        this.eventResults.text = string.Format(this.eventResultsText, WeeklyEventManager.Instance.TotalUsers);
        infoPanel.gameObject.SetActive(!isWeInTop);
        panels.gameObject.SetActive(isWeInTop);
        friendsPanels.gameObject.SetActive(false);
        noFriendsPanel.gameObject.SetActive(false);
        scrollContent.anchoredPosition = new Vector2(ScrollContentDefaultPosition, ScrollContentDefaultPosition);
        var newFillSize = new Vector2(GlobalKillsCounterFillerWidth * fill, ScrollContentDefaultPosition);
        if (newFillSize.x < ScrollContentDefaultPosition)
        {
            newFillSize.x = ScrollContentDefaultPosition;
        }
        if (newFillSize.x > GlobalKillsCounterFillerWidth)
        {
            newFillSize.x = GlobalKillsCounterFillerWidth;
        }
        barFiller.rectTransform.sizeDelta = newFillSize;
        globalKillsCounter.text = NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Instance.GlobalKills);
    }

    /// <summary>
    /// Builds localization keys and the sprite name from the enum name. Rage, for example, reads
    /// "weeklyevent.menu.RageInfo", "weeklyevent.menu.Rage" and the sprite "Rage_banner". The
    /// colours are looked up by event type.
    /// </summary>
    private void ApplyEventType()
    {
        this.globalEventGoalText.text = string.Format(
            "{0}: {1}", 
            LocalizationManager.Instance.Get("weeklyevent.menu.globalEventGoal"), 
            NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Instance.EventData.KillsToComplete)
            );

        infoText.text = LocalizationManager.Instance.Get(
            string.Format(
                "weeklyevent.menu.{0}Info",
                this.currentEventType));
        headImage.sprite = heads.GetSprite(currentEventType.ToString() + "_banner");

        var eventIcon = string.Empty;

        // Icon priority: the Halloween period wins over Xmas, which wins over the Rage type.
        // Everything else gets the common icon.
        if (WeeklyEventManager.Instance.ItsTimeToHalloween())
        {
            eventIcon = "halloween";
        }
        else if (WeeklyEventManager.Instance.ItsTimeToXmas())
        {
            eventIcon = "xmas";
        }
        else if (currentEventType == WeeklyEventManager.EventTypes.Rage)
        {
            eventIcon = "rage";
        }
        else
        {
            eventIcon = "common";
        }

        icon.sprite = eventIcons.GetSprite(eventIcon);
        icon.SetNativeSize();
        iconLight.gameObject.SetActive(currentEventType == WeeklyEventManager.EventTypes.Rage);
        globalKillsCounter.color = Colors.WeeklyEventPrimaryColors[this.currentEventType];
        blood.color = Colors.WeeklyEventMenuBloodColors[this.currentEventType];
        wallMart.text = LocalizationManager.Instance.Get(string.Format("weeklyevent.menu.{0}", this.currentEventType));
        wallMart.color = Colors.WeeklyEventPrimaryColors[this.currentEventType];
        this.timerText.color = Colors.WeeklyEventColors[this.currentEventType];
        this.globalEventGoalText.color = Colors.WeeklyEventColors[this.currentEventType];
        this.eventResults.color = Colors.WeeklyEventColors[this.currentEventType];
        // Rage events hide the battle deck button in both the overall and the friends panels;
        // every other type shows it.
        var enableBattleDeckButton = currentEventType != WeeklyEventManager.EventTypes.Rage;
        panels.IsShowBattleDeckButtonEnabled = enableBattleDeckButton;
        friendsPanels.IsShowBattleDeckButtonEnabled = enableBattleDeckButton;
    }

}
