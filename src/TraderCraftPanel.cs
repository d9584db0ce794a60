/*
 * Runs a three-slot crafting panel. The player fills each slot with an item picked in a
 * PutItemMenu, and the craft cost shown comes from the CraftingController for the inserted items.
 * A craft click spends the currency, flies the items one after another into the machine part, then
 * runs coroutines for the machine animation, the fade, the chest with the crafted reward, and the
 * sound. The parent menu is locked from the craft click until the chest spawns. A click on the
 * reward fade after every chest is opened sends the rewards and resets the panel through Clear.
 * Slots are made in Awake, and Init must run before any slot or craft interaction, since those use
 * the parent menu and machine references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TraderCraftPanel : MonoBehaviour
{
    [SerializeField]
    private SmallCharacteristicPanel[] smallCharPanels;
    [SerializeField]
    private HorizontalLayoutGroup slotsGroup;
    [SerializeField]
    private TextV2 textCraft;
    [SerializeField]
    private GreenButton buttonCraft;
    [SerializeField]
    private CostNameplate craftCost;
    [SerializeField]
    private CollectableItemSlot prefabItemSlot;
    [SerializeField]
    private ChestPlace prefabChestPlace;

    [SerializeField]
    private float fadeDelay = 1.17f;

    [SerializeField]
    private float spawnChestDelay = 1.17f;

    private List<CollectableItemSlot> slots = new List<CollectableItemSlot>();
    /// <summary>
    /// The PutItemMenu callbacks do not say which slot was clicked, so this index carries it from
    /// OnSlotEmptyClicked to the close and selection handlers.
    /// </summary>
    private int lastClickedSlotIndex;
    /// <summary>
    /// Set in CoSpawnChest and read and destroyed in OnCraftRewardFadeClicked.
    /// </summary>
    private ChestPlace chestPlace;

    private CommonMenu parentMenu;
    private RawImage craftRewardFade;
    private Transform craftRewardFadeTransform;

    private CraftingController craftingController;
    
    private Image craftMachinePart;
    private Animator craftMachineAnimator;

    /// <summary>
    /// Both events start with empty handlers, so they can be invoked without a null check.
    /// </summary>
    public event Action CraftAnimationStarted = () => { };
    public event Action CraftAnimationFinished = () => { };

    private IEnumerable<CollectableItem> InsertedItems =>
        slots.Where(s => s.Item != null).Select(s => s.Item);

    private IEnumerable<InventoryItem> InsertedInventory =>
        ItemStorage.ConvertItemListToInventory(InsertedItems);

    /// <summary>
    /// Asks ItemStorage what is still available given the items already in slots, then drops
    /// legendary items so they never reach the pick list.
    /// </summary>
    private IEnumerable<InventoryItem> AvailableInventoryForInsert =>
        ItemStorage.Instance.GetAvailableInventory(InsertedInventory).Where(i => i.Item.Type != ItemType.LegendaryItem);

    /// <summary>
    /// Drives both the craft button's look and the guard in OnCraftButtonClicked.
    /// </summary>
    private bool HasEmptySlot => slots.Any(s => s.Item == null);

    private void Awake()
    {
        textCraft.text = LocalizationManager.Instance.Get("menu.craft.craft") + ':';
        buttonCraft.onClick.AddListener(OnCraftButtonClicked);
        CreateSlots();
    }

    public void Init(CommonMenu parentMenu, RawImage craftRewardFade, Image craftMachinePart, Animator craftMachineAnimator)
    {
        this.parentMenu = parentMenu;
        this.craftRewardFade = craftRewardFade;
        craftRewardFadeTransform = craftRewardFade.transform;
        this.craftMachinePart = craftMachinePart;
        this.craftMachineAnimator = craftMachineAnimator;
        Clear();
    }

    public void Clear()
    {
        foreach (CollectableItemSlot s in slots)
            s.SetItem(null, true);

        // A new controller is built on every Clear, so each craft round works on a fresh instance.
        craftingController = new CraftingController(ItemStorage.Instance);
        UpdateElements();
        DisableCharPanels();
    }

    private void CreateSlots()
    {
        // Slots may be built only once; a second call throws.
        if (slots.Count > 0)
            throw new Exception("slots.Count > 0");

        // Destroy is deferred to the end of the frame, so indexing up to childCount still visits
        // every existing child.
        for (int i = 0; i < slotsGroup.transform.childCount; ++i)
        {
            Transform child = slotsGroup.transform.GetChild(i);
            Destroy(child.gameObject);
        }

        const int count = 3;
        for (int i = 0; i < count; ++i)
        {
            CollectableItemSlot slot = Instantiate(prefabItemSlot, slotsGroup.transform, false);
            // The handlers later index both slots and smallCharPanels by SlotIndex, so
            // smallCharPanels needs at least count entries.
            slot.InitCollectableItemSlot(Game.Instance.RewardResources.ItemIcons, null, i, null);
            slot.ClickedEmpty += OnSlotEmptyClicked;
            slot.ClickedItem += OnSlotWithItemClicked;

            slots.Add(slot);
        }
    }

    private void OnSlotEmptyClicked(UpgradeItemSlot<CollectableItem> obj)
    {
        CollectableItemSlot slot = (CollectableItemSlot) obj;
        int index = slot.SlotIndex;
        lastClickedSlotIndex = index;

        // The slot stays held until OnPutItemMenuClosed releases it.
        slot.HoldEmptyButton();
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            PutItemMenuOptions options = new PutItemMenuOptions();
            options.SetItems(AvailableInventoryForInsert, m.ItemsHolder);

            Vector3[] corners = new Vector3[4];

            RectTransform slotTransform = (RectTransform) slot.transform;
            slotTransform.GetWorldCorners(corners);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0
            // and 3 give the middle of the bottom edge; the arrow goes 5 units above that point in
            // the menu's local space.
            Vector3 worldCenter = (corners[0] + corners[3]) / 2;

            options.ArrowPosition = m.transform.InverseTransformPoint(worldCenter) + new Vector3(0f, 5f, 0f);
            options.DenySellerButton = true;
            options.Corner = Corners.CornerType.Top;

            m.Init(options);
            // These handlers are added on each presentation and removed on close, so they don't
            // pile up across openings.
            m.MenuClosed += OnPutItemMenuClosed;
            m.ItemSelected += OnPutItemMenuItemSelected;
        }, MenuManager.PresentMenuOptions.None);
    }

    private void OnSlotWithItemClicked(UpgradeItemSlot<CollectableItem> obj)
    {
        CollectableItemSlot slot = (CollectableItemSlot) obj;
        // Clicking a filled slot empties it at once and hides its characteristic panel.
        SetSlotItem(slot.SlotIndex, null);
    }

    private void DisableCharPanels()
    {
        foreach (SmallCharacteristicPanel panel in smallCharPanels)
            panel.gameObject.SetActive(false);
    }

    private void OnPutItemMenuClosed(CommonMenu commonMenu, CommonMenu.CloseOptions options)
    {
        PutItemMenu menu = (PutItemMenu) commonMenu;
        menu.MenuClosed -= OnPutItemMenuClosed;

        menu.ItemSelected -= OnPutItemMenuItemSelected;

        slots[lastClickedSlotIndex].ReleaseEmptyButton();
    }

    /// <summary>
    /// Flies a temporary copy of the picked item's image from the menu to the slot, and fills the
    /// slot only when the flight ends.
    /// </summary>
    private void OnPutItemMenuItemSelected(PutItemMenu putItemMenu, PutItemPanel.CollectableItemsWrapper itemObject, Image itemImageFromPanel)
    {
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.MenuShow());

        CollectableItem item = itemObject.Item;

        Vector3 itemPosition = itemImageFromPanel.transform.position;
        CollectableItemSlot slot = slots[lastClickedSlotIndex];

        RectTransform slotTransform = (RectTransform) slot.transform;
        Vector3 slotPosition = slotTransform.position;

        Image itemImage = Instantiate(CommonUIPrefabs.Instance.Image, transform, false);
        RectTransform itemRect = itemImage.rectTransform;
        // Ignoring layout keeps this panel's layout group from moving the flying image.
        var ignore = itemRect.gameObject.AddComponent<LayoutElement>();
        ignore.ignoreLayout = true;
        itemRect.position = itemPosition;
        itemImage.sprite = itemImageFromPanel.sprite;
        itemImage.SetNativeSize();
        itemRect.gameObject.SetActive(true);

        // OnKill is used rather than OnComplete, so the slot is filled, the image destroyed and
        // the menu unlocked even if the 0.16 s tween is killed early.
        parentMenu.Lock();
        itemRect.DOLocalMove(
            transform.InverseTransformPoint(slotPosition) + (Vector3)(slotTransform.rect.size / 2),
            0.16f,
            false)
        .SetEase(Ease.OutBack).OnKill(() =>
        {
            SetSlotItem(slot.SlotIndex, item);
            Destroy(itemRect.gameObject);
            parentMenu.Unlock();
        });

        // Closes the PutItemMenu right away, which unsubscribes and releases the slot button while
        // the flight goes on.
        putItemMenu.RaiseMenuClosed();
    }

    private void UpdateElements()
    {
        // The same availability flag goes to every empty slot; filled slots are left untouched.
        bool anyAvailable = AvailableInventoryForInsert.Any();
        foreach (CollectableItemSlot s in slots)
        {
            if (s.Item == null)
                s.SetItem(null, anyAvailable);
        }

        {
            // Here the button is only grayed, so a click still reaches OnCraftButtonClicked, which
            // warns when a slot is empty.
            bool interactable = !HasEmptySlot;
            Disabler.SetUIElementGrayscale(buttonCraft.transform, !interactable, null);
            buttonCraft.RequireGlow = interactable;
            // The cost is recomputed on every slot change, from whatever items are in the slots.
            UpdateCraftCost();
        }
    }

    private QuestReward GetCraftCost()
    {
        QuestReward cost = craftingController.GetCraftCost(InsertedItems);
        return cost;
    }

    private void UpdateCraftCost()
    {
        QuestReward cost = GetCraftCost();
        craftCost.SetCost(cost.CurrencyType, cost.CurrencyAmount);
    }

    private void SetCraftButtonLocked(bool isLocked)
    {
        Disabler.SetUIElementInteractableOrGrayscale(buttonCraft, !isLocked, null);
        buttonCraft.RequireGlow = !isLocked;
    }

    private void SetSlotItem(int index, CollectableItem item)
    {
        slots[index].SetItem(item, false);
        smallCharPanels[index].gameObject.SetActive(item != null);

        if (item != null)
            smallCharPanels[index].Init(item.GetPrimaryStat(), item);

        UpdateElements();
    }

    private void OnCraftButtonClicked()
    {
        if (HasEmptySlot)
        {
            WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get("gui.menu.upgrade.needItems"));
            return;
        }

        QuestReward cost = GetCraftCost();
        // If the spend fails, nothing animates and the items stay in their slots.
        if (!Billing.ShopUtils.TrySpendCurrency(cost, true, false))
            return;

        BeginCraftAnimation();
    }

    /// <summary>
    /// Item i starts flying at i * 0.15 s (0, 0.15, 0.30 for three slots). Every landing blinks the
    /// machine, and only the last slot's landing starts the follow-up coroutines.
    /// </summary>
    private void BeginCraftAnimation()
    {
        CraftAnimationStarted();
        parentMenu.Lock();
        SetCraftButtonLocked(true);

        Vector3 itemsDestPosition = craftMachinePart.rectTransform.GetWorldCenter();

        // The sequence holds only timed callbacks; DOTween sequences play on their own by default.
        Sequence s = DOTween.Sequence();
        for (int i = 0; i < slots.Count; ++i)
        {
            CollectableItemSlot itemSlot = slots[i];
            Action completeCallback = null;
            if (i == slots.Count - 1) // That means that it's last item.
            {
                completeCallback = () =>
                {
                    OnItemsFlyingAnimationCompleted();
                };
            }

            // The C# for variable is shared across iterations, so the callback captures this
            // per-iteration copy to reach the right characteristic panel.
            int indexCopy = i;

            s.InsertCallback(i * 0.15f, () =>
            {
                smallCharPanels[indexCopy].gameObject.SetActive(false);
                // The integer Range excludes its maximum, so the shift spans -20..20 on x and
                // -10..10 on y.
                Vector3 randomShift = new Vector3(UnityEngine.Random.Range(-20, 21), UnityEngine.Random.Range(-10, 11), 0f);
                itemSlot.AnimateItem(itemsDestPosition + randomShift, false, () =>
                {
                    BlinkCraftMachine();
                    completeCallback?.Invoke();
                });
            });
        }
    }

    /// <summary>
    /// All four coroutines start together and are ordered only by their own delays: the sound at
    /// 0.53 s, the fade and the chest after fadeDelay and spawnChestDelay (1.17 s by default).
    /// </summary>
    private void OnItemsFlyingAnimationCompleted()
    {
        StartCoroutine(CoAnimateMachine());
        StartCoroutine(CoFade());
        StartCoroutine(CoSpawnChest());
        StartCoroutine(CoPlayCraftSound());
    }

    private IEnumerator CoAnimateMachine()
    {
        craftMachineAnimator.enabled = true;
        craftMachineAnimator.Play("CraftMachine", 0, .0001f);
        // Waits until the first layer's clip reaches its end, then disables the animator so it
        // stops driving the machine.
        while (craftMachineAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            yield return null;
        craftMachineAnimator.enabled = false;
    }

    /// <summary>
    /// Cross-fades by taking the reward fade from 0 to 0.6 while the parent's FadeImage goes from
    /// 0.6 to 0, both over 0.3 s. FadeImage is then reset to 0.6 and hidden, ready to be shown
    /// again in OnCraftRewardFadeClicked.
    /// </summary>
    private IEnumerator CoFade()
    {
        yield return new WaitForSeconds(fadeDelay);
        craftRewardFade.gameObject.SetActive(true);
        craftRewardFade.SetAlpha(0f);
        craftRewardFade.DOFade(0.6f, 0.3f);

        parentMenu.FadeImage.gameObject.SetActive(true);
        parentMenu.FadeImage.SetAlpha(0.6f);
        parentMenu.FadeImage.DOFade(0f, 0.3f).OnComplete(() =>
        {
            parentMenu.FadeImage.SetAlpha(0.6f);
            parentMenu.FadeImage.gameObject.SetActive(false);
        });
    }

    private IEnumerator CoSpawnChest()
    {
        yield return new WaitForSeconds(spawnChestDelay);

        // The chest is parented under the reward fade but placed at the machine's world center.
        chestPlace = Instantiate(prefabChestPlace, craftRewardFadeTransform, false);
        chestPlace.transform.position = craftMachinePart.rectTransform.GetWorldCenter();
        chestPlace.Prepare();
        chestPlace.AnimateChestsMove = true;

        // The craft runs only here, on the items still in the slots; they are cleared later in
        // OnCraftRewardFadeClicked.
        QuestReward craftedItemAsReward = craftingController.Craft(InsertedItems.ToList());
        chestPlace.GiveRewardAndSpawnChests(QuestRewardSplit.Split(craftedItemAsReward),
            new[] {new Vector3(0f, -107f, 0f)}, DropManager.RandomSeed.Common);

        // Matches the Lock in BeginCraftAnimation; the craft button stays locked until the reward
        // fade is clicked.
        parentMenu.Unlock();
    }

    private IEnumerator CoPlayCraftSound()
    {
        const float craftSoundDelay = 0.53f;
        yield return new WaitForSeconds(craftSoundDelay);
        SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.Craft());
    }

    public void OnCraftRewardFadeClicked()
    {
        // Clicks are ignored until every chest has been opened.
        if (!chestPlace.DidOpenAllChests)
            return;

        parentMenu.FadeImage.gameObject.SetActive(true);
        chestPlace.SendAllRewards(false);
        Destroy(chestPlace.gameObject);
        craftRewardFade.gameObject.SetActive(false);

        SetCraftButtonLocked(false);
        Clear();
        CraftAnimationFinished();
    }

    private void BlinkCraftMachine()
    {
        // The Blinker is added on first use and reused after that.
        craftMachinePart.GetOrAddComponent<Blinker>().Blink();
    }
}
