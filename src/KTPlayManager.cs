using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Leaderboards;
using UnityEngine;

public class KTPlayManager : CommonReader, SaveGame.ISaveable, IKTPlayManager
{
    public const string SetDiscussionPrefix = "SetDiscussion_";

    private enum LogInOutOperation
    {
        None,
        Login,
        Logout
    }

    private static KTPlayManager instance = new KTPlayManager();

    private KTPlay ktpComponent;

    private List<string> rewards = new List<string>();

    private bool wasSuccessLoginBeforeUseKtplay = false;

    private Queue<LogInOutOperation> logInOutOperations = new Queue<LogInOutOperation>();
    private Coroutine delayedDisappear = null;
    private Dictionary<string, string> gameDeepLinkToKTplayID = new Dictionary<string, string>();

    private KTPlayManager()
    : base("KTPlayManager_")
    {
        Deeplink = new KTPlayDeeplink(this);
    }

    public event Action ActivityNotificationChanged = () => { };
    public event Action NowAvailableChanged = () => { };
    public event Action NowKTPlayShowingChanged = () => { };

    public static KTPlayManager Instance
    { 
        get { return instance; } 
    }

    private bool TryShowAfterBecomeEnabled { get; set; }
    private bool ProcessLogInOutAfterBecomeAvailable { get; set; }
    public bool NowKTPlayEnabled { get; private set; }
    public bool NowKTPlayShowing { get; private set; }
    private bool ForceQuit { get; set; }
    private bool RequirePopups { get; set; }
    public KTPlayDeeplink Deeplink { get; private set; }
    public Dictionary<string, string> GameDeepLinkToKTplayID
    {
        get { return gameDeepLinkToKTplayID; }
    }
    private bool CanUpdateProfileOnLogin { get; set; }

    public bool ObjectInstantiated
    {
        get { return ktpComponent != null; }
    }

    public bool NowKTPLayIsLoggedIn { get; private set; }

    public bool WasSuccessLoginBeforeShow
    {
        get
        {
            return wasSuccessLoginBeforeUseKtplay;
        }
    }

    public bool NeedActivityNotification { get; private set; }

    public bool IsFeatureAvailable
    {
        get
        {
            if (Utils.Platform.IsWSA)
            {
                return false;
            }

            var currentStars = MissionsStorage.Instance.GetTotalEarnedStars();
            var unlockStars = WebConfigParams.Instance.KTPlayUnlockStars;
            return currentStars >= unlockStars;
        }
    }

    public bool SupportedEnviroment
    {
        get
        {
            var result = false;
            #if (UNITY_IOS)
            result = true;
            #elif (UNITY_ANDROID)
            result = true;
            #endif

            return result && 
                (LeaderboardService.Instance.IsGameCenter || LeaderboardService.Instance.IsGooglePlayGames);
        }
    }

    public static void Log(string msg, bool warn = false)
    {
        if (Game.IsProduction) return;

        if (warn)
            Debug.LogWarning(string.Format("[{0}] KTPlay WARNING: {1}", Game.Ticks, msg));
        else
            Debug.Log(string.Format("[{0}] KTPlay: {1}", Game.Ticks, msg));
    }

    public KTPlayStarter InstantiateKTP()
    {
        KTPlay.SetNotificationEnabled(false);
        GameObject go = new GameObject("KTPlay");
        go.gameObject.SetActive(false);
        GameObject.DontDestroyOnLoad(go);
        ktpComponent = go.AddComponent<KTPlay>();
        KTPlayStarter starter = go.AddComponent<KTPlayStarter>();
        return starter;
    }

    public void TryInstantiateKTplayObject(KTPlayStarter.OnCompleteBehaviour onComplete)
    {
        if (!SupportedEnviroment) return;

        if (ObjectInstantiated)
        {
            Log("Instantiating. Already have ktplay object");
            return;
        }

        if (Game.Instance == null)
        {
            Log("Instantiating. Game instance == null", true);
            return;
        }

        KTPlayStarter starter = InstantiateKTP();

        switch (onComplete)
        {
            case KTPlayStarter.OnCompleteBehaviour.LBLoginBeforeTryShow:
                starter.InitLBLoginBeforeTryShow();
                break;
            case KTPlayStarter.OnCompleteBehaviour.LoginIfNeeded:
                starter.Init();
                break;
            default:
                throw new Exception(
                    "TryInstantiateKTplayObject. Unexpected onComplete type: " + onComplete);
        }
        starter.gameObject.SetActive(true);
    }

