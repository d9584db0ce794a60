/// <summary>
/// Decides which retry button shows and locks the menu. Init stores the stamina cost and campaign
/// flag, passes the cost to both buttons and listens for the video button's lock requests.
/// Subscribe adds app-resume, stamina and battle-exit handlers, paired with Unsubscribe.
/// UpdateButtons does nothing once the battle exit has started and hides both buttons outside a
/// campaign. Otherwise it shows the stamina button when stamina reaches the cost, or the video
/// button when it doesn't and a video is available: cost 5 with stamina 3 shows only the video
/// button, if one is available. The menu stays locked while the battle exit has begun, a flag the
/// shown code never clears, or while the video button asks for a lock. On subscribe and resume it
/// requests an NTP date when the date is paused.
/// </summary>
public class RetryButtonsController
{
    private RetryStaminaButton staminaButton;
    private RetryVideoButton videoButton;
    private CommonMenu menu;

    private bool lockedByBattleExit;
    private bool lockedByRetryVideoButton;
    private bool isCampaign;
    private int costStamina;

    public RetryButtonsController(RetryStaminaButton staminaButton, RetryVideoButton videoButton, CommonMenu menu)
    {
        this.staminaButton = staminaButton;
        this.videoButton = videoButton;
        this.menu = menu;
    }

    public void Init(int costStamina, bool isCampaign)
    {
        this.isCampaign = isCampaign;
        this.costStamina = costStamina;

        staminaButton.Init(costStamina);
        videoButton.Init(costStamina);
        videoButton.LockUserFeedbackChanged += OnLockUserFeedbackChanged;
    }

    public void Subscribe()
    {
        Game.Instance.ApplicationResumed += OnApplicationResumed;
        StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
        GameController.Instance.ExitProcessBegin += OnBattleExitProcessBegin;

        UpdateDate();
    }

    public void Unsubscribe()
    {
        Game.Instance.ApplicationResumed -= OnApplicationResumed;
        StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;

        if (GameController.Instance != null)
        {
            GameController.Instance.ExitProcessBegin -= OnBattleExitProcessBegin;
        }
    }

    public void UpdateButtons()
    {
        if (GameController.Instance.ExitProcessStarted)
        {
            return;
        }

        if (!isCampaign)
        {
            staminaButton.SetActive(false);
            videoButton.SetActive(false);
            return;
        }

        var hasStamina = StaminaManager.Instance.Stamina >= costStamina;

        staminaButton.SetActive(hasStamina);
        var showVideoButton = !hasStamina && videoButton.VideoAvailable;
        videoButton.SetActive(showVideoButton);
    }

    private void OnApplicationResumed()
    {
        UpdateDate();
        UpdateButtons();
    }

    private void OnStaminaChanged(int oldValue, int stamina)
    {
        UpdateButtons();
    }

    private void OnBattleExitProcessBegin()
    {
        lockedByBattleExit = true;
        CheckLockState();
    }

    private void OnLockUserFeedbackChanged(bool shouldLock)
    {
        lockedByRetryVideoButton = shouldLock;
        CheckLockState();
    }

    private void CheckLockState()
    {
        if (lockedByBattleExit || lockedByRetryVideoButton)
        {
            menu.Lock();
        }
        else
        {
            menu.Unlock();
        }
    }

    private void UpdateDate()
    {
        if (ConfigAndDateLoader.Instance.IsDatePaused)
        {
            NTP.Instance.RequestDate();
        }
    }
}
