/*
 * Keeps a singleton of per-currency integer balances plus a stash of amounts that are already in
 * the real balance but not yet shown, so the displayed amount is the real amount minus the stash.
 * Every change raises per-currency delegates, one for the real amount and one for the visual
 * amount. Init must run once before any add or remove, because it creates the delegate entries
 * those methods invoke. Stashed amounts are released to the display whenever the scene controller
 * changes. Only real balances are saved and loaded, and the stash is emptied before each load.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MoneyManager : SaveGame.ISaveable
{
    public delegate void ChangedDelegate(int current, int delta);

    static MoneyManager instance = new MoneyManager();
    
    public static MoneyManager Instance => instance;
    /// <summary>
    /// Yields every value from Coins up to, but not including, the Count value.
    /// </summary>
    public static IEnumerable<InGameCurrencies> AllCurrencies { get { for (var i = InGameCurrencies.Coins; i < InGameCurrencies.Count; i++) yield return i; } }
    public static IEnumerable<InGameCurrencies> CurrenciesExceptSpins => AllCurrencies.Where(i => i != InGameCurrencies.Spins);

    public IEnumerable<InGameCurrencies> VisibleCurrenciesExceptSpins => VisibleCurrencies.Where(i => i != InGameCurrencies.Spins);
    public IEnumerable<InGameCurrencies> VisibleCurrencies => AllCurrencies.Where(c => !IsCurrencyInvisible(c));

    InGameCurrenciesList currencies = new InGameCurrenciesList();
    InGameCurrenciesList currenciesStash = new InGameCurrenciesList();

    /// <summary>
    /// Subscribers combine handlers into an entry, for example CurrencyChanged[currency] +=
    /// handler. Init seeds each entry with an empty delegate, so invoking an entry with no
    /// subscribers does nothing.
    /// </summary>
    SortedList<InGameCurrencies, ChangedDelegate> currencyChangedRealEvents = new SortedList<InGameCurrencies, ChangedDelegate>();
    SortedList<InGameCurrencies, ChangedDelegate> currencyChangedVisualEvents = new SortedList<InGameCurrencies, ChangedDelegate>();
    public SortedList<InGameCurrencies, ChangedDelegate> CurrencyChanged => currencyChangedRealEvents;
    public SortedList<InGameCurrencies, ChangedDelegate> CurrencyVisualChanged => currencyChangedVisualEvents;

    public int Coins => CurrencyAmount(InGameCurrencies.Coins);
    public int CoinsVisual => CurrencyVisualAmount(InGameCurrencies.Coins);
    public int Prem => CurrencyAmount(InGameCurrencies.Prem);
    public int PremVisual => CurrencyVisualAmount(InGameCurrencies.Prem);

    private MoneyManager()
    {
    }

    public int CurrencyAmount(InGameCurrencies currency)
    {
        return currencies[currency];
    }

    public int CurrencyVisualAmount(InGameCurrencies currency)
    {
        // Example: with 100 coins and 30 stashed, the visual amount is 70.
        return currencies[currency] - currenciesStash[currency];
    }

    public void Init()
    {
        // Each time the scene controller changes, every stashed amount is released to the display.
        // ToList snapshots the stash so the loop does not enumerate the collection it modifies.
        Game.Instance.SceneControllerChanged += c =>
        {
            foreach (var item in currenciesStash.ToList())
            {
                AddCurrencyFromStash(item.Key, item.Value);
            }
        };

        foreach (InGameCurrencies currency in AllCurrencies)
        {
            // SortedList.Add throws on a duplicate key, so a second Init call fails here.
            currencyChangedRealEvents.Add(currency, delegate { });
            currencyChangedVisualEvents.Add(currency, delegate { });
        }
    }

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        foreach (InGameCurrencies currency in AllCurrencies)
        {
            // The key looks like MoneyManager.coins_acc. Only the real balance is written, not the
            // stash.
            saverServer.SaveItem(string.Format("MoneyManager.{0}_acc", currency.ToString().ToLowerInvariant()), currencies[currency]);
        }
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        currencies.Clear();
        currenciesStash.Clear();
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        foreach (InGameCurrencies currency in AllCurrencies)
        {
            // A currency with no saved value is loaded as the default 0.
            currencies[currency] = loaderServer.LoadItem(string.Format("MoneyManager.{0}_acc", currency.ToString().ToLowerInvariant()), 0);
        }
    }

    public void AddCurrency(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;

        if (amount < 0)
            throw new System.InvalidOperationException();

        // The delta is clamped so the balance stops at int.MaxValue. The comparison is written as
        // a subtraction so it cannot overflow itself. Example: at 2147483000, adding 1000 becomes
        // 647, and subscribers receive that clamped delta.
        if (amount > (int.MaxValue - currencies[currency]))
        {
            amount = int.MaxValue - currencies[currency];
        }

        currencies[currency] += amount;
        int current = CurrencyAmount(currency);
        currencyChangedRealEvents[currency](current, amount);

        int currentVisual = CurrencyVisualAmount(currency);
        currencyChangedVisualEvents[currency](currentVisual, amount);
    }

    public void RemoveCurrency(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;

        // The check is against the real balance, which includes the stashed part.
        if (amount < 0 || amount > currencies[currency])
            throw new System.InvalidOperationException();

        currencies[currency] -= amount;

        int current = CurrencyAmount(currency);
        currencyChangedRealEvents[currency](current, -amount);

        int currentVisual = CurrencyVisualAmount(currency);
        currencyChangedVisualEvents[currency](currentVisual, -amount);
    }

    /// <summary>
    /// Only the real-change event fires here, so the visual amount stays the same until the stash
    /// is released.
    /// </summary>
    public void AddCurrencyToStash(InGameCurrencies currency, int amount)
    {
        if (amount > (int.MaxValue - currencies[currency]))
        {
            amount = int.MaxValue - currencies[currency];
        }

        currencies[currency] += amount;
        currenciesStash[currency] += amount;

        int current = CurrencyAmount(currency);
        currencyChangedRealEvents[currency](current, amount);
    }

    public void AddCurrencyFromStash(InGameCurrencies currency, int amount)
    {
        if (amount == 0)
            return;

        // At most the stashed amount is released. A larger request is logged as a warning instead
        // of throwing.
        int amountFromStash = Mathf.Min(currenciesStash[currency], amount);

        if (amount > currenciesStash[currency])
            Debug.LogWarning($"MoneyManager.AddCurrencyFromStash: not enough {currency} in stash, requested {amount}, in stash {currenciesStash[currency]}");
        
        currenciesStash[currency] -= amountFromStash;

        int currentVisual = CurrencyVisualAmount(currency);
        currencyChangedVisualEvents[currency](currentVisual, amount);
    }

    public bool IsCurrencyInvisible(InGameCurrencies currency)
    {
        // Prem is the only currency that can be hidden, and only when local settings disable it.
        return currency == InGameCurrencies.Prem && !Settings.Instance.LocalSave.IsPremEnabled;
    }
}