    public void CompleteInitialization()
    {
        Log("CompleteInitialization()");

        NowKTPlayEnabled = KTPlay.IsEnabled();
        NowKTPlayShowing = KTPlay.IsShowing();
        NowKTPLayIsLoggedIn = KTAccountManager.isLoggedIn();

        SceneSwitcher.Instance.BeforeSceneLoad += OnBeforeSceneLoad;

        KTAccountManager.SetLoginStatusChangeDelegate(OnLoginStatusChange);
        KTPlay.SetViewDidAppearDelegate(OnDidAppear);
        KTPlay.SetViewDidDisappearDelegate(OnDidDisAppear);
        KTPlay.SetAvailabilityChangedDelegate(OnAvailabilityChanged);
        KTPlay.SetDidDispatchRewardsDelegate(RewardsDelegate);
        KTPlay.SetActivityStatusChangedDelegate(OnActivityStatusChaged);

        GC_OnAuthenticationChanged();
        LeaderboardService.Instance.AuthenticationChanged += GC_OnAuthenticationChanged;
    }

    public void RequestShow()
    {
        if(!SupportedEnviroment)
        {
            Log("RequestShow. SupportedEnviroment = false. Return.");
            return;
        }

        if (NowKTPlayShowing)
        {
            Log("RequestShow. NowKTPlayShowing = true. Return.");
            return;
        }

        if (ObjectInstantiated)
        {
            Log("RequestShow. ObjectInstantiated.");
            LBLoginBeforeTryShow();
        }
        else
        {
            Log("RequestShow. Instatiating object.");
            TryInstantiateKTplayObject(KTPlayStarter.OnCompleteBehaviour.LBLoginBeforeTryShow);
        }
    }

    public void LBLoginBeforeTryShow()
    {
        Log("ShowLoginUIAfterInitialization()");
        if (!LeaderboardService.Instance.IsAuthenticated &&
            LeaderboardService.Instance.GameCenterHasLoginView)
        {
            Log("ShowLoginUIAfterInitialization. Requesting authenticate with GameCenter UI.");
            LeaderboardService.Instance.AuthenticateWithUI(TryShowOrWaitForBecomeAvailable);
        }
        else
        {
            TryShowOrWaitForBecomeAvailable();
        }
    }

    private void TryShowOrWaitForBecomeAvailable()
    {
        if (!NowKTPlayEnabled)
        {
            Log("TryShowOrWaitForBecomeAvailable(). Now ktplay is not enabled, waiting.");
            TryShowAfterBecomeEnabled = true;
            return;
        }

        if (ForceQuit)
        {
            Log("TryShowOrWaitForBecomeAvailable(). ForceQuit = true. Return.", true);
            return;
        }

        TryShow();
    }

    private void OnAvailabilityChanged(bool isEnabled)
    {
        if (isEnabled != KTPlay.IsEnabled())
        {
            Log("OnAvailabilityChanged. Detected isEnabled (" + isEnabled + ") != KTPlay.IsEnabled()", true);
        }

        if (isEnabled == NowKTPlayEnabled) 
        {
            Log("OnAvailabilityChanged. Detected isEnabled (" + isEnabled + ") == NowKTPlayEnabled", true);
            return;
        }

        NowKTPlayEnabled = isEnabled;
        NowAvailableChanged();
        Log("OnAvailabilityChanged. NowKTPlayEnabled become: " + NowKTPlayEnabled);

        if (isEnabled)
        {
            if (ProcessLogInOutAfterBecomeAvailable)
            {
                Log("OnAvailabilityChanged. Now enabled and waiting for process LogInOut operations");
                NextLogInOutOperation();
            }

            if (TryShowAfterBecomeEnabled)
            {
                Log("OnAvailabilityChanged. Now enabled and waiting for try to show");
                TryShow();
            }
        }
    }

    private void TryShow()
    {
        TryShowAfterBecomeEnabled = false;
        if (NowKTPlayShowing)
        {
            Log("TryShow. NowKTPlayShowing = true. Return.");
            return;
        }

        if (LeaderboardService.Instance.IsAuthenticated)
        {
            Log("TryShow. KTPlayConditions.GC_Authenticated = true.");
            wasSuccessLoginBeforeUseKtplay = true;
        }
        else
        {
            if (LeaderboardService.Instance.GameCenterHasLoginView)
            {
                Log("TryShow. Canceled: Not authenticated in GC but Login view exists.");
                return;
            }
            Log("TryShow. Has not Login view while TryShow, showing ktp...");

        }

        Log("TryShow. Call KTPlay.Show()");
        KTPlay.Show();
    }

