using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Represents a common menu in the game.
/// </summary>
public abstract class CommonMenu : MonoBehaviour
{
    /// <summary>
    /// Event invoked when any menu is closed.
    /// </summary>
    public static event Action AnyMenuClosed = () => { };

    /// <summary>
    /// Event invoked when any menu is shown.
    /// </summary>
    public static event Action AnyMenuShowed = () => { };

    /// <summary>
    /// Event invoked when the menu is closed.
    /// </summary>
    public event Action<CommonMenu, CloseOptions> MenuClosed = (a, b) => { };

    /// <summary>
    /// Event invoked when the hide animation is finished.
    /// </summary>
    public event Action<CommonMenu> HideFinished = (a) => { };

    /// <summary>
    /// Gets or sets the duration to show the menu.
    /// </summary>
    public float ShowTime { get; protected set; }

    /// <summary>
    /// Gets a value indicating whether the menu is currently showing.
    /// </summary>
    public bool IsShowing { get; private set; }

    /// <summary>
    /// Gets the name of the menu.
    /// </summary>
    public string MenuName { get { return this.GetType().Name; } }

    /// <summary>
    /// Gets a value indicating whether the menu is locked.
    /// </summary>
    public bool Locked { get { return this.locker != null && this.locker.gameObject.activeSelf; } }

