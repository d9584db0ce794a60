/// <summary>
/// Create and check deeplink operation, tracking all process
/// </summary>
using Leaderboards;
using UnityEngine;

public partial class KTPlayDeeplink
{
    /// <summary>
    /// Status moves only forward: None to Processing through SetStage, then either to Failed, or to
    /// InsideKTPlay and finally Ready; each transition method throws if called from any other
    /// status.
    /// </summary>
    public enum OpeningStatus
    {
        None,
        Processing,
        Failed,
        InsideKTPlay,
        Ready
    }

    public enum FailedReason
    {
        None,
        InvalidEnviroment,
        NowKTPlayShowing,
        UserDontWantToLogin,
        ForceQuit
    }

    /// <summary>
    /// Stages run in the order CheckingRequest, Instatiating (only when the object is not yet
    /// instantiated), LoggingIn, WaitingKTPlayAvailable, Finishing.
    /// </summary>
    public enum ProcessingStage
    {
        None,
        CheckingRequest,
        LoggingIn,
        Instatiating,
        WaitingKTPlayAvailable,
        Finishing
    }

    public class OpeningProcess
    {
        /// <summary>
        /// The empty default handler lets transitions raise Changed without a null check.
        /// </summary>
        public event System.Action<OpeningProcess> Changed = (a) => { };

        public OpeningStatus Status { get; private set; }
        public FailedReason Failure { get; private set; }
        public ProcessingStage Stage { get; private set; }

        public OpeningProcess()
        {
            Status = OpeningStatus.None;
            Failure = FailedReason.None;
            Stage = ProcessingStage.None;
        }

        public void SetStage(ProcessingStage stage)
        {
            // SetStage is allowed only from None or Processing, so a process that has Failed,
            // entered KTPlay or become Ready cannot be restarted; Open creates a fresh one
            // instead.
            if (Status != OpeningStatus.None && Status != OpeningStatus.Processing)
            {
                throw new System.Exception("Unexpected status: " + ToString());
            }

            Status = OpeningStatus.Processing;
            Stage = stage;
            KTPlayManager.Log(ToString(), false);

            Changed(this);
        }

        /// <summary>
        /// Asynchronous callbacks use this to confirm the process is still at the stage they
        /// expect; it returns false once the process has failed, for example after ForceQuit.
        /// </summary>
        public bool IsProcessing(ProcessingStage stage)
        {
            if (Status != OpeningStatus.Processing) { return false; }
            return Stage == stage;
        }

        public void Fail(FailedReason failure)
        {
            if (Status != OpeningStatus.Processing)
            {
                throw new System.Exception("Unexpected status: " + ToString());
            }

            Status = OpeningStatus.Failed;
            Failure = failure;
            KTPlayManager.Log(ToString(), false);

            Changed(this);
        }

        public void SetInsideKTplay()
        {
            if (Status != OpeningStatus.Processing)
            {
                throw new System.Exception("Unexpected status: " + ToString());
            }

            Status = OpeningStatus.InsideKTPlay;
            KTPlayManager.Log(ToString(), false);

            Changed(this);
        }

        public void SetReady()
        {
            // Ready is reachable only after InsideKTPlay, meaning KTPlay was shown and has since
            // closed.
            if (Status != OpeningStatus.InsideKTPlay)
            {
                throw new System.Exception("Unexpected status: " + ToString());
            }

            Status = OpeningStatus.Ready;
            KTPlayManager.Log(ToString(), false);

            Changed(this);
        }

        public override string ToString()
        {
            return string.Format("{0} [Status: {1}; Failure: {2}; Processing: {3}]", GetType(), Status, Failure, Stage);
        }
    }

    public interface IDeeplinkOptions
    {
        string GetGameDeeplinkID();
    }

    public class SetDiscussionOptions : IDeeplinkOptions
    {
        string gameDeeplinkID;

        public SetDiscussionOptions(int setId)
        {
            // For example, setId 7 gives "SetDiscussion_7", which must be a key in the manager's
            // GameDeepLinkToKTplayID map.
            gameDeeplinkID = "SetDiscussion_" + setId;
        }

        public string GetGameDeeplinkID()
        {
            return gameDeeplinkID;
        }
    }


    /// <summary>
    /// Replaced on every Open; callbacks compare their captured process against this field so that
    /// callbacks from older processes are ignored.
    /// </summary>
    OpeningProcess currentProcess;

    /// <summary>
    /// Set in Open and read later in Finish, possibly from an event callback.
    /// </summary>
    string ktplayDeeplinkID;
    IKTPlayManager manager;

    public KTPlayDeeplink(IKTPlayManager manager)
    {
        currentProcess = new OpeningProcess();
        this.manager = manager;
        this.manager.NowAvailableChanged += OnNowAvailableChanged;
        this.manager.NowKTPlayShowingChanged += OnNowShowingChanged;
    }