    private void OnLoginStatusChange(bool isLoggedIn, KTUser user)
    {
        if (NowKTPLayIsLoggedIn == isLoggedIn)
        {
            Log("OnLoginStatusChange. NowKTPLayIsLoggedIn already = " + NowKTPLayIsLoggedIn + ". Return.", true);
            return;
        }

        NowKTPLayIsLoggedIn = isLoggedIn;
        Log("OnLoginStatusChange. NowKTPLayIsLoggedIn = " + NowKTPLayIsLoggedIn);

        if(isLoggedIn && LeaderboardService.Instance.IsAuthenticated && CanUpdateProfileOnLogin)
        {
            var alias = LeaderboardService.Instance.PlayerAlias;
            Log("OnLoginStatusChange. KTAccountManager.UpdateProfile: " + alias);
            KTAccountManager.UpdateProfile(alias, null, 0, OnProfileUpdated);
        }

        if (logInOutOperations.Count > 0)
        {
            logInOutOperations.Dequeue();
        }

        if (logInOutOperations.Count > 0)
        {
            NextLogInOutOperation();
        }
    }

    private void Login()
    {
        var needStart = logInOutOperations.Count < 1;
        Log("Login(). Enqueue LogInOutOperation.Login");
        logInOutOperations.Enqueue(LogInOutOperation.Login);
        if (needStart) {
            NextLogInOutOperation();
        }
    }

    private void Logout(bool relogin)
    {
        var needStart = logInOutOperations.Count < 1;
        Log("Logout(). Enqueue LogInOutOperation.Logout");
        logInOutOperations.Enqueue(LogInOutOperation.Logout);
        if (relogin)
        {
            Log("Logout(). Enqueue LogInOutOperation.Login (need relogin)");
            logInOutOperations.Enqueue(LogInOutOperation.Login);
        }

        if (needStart)
        {
            NextLogInOutOperation();
        }
    }

    private void NextLogInOutOperation()
    {
        Log("NextLogInOut. Queue count: " + logInOutOperations.Count);

        if (!NowKTPlayEnabled)
        {
            Log("NextLogInOut. ProcessLogInOutAfterBecomeAvailable");
            ProcessLogInOutAfterBecomeAvailable = true;
            return;
        }

        ProcessLogInOutAfterBecomeAvailable = false;
        while (logInOutOperations.Count > 0)
        {
            var op = logInOutOperations.Peek();
            var canBreak = false;
            switch (op)
            {
            case LogInOutOperation.Login:
                canBreak = CallLogin();
                break;
            case LogInOutOperation.Logout:
                canBreak = CallLogout();
                break;
            default:
                throw new Exception("Invalid operation for KTPlay NextLogInOutOperation(): " + op);
            }

            if (canBreak)
                break;
            else
                logInOutOperations.Dequeue();
        }
    }

    private bool CallLogin()
    {
        if (NowKTPLayIsLoggedIn)
        {
            Log("CallLogin(). NowKTPLayIsLoggedIn = true; Return.");
            return false;
        }

        if (!LeaderboardService.Instance.IsAuthenticated)
        {
            Log("CallLogin(). LeaderboardService.Instance.IsAuthenticated = false; Return.");
            return false;
        }

        Log("CallLogin(). KTAccountManager.LoginWithGameUser: " + LeaderboardService.Instance.PlayerId);
        KTAccountManager.LoginWithGameUser(LeaderboardService.Instance.PlayerId, OnLoginByGameCenter);
        return true;
    }

    private bool CallLogout()
    {
        if (!NowKTPLayIsLoggedIn)
        {
            Log("CallLogout(). KTPlayConditions. NowKTPLayIsLoggedIn = false; Return.");
            return false;
        }

        Log("CallLogout(). KTAccountManager.Logout()");
        KTAccountManager.Logout();
        return true;
    }

    private void OnLoginByGameCenter(KTUser user, KTError error)
    {
        if (error == null)
            Log("OnLoginByGameCenter(). Succeess");
        else
            Log("OnLoginByGameCenter(). Error: " + error.code + " " + error.description, true);
    }

