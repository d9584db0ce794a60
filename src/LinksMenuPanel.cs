using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of a refill window (fuel or currency): a caption, a description and a button leading
/// somewhere the missing resource can be had. The owning menu may listen to ButtonClicked; rows
/// nobody listens to open their destination themselves.
/// </summary>
public class LinksMenuPanel : MonoBehaviour
{
    public enum LinksMenuPanelType
    {
        facebookFuel,
        MilitaryCasePack,
        watchStaminaVideo,
        openDeadahead,
        getCurrencyFromTimeBox,
        watchCurrencyVideo,
        currencyPack,
        applyToTheSeller,
        mission
    }

    [SerializeField] private TextV2 caption;
    [SerializeField] private TextV2 description;
    [SerializeField] private TextV2 buttonText;
    [SerializeField] private Button button;

    private LinksMenu ownerMenu;
    private string currencySuffix = string.Empty;

    /// <summary>
    /// Raised on a tap of the row's button, before the row's own action, which runs only when
    /// nobody listens.
    /// </summary>
    public event Action ButtonClicked;

    public LinksMenuPanelType Type { get; private set; }

    public void Init(LinksMenuPanelType type)
    {
        Type = type;
        gameObject.name = "LinksMenuPanel_" + type;
        if (button != null)
        {
            button.onClick.RemoveListener(OnButtonClicked);
            button.onClick.AddListener(OnButtonClicked);
        }
    }

    /// <summary>
    /// Takes the owning menu; a currency window also gives the currency the texts speak of.
    /// </summary>
    public void SetCurrency(LinksMenu menu)
    {
        ownerMenu = menu;
        var currenciesMenu = menu as CurrenciesMenu;
        currencySuffix = currenciesMenu != null && currenciesMenu.AttemptedSpendAmount != null
            ? "." + currenciesMenu.AttemptedSpendAmount.CurrencyType
            : string.Empty;
    }

    /// <summary>
    /// Refreshes the texts, e.g. after the language or the resource changed.
    /// </summary>
    public void UpdatePanel()
    {
        string key = "gui.menu.links." + Type;
        SetText(caption, key + ".caption" + currencySuffix);
        SetText(description, key + ".description" + currencySuffix);
        SetText(buttonText, key + ".button");
    }

    private static void SetText(TextV2 text, string key)
    {
        if (text != null)
        {
            text.text = LocalizationManager.Instance.Get(key);
        }
    }

    private void OnButtonClicked()
    {
        if (ButtonClicked != null)
        {
            ButtonClicked();
            return;
        }
        OpenDestination();
    }

    private void OpenDestination()
    {
        const MenuManager.PresentMenuOptions restore = MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed;
        switch (Type)
        {
            case LinksMenuPanelType.facebookFuel:
                MenuManager.Instance.Present<AskFuelMenu>(m => m.Init(FbRequests.RequestMode.AskFuel), restore);
                break;
            case LinksMenuPanelType.MilitaryCasePack:
            case LinksMenuPanelType.currencyPack:
                MenuManager.Instance.Present<AssistantPackShopMenu>(m => m.Init(AssistantPackShopMenu.OpenState.ShopButton, false), restore);
                break;
            case LinksMenuPanelType.getCurrencyFromTimeBox:
                MenuManager.Instance.Present<TimeBoxesMenu>(m => m.Init(), restore);
                break;
            case LinksMenuPanelType.applyToTheSeller:
                MenuManager.Instance.Present<TraderMenu>(m => m.Init(false), restore);
                break;
            default:
                // A mission is played from the map, so the window just closes.
                if (ownerMenu != null)
                {
                    ownerMenu.RaiseMenuClosed();
                }
                break;
        }
    }
}
