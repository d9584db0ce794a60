/*
 * Drives one upgrade slot that shows one of three sections through a SectionSelector: empty (index
 * 0), holding an item (1) or invisible (2). T is a reference type, so a null Item means the slot
 * is empty. Subclasses call Init with a sprite holder and supply sprites through the virtual
 * hooks; SetItem then switches between the empty look and the item look. Buttons that are
 * GreenButtons also get glow and pressed-content control. The Hold/Release methods let outside
 * code show a button as pressed without a real click.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeItemSlot<T> : MonoBehaviour where T : class
{
    [SerializeField] private Image itemSprite;
    [SerializeField] private Button buttonEmpty;
    [SerializeField] private Button buttonWithItem;
    [SerializeField] private SectionSelector sectionSelectorButtons;
    [SerializeField] private PointerEvents buttonWithItemPointerEvents;
    [SerializeField] private Sprite spriteButtonGreen;
    [SerializeField] private Sprite spriteButtonGreenDown;
    [SerializeField] private Image emptyButtonImage;
    [SerializeField] private Image closeIcon;
    [SerializeField] private MaterialGroupReplacer replacer;

    public event System.Action<UpgradeItemSlot<T>> ClickedEmpty = delegate { };
    public event System.Action<UpgradeItemSlot<T>> ClickedItem = delegate { };


    public T Item { get; private set; }
    protected bool InitSpriteStateForBtnWithItem { get; set; }
    protected Button ButtonWithItem { get { return buttonWithItem; } }
    protected MaterialGroupReplacer Replacer { get { return replacer; } }
    protected Image CloseIcon { get { return closeIcon; } }
    protected bool Locked { get; set; }

    // whether we are showing the glow around the button
    private bool needGlow;
    private Sprite buttonEmptyNormalSprite;
    private Sprite buttonWithItemNormalSprite;
    private SpriteHolder spriteHolderItems;
    private GreenButton itemButtonGreen;
    private GreenButton emptyButtonGreen;
    private Sprite buttonEmptyDefaultSprite;
    private SpriteState buttonEmptyDefaultSpriteState;

    private void Awake()
    {
        if (buttonEmpty != null)
        {
            buttonEmpty.onClick.AddListener(OnButtonEmptyClicked);
        }
        buttonWithItem.onClick.AddListener(OnButtonWithItemClicked);

        // The `as` casts leave these fields null for plain Buttons, and every glow or content call
        // checks for null first.
        itemButtonGreen = buttonWithItem as GreenButton;
        if (itemButtonGreen != null)
        {
            // ManualControl is set only on the item button.
            itemButtonGreen.ManualControl = true;
        }

        emptyButtonGreen = buttonEmpty as GreenButton;
        if (buttonEmpty != null)
        {
            // Captured before any green styling, so SetEmpty(false) can restore the original look.
            buttonEmptyDefaultSprite = buttonEmpty.image.sprite;
            buttonEmptyDefaultSpriteState = buttonEmpty.spriteState;
        }
    }

    /// <summary>
    /// Must run before SetItem is given a non-null item, because SetWithItem reads sprites from
    /// spriteHolderItems. The slot starts empty and without glow.
    /// </summary>
    protected void Init(SpriteHolder spriteHolderItems)
    {
        this.spriteHolderItems = spriteHolderItems;
        SetItem(null, false);
    }

    public void SetItem(T item, bool isEmptyAndGreen)
    {
        Item = item;
        if (item == null)
        {
            SetEmpty(isEmptyAndGreen);
        }
        else
        {
            SetWithItem();
        }
    }

    private void OnButtonEmptyClicked()
    {
        // While Locked is true, clicks raise neither event.
        if (Locked == false)
        {
            ClickedEmpty(this);
        }
    }

    private void OnButtonWithItemClicked()
    {
        if (Locked == false)
        {
            ClickedItem(this);
        }
    }

    /// <summary>
    /// Returns the icon shown inside the empty button; returning null clears it.
    /// </summary>
    protected virtual Sprite GetSpriteForEmptyItem()
    {
        return null;
    }

    protected virtual Sprite GetSpriteForHoldEmptyItem()
    {
        return null;
    }

    /// <summary>
    /// Subclasses must return a non-empty name whenever Item is set, or SetWithItem throws.
    /// </summary>
    protected virtual string GetSpriteName()
    {
        return null;
    }

    public void AnimateItem(Vector3 destPos, bool setInvisible, System.Action completeCallback = null)
    {
        List<Sprite> items = new List<Sprite>() { itemSprite.sprite };
        // The current item sprite is handed to the flying animation, starting from itemSprite.
        MenuManager.Instance.FlyingMoney.AnimateItems(itemSprite, destPos, items, completeCallback);

        // The slot switches state right away, not when the animation completes.
        if (setInvisible)
        {
            SetInvisible();
        }
        else
        {
            SetEmpty(false);
        }
    }

    private void SetEmpty(bool isGreen)
    {
        // A slot without an empty button keeps whatever section was showing before.
        if (buttonEmpty == null)
        {
            return;
        }

        sectionSelectorButtons.ActiveSectionIndex = 0;
        SetupGlow(isGreen);

        if (isGreen)
        {
            buttonEmpty.image.sprite = spriteButtonGreen;
            // SpriteState is a struct, so it is copied, changed and assigned back; editing the
            // property directly would not stick.
            SpriteState spriteState = buttonEmpty.spriteState;
            spriteState.pressedSprite = spriteButtonGreenDown;
            buttonEmpty.spriteState = spriteState;
        }
        else
        {
            buttonEmpty.image.sprite = buttonEmptyDefaultSprite;
            buttonEmpty.spriteState = buttonEmptyDefaultSpriteState;
        }

        if (emptyButtonImage != null)
        {
            emptyButtonImage.sprite = GetSpriteForEmptyItem();
            emptyButtonImage.SetNativeSize();
        }
    }

    private void SetWithItem()
    {
        string spriteName = GetSpriteName();
        if (string.IsNullOrEmpty(spriteName))
        {
            throw new System.Exception("Can't get sprite in UpgradeItemSlot. Type: " + Item.GetType());
        }

        itemSprite.sprite = spriteHolderItems.GetSprite(spriteName);
        itemSprite.SetNativeSize();

        // Glow is only ever turned on for the empty state.
        sectionSelectorButtons.ActiveSectionIndex = 1;
        SetupGlow(false);

        // Subclasses set this flag to give the item button the same green sprites as a green empty
        // slot.
        if (InitSpriteStateForBtnWithItem)
        {
            buttonWithItem.image.sprite = spriteButtonGreen;
            SpriteState spriteState = buttonWithItem.spriteState;
            spriteState.pressedSprite = spriteButtonGreenDown;
            buttonWithItem.spriteState = spriteState;
        }
    }

    private void SetInvisible()
    {
        sectionSelectorButtons.ActiveSectionIndex = 2;
        SetupGlow(false);
    }

    private void SetupGlow(bool requireGlow)
    {
        if (emptyButtonGreen != null)
        {
            emptyButtonGreen.RequireGlow = requireGlow;
        }
        if (itemButtonGreen != null)
        {
            itemButtonGreen.RequireGlow = requireGlow;
        }
        // Saved so ReleaseEmptyButton can restore the glow after a hold.
        needGlow = requireGlow;
    }

    public void HoldEmptyButton()
    {
        // Each Release call restores the sprite saved by the matching Hold call, so Hold must come
        // first.
        buttonEmptyNormalSprite = buttonEmpty.image.sprite;
        buttonEmpty.image.sprite = buttonEmpty.spriteState.pressedSprite;

        if (emptyButtonImage != null)
        {
            emptyButtonImage.sprite = GetSpriteForHoldEmptyItem();
            emptyButtonImage.SetNativeSize();
        }

        if (emptyButtonGreen != null)
        {
            // DenyContentUp stays set for the whole hold and is cleared again in
            // ReleaseEmptyButton.
            emptyButtonGreen.DenyContentUp = true;
            emptyButtonGreen.MoveContentDown();
        }
    }

    public void HoldItemButton()
    {
        buttonWithItemNormalSprite = buttonWithItem.image.sprite;
        buttonWithItem.image.sprite = buttonWithItem.spriteState.pressedSprite;

        if (itemButtonGreen != null)
        {
            itemButtonGreen.MoveContentDown();
        }
    }

    public void ReleaseEmptyButton()
    {
        buttonEmpty.image.sprite = buttonEmptyNormalSprite;

        if (emptyButtonImage != null)
        {
            emptyButtonImage.sprite = GetSpriteForEmptyItem();
            emptyButtonImage.SetNativeSize();
        }

        if (emptyButtonGreen != null)
        {
            // Restores the glow chosen by the last SetupGlow call.
            emptyButtonGreen.RequireGlow = needGlow;
            emptyButtonGreen.DenyContentUp = false;
            emptyButtonGreen.MoveContentUp();
        }
    }

    public void ReleaseItemButton()
    {
        buttonWithItem.image.sprite = buttonWithItemNormalSprite;

        if (itemButtonGreen != null)
        {
            itemButtonGreen.MoveContentUp();
        }
    }
}
