/*
 * Displays one collectable entry (an item, car part, currency or paint) as a list row that can be
 * clicked and sorted. The nested wrapper picks its mode from whichever constructor argument is
 * set. From that mode it derives the name key, sprite, localized name and price. Init or
 * InitAsSellItemPanel copies these into the UI and subscribes to count changes, so the "x N" label
 * stays current. Clicks on the row and on the sell button are raised again as events that carry
 * the panel. CompareTo orders panels by disabled state, then by mode, then by the wrapped value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PutItemPanel : MonoBehaviour, IComparable<PutItemPanel> {
  public const int PanelDefaultWidth = 142;
  public const int PanelDefaultHeight = 44;

  [SerializeField] Image background;
  [SerializeField] TextV2 itemsCount;
  [SerializeField] TextV2 itemNameText;
  [SerializeField] TextV2 textChance;
  [SerializeField] Image itemIcon;
  [SerializeField] SmallCharacteristicPanel[] smallCharPanels;
  [SerializeField] Button button;
  [SerializeField] Button buttonSell;
  [SerializeField] Image itemIconBackground;

  MaterialGroupReplacer materialGroupReplacerGrayscale;

  /// <summary>
  /// Both events start with an empty handler, so raising them with no subscribers does nothing
  /// instead of failing.
  /// </summary>
  public event Action<PutItemPanel> PanelClicked = (PutItemPanel p) => { };
  public event Action<PutItemPanel> SellButtonClicked = (PutItemPanel p) => { };


  public Image ItemIcon { get { return itemIcon; } }

  public Image ItemIconBackground { get { return itemIconBackground; } }

  public Button SellButton { get { return buttonSell; } }

  public CollectableItemsWrapper ItemObject { get; private set; }

  /// <summary>
  /// Disabled only means the grayscale material replacer is on. Setting the value is ignored when
  /// that component is absent.
  /// </summary>
  public bool IsDisabled {
    get { return materialGroupReplacerGrayscale.enabled; }
    set {
      if (materialGroupReplacerGrayscale != null) {
        materialGroupReplacerGrayscale.enabled = value;
      }
    }
  }

  /// <summary>
  /// Wires both buttons once and starts every panel in the non-grayscale state, which CompareTo
  /// reads through the replacer's enabled flag.
  /// </summary>
  void Awake() {
    button.onClick.AddListener(OnButtonClicked);
    buttonSell.onClick.AddListener(OnSellButtonClicked);
    materialGroupReplacerGrayscale = GetComponent<MaterialGroupReplacer>();
    IsDisabled = false;
  }

  /// <summary>
  /// A count of 0 or 1 shows no label, and a count of 3 shows "x 3". This runs on each Count change
  /// through the wrapper's callback.
  /// </summary>
  protected virtual void ChangeItemCountText() {
    itemsCount.text = ItemObject.Count <= 1 ? string.Empty : "x " + ItemObject.Count.ToString();
  }

  /// <summary>
  /// A negative chance, such as the default -1, hides the chance label; a chance of 25 shows "25%".
  /// Hiding the sell button's parent gives the non-selling layout.
  /// </summary>
  public void Init(CollectableItemsWrapper itemObject, bool selected, int chance = -1) {
    CommonInit(itemObject, selected);
    buttonSell.transform.parent.gameObject.SetActive(false);
    textChance.gameObject.SetActive(chance >= 0);
    if (chance >= 0) {
      textChance.text = chance.ToString() + '%';
    }
  }

  /// <summary>
  /// Reads Price, which throws for currency and paint wrappers, so only item and car part wrappers
  /// can be shown for sale. The buy limit check reads ItemObject, so CommonInit must run first. A
  /// reached limit greys the panel out.
  /// </summary>
  public void InitAsSellItemPanel(CollectableItemsWrapper itemObject) {
    CommonInit(itemObject, false);
    buttonSell.GetComponentInChildren<TextV2>().text = "+" +
      FxMoneyFormatter.FormatMoney(itemObject.Price, false);

    textChance.gameObject.SetActive(false);
    bool buyLimitReached = SellerManager.Instance.IsBuyLimitReachedForPrice(ItemObject.Price);
    buttonSell.transform.parent.gameObject.SetActive(true);
    IsDisabled = buyLimitReached;
  }

  /// <summary>
  /// Assigning OnCountChange replaces any earlier handler, so a wrapper updates only the last panel
  /// initialized with it. Characteristic panels are filled only in item mode and are hidden
  /// otherwise.
  /// </summary>
  void CommonInit(CollectableItemsWrapper itemObject, bool selected) {
    ItemObject = itemObject;
    ItemObject.OnCountChange = ChangeItemCountText;
    itemIcon.sprite = itemObject.Sprite;
    if (selected) {
      background.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.SelectedPanelBG];
    } else {
      background.color = Colors.PutItemPanelColors[Colors.PutItemPanelColorsEnum.CommonPanelBG];
    }
    itemIcon.SetNativeSize();
    itemNameText.text = itemObject.LocalizationName;
    if (itemObject.Mode == CollectableItemsWrapper.WrapperMode.Item) {
      SmallCharacteristicPanel.InitUnitParamPanels(itemObject.Item, smallCharPanels);
    } else {
      foreach (var p in smallCharPanels) {
        p.gameObject.SetActive(false);
      }
    }
    ChangeItemCountText();
  }

  /// <summary>
  /// Ties on the grayscale flag fall back to the mode's enum order, so Currency rows come before
  /// Item, CarPart and Paint rows. Within one mode, the wrapped values' own comparisons decide.
  /// </summary>
  public int CompareTo(PutItemPanel other) {
    if (other == null) {
      return 1;
    }
    // disabled items goes last
    int cmpRes = materialGroupReplacerGrayscale.enabled.CompareTo(other.materialGroupReplacerGrayscale.enabled);
    if (cmpRes != 0) {
      return cmpRes;
    }
    cmpRes = ItemObject.Mode.CompareTo(other.ItemObject.Mode);
    if (cmpRes != 0) {
      return cmpRes;
    }
    switch (ItemObject.Mode) {
    case CollectableItemsWrapper.WrapperMode.Item:
      return ItemObject.Item.CompareTo(other.ItemObject.Item);
    case CollectableItemsWrapper.WrapperMode.CarPart:
      return ItemObject.Part.CompareTo(other.ItemObject.Part);
    case CollectableItemsWrapper.WrapperMode.Currency:
      return ItemObject.Currency.CompareTo(other.ItemObject.Currency);
    case CollectableItemsWrapper.WrapperMode.Paint:
      return ItemObject.Paint.CompareTo(other.ItemObject.Paint);
    default:
      throw new Exception("Unexpected Mode in CompareTo() for CollectableItemsWrapper: " + ItemObject.Mode);
    }
  }

  protected virtual void OnButtonClicked() {
    PanelClicked(this);
  }

  void OnSellButtonClicked() {
    SellButtonClicked(this);
  }

  /// <summary>
  /// Holds exactly one of an item, a car part, a currency or a paint, plus a count. Its sprite is
  /// looked up in the supplied holder by NameKey.
  /// </summary>
  public class CollectableItemsWrapper {
    int count;
    SpriteHolder holder;

    public CollectableItemsWrapper(CollectableItem item, int count, SpriteHolder holder) {
      CommonInit(item, CarPartId.None, InGameCurrencies.None, PaintManager.Paint.none, count, holder);
    }

    public CollectableItemsWrapper(CarPartId part, int count, SpriteHolder holder) {
      CommonInit(null, part, InGameCurrencies.None, PaintManager.Paint.none, count, holder);
    }

    public CollectableItemsWrapper(InGameCurrencies currency, int count, SpriteHolder holder) {
      CommonInit(null, CarPartId.None, currency, PaintManager.Paint.none, count, holder);
    }

    public CollectableItemsWrapper(PaintManager.Paint paint, int count, SpriteHolder holder) {
      CommonInit(null, CarPartId.None, InGameCurrencies.None, paint, count, holder);
    }

    public CollectableItem Item { get; private set; }
    public CarPartId Part { get; private set; }
    public InGameCurrencies Currency { get; private set; }
    public PaintManager.Paint Paint { get; private set; }

    /// <summary>
    /// Setting Count calls OnCountChange when one is attached. No callback is attached during
    /// construction, so none fires there.
    /// </summary>
    public int Count {
      get {
        return count;
      }
      set {
        count = value;
        if (OnCountChange != null) {
          OnCountChange();
        }
      }
    }

    /// <summary>
    /// Currency keys are the lowercased enum name prefixed with "bar_". Car parts use the enum
    /// name, and items use their Id.
    /// </summary>
    public string NameKey {
      get {
        if (Mode == WrapperMode.CarPart) {
          return Part.ToString();
        } else if (Mode == WrapperMode.Item) {
          return Item.Id;
        } else if (Mode == WrapperMode.Currency) {
          return string.Format("bar_{0}", Currency.ToString().ToLowerInvariant());
        } else if (Mode == WrapperMode.Paint) {
          return PaintManager.SpriteName(Paint);
        } else {
          throw new Exception("Undefined PutItemPanel Mode (NameKey): " + Mode);
        }
      }
    }

    public Sprite Sprite {
      get {
        return holder.GetSprite(NameKey);
      }
    }

    /// <summary>
    /// The base price comes from the car part info (0 if none is found) or from the item's
    /// BuyPrice. SellerManager then turns it into the final price, keyed by NameKey.
    /// </summary>
    public int Price {
      get {
        int basePrice = 0;
        if (Mode == WrapperMode.CarPart) {
          var carPartInfo = CarPartsManager.Instance.GetCarPartInfo(Part, true);
          if (carPartInfo != null) {
            basePrice = carPartInfo.BuyPrice;
          }
        } else if (Mode == WrapperMode.Item) {
          basePrice = Item.BuyPrice;
        } else {
          throw new Exception("Undefined price for PutItemPanelMode: " + Mode);
        }
        return SellerManager.Instance.GetBuyPrice(NameKey, basePrice);
      }
    }

    /// <summary>
    /// Each mode uses a different localization key prefix. Currency uses the enum name directly
    /// rather than NameKey.
    /// </summary>
    public string LocalizationName {
      get {
        if (Mode == WrapperMode.Currency) {
          return LocalizationManager.Instance.Get(string.Format("gui.menu.{0}", Currency));
        } else if (Mode == WrapperMode.CarPart) {
          return LocalizationManager.Instance.Get("carpart." + NameKey);
        } else if (Mode == WrapperMode.Item) {
          return LocalizationManager.Instance.Get("item." + NameKey);
        } else if (Mode == WrapperMode.Paint) {
          return LocalizationManager.Instance.Get("gui.menu.bus.paints." + NameKey);
        } else {
          throw new Exception("Undefined PutItemPanel Mode (LocalizationName): " + Mode);
        }
      }
    }

    public WrapperMode Mode { get; private set; }

    public Action OnCountChange { get; set; }

    public enum WrapperMode {
      None,
      Currency,
      Item,
      CarPart,
      Paint
    }

    /// <summary>
    /// Removes a single unit from the matching store. Paint has no store here, so it throws.
    /// </summary>
    public void RemoveFromStorage() {
      if (Mode == WrapperMode.Item) {
        ItemStorage.Instance.RemoveItem(NameKey, 1);
      } else if (Mode == WrapperMode.CarPart) {
        CarPartsManager.Instance.DeleteUnequippedOwnedPart(Part, 1);
      } else if (Mode == WrapperMode.Currency) {
        MoneyManager.Instance.RemoveCurrency(Currency, 1);
      } else {
        throw new Exception("Can't remove from storage for WrapperMode: " + Mode);
      }
    }

    /// <summary>
    /// Mode is chosen in the order item, part, currency, paint. Each constructor sets only one of
    /// these, so a null item or a None value throws.
    /// </summary>
    void CommonInit(CollectableItem item, CarPartId part, InGameCurrencies currency, PaintManager.Paint paint, int count, SpriteHolder holder) {
      this.Item = item;
      this.Part = part;
      this.Currency = currency;
      this.Paint = paint;
      this.Count = count;
      this.holder = holder;
      if (Item != null) {
        Mode = WrapperMode.Item;
      } else if (Part != CarPartId.None) {
        Mode = WrapperMode.CarPart;
      } else if (currency != InGameCurrencies.None) {
        Mode = WrapperMode.Currency;
      } else if (Paint != PaintManager.Paint.none) {
        Mode = WrapperMode.Paint;
      } else {
        throw new System.Exception("Failed to set Mode for CollectableItemsWrapper");
      }
    }
  }
}
