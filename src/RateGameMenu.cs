/*
 * Rate-the-game popup: on Awake it fills its caption and button labels from localization keys and
 * wires three buttons. Each button reports one choice to RateGame.Instance and then raises the
 * menu-closed event. Show and Hide pair the base menu behaviour with a background dim fade. Hide
 * fades the canvas group out over ShowTime and only then deactivates the object and raises the
 * hide-finished event.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RateGameMenu : CommonMenu
{
    protected override void Awake()
    {
        base.Awake();
        this.caption1.text = LocalizationManager.Instance.Get("gui.menu.rate.title");
        this.caption2.text = LocalizationManager.Instance.Get("gui.menu.rate.desc");
        this.buttonRate.onClick.AddListener(new UnityAction(this.OnButtonRateClicked));
        this.buttonSendFeedback.onClick.AddListener(new UnityAction(this.OnButtonSendFeedbackClicked));
        this.buttonClose.onClick.AddListener(new UnityAction(this.OnButtonCloseClicked));
        this.textRate.text = LocalizationManager.Instance.Get("gui.menu.rate.rate");
        this.textSendFeedback.text = LocalizationManager.Instance.Get("gui.menu.rate.sendfeedback");
        this.textClose.text = LocalizationManager.Instance.Get("gui.menu.rate.close");
    }

    public override void ShowFade()
    {
        // The dim image is optional; when it is unassigned, the fade step is skipped and nothing
        // else changes.
        if (this.fadeImage != null)
        {
            // Dims the background to 60% opacity over a tenth of a second; HideFade runs the same
            // tween back to 0.
            this.fadeImage.DOFade(0.6f, 0.1f);
        }
    }

    public override void HideFade()
    {
        if (this.fadeImage != null)
        {
            this.fadeImage.DOFade(0f, 0.1f);
        }
    }

    public override void Show()
    {
        base.Show();
        this.ShowFade();
        // Restores full opacity, because an earlier Hide leaves the canvas group tweened to alpha
        // 0.
        this.canvasGroup.alpha = 1f;
    }

    public override void Hide()
    {
        base.Hide();
        // Starting from alpha 1 makes the fade-out always run its full range, even if Show never
        // ran.
        this.canvasGroup.alpha = 1f;
        this.canvasGroup.DOFade(0f, this.ShowTime).OnComplete(delegate ()
        {
            // Deactivation waits for the tween to complete so the fade is visible, and
            // RaiseHideFinished fires only after that.
            base.gameObject.SetActive(false);
            this.RaiseHideFinished();
        });
        this.HideFade();
    }

    private void OnButtonRateClicked()
    {
        // Rate maps to RateYes, Send Feedback to RateNo and Close to RateLater; each then closes
        // the menu.
        RateGame.Instance.RateYes();
        this.RaiseMenuClosed();
    }

    private void OnButtonSendFeedbackClicked()
    {
        RateGame.Instance.RateNo();
        this.RaiseMenuClosed();
    }

    private void OnButtonCloseClicked()
    {
        RateGame.Instance.RateLater();
        this.RaiseMenuClosed();
    }

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private RawImage fadeImage;

    [SerializeField]
    private TextV2 caption1;

    [SerializeField]
    private TextV2 caption2;

    [SerializeField]
    private Button buttonRate;

    [SerializeField]
    private Button buttonSendFeedback;

    [SerializeField]
    private Button buttonClose;

    [SerializeField]
    private TextV2 textRate;

    [SerializeField]
    private TextV2 textSendFeedback;

    [SerializeField]
    private TextV2 textClose;
}
