using System;
using System.Collections;
using System.Collections.Generic;
using PRILEVIO.WeeklyEvent.Battle;
using UnityEngine;
using Valdavio;

/// <summary>
/// Opens, closes and stacks the menus of the scene's HUD and owns the HUD bars. Each menu type has
/// one instance, kept by an ICommonMenuGetter. Presented menus go on a stack per priority layer;
/// a menu leaves its stack when it raises MenuClosed, and the manager then hides it.
/// </summary>
public class MenuManager : MonoBehaviour
{
    public enum Bar
    {
        CoinsBar,
        FuelBar,
        PremBar,
        StarBar
    }

    /// <summary>
    /// High-priority menus live in their own layer above the normal one and stack separately.
    /// </summary>
    public enum MenuPriority
    {
        Normal,
        High
    }

    public enum PresentMenuOptions
    {
        /// <summary>The menu opens over the current one, which stays open below it.</summary>
        None,
        /// <summary>The current top menu is closed first.</summary>
        HideTopMenu,
        /// <summary>Every open menu of the layer is closed first.</summary>
        HideAllMenus,
        /// <summary>
        /// Every open menu of the layer is closed first; the ones that can save their state are
        /// presented again once the new menu closes.
        /// </summary>
        HideAllMenusAndRestoreOnPresentedMenuClosed,
        /// <summary>The menu opens in the high-priority layer over everything else.</summary>
        HighPriority
    }

    /// <summary>
    /// A menu closed by HideAllMenusAndRestoreOnPresentedMenuClosed, with what brings it back.
    /// </summary>
    private class SavedMenu
    {
        public Type MenuType;
        public Action<CommonMenu> Initializer;
        public Action<CommonMenu> ActionAfterPresent;
    }

    private class StackEntry
    {
        public CommonMenu Menu;
        public List<SavedMenu> MenusToRestore;
    }

    /// <summary>
    /// Menus whose type always opens in the high-priority layer.
    /// </summary>
    private static readonly HashSet<Type> HighPriorityMenuTypes = new HashSet<Type>
    {
        typeof(ConflictSaveMenu),
        typeof(UI.Blockers.InAppUIBlocker)
    };

    /// <summary>
    /// Path under AssetBundles of the menus kept in asset bundles.
    /// </summary>
    private const string MenuBundlesPath = "menus";

    [SerializeField] private Transform menusParent;
    [SerializeField] private Transform highPriorityMenusParent;
    [SerializeField] private Transform frontBarsParent;
    [SerializeField] private List<CommonMenu> menuPrefabs = new List<CommonMenu>();

    [SerializeField] private RectTransform backBars;
    [SerializeField] private CurrencyBar coinsBar;
    [SerializeField] private CurrencyBar premBar;
    [SerializeField] private FuelBar staminaBar;
    [SerializeField] private PlayerRank rankBar;
    [SerializeField] private StarBar starBar;
    [SerializeField] private WaterBar waterBar;
    [SerializeField] private RageBar rageBar;
    [SerializeField] private EventCounterBar eventCounterBar;
    [SerializeField] private FlyingMoney flyingMoney;
    [SerializeField] private BottomButtonsPanel bottomButtonsPanel;
    [SerializeField] private SetChangeButton setChangeButton;
    [SerializeField] private CanvasGroup questsPanelsGroup;

    private readonly Dictionary<Type, ICommonMenuGetter> menuGetters = new Dictionary<Type, ICommonMenuGetter>();
    private readonly Dictionary<CommonMenu, ICommonMenuGetter> gettersByMenu = new Dictionary<CommonMenu, ICommonMenuGetter>();
    private readonly List<StackEntry>[] stacks = { new List<StackEntry>(), new List<StackEntry>() };
    private readonly Dictionary<Bar, Transform> barBackParents = new Dictionary<Bar, Transform>();
    private readonly Dictionary<Bar, int> barBackSiblingIndices = new Dictionary<Bar, int>();

    public static MenuManager Instance { get; private set; }

    /// <summary>
    /// Raised when the last open menu of both layers has closed.
    /// </summary>
    public event Action AllMenusClosed = () => { };

