/*
 * Debug panel that shows and edits the amount of one selected currency through MoneyManager. Awake
 * restores the selection from local save before wiring the buttons, and Unity runs Awake before
 * OnEnable, so the first Refresh already has a currency. While enabled, the panel listens to the
 * change events of every currency in MoneyManager.AllCurrencies, so the count label follows
 * changes made elsewhere. The switch button cycles the selection and writes its name back to local
 * save for Load to read the next time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuCurrency : MonoBehaviour
{
    [SerializeField] private Button currencyRemove;
    [SerializeField] private Button currencyAdd;
    [SerializeField] private Button currencyAddMany;
    [SerializeField] private Button currencySwitch;
    [SerializeField] private TextV2 currencySwitchLabel;
    [SerializeField] private TextV2 currencyCount;
    [SerializeField] private Image currencyImage;

    /// <summary>
    /// Selected currency. Load sets it in Awake and OnSwitchClicked changes it; Refresh and every
    /// button handler read it.
    /// </summary>
    private InGameCurrencies currentCurrency;

    private void Awake()
    {
        Load();
        
        // The Clicked event of RepeatButton passes a repeat count, and each handler turns it into
        // an amount with GetRepeatMultiplier(count, 10, 20).
        currencyAdd.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonAddClicked;
        currencyRemove.gameObject.AddComponent<RepeatButton>().Clicked += OnButtonRemoveClicked;
        
        currencyAddMany.onClick.AddListener(OnButtonAddManyClicked);
        currencySwitch.onClick.AddListener(OnSwitchClicked);
    }

    private void OnEnable()
    {
        var all = MoneyManager.AllCurrencies;
        foreach (var item in all)
        {
            // Subscribes to every currency, not only the selected one, so any change triggers
            // Refresh. OnDisable removes the same handlers one for one.
            MoneyManager.Instance.CurrencyChanged[item] += OnCurrencyChanged;
        }
        
        Refresh();
    }

    private void OnDisable()
    {
        var all = MoneyManager.AllCurrencies;
        foreach (var item in all)
        {
            MoneyManager.Instance.CurrencyChanged[item] -= OnCurrencyChanged;
        }
    }

    private void OnCurrencyChanged(int arg1, int arg2)
    {
        Refresh();
    }

    private void Load()
    {
        var last = Settings.Instance.LocalSave.LastDebugCurrencySelected;
        // A missing name, or one that Enum.Parse rejects by throwing, falls back to Coins.
        if (string.IsNullOrEmpty(last) == false)
        {
            try
            {
                currentCurrency = (InGameCurrencies) Enum.Parse(typeof(InGameCurrencies), last);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to parse currency: " + e.Message + " ;currencyStr: " + last);
                currentCurrency = InGameCurrencies.Coins;
            }
        }
        else
        {
            currentCurrency = InGameCurrencies.Coins;
        }
    }

    private void Refresh()
    {
        currencySwitchLabel.text = currentCurrency.ToString();
        currencyCount.text = MoneyManager.Instance.CurrencyAmount(currentCurrency).ToString();
        currencyImage.sprite = MenuManager.Instance.FlyingMoney.GetIcon_Currency(currentCurrency);
        currencyImage.SetNativeSize();
    }

    private void OnButtonAddClicked(int repeatCount)
    {
        MoneyManager.Instance.AddCurrency(currentCurrency, RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20));
        Refresh();
    }

    private void OnButtonRemoveClicked(int repeatCount)
    {
        var ammountToRemove = RepeatButton.GetRepeatMultiplier(repeatCount, 10, 20);
        var ammountExistsOnPlayer = MoneyManager.Instance.CurrencyAmount(currentCurrency);
        // Clamps the request to the held amount. For example, holding 5 with a larger requested
        // step removes only 5, so this button asks RemoveCurrency for at most what the player has.
        var ammountRemoved = Math.Min(ammountExistsOnPlayer, ammountToRemove);
        
        
        MoneyManager.Instance.RemoveCurrency(currentCurrency, ammountRemoved);
        Refresh();
    }

    private void OnButtonAddManyClicked()
    {
        MoneyManager.Instance.AddCurrency(currentCurrency, 1000);
        Refresh();
    }

    private void OnSwitchClicked()
    {
        // Cycles through the enum values 0, 1 and 2. From 2, next becomes 3 and wraps to 0. The
        // new name is then saved so Load restores it.
        var next = (int) currentCurrency + 1;
        if (next >= 3)
        {
            next = 0;
        }

        currentCurrency = (InGameCurrencies) next;
        Settings.Instance.LocalSave.LastDebugCurrencySelected = currentCurrency.ToString();
        Refresh();
    }
}
