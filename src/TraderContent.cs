using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The trader's page, shown in the trader window and in the assistant pack shop: the craft
/// machine (TraderCraftPanel) and the way to the sell menu.
/// </summary>
public class TraderContent : MonoBehaviour
{
    [SerializeField]
    private TraderCraftPanel craftPanel;

    [SerializeField]
    private Image craftMachinePart;

    [SerializeField]
    private Animator craftMachineAnimator;

    [SerializeField]
    private Button sellButton;

    private CommonMenu parentMenu;
    private bool openSellMenuWhenShown;

    /// <summary>
    /// Set once something changed the save (a craft or a visit to the sell menu), so the host
    /// synchronises when it hides.
    /// </summary>
    public bool NeedSyncOnHide { get; private set; }

    /// <summary>
    /// The trader is open and has something to do for the player now.
    /// </summary>
    public bool IsTraderActiveForAction
    {
        get { return SellerManager.Instance.IsSellerUnlocked && SellerManager.Instance.PlayerCanSellSomething; }
    }

    private void Awake()
    {
        if (sellButton != null)
        {
            sellButton.onClick.AddListener(OpenSellMenu);
        }
        if (craftPanel != null)
        {
            craftPanel.CraftAnimationStarted += OnCraftAnimationStarted;
        }
    }

    private void OnDestroy()
    {
        if (craftPanel != null)
        {
            craftPanel.CraftAnimationStarted -= OnCraftAnimationStarted;
        }
    }

    public void Init(CommonMenu parentMenu, RawImage craftRewardFade, bool showSellMenu)
    {
        this.parentMenu = parentMenu;
        openSellMenuWhenShown = showSellMenu;
        if (craftPanel != null)
        {
            craftPanel.Init(parentMenu, craftRewardFade, craftMachinePart, craftMachineAnimator);
        }
    }

    public void OnShow()
    {
        NeedSyncOnHide = false;
        if (sellButton != null)
        {
            sellButton.interactable = SellerManager.Instance.IsSellerUnlocked;
        }
    }

    public void OnShowCompleted()
    {
        if (openSellMenuWhenShown)
        {
            openSellMenuWhenShown = false;
            OpenSellMenu();
        }
    }

    public void OnHide()
    {
        SellerManager.Instance.SetIsNewState(false);
    }

    public void OpenSellMenu()
    {
        if (!SellerManager.Instance.IsSellerUnlocked)
        {
            return;
        }
        NeedSyncOnHide = true;
        var position = sellButton != null ? sellButton.transform.position : transform.position;
        MenuManager.Instance.Present<SellMenu>(m => m.Init(
            SellerManager.Instance.ItemsForSellToSeller,
            SellerManager.Instance.CarPartsForSellToSeller,
            position));
    }

    private void OnCraftAnimationStarted()
    {
        NeedSyncOnHide = true;
    }
}