    public OpeningProcess Open<T>(T options) where T : IDeeplinkOptions
    {
        // Only a Processing process blocks a new Open; Failed, InsideKTPlay and Ready ones are
        // simply replaced.
        if (currentProcess.Status == OpeningStatus.Processing)
        {
            throw new System.Exception("Failed to start open deeplink process because it's already in progress: " + currentProcess.ToString());
        }
        currentProcess = new OpeningProcess();

        currentProcess.SetStage(ProcessingStage.CheckingRequest);
        var deeplinkID = options.GetGameDeeplinkID();
        // An unknown deeplink throws instead of failing the process, leaving the new process at
        // CheckingRequest.
        if (!manager.GameDeepLinkToKTplayID.ContainsKey(deeplinkID))
        {
            throw new System.Exception("Deeplink not found. Check config: " + deeplinkID);
        }

        if (!manager.SupportedEnviroment)
        {
            currentProcess.Fail(FailedReason.InvalidEnviroment);
            return currentProcess;
        }

        ktplayDeeplinkID = manager.GameDeepLinkToKTplayID[deeplinkID];

        // An already instantiated KTPlay object skips straight to login; otherwise login starts
        // from the Complete callback of the new instance.
        if (manager.ObjectInstantiated)
        {
            LoginLeaderboard();
        }
        else
        {
            Instantiate();
        }

        // If every step completes synchronously, the returned process may already be Failed or at
        // Finishing.
        return currentProcess;
    }

    public void ForceQuit()
    {
        // Only a Processing process can be failed here; pending callbacks then find IsProcessing
        // false and do nothing.
        if (currentProcess.Status == OpeningStatus.Processing)
        {
            currentProcess.Fail(FailedReason.ForceQuit);
        }
    }

    void Instantiate()
    {
        currentProcess.SetStage(ProcessingStage.Instatiating);
        // Captured so the Complete callback acts only if no newer Open or failure has happened
        // meanwhile.
        var process = currentProcess;
        var ktp = manager.InstantiateKTP();
        ktp.Init();
        ktp.Complete += () => { if (process == currentProcess && process.IsProcessing(ProcessingStage.Instatiating)) { LoginLeaderboard(); } };
        ktp.gameObject.SetActive(true);
    }

    void LoginLeaderboard()
    {
        currentProcess.SetStage(ProcessingStage.LoggingIn);
        var process = currentProcess;

        var leadSvc = LeaderboardService.Instance;
        // The login UI is shown only when the user is unauthenticated and Game Center offers a
        // login view; otherwise the flow continues at once.
        if (!leadSvc.IsAuthenticated && leadSvc.GameCenterHasLoginView)
        {
            leadSvc.AuthenticateWithUI(() => { if (process == currentProcess && process.IsProcessing(ProcessingStage.LoggingIn)) { WaitAvailableSDK(); } });
        }
        else
        {
            WaitAvailableSDK();
        }
    }

    void WaitAvailableSDK()
    {
        var leadSvc = LeaderboardService.Instance;
        // Checked again after the login UI: if the user is still unauthenticated while the view is
        // available, they declined to log in.
        if (!leadSvc.IsAuthenticated && leadSvc.GameCenterHasLoginView)
        {
            currentProcess.Fail(FailedReason.UserDontWantToLogin);
        }
        else
        {
            currentProcess.SetStage(ProcessingStage.WaitingKTPlayAvailable);
            // If KTPlay is already enabled, the flow finishes immediately; otherwise
            // OnNowAvailableChanged finishes it when the manager reports availability.
            if (manager.NowKTPlayEnabled)
            {
                Finish();
            }
        }
    }

    void OnNowAvailableChanged()
    {
        if (manager.NowKTPlayEnabled && currentProcess.IsProcessing(ProcessingStage.WaitingKTPlayAvailable))
        {
            Finish();
        }
    }

    public void Finish()
    {
        // SetStage throws here if the process is no longer None or Processing.
        currentProcess.SetStage(ProcessingStage.Finishing);

        // A deeplink cannot be opened while KTPlay is already showing; otherwise the result
        // arrives later through OnNowShowingChanged.
        if (manager.NowKTPlayShowing)
        {
            currentProcess.Fail(FailedReason.NowKTPlayShowing);
        }
        else
        {
            manager.OpenDeepLink(ktplayDeeplinkID);
        }
    }

    void OnNowShowingChanged()
    {
        // Showing turning true during Finishing means the deeplink opened; showing turning false
        // afterwards marks the process Ready. Other showing changes are ignored.
        if (manager.NowKTPlayShowing && currentProcess.IsProcessing(ProcessingStage.Finishing))
        {
            currentProcess.SetInsideKTplay();
        }
        else if (!manager.NowKTPlayShowing && currentProcess.Status == OpeningStatus.InsideKTPlay)
        {
            currentProcess.SetReady();
        }
    }
}
