/*
 * Privacy consent window. Awake fills the localized texts and wires the listeners. Init(mode) sets
 * the toggle from PrivacyManager's state and shows either the OK button, for a first acceptance,
 * or the withdraw section, when consent was already given. OK acts only while the toggle is
 * checked: it accepts and then locks or closes the menu depending on the mode. SaveState makes a
 * restored copy reinitialize with the same mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrivacyAcceptMenu : WindowMenu
{
    public enum Mode
    {
        LockMenuOnAccept,
        CloseMenuOnAccept,
        AlreadyAccepted
    }

    [SerializeField]
    private TextV2 topText;
    [SerializeField]
    private TextV2 bottomText;
    [SerializeField]
    private TextV2 textWithdrawConsent;
    [SerializeField]
    private GreenButton buttonOk;

    [SerializeField]
    private PrefabInstance prefabInstanceToggle;
    [SerializeField]
    private Button linkButton;
    [SerializeField]
    private GreenButton buttonWithdraw;
    [SerializeField]
    private RectTransform withdrawSection;

    private Mode mode;
    /// <summary>
    /// Fetches the toggle from the prefab instance on first use and caches it.
    /// </summary>
    private Toggle Toggle => toggle ?? (toggle = prefabInstanceToggle.GetInstance<Toggle>());

    private Toggle toggle;

    protected override void Awake()
    {
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(OnFullscreenCloseButtonClicked);

        topText.text = LocalizationManager.Instance.Get("privacy.iConsent");
        bottomText.text = LocalizationManager.Instance.Get("privacy.boxAbove");
        textWithdrawConsent.text = LocalizationManager.Instance.Get("privacy.withdrawConsent");
        buttonOk.Text.text = LocalizationManager.Instance.Get("gui.btn.ok");
        buttonOk.onClick.AddListener(OnButtonClicked);

        var toggleText = Toggle.GetComponentInChildren<TextV2>();
        toggleText.text = LocalizationManager.Instance.Get("privacy.iAccept");
        // Moves the toggle label 5 units to the left of its prefab position.
        toggleText.rectTransform.SetAnchoredPosX(toggleText.rectTransform.anchoredPosition.x - 5f);
        Toggle.onValueChanged.AddListener(OnToggleValueChanged);

        linkButton.onClick.AddListener(OnLinkButtonClicked);

        buttonWithdraw.onClick.AddListener(OnButtonWithdrawClicked);
        buttonWithdraw.Text.text = LocalizationManager.Instance.Get("privacy.withdraw");
    }

    private void OnLinkButtonClicked()
    {
        Application.OpenURL(PlatformConstants.PrivacyPolicy);
    }

    public void Init(Mode mode)
    {
        this.mode = mode;

        // Checked unless consent is still needed, so in AlreadyAccepted mode the toggle shows the
        // current consent.
        Toggle.isOn = PrivacyManager.Instance.PrivacyState != PrivacyManager.State.NeedAccept;

        withdrawSection.gameObject.SetActive(mode == Mode.AlreadyAccepted);
        buttonOk.gameObject.SetActive(mode != Mode.AlreadyAccepted);

        // In AlreadyAccepted mode the toggle can't be changed; consent is withdrawn through the
        // separate withdraw menu instead.
        Disabler.SetUIElementInteractableOrGrayscale(Toggle, mode != Mode.AlreadyAccepted);
    }

    public override void OnBackKeyPressed()
    {
        // The back key never closes this window; it offers the quit confirmation instead, unless
        // the window is locked or hidden.
        if (!Locked && IsShowing)
        {
            MenuManager.Instance.Present<QuitConfirmMenu>(null, MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
        }
    }

    private void OnFullscreenCloseButtonClicked()
    {
        // The fullscreen close button works only in AlreadyAccepted mode; the other modes require
        // accepting first.
        if (mode == Mode.AlreadyAccepted)
        {
            RaiseMenuClosed();
        }
    }

    private void OnToggleValueChanged(bool isChecked)
    {
        // The gray state doubles as the disabled flag that OnButtonClicked checks.
        buttonOk.IsGray = !isChecked;
    }

    private void OnButtonClicked()
    {
        if (buttonOk.IsGray)
        {
            return;
        }

        PrivacyManager.Instance.Accept();

        // AlreadyAccepted has no branch because the OK button is hidden in that mode.
        if (mode == Mode.LockMenuOnAccept)
        {
            Lock();
        }
        else if (mode == Mode.CloseMenuOnAccept)
        {
            RaiseMenuClosed();
        }
    }

    private void OnButtonWithdrawClicked()
    {
        MenuManager.Instance.Present<PrivacyWithdrawMenu>(null, MenuManager.PresentMenuOptions.HideTopMenu);
    }

    /// <summary>
    /// The initializer captures this menu's mode, and stopSavingState is set to true.
    /// </summary>
    public override void SaveState(out System.Action<CommonMenu> initializer, out System.Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        initializer = (m) =>
        {
            var pm = (PrivacyAcceptMenu)m;
            pm.Init(mode);
        };

        actionAfterPresent = null;
        stopSavingState = true;
    }
}