    public RectTransform BackBars { get { return backBars; } }
    public CurrencyBar CoinsBar { get { return coinsBar; } }
    public CurrencyBar PremBar { get { return premBar; } }
    public FuelBar StaminaBar { get { return staminaBar; } }
    public PlayerRank RankBar { get { return rankBar; } }
    public WaterBar WaterBar { get { return waterBar; } }
    public RageBar RageBar { get { return rageBar; } }
    public EventCounterBar EventCounterBar { get { return eventCounterBar; } }
    public FlyingMoney FlyingMoney { get { return flyingMoney; } }
    public BottomButtonsPanel BottomButtonsPanel { get { return bottomButtonsPanel; } }
    public SetChangeButton SetChangeButton { get { return setChangeButton; } }
    public CanvasGroup QuestsPanelsGroup { get { return questsPanelsGroup; } }

    /// <summary>
    /// True in the map scene; the battle scene has its own HUD without the map's bars and buttons.
    /// </summary>
    public bool IsMap
    {
        get { return Game.Instance != null && Game.Instance.SceneController is MapController; }
    }

    /// <summary>
    /// The top menu of the normal layer, or null when none is open.
    /// </summary>
    public CommonMenu CurrentMenu
    {
        get { return GetCurrentMenu(MenuPriority.Normal); }
    }

    public static MenuPriority GetCommonMenuPriority(Type menuType)
    {
        return HighPriorityMenuTypes.Contains(menuType) ? MenuPriority.High : MenuPriority.Normal;
    }

    private void Awake()
    {
        Instance = this;

        RegisterBundleMenu<RouletteScriptable>(typeof(RouletteMenu));
        RegisterBundleMenu<BusUpgradeScriptable>(typeof(BusUpgradeMenu));
        RegisterBundleMenu<ZombiepediaScriptable>(typeof(ZombiepediaMenu));

        // The currency bars must know their currency before their Start subscribes to it; only the
        // map's bars open the shop when tapped.
        bool clickable = IsMap;
        if (coinsBar != null)
        {
            coinsBar.Init(InGameCurrencies.Coins, clickable);
        }
        if (premBar != null)
        {
            premBar.Init(InGameCurrencies.Prem, clickable);
        }
        if (staminaBar != null)
        {
            staminaBar.Init(clickable);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackKeyPressed();
        }
    }