    /// <summary>
    /// Gets the canvas associated with the menu.
    /// </summary>
    public Canvas Canvas
    {
        // Searches from the parent upward, so a Canvas on this object itself is ignored; returns
        // null when no ancestor has one.
        get
        {
            Transform t = this.transform.parent;
            while (t != null)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null)
                {
                    return c;
                }
                t = t.parent;
            }
            return null;
        }
    }

    /// <summary>
    /// Gets the event triggered when the fullscreen close button is clicked.
    /// </summary>
    protected Button.ButtonClickedEvent FullscreenCloseButtonClicked
    {
        get
        {
            // Created lazily, so a subclass that never reads this property never gets a fullscreen
            // close button.
            if (this.fullscreenCloseButton == null)
            {
                this.fullscreenCloseButton = this.CreateFullscreenCloseButton();
            }
            return this.fullscreenCloseButton.onClick;
        }
    }

    /// <summary>
    /// Gets the fading image associated with the menu.
    /// </summary>
    public virtual RawImage FadeImage { get { return null; } }

    private Button fullscreenCloseButton;
    private Button locker;

    private bool isCloseEventPending;
    private bool isHideFinishedEventPending;

    /// <summary>
    /// Localizes the specified key.
    /// </summary>
    /// <param name="key">The key to localize.</param>
    /// <returns>The localized string.</returns>
    protected static string Localize(string key)
    {
        return LocalizationManager.Instance.Get(key);
    }

    /// <summary>
    /// Invoked when the object is first initialized.
    /// </summary>
    protected virtual void Awake()
    {
        this.ShowTime = 0.1f;
    }

    /// <summary>
    /// Shows the fading image, if available.
    /// </summary>
    public virtual void ShowFade()
    {
        // The default FadeImage is null, so these calls do nothing unless a subclass overrides it.
        if (this.FadeImage != null)
            this.FadeImage.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the fading image, if available.
    /// </summary>
    public virtual void HideFade()
    {
        if (this.FadeImage != null)
            this.FadeImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the menu.
    /// </summary>
    public virtual void Show()
    {
        // AnyMenuShowed fires before the already-showing check, so it is raised even when Show
        // then throws.
        AnyMenuShowed();

        if (this.IsShowing)
        {
            throw new UnityException("Window is already showing: " + this.name);
        }

        this.IsShowing = true;
        // Re-arms both one-shot events so each fires at most once per Show.
        this.isCloseEventPending = true;
        this.isHideFinishedEventPending = true;
        Debug.Log(this.gameObject.name + ".show; Ticks: " + Game.Ticks);
    }

    /// <summary>
    /// Hides the menu.
    /// </summary>
    public virtual void Hide()
    {
        if (!this.IsShowing)
        {
            throw new UnityException("Window is already hidden: " + this.name);
        }

        this.IsShowing = false;
        // Hiding raises MenuClosed with BlockRestoringMenus; if a close was already raised since
        // Show, no second event fires.
        this.RaiseMenuClosedWithOptions(CloseOptions.BlockRestoringMenus);
        Debug.Log(this.gameObject.name + ".hide; Ticks: " + Game.Ticks);
    }

    /// <summary>
    /// Called when the back key is pressed.
    /// </summary>
    public virtual void OnBackKeyPressed()
    {
        // While the locker overlay is active the back key is ignored.
        if (!this.Locked)
        {
            this.RaiseMenuClosed();
        }
    }

    /// <summary>
    /// Raises the MenuClosed event.
    /// </summary>
    public void RaiseMenuClosed()
    {
        RaiseMenuClosedWithOptions(CloseOptions.Default);
    }

    /// <summary>
    /// Raises the MenuClosed event with specified options.
    /// </summary>
    /// <param name="closeOptions">The options for closing the menu.</param>
    public void RaiseMenuClosedWithOptions(CommonMenu.CloseOptions closeOptions = CloseOptions.Default)
    {
        // AnyMenuClosed fires on every call, even when the per-menu MenuClosed has already fired.
        CommonMenu.AnyMenuClosed();

        if (this.isCloseEventPending)
        {
            this.isCloseEventPending = false;
            this.MenuClosed(this, closeOptions);
        }
    }

    /// <summary>
    /// Raises the HideFinished event.
    /// </summary>
    protected void RaiseHideFinished()
    {
        if (this.isHideFinishedEventPending)
        {
            this.isHideFinishedEventPending = false;
            this.HideFinished(this);
        }
    }

    /// <summary>
    /// Creates the fullscreen close button.
    /// </summary>
    /// <returns>The created fullscreen close button.</returns>
    private Button CreateFullscreenCloseButton()
    {
        Button button = this.CreateFullscreenButton("FullscreenCloseButton");
        // Add OnClickSound component
        button.gameObject.AddComponent<OnClickSound>();
        // Placed just above the fade image when there is one, otherwise at the back, so content
        // drawn later stays clickable above it.
        button.transform.SetSiblingIndex(this.FadeImage != null ? this.FadeImage.transform.GetSiblingIndex() + 1 : 0);

        return button;
    }

    /// <summary>
    /// Locks the menu.
    /// </summary>
    public void Lock()
    {
        if (this.locker == null)
        {
            this.locker = this.CreateLocker();
        }

        this.locker.gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlocks the menu.
    /// </summary>
    public void Unlock()
    {
        if (this.locker == null)
        {
            return;
        }

        this.locker.gameObject.SetActive(false);
    }

    /// <summary>
    /// Creates the locker button.
    /// </summary>
    /// <returns>The created locker button.</returns>
    private Button CreateLocker()
    {
        Button button = this.CreateFullscreenButton("Locker");
        // Last sibling so the locker covers the whole menu and swallows input while active.
        button.transform.SetAsLastSibling();
        return button;
    }

    /// <summary>
    /// Creates a fullscreen button.
    /// </summary>
    /// <param name="name">The name of the button.</param>
    /// <returns>The created fullscreen button.</returns>
    private Button CreateFullscreenButton(string name)
    {
        // Stretched to the parent's full rect: zero size delta with anchors 0..1.
        RectTransform rect = Instantiate(CommonUIPrefabs.Instance.Empty, this.transform, false);

        rect.sizeDelta = Vector2.zero;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.pivot = Vector2.zero;
        rect.gameObject.name = name;

        Button button = rect.gameObject.AddComponent<Button>();
        button.transition = Selectable.Transition.None;
        Navigation navigation = button.navigation;
        navigation.mode = Navigation.Mode.None;
        button.navigation = navigation;
        // Add TextV2 component
        rect.gameObject.AddComponent<TextV2>();
        rect.gameObject.SetActive(true);
        return button;
    }

    /// <summary>
    /// Checks if the menu state can be saved.
    /// </summary>
    /// <returns>True if the menu state can be saved; otherwise, false.</returns>
    public virtual bool CanSaveState()
    {
        return true;
    }

    /// <summary>
    /// Saves the state of the menu.
    /// </summary>
    /// <param name="initializer">The initializer action.</param>
    /// <param name="actionAfterPresent">The action to be performed after presenting the menu.</param>
    /// <param name="stopSavingState">A flag indicating whether to stop saving state.</param>
    public virtual void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        // Menus that return true from CanSaveState must override this or saving throws.
        throw new NotImplementedException("SaveState is not implemented for menu " + this.MenuName);
    }

    /// <summary>
    /// Represents the options for closing a menu.
    /// </summary>
    public enum CloseOptions
    {
        /// <summary>
        /// Default closing option.
        /// </summary>
        Default,

        /// <summary>
        /// Option to block restoring menus.
        /// </summary>
        BlockRestoringMenus
    }
}
