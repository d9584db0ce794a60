/*
 * Drives the weekly event screen's bottom bar. It localizes its labels once, exposes its buttons'
 * click events to outside code, and keeps section switchers showing the right start button, login
 * prompts and filter tab. Awake subscribes to top, me and authentication updates for the object's
 * whole lifetime, and OnDestroy removes those subscriptions. OnEnable subscribes to event-state,
 * timer and Facebook session changes only while enabled, then calls each handler once so the panel
 * matches the current state without waiting for the next event. A coroutine started on enable
 * rewrites the free-attempts text once per wait.
 */
using System;
using System.Collections;
using Leaderboards;
using UnityEngine;
using UnityEngine.UI;

internal class WeeklyEventBottomPanel : MonoBehaviour
{
    [SerializeField]
    private SectionSelector faceBookLoginSwitcher;
    [SerializeField]
    private SectionSelector faceBookFilterSwitcher;
    [SerializeField]
    private SectionSelector gameCenterLoginSwitcher;
    [SerializeField]
    private SectionSelector startButtonSwitcher;
    [SerializeField]
    private RectTransform inactivePanel;
    [SerializeField]
    private Button freeStartButton;
    [SerializeField]
    private Button paidStartButton;
    [SerializeField]
    private Button gameCenterLoginButton;
    [SerializeField]
    private TextV2 freeStartButtonPlaceHolder;
    [SerializeField]
    private TextV2 freeStartButtonText;
    [SerializeField]
    private TextV2 gameCenterLoginPlaceHolder;
    [SerializeField]
    private TextV2 gameCenterLoginText;
    [SerializeField]
    private TextV2 paidStartButtonPlaceHolder;
    [SerializeField]
    private CostNameplate paidStartButtonCostNameplate;
    [SerializeField]
    private Button overallButton;
    [SerializeField]
    private Button friendsButton;
    [SerializeField]
    private Button faceBookLoginButton;
    [SerializeField]
    private TextV2 overallButtonPlaceHolder;
    [SerializeField]
    private TextV2 overallButtonText;
    [SerializeField]
    private TextV2 friendsButtonPlaceHolder;
    [SerializeField]
    private TextV2 friendsButtonText;
    [SerializeField]
    private TextV2 faceBookLoginButtonPlaceHolder;
    [SerializeField]
    private TextV2 faceBookLoginButtonText;
    [SerializeField]
    private TextV2 totalSurvivorsText;
    [SerializeField]
    private TextV2 totalSurvivorsNumber;
    [SerializeField]
    private TextV2 eventTimerText;

    /// <summary>
    /// Localized prefix cached in Awake so SetFreeTriesLeft, which runs once per coroutine tick,
    /// does not look it up each time.
    /// </summary>
    private string freeTriesLeftLocal = string.Empty;
    private string timerText = string.Empty;

    /// <summary>
    /// Shared "Filter:" caption written to both the overall and friends placeholders.
    /// </summary>
    private string filterText = string.Empty;

    /// <summary>
    /// Outside code adds listeners here; the overall and friends buttons also carry the
    /// tab-switching listeners added in Awake.
    /// </summary>
    public Button.ButtonClickedEvent OnFreeStartButtonClicked
    {
        get
        {
            return freeStartButton.onClick;
        }
    }

    public Button.ButtonClickedEvent OnPaidStartButtonClicked
    {
        get
        {
            return paidStartButton.onClick;
        }
    }

    public Button.ButtonClickedEvent OnGCLoginButtonClicked
    {
        get
        {
            return gameCenterLoginButton.onClick;
        }
    }

    public Button.ButtonClickedEvent OnOverallButtonClicked
    {
        get
        {
            return overallButton.onClick;
        }
    }

    public Button.ButtonClickedEvent OnFriendsButtonClicked
    {
        get
        {
            return friendsButton.onClick;
        }
    }

    public Button.ButtonClickedEvent OnFBLoginButtonClicked
    {
        get
        {
            return faceBookLoginButton.onClick;
        }
    }