    private void OnDestroy()
    {
        foreach (ICommonMenuGetter getter in menuGetters.Values)
        {
            getter.UnloadMenu(true);
        }
        menuGetters.Clear();
        gettersByMenu.Clear();

        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// The back key goes to the top menu (high-priority layer first); on the map with nothing open
    /// it asks whether to quit, in a battle still going on it pauses.
    /// </summary>
    private void OnBackKeyPressed()
    {
        CommonMenu top = GetCurrentMenu(MenuPriority.High) ?? GetCurrentMenu(MenuPriority.Normal);
        if (top != null)
        {
            top.OnBackKeyPressed();
        }
        else if (IsMap && FindMenuGetter(typeof(QuitConfirmMenu)) != null)
        {
            Present<QuitConfirmMenu>();
        }
        else if (GameController.Instance != null && GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress)
        {
            PresentPauseMenu();
        }
    }

    private void RegisterBundleMenu<T>(Type menuType) where T : CommonBundleScriptableMenu
    {
        // The bundle is named after its scriptable, e.g. RouletteScriptable lives in "roulette".
        string bundleName = typeof(T).Name.Replace("Scriptable", string.Empty).ToLowerInvariant();
        menuGetters[menuType] = new ScriptableBundleMenu<T>(bundleName, MenuBundlesPath, menuType);
    }

    #region Menus

    public Transform GetMenusParent(MenuPriority priority)
    {
        Transform parent = priority == MenuPriority.High ? highPriorityMenusParent : menusParent;
        return parent != null ? parent : transform;
    }

    /// <summary>
    /// The storage of the menu type, created from the menu prefabs on first request; null when the
    /// scene has no such menu.
    /// </summary>
    public ICommonMenuGetter FindMenuGetter(Type menuType)
    {
        ICommonMenuGetter getter;
        if (menuGetters.TryGetValue(menuType, out getter))
        {
            return getter;
        }

        CommonMenu prefab = null;
        foreach (CommonMenu candidate in menuPrefabs)
        {
            if (candidate != null && candidate.GetType() == menuType)
            {
                prefab = candidate;
                break;
            }
        }
        if (prefab == null)
        {
            return null;
        }

        getter = new SimpleMenuStorage(prefab);
        menuGetters.Add(menuType, getter);
        return getter;
    }

    public T GetMenu<T>() where T : CommonMenu
    {
        return GetMenu<T>(GetCommonMenuPriority(typeof(T)));
    }

    private T GetMenu<T>(MenuPriority priority) where T : CommonMenu
    {
        return (T)GetMenu(typeof(T), priority);
    }

    private CommonMenu GetMenu(Type menuType, MenuPriority priority)
    {
        ICommonMenuGetter getter = FindMenuGetter(menuType);
        if (getter == null)
        {
            throw new InvalidOperationException("MenuManager: no menu of type " + menuType.Name + " in this scene");
        }

        CommonMenu menu = getter.GetMenu(priority);
        gettersByMenu[menu] = getter;
        return menu;
    }

    /// <summary>
    /// The top menu of the layer, or null when none is open.
    /// </summary>
    public CommonMenu GetCurrentMenu(MenuPriority priority)
    {
        List<StackEntry> stack = stacks[(int)priority];
        return stack.Count > 0 ? stack[stack.Count - 1].Menu : null;
    }

    /// <summary>
    /// Activates and initializes the menu, puts it on top of its layer and shows it.
    /// A menu that is already open is re-initialized and moved to the top. A menu whose OnEnable builds
    /// from its Init (NewUnitFotoMenu) is initialized by its caller through GetMenu before Present.
    /// </summary>
    public T Present<T>(Action<T> initializer = null, PresentMenuOptions options = PresentMenuOptions.None) where T : CommonMenu
    {
        Action<CommonMenu> commonInitializer = null;
        if (initializer != null)
        {
            commonInitializer = m => initializer((T)m);
        }
        return (T)Present(typeof(T), commonInitializer, options);
    }

    private CommonMenu Present(Type menuType, Action<CommonMenu> initializer, PresentMenuOptions options)
    {
        MenuPriority priority = options == PresentMenuOptions.HighPriority ? MenuPriority.High : GetCommonMenuPriority(menuType);
        List<StackEntry> stack = stacks[(int)priority];
        List<SavedMenu> menusToRestore = null;

        switch (options)
        {
            case PresentMenuOptions.HideTopMenu:
                if (stack.Count > 0 && stack[stack.Count - 1].Menu.GetType() != menuType)
                {
                    CloseMenu(stack[stack.Count - 1].Menu);
                }
                break;
            case PresentMenuOptions.HideAllMenus:
                CloseAllMenus(priority, menuType);
                break;
            case PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed:
                menusToRestore = SaveMenuStates(priority, menuType);
                CloseAllMenus(priority, menuType);
                break;
        }

        CommonMenu menu = GetMenu(menuType, priority);

        int index = FindInStack(stack, menu);
        if (index >= 0)
        {
            StackEntry entry = stack[index];
            stack.RemoveAt(index);
            stack.Add(entry);
            if (menusToRestore != null)
            {
                entry.MenusToRestore = menusToRestore;
            }
            menu.transform.SetAsLastSibling();
            if (initializer != null)
            {
                initializer(menu);
            }
            return menu;
        }

        // Active before its initializer, which may start coroutines or read what Awake set up.
        menu.gameObject.SetActive(true);
        if (initializer != null)
        {
            initializer(menu);
        }

        stack.Add(new StackEntry { Menu = menu, MenusToRestore = menusToRestore });
        menu.MenuClosed -= OnMenuClosed;
        menu.MenuClosed += OnMenuClosed;
        menu.HideFinished -= OnMenuHideFinished;
        menu.HideFinished += OnMenuHideFinished;

        menu.transform.SetAsLastSibling();
        if (!menu.IsShowing)
        {
            menu.Show();
        }
        return menu;
    }

    /// <summary>
    /// Presents the menu and runs until it has closed.
    /// </summary>
    public IEnumerator CoPresentMenuAndWaitUntilFinished<T>(Action<T> initializer = null, PresentMenuOptions options = PresentMenuOptions.None) where T : CommonMenu
    {
        T menu = Present(initializer, options);
        while (menu != null && (menu.IsShowing || IsInAnyStack(menu)))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Shows the menu outside the stacks: the caller listens for its closing and hides it with
    /// Hide&lt;T&gt;.
    /// </summary>
    public T Show<T>(Action<T> initializer = null) where T : CommonMenu
    {
        T menu = GetMenu<T>();
        menu.gameObject.SetActive(true);
        if (initializer != null)
        {
            initializer(menu);
        }
        menu.transform.SetAsLastSibling();
        if (!menu.IsShowing)
        {
            menu.Show();
        }
        return menu;
    }

    public void Hide<T>() where T : CommonMenu
    {
        T menu = GetMenu<T>();
        if (IsInAnyStack(menu))
        {
            CloseMenu(menu);
        }
        else if (menu.IsShowing)
        {
            menu.Hide();
        }
    }

    /// <summary>
    /// Walks the layer from the top down and keeps what brings back each menu that can save its
    /// state; a menu may stop the walk. The result is ordered bottom to top.
    /// </summary>
    private List<SavedMenu> SaveMenuStates(MenuPriority priority, Type presentedType)
    {
        var saved = new List<SavedMenu>();
        List<StackEntry> stack = stacks[(int)priority];
        for (int i = stack.Count - 1; i >= 0; i--)
        {
            CommonMenu menu = stack[i].Menu;
            if (menu.GetType() == presentedType || !menu.CanSaveState())
            {
                continue;
            }

            Action<CommonMenu> initializer;
            Action<CommonMenu> actionAfterPresent;
            bool stopSavingState;
            menu.SaveState(out initializer, out actionAfterPresent, out stopSavingState);
            // A menu without an initializer is not brought back.
            if (initializer != null)
            {
                saved.Insert(0, new SavedMenu { MenuType = menu.GetType(), Initializer = initializer, ActionAfterPresent = actionAfterPresent });
            }
            if (stopSavingState)
            {
                break;
            }
        }
        return saved;
    }

    private void CloseAllMenus(MenuPriority priority, Type exceptType)
    {
        List<StackEntry> stack = stacks[(int)priority];
        for (int i = stack.Count - 1; i >= 0; i--)
        {
            if (i < stack.Count && stack[i].Menu.GetType() != exceptType)
            {
                CloseMenu(stack[i].Menu);
            }
        }
    }

    /// <summary>
    /// Takes the menu off its stack before hiding it, so the MenuClosed its Hide raises is ignored
    /// here and nothing is restored.
    /// </summary>
    private void CloseMenu(CommonMenu menu)
    {
        RemoveFromStacks(menu);
        menu.MenuClosed -= OnMenuClosed;
        if (menu.IsShowing)
        {
            menu.Hide();
        }
    }

    private void OnMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        StackEntry entry = RemoveFromStacks(menu);
        menu.MenuClosed -= OnMenuClosed;
        if (entry == null)
        {
            return;
        }

        if (menu.IsShowing)
        {
            menu.Hide();
        }

        if (entry.MenusToRestore != null && options != CommonMenu.CloseOptions.BlockRestoringMenus)
        {
            foreach (SavedMenu saved in entry.MenusToRestore)
            {
                CommonMenu restored = Present(saved.MenuType, saved.Initializer, PresentMenuOptions.None);
                if (saved.ActionAfterPresent != null)
                {
                    saved.ActionAfterPresent(restored);
                }
            }
        }

        if (stacks[(int)MenuPriority.Normal].Count == 0 && stacks[(int)MenuPriority.High].Count == 0)
        {
            AllMenusClosed();
        }
    }

    /// <summary>
    /// A bundle menu is released once its hide animation ends; menus kept for the scene stay.
    /// </summary>
    private void OnMenuHideFinished(CommonMenu menu)
    {
        menu.HideFinished -= OnMenuHideFinished;
        if (menu.IsShowing || IsInAnyStack(menu))
        {
            return;
        }

        ICommonMenuGetter getter;
        if (gettersByMenu.TryGetValue(menu, out getter))
        {
            gettersByMenu.Remove(menu);
            getter.UnloadMenu(false);
        }
    }

    private StackEntry RemoveFromStacks(CommonMenu menu)
    {
        foreach (List<StackEntry> stack in stacks)
        {
            int index = FindInStack(stack, menu);
            if (index >= 0)
            {
                StackEntry entry = stack[index];
                stack.RemoveAt(index);
                return entry;
            }
        }
        return null;
    }

    private bool IsInAnyStack(CommonMenu menu)
    {
        foreach (List<StackEntry> stack in stacks)
        {
            if (FindInStack(stack, menu) >= 0)
            {
                return true;
            }
        }
        return false;
    }

    private static int FindInStack(List<StackEntry> stack, CommonMenu menu)
    {
        for (int i = 0; i < stack.Count; i++)
        {
            if (ReferenceEquals(stack[i].Menu, menu))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Opens the battle-start menu of the mission, as a tap on its tile does.
    /// </summary>
    public void PresentBattlePlay(MissionInfo mission)
    {
        Present<EnterTheBattleMenu>(m => m.Init(mission, false), PresentMenuOptions.HideAllMenus);
    }

    /// <summary>
    /// Pauses the battle under its pause menu, as the battle HUD's pause button does (wired in the scene).
    /// </summary>
    public void PresentPauseMenu()
    {
        Present<PauseMenu>();
    }

    #endregion

    #region Bars

    private Component GetBar(Bar bar)
    {
        switch (bar)
        {
            case Bar.CoinsBar:
                return coinsBar;
            case Bar.FuelBar:
                return staminaBar;
            case Bar.PremBar:
                return premBar;
            case Bar.StarBar:
                return starBar;
            default:
                throw new ArgumentOutOfRangeException("bar", bar, null);
        }
    }

    public void ShowBar(Bar bar)
    {
        Component component = GetBar(bar);
        if (component != null)
        {
            component.gameObject.SetActive(true);
        }
    }

    public void DisableBar(Bar bar)
    {
        Component component = GetBar(bar);
        if (component != null)
        {
            component.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Lifts the bar above the menus, remembering where it was so MoveBarToBack can return it.
    /// </summary>
    public void MoveBarToFront(Bar bar)
    {
        Component component = GetBar(bar);
        if (component == null || barBackParents.ContainsKey(bar))
        {
            return;
        }

        Transform barTransform = component.transform;
        barBackParents[bar] = barTransform.parent;
        barBackSiblingIndices[bar] = barTransform.GetSiblingIndex();
        barTransform.SetParent(frontBarsParent != null ? frontBarsParent : transform, true);
        barTransform.SetAsLastSibling();
    }

    public void MoveBarToBack(Bar bar)
    {
        Transform parent;
        if (!barBackParents.TryGetValue(bar, out parent))
        {
            return;
        }

        Component component = GetBar(bar);
        barBackParents.Remove(bar);
        int siblingIndex = barBackSiblingIndices[bar];
        barBackSiblingIndices.Remove(bar);
        if (component == null)
        {
            return;
        }

        component.transform.SetParent(parent, true);
        component.transform.SetSiblingIndex(siblingIndex);
    }

    public void MoveAllBarsToFront()
    {
        foreach (Bar bar in Enum.GetValues(typeof(Bar)))
        {
            MoveBarToFront(bar);
        }
    }

    public void MoveAllBarsToBack()
    {
        // Returned in reverse order, so the remembered sibling indices still fit.
        Array bars = Enum.GetValues(typeof(Bar));
        for (int i = bars.Length - 1; i >= 0; i--)
        {
            MoveBarToBack((Bar)bars.GetValue(i));
        }
    }

    #endregion
}
