using UnityEngine.UI;
using System;
using UnityEngine;

/// <summary>
/// Represents the menu for conflict resolution during save.
/// </summary>
public class ConflictSaveMenu : WindowMenu
{
    [SerializeField]
    private ToggleGroup saveToggleGroup;
    [SerializeField]
    private PrefabInstance saveLocalInstance;
    [SerializeField]
    private PrefabInstance saveRemoteInstance;
    [SerializeField]
    private Button buttonConfirm;
    [SerializeField]
    private TextV2 textTitle;

    private String stringWarn;
    private String stringConfirmNoSelected;
    private String stringConfirmSelectedLocal;
    private String stringConfirmSelectedRemote;

    [Tooltip("Uses textConfirmNoSelected, stringConfirmSelectedLocal and stringConfirmSelectedRemote for input")]
    [SerializeField]
    private TextV2 textConfirm;
    [SerializeField]
    private TextV2 textConfirmButton;

    private Action<Boolean> onConfirmPressed;
    private AWSCognito.OnDelayedSyncConflictResolved onConflictResolved;

    private SaveView saveLocal;
    private SaveView saveRemote;

    /// <summary>
    /// Invoked when the script is first initialized.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.LoadLocalization();
        this.buttonConfirm.onClick.AddListener(this.OnConfirmButtonClicked);

        // The SaveView instances are fetched once here; Init and Refresh rely on them existing.
        this.saveLocal = this.saveLocalInstance.GetInstance<SaveView>();
        this.saveRemote = this.saveRemoteInstance.GetInstance<SaveView>();
        this.saveLocal.OnValueChanged.AddListener(Refresh);
        this.saveRemote.OnValueChanged.AddListener(Refresh);
    }

    /// <summary>
    /// Loads the localization strings.
    /// </summary>
    private void LoadLocalization()
    {
        this.textTitle.text = LocalizationManager.Instance.Get("gui.conflictmenu.title");
        this.stringWarn = LocalizationManager.Instance.Get("gui.conflictmenu.btnconfirmwarn");
        this.stringConfirmNoSelected = LocalizationManager.Instance.Get("gui.conflictmenu.confirmnoselect");
        this.stringConfirmSelectedLocal = LocalizationManager.Instance.Get("gui.conflictmenu.confirmselectlocal");
        this.stringConfirmSelectedRemote = LocalizationManager.Instance.Get("gui.conflictmenu.confirmselectremote");
        this.textConfirmButton.text = LocalizationManager.Instance.Get("gui.conflictmenu.btnconfirm");
    }

    /// <summary>
    /// Initializes the menu with conflict save data.
    /// </summary>
    /// <param name="local">Local save data.</param>
    /// <param name="remote">Remote save data.</param>
    /// <param name="conflictResolution">The action to be executed upon confirmation.</param>
    /// <param name="conflictResolved">The delegate executed after confirmation.</param>
    public void Init(SaveData local, SaveData remote, Action<Boolean> conflictResolution, AWSCognito.OnDelayedSyncConflictResolved conflictResolved)
    {
        this.saveLocal.Init(this.saveToggleGroup);
        this.saveLocal.LoadData(SaveView.Type.Local, local);
        this.saveRemote.Init(this.saveToggleGroup);
        this.saveRemote.LoadData(SaveView.Type.Remote, remote);
        this.onConfirmPressed = conflictResolution;
        this.onConflictResolved = conflictResolved;

        Refresh(true);
    }

    /// <summary>
    /// Refreshes the UI.
    /// </summary>
    /// <param name="obj">Dummy param for unity event subscriptions</param>
    private void Refresh(bool obj)
    {
        // Confirm stays grey when neither save is chosen, and also in the unexpected both-on case.
        if (!this.saveLocal.IsOn && !this.saveRemote.IsOn || this.saveLocal.IsOn && this.saveRemote.IsOn)
        {
            this.textConfirm.text = this.stringConfirmNoSelected;
            Disabler.SetUIElementGrayscale(this.buttonConfirm.transform, true);
        }
        else if (this.saveLocal.IsOn)
        {
            this.textConfirm.text = this.stringConfirmSelectedLocal;
            // Only the unselected side is un-greyed here; the selected side's style follows its
            // own toggle listener in SaveView.
            this.saveRemote.SetDisableStyle(false);
            Disabler.SetUIElementGrayscale(this.buttonConfirm.transform, false);
        }
        else if (this.saveRemote.IsOn)
        {
            this.textConfirm.text = this.stringConfirmSelectedRemote;
            this.saveLocal.SetDisableStyle(false);
            Disabler.SetUIElementGrayscale(this.buttonConfirm.transform, false);
        }
    }

    /// <summary>
    /// Shows the conflict save menu.
    /// </summary>
    public override void Show()
    {
        base.Show();
        // Every Show starts with no selection, so the player must choose again even if Init ran
        // before.
        this.saveToggleGroup.SetAllTogglesOff();
        this.saveRemote.SetDisableStyle(true);
        this.saveLocal.SetDisableStyle(true);
        Disabler.SetUIElementGrayscale(this.buttonConfirm.transform, true);
    }

    /// <summary>
    /// Handles the click event of the confirm button.
    /// </summary>
    private void OnConfirmButtonClicked()
    {
        // Equal toggle states mean no single choice, so confirming only shows a warning.
        if (this.saveLocal.IsOn == this.saveRemote.IsOn)
        {
            WarningMessageManager.Instance.ShowMessage(this.stringWarn);
        }
        else
        {
            Analytics.Instance.LogEventSyncConflictResolved(this.saveLocal.IsOn);
            // local - true, remote - false
            this.onConfirmPressed(this.saveLocal.IsOn);
            // The resolution callback runs before the menu closes.
            this.RaiseMenuClosed();
        }
    }

    /// <summary>
    /// Called when the object becomes enabled and active.
    /// </summary>
    private void OnEnable()
    {
        // Subscribed only while enabled so a disabled menu does not resolve the conflict on quit.
        Game.Instance.ApplicationQuitting += this.OnApplicationQuitting;
    }

    /// <summary>
    /// Called when the object becomes disabled and inactive.
    /// </summary>
    private void OnDisable()
    {
        Game.Instance.ApplicationQuitting -= this.OnApplicationQuitting;
    }

    /// <summary>
    /// Invoked upon application quitting.
    /// </summary>
    private void OnApplicationQuitting()
    {
        // in case of application quitting we should not save the game anymore
        this.onConflictResolved(false, false);
    }
}
