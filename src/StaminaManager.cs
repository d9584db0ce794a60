using System;
using UnityEngine;

/// <summary>
/// Fuel ("stamina"): battles and tiles take it, it refills by one unit per RefillPeriod while below
/// MaxStamina, and rewards may put it above the maximum. Like MoneyManager it keeps a stash: fuel
/// added to the stash is real at once but shown (StaminaVisual) only when released by
/// AddFromStash, so the bar can count up as a flying reward lands.
/// </summary>
public class StaminaManager : SaveGame.ISaveable
{
    /// <summary>
    /// Fuel of a full tank; a new player starts with it.
    /// </summary>
    public const int DefaultMaxStamina = 50;

    /// <summary>
    /// Time for one unit of fuel to refill.
    /// </summary>
    public static readonly TimeSpan RefillPeriod = TimeSpan.FromMinutes(3);

    private const string StaminaKey = "StaminaManager.stamina";
    private const string RefillStartDateKey = "StaminaManager.refillStartDate";

    private static StaminaManager instance = new StaminaManager();

    private int stamina;
    private int staminaStash;
    /// <summary>
    /// Start of the refill period now running (network time); while full it follows the clock, so
    /// the first unit after a drop comes a whole period later.
    /// </summary>
    private DateTime refillStartDate = DateTime.MinValue;

    private StaminaManager()
    {
        MaxStamina = DefaultMaxStamina;
        stamina = MaxStamina;
    }

    public static StaminaManager Instance => instance;

    /// <summary>
    /// (oldValue, newValue) of the real amount.
    /// </summary>
    public event Action<int, int> StaminaChanged = delegate { };

    /// <summary>
    /// New shown amount (real amount minus the stash).
    /// </summary>
    public event Action<int> StaminaVisualChanged = delegate { };

    public int Stamina => stamina;

    public int StaminaVisual => stamina - staminaStash;

    public int MaxStamina { get; private set; }

    public bool IsFull => stamina >= MaxStamina;

    /// <summary>
    /// Time until the next unit refills; zero when full or before the network time is known.
    /// </summary>
    public TimeSpan RemainingTime
    {
        get
        {
            DateTime now;
            if (IsFull || !TryGetNow(out now) || refillStartDate == DateTime.MinValue)
                return TimeSpan.Zero;

            TimeSpan remaining = refillStartDate + RefillPeriod - now;
            if (remaining < TimeSpan.Zero)
                return TimeSpan.Zero;
            return remaining > RefillPeriod ? RefillPeriod : remaining;
        }
    }

    public void Init()
    {
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;

        // On every scene change the stash is released, as MoneyManager does, so an interrupted
        // reward animation does not leave the bar behind.
        Game.Instance.SceneControllerChanged += c => AddFromStash(staminaStash);
    }

    /// <summary>
    /// Time until the tank is full again by refilling alone; zero when full.
    /// </summary>
    public TimeSpan GetTimeUntilStaminaFill()
    {
        if (IsFull)
            return TimeSpan.Zero;

        int missingAfterNext = MaxStamina - stamina - 1;
        return RemainingTime + TimeSpan.FromTicks(RefillPeriod.Ticks * missingAfterNext);
    }

    /// <summary>
    /// Adds fuel (rewards may go above MaxStamina).
    /// </summary>
    public void Add(int amount)
    {
        if (amount == 0)
            return;
        if (amount < 0)
            throw new InvalidOperationException("StaminaManager.Add, negative amount " + amount);

        SetStamina(AddClamped(stamina, amount), true);
    }

    /// <summary>
    /// Takes fuel; throws when there is not that much.
    /// </summary>
    public void Remove(int amount)
    {
        if (amount == 0)
            return;
        if (amount < 0 || amount > stamina)
            throw new InvalidOperationException(string.Format("StaminaManager.Remove, can not remove {0} of {1}", amount, stamina));

        SetStamina(stamina - amount, true);
    }

    /// <summary>
    /// Adds real fuel that is not shown until AddFromStash releases it: only StaminaChanged fires.
    /// </summary>
    public void AddToStash(int amount)
    {
        if (amount == 0)
            return;
        if (amount < 0)
            throw new InvalidOperationException("StaminaManager.AddToStash, negative amount " + amount);

        int newStamina = AddClamped(stamina, amount);
        staminaStash += newStamina - stamina;
        SetStamina(newStamina, false);
    }

    /// <summary>
    /// Shows stashed fuel; releasing more than is stashed releases only what is there.
    /// </summary>
    public void AddFromStash(int amount)
    {
        if (amount <= 0)
            return;

        if (amount > staminaStash)
            Debug.LogWarningFormat("StaminaManager.AddFromStash: requested {0}, in stash {1}", amount, staminaStash);

        staminaStash -= Math.Min(staminaStash, amount);
        StaminaVisualChanged(StaminaVisual);
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // The stash is not saved: stashed fuel is real and shows after a reload.
        saverServer.SaveItem(StaminaKey, stamina);
        saverServer.SaveItem(RefillStartDateKey, refillStartDate);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        staminaStash = 0;
        stamina = MaxStamina;
        refillStartDate = DateTime.MinValue;
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        stamina = Math.Max(0, loaderServer.LoadItem(StaminaKey, MaxStamina));
        refillStartDate = loaderServer.LoadItem(RefillStartDateKey, DateTime.MinValue);

        // Only the shown amount is announced: a load is not fuel spent or gained. Time spent away
        // refills on the next clock tick.
        StaminaVisualChanged(StaminaVisual);
    }

    private void OnNTPDateChanged(DateTime now)
    {
        Refill(now);
    }

    /// <summary>
    /// Adds one unit for every whole period passed since refillStartDate, up to MaxStamina.
    /// </summary>
    private void Refill(DateTime now)
    {
        if (IsFull || refillStartDate == DateTime.MinValue || refillStartDate > now)
        {
            // Full, never started, or the clock went back: the period starts now.
            refillStartDate = now;
            return;
        }

        long periods = (now - refillStartDate).Ticks / RefillPeriod.Ticks;
        if (periods <= 0)
            return;

        int missing = MaxStamina - stamina;
        int refilled = (int)Math.Min(periods, missing);
        refillStartDate = refilled == missing ? now : refillStartDate + TimeSpan.FromTicks(RefillPeriod.Ticks * refilled);
        SetStamina(stamina + refilled, true);
    }

    private void SetStamina(int newStamina, bool visualChanged)
    {
        int oldStamina = stamina;
        bool wasFull = IsFull;
        stamina = newStamina;

        // Dropping below full starts a refill period now.
        DateTime now;
        if (wasFull && !IsFull && TryGetNow(out now))
            refillStartDate = now;

        StaminaChanged(oldStamina, stamina);
        if (visualChanged)
            StaminaVisualChanged(StaminaVisual);
    }

    private static int AddClamped(int value, int amount)
    {
        return amount > int.MaxValue - value ? int.MaxValue : value + amount;
    }

    private static bool TryGetNow(out DateTime now)
    {
        if (ConfigAndDateLoader.Instance.IsDateLoadedOnce)
        {
            now = ConfigAndDateLoader.Instance.NTPBasedDate;
            return true;
        }
        now = DateTime.MinValue;
        return false;
    }
}
