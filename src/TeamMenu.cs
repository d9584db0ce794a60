/*
 * Runs the team window, which splits units into defenders (selected for battle), a collection
 * panel, a not-found panel and a temporary "unit to use" panel for swapping a unit into the team.
 * Show rebuilds the panels and subscribes to item and unit-manager events; Hide and OnDisable
 * remove those subscriptions. Clicking a defender either swaps in the pending unit, with an
 * animation, or claims the unit and opens CardMenu. isShowingUnitMenu tracks the open card so
 * SaveState can reopen it. needSyncOnHide records a swap, so Hide triggers a synchronisation.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class TeamMenu : WindowMenu
{
    #region Fields

    [SerializeField] private TextV2 caption;
    [SerializeField] private TextV2 itemsCountText;
    [SerializeField] private Transform mainContent;
    [SerializeField] private ScrollRect scrollView;
    [SerializeField] private PointerEvents scrollViewPointerEvents;
    [SerializeField] private DragEvents scrollViewDragEvents;
    [SerializeField] private TeamMenuPanelDefenders teamMenuPanelDefenders;
    [SerializeField] private TeamMenuPanelCollection teamMenuPanelCollection;
    [SerializeField] private TeamMenuPanelNotFound teamMenuPanelNotFound;
    [SerializeField] private TeamMenuPanelUnitToUse teamMenuPanelUnitToUse;
    [SerializeField] private Toggle infoItemListToggle;

    /// <summary>
    /// Set by a completed swap and cleared on Show; Hide reads it to decide whether to synchronise.
    /// </summary>
    private bool needSyncOnHide;
    /// <summary>
    /// True from ShowUnitMenu until the CardMenu closes; SaveState reads it.
    /// </summary>
    private bool isShowingUnitMenu;

    #endregion

    #region Functions

    protected override void Awake()
    {
        base.Awake();

        caption.text = LocalizationManager.Instance.Get("gui.menu.team.caption");

        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        teamMenuPanelDefenders.UnitButtonClicked += OnDefenderUnitButtonClicked;
        teamMenuPanelCollection.UnitButtonClicked += OnCollectionUnitButtonClicked;
        teamMenuPanelNotFound.UnitButtonClicked += OnNotFoundUnitButtonClicked;
        teamMenuPanelUnitToUse.UnitIconDropped += OnUnitToUseIconDropped;
        scrollViewPointerEvents.PointerUp.AddListener(OnScrollViewPointerUp);
        scrollViewDragEvents.BeginDrag.AddListener(OnScrollViewBeginDrag);
        infoItemListToggle.onValueChanged.AddListener(ShowItemsListMenu);
    }

    private void ResetItemListInfo()
    {
        // Shows the total count across all available inventory entries, not the number of distinct
        // entries.
        itemsCountText.text = ItemStorage.Instance.AvailableInventory.Sum(x => x.Count).ToString();
    }

    private void OnUnitLockingChanged()
    {
        RecreateButtons();
    }

    private void OnNewUnitCanBeBoughtForCoins()
    {
        teamMenuPanelCollection.RecreateButtons();
        teamMenuPanelNotFound.RecreateButtons();
    }

    private void ShowItemsListMenu(bool needToShow)
    {
        // Clearing the toggle from OnListItemMenuClosed fires this with false, so that case must
        // do nothing.
        if (needToShow == false)
        {
            return;
        }

        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            Vector3[] cornerArray = new Vector3[4];
            infoItemListToggle.GetComponent<RectTransform>().GetWorldCorners(cornerArray);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order,
            // so corners 0 and 3 give the bottom-edge midpoint of the toggle. That point is moved
            // into the menu's local space and raised by 3 to place the arrow.
            Vector3 arrowPosition = m.transform.InverseTransformPoint((cornerArray[0] + cornerArray[3]) / 2.0f) + new Vector3(0, 3.0f, 0);
            PutItemMenuOptions options = new PutItemMenuOptions();
            options.SetItems(ItemStorage.Instance.AvailableInventory, m.ItemsHolder);
            options.ArrowPosition = arrowPosition;
            options.Corner = Corners.CornerType.Top;
            m.Init(options);
            m.MenuClosed += OnListItemMenuClosed;
        });
    }

    private void OnListItemMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        ((PutItemMenu)menu).MenuClosed -= OnListItemMenuClosed;
        // Resets the toggle so the next tap opens the list again.
        infoItemListToggle.isOn = false;
    }

    public void Init()
    {
    }

    /// <summary>
    /// Hide also unsubscribes. Removing a handler that is not attached is a no-op for C# events, so
    /// running both paths is harmless.
    /// </summary>
    private void OnDisable()
    {
        Unsubscribe();
    }

    private void Unsubscribe()
    {
        ItemStorage.Instance.ItemChanged -= ResetItemListInfo;
        UnitsManager.Instance.UnitLockingChanged -= OnUnitLockingChanged;
        foreach (InGameCurrencies currency in MoneyManager.AllCurrencies)
        {
            UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[currency] -= OnNewUnitCanBeBoughtForCoins;
        }
        UnitsManager.Instance.NeedCheckUnitsCost -= RefreshButtons;
    }

    #region Show/hide

    public override void Show()
    {
        base.Show();
        RecreateButtons();
        ResetItemListInfo();
        ItemStorage.Instance.ItemChanged += ResetItemListInfo;
        UnitsManager.Instance.UnitLockingChanged += OnUnitLockingChanged;
        foreach (InGameCurrencies currency in MoneyManager.AllCurrencies)
        {
            // Every currency's event calls the same handler, which rebuilds the collection and
            // not-found panels.
            UnitsManager.Instance.NewUnitCanBeBoughtForCurrency[currency] += OnNewUnitCanBeBoughtForCoins;
        }
        UnitsManager.Instance.NeedCheckUnitsCost += RefreshButtons;
        MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);
        // Makes sure each Show starts with the normal panel layout and the coins bar in front.
        HideUnitToUsePanel();
        needSyncOnHide = false;
    }

    public override void Hide()
    {
        base.Hide();
        MenuManager.Instance.MoveBarToBack(MenuManager.Bar.CoinsBar);
        // This runs after the coins bar is sent back. HideUnitToUsePanel moves the bar forward
        // only when the swap panel is actually open, so a normal Hide leaves it at the back.
        CancelActions();

        MapController.Instance.MenuManager.BottomButtonsPanel.UpgradeNotification.UpdateTeamNotifications();
        Unsubscribe();
        if (needSyncOnHide == true)
        {
            SyncManager.Instance.Synchronize();
        }
    }

    #endregion

    #region: Action methods

    private void OnDefenderUnitButtonClicked(UnitButton button)
    {
        // While a unit is waiting to be used, tapping a defender replaces that defender instead of
        // opening its card.
        if (teamMenuPanelUnitToUse.gameObject.activeSelf)
        {
            StartCoroutine(CoAnimateUseUnit(button));
        }
        else
        {
            UnitsManager.Instance.ClaimUnit(button.UnitId, true);
            RefreshButtons();
            ShowUnitMenu(button.UnitId);
        }
    }

    private void OnCollectionUnitButtonClicked(UnitButton button)
    {
        // Only unlocked units are claimed; a locked collection unit still opens its card.
        if (UnitsManager.Instance.GetUnitUnlockInfo(button.UnitId).IsLocked == false)
        {
            UnitsManager.Instance.ClaimUnit(button.UnitId, true);
            RefreshButtons();
        }

        ShowUnitMenu(button.UnitId);
    }

    private void OnNotFoundUnitButtonClicked(UnitButton button)
    {
        if (UnitsManager.Instance.CanGetLockedUnit(button.UnitId) == true)
        {
            ShowUnitMenu(button.UnitId);
            return;
        }

        var lockInfo = UnitsManager.Instance.GetUnitUnlockInfo(button.UnitId);
        // A unit that cannot be obtained yet and is blocked by player rank gets a message with the
        // required rank.
        if (lockInfo.IsAllCheckingFlagsLocked(UnitsManager.UnitLockedFlags.NeedPlayerRank))
        {
            int rank = UnitsManager.Instance.GetCreature(button.UnitId).PlayerRank;
            string msg = string.Format(LocalizationManager.Instance.Get("gui.menu.team.notfound.needRank"), rank);
            WarningMessageManager.Instance.ShowMessage(msg);
            return;
        }

        throw new NotImplementedException("Not implemented state for: " + button.UnitId + "; " + lockInfo);
    }

    private void OnUnitToUseIconDropped(RaycastResult raycastResult)
    {
        UnitButton unitButtonWithIconNow = null;
        if (raycastResult.gameObject != null)
        {
            unitButtonWithIconNow = raycastResult.gameObject.GetComponent<UnitButton>();
        }

        // Dropping the icon onto a unit button acts like tapping it, which starts the swap because
        // the swap panel is open. Otherwise the icon flies back.
        if (unitButtonWithIconNow != null)
        {
            OnDefenderUnitButtonClicked(unitButtonWithIconNow);
            return;
        }

        StartCoroutine(teamMenuPanelUnitToUse.CoAnimateIconToInitialPosition());
    }

    #endregion

    public void RecreateButtons()
    {
        teamMenuPanelDefenders.RecreateButtons();
        teamMenuPanelCollection.RecreateButtons();
        teamMenuPanelNotFound.RecreateButtons();
    }

    public void RefreshButtons()
    {
        teamMenuPanelDefenders.RefreshButtons();
        teamMenuPanelCollection.RefreshButtons();
        teamMenuPanelNotFound.RefreshButtons();
    }

    public void ShowUnitMenu(CreatureTemplate.CreatureType unitId)
    {
        isShowingUnitMenu = true;

        MenuManager.Instance.Show<CardMenu>(m =>
        {
            m.MenuClosed += OnCardMenuClosed;
            m.SetUnit(unitId);
        });
    }

    private void OnCardMenuClosed(CommonMenu menu, CommonMenu.CloseOptions options)
    {
        isShowingUnitMenu = false;
        menu.MenuClosed -= OnCardMenuClosed;
        MenuManager.Instance.Hide<CardMenu>();

        RefreshButtons();
        ResetItemListInfo();

        // Synchronisation is requested by the card menu itself, separately from this menu's own
        // swap flag.
        if (((CardMenu)menu).NeedSyncOnHide == true)
        {
            SyncManager.Instance.Synchronize();
        }
    }

    #region Animations

    private void OnScrollViewPointerUp(PointerEventData eventData)
    {
        CancelActions();
    }

    private void OnScrollViewBeginDrag(PointerEventData eventData)
    {
        CancelActions();
    }

    /// <summary>
    /// Any pointer release or drag on the scroll view cancels a pending swap.
    /// </summary>
    private void CancelActions()
    {
        HideUnitToUsePanel();
    }

    public void ShowUnitToUsePanel(CreatureTemplate.CreatureType unitId)
    {
        MenuManager.Instance.MoveBarToBack(MenuManager.Bar.CoinsBar);
        teamMenuPanelDefenders.SetUnitButtonsGlowEnabled(true);
        teamMenuPanelCollection.gameObject.SetActive(false);
        teamMenuPanelNotFound.IsHidden = true;
        teamMenuPanelUnitToUse.gameObject.SetActive(true);
        teamMenuPanelUnitToUse.Init(unitId);
    }

    private void HideUnitToUsePanel()
    {
        // Returning early when the panel is already hidden keeps the coins bar from being moved in
        // front again.
        if (teamMenuPanelUnitToUse.gameObject.activeSelf == false)
        {
            return;
        }

        MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);
        teamMenuPanelDefenders.SetUnitButtonsGlowEnabled(false);
        teamMenuPanelCollection.gameObject.SetActive(true);
        teamMenuPanelNotFound.IsHidden = false;
        teamMenuPanelUnitToUse.gameObject.SetActive(false);
    }

    private IEnumerator CoAnimateUseUnit(UnitButton unitButtonToRemove)
    {
        // Locking covers the whole animation, so no other click can start while the replacement is
        // in flight.
        Lock();
        needSyncOnHide = true;
        // Both IDs are read before the animation and panel changes, so the swap uses the units as
        // they were when it started.
        CreatureTemplate.CreatureType unitIdToUse = teamMenuPanelUnitToUse.UnitId;
        CreatureTemplate.CreatureType unitIdToRemove = unitButtonToRemove.UnitId;
        // The target is the local point at half the button's rect size, turned into world space
        // for the icon animation.
        Vector3 localPositionInCenter = unitButtonToRemove.GetComponent<RectTransform>().rect.size / 2.0f;
        Vector3 worldPositionInCenter = unitButtonToRemove.transform.TransformPoint(localPositionInCenter);

        yield return StartCoroutine(teamMenuPanelUnitToUse.CoAnimateIconToPosition(worldPositionInCenter));

        UnitsManager.Instance.ReplaceUnitSelectedForBattle(unitIdToUse, unitIdToRemove);
        HideUnitToUsePanel();
        teamMenuPanelDefenders.RecreateButtons();
        teamMenuPanelCollection.RecreateButtons();
        Unlock();
    }
    #endregion

    #region SaveState

    private void TryRestoreUnitCard(TeamMenu menu, CreatureTemplate.CreatureType unitId)
    {
        UnitsManager.UnlockInfo lockInfo = UnitsManager.Instance.GetUnitUnlockInfo(unitId);
        // A saved card is reopened only if the unit is unlocked or can still be obtained while
        // locked.
        if (lockInfo.IsLocked && UnitsManager.Instance.CanGetLockedUnit(unitId) == false)
        {
            return;
        }

        menu.ShowUnitMenu(unitId);
    }

    /// <summary>
    /// Both branches reinitialise the menu and stop further state saving. When a card is open, its
    /// unit ID is captured now so the card can be reopened after the menu is presented.
    /// </summary>
    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        if (isShowingUnitMenu)
        {
            CardMenu cardMenu = MenuManager.Instance.GetMenu<CardMenu>();
            CreatureTemplate.CreatureType unitId = cardMenu.UnitId;
            initializer = menu =>
            {
                ((TeamMenu)menu).Init();
            };

            actionAfterPresent = menu =>
            {
                TryRestoreUnitCard((TeamMenu)menu, unitId);
            };

            stopSavingState = true;
        }
        else
        {
            initializer = menu =>
            {
                ((TeamMenu)menu).Init();
            };

            actionAfterPresent = null;
            stopSavingState = true;
        }
    }

    #endregion

    #endregion
}