    /// <summary>
    /// Despite being a property, it only returns the paid button's nameplate, so callers set the
    /// retry cost on it directly.
    /// </summary>
    public CostNameplate SetStartCost
    {
        get
        {
            return paidStartButtonCostNameplate;
        }
    }

    private void Awake()
    {
        freeStartButtonText.text = LocalizationManager.Instance.Get("gui.btn.play");
        // The key takes a "gpg" segment on Android and "gc" elsewhere, so each platform gets its
        // own placeholder text.
        gameCenterLoginPlaceHolder.text = LocalizationManager.Instance.Get(string.Format("gui.menu.weeklyEvent.main.bottomPanel.{0}LoginPlaceHolder", Utils.Platform.IsAndroid ? "gpg" : "gc"));
        gameCenterLoginText.text = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.bottomPanel.gcLoginText");
        paidStartButtonPlaceHolder.text = String.Format("{0}:", LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.bottomPanel.retry"));

        freeTriesLeftLocal = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.bottomPanel.freeTriesLeft");
        timerText = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.bottomPanel.timer");

        filterText = String.Format("{0}:", LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.bottomPanel.filter"));
        overallButtonPlaceHolder.text = filterText;
        overallButtonText.text = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.bottomPanel.overall");
        friendsButtonPlaceHolder.text = filterText;
        friendsButtonText.text = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.bottomPanel.friends");
        faceBookLoginButtonPlaceHolder.text = String.Format("{0}:", LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.bottomPanel.friendsResult"));
        faceBookLoginButtonText.text = LocalizationManager.Instance.Get("gui.btn.fblogin");
        totalSurvivorsText.text = LocalizationManager.Instance.Get("gui.menu.weeklyEvent.main.bottomPanel.totalSurvivors");

        // These blanks and the "0" count are placeholders until OnEnable calls the update
        // handlers.
        freeStartButtonPlaceHolder.text = string.Empty;
        eventTimerText.text = string.Empty;
        totalSurvivorsNumber.text = "0";
        // Overall selects filter section 0 and friends selects section 1;
        // Instance_SessionStateChanged resets the filter to 0 on every session or event-state
        // change.
        overallButton.onClick.AddListener(() =>
                                              {
                                                  faceBookFilterSwitcher.ActiveSectionIndex = 0;
                                              });
        friendsButton.onClick.AddListener(() =>
                                              {
                                                  faceBookFilterSwitcher.ActiveSectionIndex = 1;
                                              });
        // Subscribed here rather than in OnEnable, so these updates still reach the panel while it
        // is disabled; OnDestroy is their only unsubscription.
        WeeklyEventManager.Instance.TopUpdated += Instance_TopUpdated;
        WeeklyEventManager.Instance.MeUpdated += Instance_MeUpdated;
        LeaderboardService.Instance.AuthenticationChanged += Instance_AuthenticationChanged;
    }

    private void Instance_TopUpdated()
    {
        totalSurvivorsNumber.text = WeeklyEventManager.Instance.TotalUsers.ToString();
    }

    private void Instance_AuthenticationChanged()
    {
        // Section 1 while authenticated, section 0 otherwise.
        gameCenterLoginSwitcher.ActiveSectionIndex = LeaderboardService.Instance.IsAuthenticated ? 1 : 0;
    }

    private void Instance_MeUpdated()
    {
        // The start button is refreshed first, then the tries text, both from the same manager
        // state.
        SetStartButton();
        SetFreeTriesLeft(WeeklyEventManager.Instance.TimeToResetFreeAttempts);
    }

    /// <summary>
    /// Builds "prefix: left/perDay" plus an optional countdown, e.g. 2 left of 3 per day with
    /// TimeSpan.MinValue gives "prefix: 2/3" with no parentheses.
    /// </summary>
    private void SetFreeTriesLeft(TimeSpan timeToRestoreAttempts)
    {
        string s = string.Empty;
        // TimeSpan.MinValue serves as the no-countdown value; any larger span appends the
        // formatted time in parentheses.
        if (timeToRestoreAttempts > TimeSpan.MinValue)
        {
            s = " (" + TimeUtils.GetFormatTimerTextHMS(timeToRestoreAttempts) + ")";
        }
        freeStartButtonPlaceHolder.text = string.Format("{0}: {1}/{2}{3}", freeTriesLeftLocal, WeeklyEventManager.Instance.FreeAttemptsLeft, WeeklyEventManager.Instance.EventData.FreeAttemptsPerDay, s);
    }

    private void SetStartButton()
    {
        // Section 0 (free start) while at least one free attempt remains, section 1 (paid start)
        // at zero or below.
        startButtonSwitcher.ActiveSectionIndex = WeeklyEventManager.Instance.FreeAttemptsLeft > 0 ? 0 : 1;
    }

    private void OnDestroy()
    {
        WeeklyEventManager.Instance.TopUpdated -= Instance_TopUpdated;
        WeeklyEventManager.Instance.MeUpdated -= Instance_MeUpdated;
        LeaderboardService.Instance.AuthenticationChanged -= Instance_AuthenticationChanged;
    }

    private void OnEnable()
    {
        // Handlers are subscribed before the initial calls below, so a change raised during those
        // calls is still delivered.
        WeeklyEventManager.Instance.EventData.EventStateChanged += EventData_EventStateChanged;
        WeeklyEventManager.Instance.EventData.TimerToNextEvent += EventData_TimerToNextEvent;
        FacebookManager.FbLogin.SessionStateChanged += Instance_SessionStateChanged;
        Instance_TopUpdated();
        Instance_AuthenticationChanged();
        // EventData_EventStateChanged also re-runs the Facebook session handler, because the login
        // switcher depends on the event state.
        EventData_EventStateChanged(WeeklyEventManager.Instance.EventData.EventState);
        Instance_SessionStateChanged(FacebookManager.FbLogin.State);
        Instance_MeUpdated();
        // A new timer coroutine is started on each enable.
        StartCoroutine(FreeAttemptsRestoreTimer());
    }

    /// <summary>
    /// Removes only the OnEnable subscriptions; the Awake ones stay until OnDestroy.
    /// </summary>
    private void OnDisable()
    {
        WeeklyEventManager.Instance.EventData.EventStateChanged -= EventData_EventStateChanged;
        WeeklyEventManager.Instance.EventData.TimerToNextEvent -= EventData_TimerToNextEvent;
        FacebookManager.FbLogin.SessionStateChanged -= Instance_SessionStateChanged;
    }

    private IEnumerator FreeAttemptsRestoreTimer()
    {
        while (true)
        {
            SetFreeTriesLeft(WeeklyEventManager.Instance.TimeToResetFreeAttempts);
            yield return WaitFor.Second;
        }
    }

    private void EventData_TimerToNextEvent(TimeSpan obj)
    {
        // Writes "timer label: duration", rebuilt from the span passed with each timer event.
        eventTimerText.text = String.Format("{0}: {1}", timerText, TimeUtils.GetDurationText(obj, 2));
    }

    private void EventData_EventStateChanged(WeeklyEventData.EventStates obj)
    {
        // The inactive overlay covers the panel in every state except Active.
        inactivePanel.gameObject.SetActive(obj != WeeklyEventData.EventStates.Active);
        Instance_SessionStateChanged(FacebookManager.FbLogin.State);
    }

    private void Instance_SessionStateChanged(FbLogin.LoginState obj)
    {
        // Every session or event-state change snaps the filter back to the overall tab.
        faceBookFilterSwitcher.ActiveSectionIndex = 0;
        // In Preparation the login switcher gets index -1 whatever the login state; otherwise it
        // gets section 1 when logged in and section 0 for any other login state.
        faceBookLoginSwitcher.ActiveSectionIndex = WeeklyEventManager.Instance.EventData.EventState == WeeklyEventData.EventStates.Preparation
                                                       ? -1
                                                       : obj == FbLogin.LoginState.LoggedIn ? 1 : 0;
    }
}