    private void OnDidAppear()
    {
        if (NowKTPlayShowing)
        {
            Log("OnDidAppear(): already showing. Return.");
            return;
        }

        Log("OnDidAppear()");
        NowKTPlayShowing = true;
        NowKTPlayShowingChanged();

        if (ForceQuit)
        {
            Log("OnDidAppear(). ForceQuit = true. Return.", true);
            return;
        }

        if (delayedDisappear != null)
        {
            Log("OnDidAppear(). Now need to stop CoDelayedDisappear.");
            Game.Instance.StopCoroutine(delayedDisappear);
            delayedDisappear = null;
        }
        else
        {
            Log("OnDidAppear(). Haven't CoDelayedDisappear, toggle cameras false");
            ToggleCameras(false);
            AudioPlayer.Instance.PauseMusic();
            if(NowKTPLayIsLoggedIn && LeaderboardService.Instance.IsAuthenticated && !CanUpdateProfileOnLogin)
            {
                var alias = LeaderboardService.Instance.PlayerAlias;
                Log("OnLoginStatusChange. KTAccountManager.UpdateProfile: " + alias);
                KTAccountManager.UpdateProfile(alias, null, 0, OnProfileUpdated);
            }
            else
            {
                CanUpdateProfileOnLogin = true;
            }
        }
    }

    private void OnDidDisAppear()
    {
        if (!NowKTPlayShowing)
        {
            Log("OnDidDisAppear(): already not showing. Return.");
            return;
        }

        Log("OnDidDisAppear()");
        NowKTPlayShowing = false;
        NowKTPlayShowingChanged();

        if (ForceQuit)
        {
            Log("OnDidDisAppear(): ForceQuit = true. Return.");
            return;
        }

        DelayedDisappear(1f);
    }

    private void UpdatePopupsEnabled()
    {
        if (!ObjectInstantiated) return;

        var require = RequirePopups;
        var auth = LeaderboardService.Instance.IsAuthenticated;
        var result = require && auth;
        Log(
            "UpdateNotificationEnabled(). " +
                "Require: " + require + "; " +
                "authenticated: " + auth + "; " +
                "Result: " + result);
        KTPlay.SetNotificationEnabled(result);
    }

    private void ToggleCameras(bool isOn)
    {
        if (MapController.Instance == null) return;

        MapController.Instance.BlackCamera.gameObject.SetActive(!isOn);
        MapController.Instance.BlackCamera.enabled = !isOn;
        MapController.Instance.ToggleUI(isOn ? 
            MapController.MapUIStates.KTPLAY_CLOSED : 
            MapController.MapUIStates.KTPLAY_SHOWN);
        MapController.Instance.GuiCamera.enabled = isOn;
    }

    private void OnProfileUpdated(bool isSuccess, KTUser user, KTError error)
    {
        if (isSuccess)
        {
            Log("OnProfileUpdated(). Success. User: " + user.nickname + " " + user.userId + " " + user.snsUserId);
        }
        else if (error == null)
        {
            Log("OnProfileUpdated(). Error is NULL", true);
        }
        else
        {
            string msg = 
                "OnPrfofileUpdated(). " +
                "Error code: " + error.code + "; " +
                "Error description: " + error.description;
            Log(msg, true);
        }
    }

