/*
 * A confirmation dialog for quitting: yes quits the game, while no, close and the fullscreen close
 * only close the dialog. SetTexts supplies the localized question.
 */
using UnityEngine;

public class QuitConfirmMenu : YesNoMenu
{
    public QuitConfirmMenu()
        : base()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        this.FullscreenCloseButtonClicked.AddListener(this.RaiseMenuClosed);
    }

    protected override void OnClickClose()
    {
        this.RaiseMenuClosed();
    }

    protected override void OnClickNo()
    {
        this.RaiseMenuClosed();
    }

    protected override void OnClickYes()
    {
        Game.Quit();
    }

    protected override void SetTexts()
    {
        this.Description.text = LocalizationManager.Instance.Get("quit.confirm.menu.description");
    }

    /// <summary>
    /// Hands back no initializer or follow-up action and does not stop state saving, so nothing
    /// extra is restored when re-presenting.
    /// </summary>
    public override void SaveState(out System.Action<CommonMenu> initializer, out System.Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        initializer = null;
        actionAfterPresent = null;
        stopSavingState = false;
    }
}
