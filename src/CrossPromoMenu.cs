/*
 * Shows a promotion window for the quest given to Init, which must run before Show reads it. Both
 * the link and fullscreen close buttons lock the menu and raise the close event; only the link
 * button sets the flag that makes the quest open its link once hiding finishes.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Represents the cross promotion menu.
/// </summary>
public class CrossPromoMenu : WindowMenu
{
    [SerializeField]
    private Button buttonOpenLink;

    [SerializeField]
    private TextV2 labelTitle;

    [SerializeField]
    private TextV2 labelDescription;

    [SerializeField]
    private TextV2 labelDownload;

    private CrossPromoQuest quest;
    private bool openLinkOnHide;

    protected override void Awake()
    {
        base.Awake();
        this.buttonOpenLink.onClick.AddListener(this.OnClickButtonLink);
        this.HideFinished += this.OnHideMenufinished;
        // Reading this property first creates the fullscreen close button.
        this.FullscreenCloseButtonClicked.AddListener(this.OnFullscreenCloseButtonClicked);
    }

    public void Init(CrossPromoQuest quest)
    {
        this.quest = quest;
    }

    public override void Show()
    {
        base.Show();
        this.quest.MenuShowed();
        this.quest.ShowLater();
        // Reset so a link choice from a previous showing is not acted on.
        this.openLinkOnHide = false;

        this.ApplyLocalization();
        // Clears the lock a button press left from the previous showing.
        this.Unlock();
    }

    private void ApplyLocalization()
    {
        this.labelTitle.text = this.quest.GetTitle();
        this.labelDescription.text = this.quest.GetDescription();
        this.labelDownload.text = this.quest.GetButtonText();
    }

    private void OnClickButtonLink()
    {
        this.Lock();
        this.openLinkOnHide = true;
        this.RaiseMenuClosed();
    }

    private void OnFullscreenCloseButtonClicked()
    {
        this.Lock();
        this.openLinkOnHide = false;
        this.RaiseMenuClosed();
    }

    private void OnHideMenufinished(CommonMenu menu)
    {
        if (this.openLinkOnHide)
        {
            this.quest.OpenLink();
        }
    }
}
