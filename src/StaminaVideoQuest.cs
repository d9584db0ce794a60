/*
 * Offers a rewarded video that pays the configured stamina reward. The video is withheld when
 * stamina is full or the player lacks stars. Above the low-stamina threshold it is offered only
 * while a latch is set, and the latch is set when stamina drops to or below the threshold. The
 * latch clears when stamina fills or when the player rejects the offer above the threshold. The
 * latch is saved through the server saver, and every stamina or star change re-checks
 * availability.
 */
using SaveGame;

public class StaminaVideoQuest : VideoQuest
{
    private readonly int lowStamina;
    /// <summary>
    /// Latch that keeps the video offered after stamina climbs back above lowStamina.
    /// </summary>
    private bool isAvailableAboveLowStamina;

    public StaminaVideoQuest(string questPrefix) : base(questPrefix)
    {
        lowStamina = WebConfigParams.Instance.VideoLowStamina;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
        StaminaManager.Instance.StaminaChanged += OnStaminaChanged;
        AdZone = AdManager.Zone.StaminaQuest;
    }

    public override QuestReward Reward =>
        QuestReward.Parse(WebConfigParams.Instance.VideoStaminaReward);

    /// <summary>
    /// Strictly greater, so stamina equal to lowStamina counts as low.
    /// </summary>
    public bool IsAboveLowStamina => StaminaManager.Instance.Stamina > lowStamina;

    public bool IsAvailableAboveLowStamina
    {
        get
        {
            // Reading the property also clears the latch when stamina is full.
            if (StaminaManager.Instance.IsFull)
                isAvailableAboveLowStamina = false;
            return isAvailableAboveLowStamina;
        }
        set
        {
            // Availability is re-checked only when the latch actually changes.
            if (isAvailableAboveLowStamina == value)
                return;

            isAvailableAboveLowStamina = value;
            CheckVideoAvailability(true);
        }
    }

    public override void Dispose()
    {
        MissionsStorage.Instance.TotalEarnedStarsChanged -= OnTotalEarnedStarsChanged;
        StaminaManager.Instance.StaminaChanged -= OnStaminaChanged;
        base.Dispose();
    }

    public override void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        base.OnSave(saverLocal, saverServer);
        saverServer.SaveItem(VideoQuestPrefix + "IsAvailableAboveLowStamina", isAvailableAboveLowStamina);
    }

    public override void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        base.OnLoad(loaderLocal, loaderServer);
        // The field is set directly and bypasses the setter, so no availability check runs
        // mid-load; the base OnSaveGameLoaded handler performs one afterwards.
        isAvailableAboveLowStamina = loaderServer.LoadItem(VideoQuestPrefix + "IsAvailableAboveLowStamina", false);
    }

    private void OnTotalEarnedStarsChanged(int arg1, int arg2)
    {
        CheckVideoAvailability(true);
    }

    private void OnStaminaChanged(int oldValue, int stamina)
    {
        // Example with lowStamina 5: a drop to 4 sets the latch, a rise to 8 keeps it and the
        // video stays offered, and reaching full clears it.
        if (StaminaManager.Instance.IsFull)
            isAvailableAboveLowStamina = false;
        else if (stamina <= lowStamina)
            isAvailableAboveLowStamina = true;

        // The re-check runs on every change, even when the latch is unchanged, because the
        // full-stamina check depends on the current value.
        CheckVideoAvailability(true);
    }

    public override bool CheckVideoAvailability(bool log)
    {
        var available = CheckIsVideoAvailable(log);
        IsVideoAvailable = available;
        return available;
    }

    protected override bool CheckIsVideoAvailable(bool log)
    {
        if (NotEnoughStars(log))
            return false;

        if (StaminaManager.Instance.IsFull)
        {
            LogFormatIf(log, "stamina is full");
            return false;
        }

        if (IsAboveLowStamina && !IsAvailableAboveLowStamina)
        {
            LogFormatIf(log, "not available above low stamina");
            return false;
        }

        return base.CheckIsVideoAvailable(log);
    }

    public override void Reject()
    {
        // At or below low stamina a rejection changes nothing, so the offer stays.
        if (IsAboveLowStamina)
            IsAvailableAboveLowStamina = false;
    }
}