    private void GC_OnAuthenticationChanged()
    {
        if (!ObjectInstantiated) return;

        bool auth = LeaderboardService.Instance.IsAuthenticated;
        Log(
            "GC_OnAuthenticationChanged(). " +
            "Authenticated: " + auth + " " +    
            "NowKTPLayIsLoggedIn: " + NowKTPLayIsLoggedIn);

        UpdatePopupsEnabled();

        if (auth)
        {
            if (NowKTPLayIsLoggedIn)
            {
                Log("GC_OnAuthenticationChanged(). Need relogin");
                Logout(true);
            }
            else 
            {
                Log("GC_OnAuthenticationChanged(). Need login");
                Login();
            }
        }
        else
        {
            if (NowKTPlayShowing)
            {
                Log("GC_OnAuthenticationChanged(). authenticated = false. While Showing. KTPlay.Dismiss().");
                KTPlay.Dismiss();
            }
            Log("GC_OnAuthenticationChanged(). Need logout");
            Logout(false);
        }
    }

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("KTPlayManager.rewards", JArray.FromObject(rewards));
        saverServer.SaveItem("KTPlayManager.wasSuccessLoginBeforeShow" , wasSuccessLoginBeforeUseKtplay);
        saverServer.SaveItem("KTPlayManager.NeedActivityNotification", NeedActivityNotification);
    }

    public void CleanupBeforeOnLoad()
    {
        rewards.Clear();
    }

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        var jsonRewards = loaderServer.LoadItem<JArray>("KTPlayManager.rewards", null);
        if (jsonRewards != null)
        {
            rewards = jsonRewards.ToObject<List<string>>();
        }
        wasSuccessLoginBeforeUseKtplay = loaderServer.LoadItem<bool>("KTPlayManager.wasSuccessLoginBeforeShow" , false);
        NeedActivityNotification = loaderServer.LoadItem<bool>("KTPlayManager.NeedActivityNotification", false);
    }

    private void RewardsDelegate(KTPlayReward ktplayReward)
    {
        var str = string.Format("RewardsDelegate(). gameUserId: {0}; ktUserId: {1}; messageId: {2}; ", 
            ktplayReward.gameUserId, 
            ktplayReward.ktUserId, 
            ktplayReward.messageId);

        StringBuilder rewardString = new StringBuilder();
        for (var i = 0; i < ktplayReward.items.Count; i++)
        {
            KTPlayRewardsItem item = (KTPlayRewardsItem)ktplayReward.items[i];
            rewardString.Append(item.typeId);
            rewardString.Append(" ");
            rewardString.Append(item.value);
            rewardString.Append(";");
        }

        var rewString = rewardString.ToString();
        Log(str + "Reward string: " + rewString);
        rewards.Add(rewString);
    }

    private void DelayedDisappear(float delaySeconds)
    {
        delayedDisappear = Game.Instance.StartCoroutine(CoDelayedDisappear(delaySeconds));
    }

    private IEnumerator CoDelayedDisappear(float delaySeconds)
    {
        yield return new WaitForSecondsRealtime(delaySeconds);
        Log("CoDelayedDisappear(). Wait complete.");

        ToggleCameras(true);
        AudioPlayer.Instance.ResumeMusic();
        GiveReward();

        delayedDisappear = null;
    }

    private void OnActivityStatusChaged(bool hasActivityStatus)
    {
        Log("OnActivityStatusChaged(). Activity: " + hasActivityStatus);
        if (NeedActivityNotification == hasActivityStatus) {
            Log("OnActivityStatusChaged(). NeedActivityChangedNotification already = " + NeedActivityNotification + ". Return.", true);
            return;
        }
        NeedActivityNotification = hasActivityStatus;
        ActivityNotificationChanged();
    }

    private void GiveReward()
    {
        Log("GiveReward(); Rewards count: " + rewards.Count);
        if (rewards.Count < 1) return;

        QuestReward reward = new QuestReward();
        foreach (var rewardSrting in rewards)
        {
            reward += QuestReward.Parse(rewardSrting);
        }

        Vector3 screenPoint = MenuManager.Instance.BottomButtonsPanel.KTPlayButton.transform.position;

        reward.Give(true, true, DropManager.RandomSeed.Common);
        Analytics.Instance.LogRewardReceived("KTPlay", reward);

        Game.Instance.FlyingRewardAnimator.AnimateReward(
            reward, 
            (rewardType, positions) =>
            {
                positions.StartPosition = new FlyingMoney.AnimPosition(screenPoint);
            });

        rewards.Clear();
    }

    private void OnBeforeSceneLoad()
    {
        StartForceQuit();
    }

    private void StartForceQuit()
    {
        Log("StartForceQuit()");
        logInOutOperations.Clear();
        if (delayedDisappear != null)
        {
            Log("StartForceQuit().Now need to stop CoDelayedDisappear.");
            Game.Instance.StopCoroutine(delayedDisappear);
            delayedDisappear = null;
        }
        TryShowAfterBecomeEnabled = false;
        ProcessLogInOutAfterBecomeAvailable = false;
        RequirePopups = false;
        UpdatePopupsEnabled();
        Deeplink.ForceQuit();

        if (NowKTPlayShowing)
        {
            ForceQuit = true;
            Log("StartForceQuit(). While Showing. KTPlay.Dismiss().");
            KTPlay.Dismiss();
        }
    }

    public void ReActivate()
    {
        if (!ObjectInstantiated) return;

        Log("ReActivate()");
        GiveReward();
        ForceQuit = false;
        RequirePopups = true;
        UpdatePopupsEnabled();
    }

    public override void ClearLoadedItems()
    {
        gameDeepLinkToKTplayID.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        var i = 1;
        while (true) 
        {
            var key = SetDiscussionPrefix + i;
            var id = GetPrefixedValue(dict, "Deeplink_" + key, string.Empty).ToString();
            if (string.IsNullOrEmpty(id))
            {
                break;
            }
            gameDeepLinkToKTplayID.Add(key, id);
            i++;
        } 

        return base.LoadItems(dict);
    }

    public void OpenDeepLink(string deeplinkID)
    {
        KTPlay.OpenDeepLink(deeplinkID);
    }
}
