/*
 * A settings and profile window that wires its buttons and toggles to global singletons (settings
 * save, sound, music, notifications, localization, achievements, privacy) and lets the player
 * rename themselves through the on-screen keyboard. Awake sets up buttons and localized captions,
 * and Start loads the saved values into the toggles before attaching their listeners. Show and
 * Hide move the menu bars in front of or behind it. The notifications toggle is kept in step with
 * system permission through the PermissionChanged event while the component is enabled, and a
 * guard flag stops those programmatic updates from being treated as user input. Renaming runs as a
 * coroutine that polls the keyboard each frame and saves the name only when input is confirmed and
 * not empty.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ProfileMenu : WindowMenu
{
    [SerializeField]
    private Button buttonEdit;

    [SerializeField]
    private Button buttonScreenLock;

    [SerializeField]
    private Button buttonFeedback;

    [SerializeField]
    private Button buttonSupport;

    [SerializeField]
    private GreenButton buttonAchievements;

    [SerializeField]
    private GreenButton buttonPrivacy;

    [SerializeField]
    private TextV2 playerName;

    [SerializeField]
    private GameObject renameBar;

    [SerializeField]
    private PrefabInstance soundToggle;

    [SerializeField]
    private PrefabInstance musicToggle;

    [SerializeField]
    private PrefabInstance tipsToggle;

    [SerializeField]
    private PrefabInstance notificationsToggle;

    [SerializeField]
    private Button languageButton;

    [SerializeField]
    private TextV2 languageText;

    [SerializeField]
    private TextV2 textSignInToFacebook;

    [SerializeField]
    private TextV2 supportText;

    [SerializeField]
    private PrefabInstance facebookLoginButton;

    [SerializeField]
    private SpriteHolder spriteHolderLanguages;

    [SerializeField]
    private RectTransform settingsGroup;

    [SerializeField]
    private RectTransform settingsGroupBottom;

    /// <summary>
    /// Keyboard opened by CoEditName and kept here so the screen-lock button can close it; set back
    /// to null after that button closes it.
    /// </summary>
    private TouchScreenKeyboard activeKeyboard;

    /// <summary>
    /// Set around programmatic changes to the notifications toggle so OnNotificationsToggleChanged
    /// ignores the onValueChanged callback that setting Toggle.isOn raises.
    /// </summary>
    private bool ignoreOnNotificationsToggleChanged;

    protected override void Awake()
    {
        base.Awake();
        playerName.text = Settings.Instance.PlayerName;
        // Tapping outside the window closes the menu.
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        buttonScreenLock.onClick.AddListener(OnButtonScreenLockClicked);
        buttonEdit.onClick.AddListener(OnButtonEditClicked);
        buttonFeedback.gameObject.SetActive(!Game.IsAppStore);
        // Outside App Store builds this button opens the DebugMenu, hiding every other menu.
        buttonFeedback.onClick.AddListener(OnButtonDebugClicked);
        languageButton.onClick.AddListener(OnLanguageButtonClicked);
        // On WSA the Facebook text, support button and bottom settings group are hidden, and the
        // settings group is reduced to a height of 99 to fit what is left.
        if (Utils.Platform.IsWSA)
        {
            textSignInToFacebook.gameObject.SetActive(false);
            buttonSupport.gameObject.SetActive(false);
            settingsGroupBottom.gameObject.SetActive(false);
            settingsGroup.sizeDelta = new Vector2(settingsGroup.sizeDelta.x, 99f);
        }
        else
        {
            // The localization key ends with the runtime platform's name, so on Android the key
            // read is "gui.settingsmenu.signintofacebook.Android".
            textSignInToFacebook.text = LocalizationManager.Instance.Get("gui.settingsmenu.signintofacebook." + Application.platform);
            buttonSupport.onClick.AddListener(OnButtonSupportClicked);
        }

        if (AchievementService.Instance.IsFeatureEnabled)
        {
            buttonAchievements.gameObject.SetActive(true);
            buttonAchievements.Text.text = LocalizationManager.Instance.Get("achievements");
            buttonAchievements.onClick.AddListener(OnAchievementsButtonClicked);
        }
        else
        {
            buttonAchievements.gameObject.SetActive(false);
        }

        buttonPrivacy.Text.text = LocalizationManager.Instance.Get("privacy");
        buttonPrivacy.onClick.AddListener(OnPrivacyButtonClicked);
        
        languageText.text = LocalizationManager.Instance.Get("gui.settingsmenu.language");
        supportText.text = LocalizationManager.Instance.Get("gui.menu.support");
        
        this.languageButton.gameObject.SetActive(false); ;
        this.buttonSupport.gameObject.SetActive(false);
        this.settingsGroupBottom.gameObject.SetActive(false);
        this.buttonAchievements.gameObject.SetActive(false); ;
        this.buttonPrivacy.gameObject.SetActive(false);
        this.transform.Find("CanvasGroup/Background/SettingsGroup/Buttons/FbLoginButtonPrefab").gameObject.SetActive(false); ;
    }

    public override void Show()
    {
        base.Show();
        // Bars go to the front on show and back before hiding, so the two calls stay paired.
        MenuManager.Instance.MoveAllBarsToFront();
        // Permission may have changed while the menu was hidden, so the toggle is refreshed on
        // every show.
        UpdateNotificationsToggle();
    }

    public override void Hide()
    {
        MenuManager.Instance.MoveAllBarsToBack();
        base.Hide();
    }

    private void OnEnable()
    {
        // Subscribed only while the component is enabled, so a hidden menu receives no permission
        // updates.
        NotificationManager.Instance.PermissionChanged += UpdateNotificationsToggle;
    }

    private void OnDisable()
    {
        NotificationManager.Instance.PermissionChanged -= UpdateNotificationsToggle;
    }

    private void UpdateNotificationsToggle()
    {
        // The notifications toggle is hidden on WSA (see Start), so it is not updated there.
        if (Utils.Platform.IsWSA)
        {
            return;
        }
        Toggle toggle = notificationsToggle.GetInstance<Toggle>();
        ignoreOnNotificationsToggleChanged = true;
        toggle.isOn = NotificationManager.Instance.CanSendNotifications;
        ignoreOnNotificationsToggleChanged = false;
    }

    private void Start()
    {
        // Each toggle gets its saved value before its listener is added, so this first assignment
        // does not call the change handlers.
        Toggle toggle = soundToggle.GetInstance<Toggle>();
        toggle.isOn = Settings.Instance.LocalSave.IsSoundOn;
        toggle.onValueChanged.AddListener(OnSoundChanged);
        toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.soundCaption");
        
        toggle = musicToggle.GetInstance<Toggle>();
        toggle.isOn = Settings.Instance.LocalSave.IsMusicOn;
        toggle.onValueChanged.AddListener(OnMusicChanged);
        toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.musicCaption");

        toggle = tipsToggle.GetInstance<Toggle>();
        toggle.isOn = Settings.Instance.LocalSave.IsTipsEnabled;
        toggle.onValueChanged.AddListener(OnTipsChanged);
        toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.tipsCaption");

        // As with the other toggles, the value is set before the listener so the initial sync does
        // not trigger a permission request.
        toggle = notificationsToggle.GetInstance<Toggle>();
        
        if (!Utils.Platform.IsWSA)
        {
            toggle.isOn = NotificationManager.Instance.CanSendNotifications;
            toggle.onValueChanged.AddListener(OnNotificationsToggleChanged);

            toggle.GetComponentInChildren<TextV2>().text = LocalizationManager.Instance.Get("gui.settingsmenu.notificationsCaption");
        }
        else
        {
            toggle.gameObject.SetActive(false);
        }
    }

    private void ChangeLanguage(LocalizationManager.Language language)
    {
        LocalizationManager.Instance.CurrentLanguage = language;
        // Reloading the active scene makes every localized text be built again in the new
        // language.
        SceneSwitcher.Instance.LoadScene(SceneManager.GetActiveScene().name, null, true);
    }

    private void OnSoundChanged(bool isChecked)
    {
        // An unchanged value returns early, so sound is not initialized or unloaded twice.
        if (Settings.Instance.LocalSave.IsSoundOn == isChecked)
        {
            return;
        }
        Settings.Instance.LocalSave.IsSoundOn = isChecked;
        if (isChecked)
        {
            // Turning sound on initializes the sound manager again; turning it off unloads
            // everything it holds.
            SoundManager.Instance.Init();
        }
        else
        {
            SoundManager.Instance.UnloadAll();
        }
    }

    private void OnMusicChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsMusicOn = isChecked;
        // Applies the new music setting right away using the menu track.
        AudioPlayer.Instance.ApplyMusicSettings(AudioPlayer.MusicTrack.Menu);
    }

    private void OnTipsChanged(bool isChecked)
    {
        Settings.Instance.LocalSave.IsTipsEnabled = isChecked;
    }
    
    private void OnNotificationsToggleChanged(bool isChecked)
    {
        if (ignoreOnNotificationsToggleChanged)
        {
            return;
        }
        // Turning notifications on without system permission puts the toggle back to off and asks
        // for permission; the toggle is switched on later through PermissionChanged and
        // UpdateNotificationsToggle.
        if (isChecked && !NotificationManager.Instance.HavePermission)
        {
            ignoreOnNotificationsToggleChanged = true;
            notificationsToggle.GetInstance<Toggle>().isOn = false;
            ignoreOnNotificationsToggleChanged = false;
            NotificationManager.Instance.RequestPermission();
        }
        else
        {
            // In every other case the choice is saved, and turning it off also clears
            // notifications already scheduled.
            Settings.Instance.LocalSave.IsNotificationsEnabled = isChecked;
            if (!isChecked)
            {
                NotificationManager.Instance.ClearNotifications();
            }
        }
    }

    private void OnButtonScreenLockClicked()
    {
        // The screen-lock button is only shown while CoEditName is running; closing the keyboard
        // here ends that coroutine's wait loop.
        buttonScreenLock.gameObject.SetActive(false);
        activeKeyboard.active = false;
        activeKeyboard = null;
    }

    private void OnButtonEditClicked()
    {
        StartCoroutine(CoEditName());
    }

    private void OnButtonDebugClicked()
    {
        MenuManager.Instance.Present<DebugMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus);
    }

    private void OnButtonSupportClicked()
    {
        HelpShiftHandler.Instance.ShowFAQ("Support");
    }

    private IEnumerator CoEditName()
    {
        // The keyboard opens prefilled with the current name, and the edit button is swapped for
        // the rename bar until editing ends.
        TouchScreenKeyboard keyboard = TouchScreenKeyboard.Open(Settings.Instance.PlayerName, TouchScreenKeyboardType.Default);
        activeKeyboard = keyboard;
        buttonEdit.gameObject.SetActive(false);
        renameBar.gameObject.SetActive(true);
        buttonScreenLock.gameObject.SetActive(true);
        while (keyboard.active)
        {
            // Input is cut to 15 characters on every frame, so typing 17 characters keeps only the
            // first 15, and the label shows the text as it is typed.
            if (keyboard.text.Length > 15)
            {
                keyboard.text = keyboard.text.Substring(0, 15);
            }
            playerName.text = keyboard.text;
            yield return null;
        }
        // After the keyboard closes, Canceled restores the saved name. Done saves the text unless
        // it is empty, in which case the saved name is shown again.
        if (keyboard.status == TouchScreenKeyboard.Status.Canceled)
        {
            playerName.text = Settings.Instance.PlayerName;
        }
        else if (keyboard.status == TouchScreenKeyboard.Status.Done)
        {
            if (string.IsNullOrEmpty(keyboard.text))
            {
                playerName.text = Settings.Instance.PlayerName;
            }
            else
            {
                playerName.text = keyboard.text;
                Settings.Instance.PlayerName = keyboard.text;
            }
        }
        renameBar.gameObject.SetActive(false);
        buttonEdit.gameObject.SetActive(true);
    }
    
    private void OnLanguageButtonClicked()
    {
        // Opens the language picker over this menu without hiding it.
        MenuManager.Instance.Present<LanguageSelectMenu>((LanguageSelectMenu m) => m.Init(), MenuManager.PresentMenuOptions.None);
    }

    public override bool CanSaveState()
    {
        return false;
    }

    private void OnAchievementsButtonClicked()
    {
        // Achievements are only shown after leaderboard authentication succeeds; otherwise that
        // service shows its warning.
        Leaderboards.LeaderboardService.Instance.AuthenticateAndExecuteActionOrShowWarning(() => AchievementService.Instance.Show());
    }
    
    private void OnPrivacyButtonClicked()
    {
        // The privacy menu opens only when the user has already accepted; in any other privacy
        // state the button does nothing.
        if (PrivacyManager.Instance.PrivacyState == PrivacyManager.State.AcceptedByUser)
        {
            MenuManager.Instance.Present<PrivacyAcceptMenu>((PrivacyAcceptMenu m) => m.Init(PrivacyAcceptMenu.Mode.AlreadyAccepted), MenuManager.PresentMenuOptions.HideTopMenu);
        }
    }
}
