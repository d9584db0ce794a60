/*
 * Confirmation dialog for withdrawing privacy consent. Yes withdraws consent through
 * PrivacyManager and reopens the accept menu in CloseMenuOnAccept mode, so the user can accept
 * again. No, and the fullscreen close button, return to the accept menu in AlreadyAccepted mode.
 * Both paths present the accept menu with HideTopMenu.
 */
using UnityEngine;

public class PrivacyWithdrawMenu : WindowMenu
{
    [SerializeField]
    private TextV2 title;
    [SerializeField]
    private TextV2 text1;
    [SerializeField]
    private TextV2 text2;
    [SerializeField]
    private TextV2 text3;

    [SerializeField]
    private GreenButton buttonYes;

    [SerializeField]
    private GreenButton buttonNo;

    protected override void Awake()
    {
        base.Awake();

        FullscreenCloseButtonClicked.AddListener(OnFullscreenCloseButtonClicked);

        title.text = LocalizationManager.Instance.Get("privacy.withdrawConsent");
        text1.text = LocalizationManager.Instance.Get("privacy.youGiven");
        text2.text = LocalizationManager.Instance.Get("privacy.withdrawNote");
        text3.text = LocalizationManager.Instance.Get("privacy.areYouSure");

        buttonYes.Text.text = LocalizationManager.Instance.Get("gui.btn.yes");
        buttonYes.onClick.AddListener(Yes);

        buttonNo.Text.text = LocalizationManager.Instance.Get("gui.btn.no");
        buttonNo.onClick.AddListener(No);
    }

    private void OnFullscreenCloseButtonClicked()
    {
        // Closing the dialog counts as declining, so consent stays as it was.
        No();
    }

    private void No()
    {
        MenuManager.Instance.Present<PrivacyAcceptMenu>(m => m.Init(PrivacyAcceptMenu.Mode.AlreadyAccepted), MenuManager.PresentMenuOptions.HideTopMenu);
    }

    private void Yes()
    {
        PrivacyManager.Instance.WithdrawConsent();
        MenuManager.Instance.Present<PrivacyAcceptMenu>(m => m.Init(PrivacyAcceptMenu.Mode.CloseMenuOnAccept), MenuManager.PresentMenuOptions.HideTopMenu);
    }
}
