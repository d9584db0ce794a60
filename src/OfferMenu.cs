/*
 * Shows one shop bundle offer and lets the player buy it. InitShopBundle, or InitActiveShopBundle
 * for the shop's current bundle, resolves the bundle to a layout, product and contents, loads that
 * layout into the child elements, then fills prices, counts, paints, unit costs and ability
 * buttons into whichever parts are active. Price labels follow store product updates while the
 * menu is enabled, and a matching purchase plays the reward animation and then closes the menu.
 * Buying is refused until the show animation completes and when the bundle or one with the same
 * content is already owned.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Fentedor;
using static UnitAbilitiesManager;

public class OfferMenu : WindowMenu
{
    /// <summary>
    /// Layout keys: each value names a saved element layout and a background sprite, and None
    /// clears the background.
    /// </summary>
    public enum Content
    {
        None,
        Starter,
        Swat,
        Circus,
        Specops,
        Heist,
        Agent
    }

    [SerializeField]
    private SpriteHolder bgHolder;

    [SerializeField]
    private Image bgImage;

    [SerializeField] private Button buttonBuy;

    [SerializeField]
    private Image saleStar;

    [SerializeField]
    private TextV2 saleLabel;

    [SerializeField]
    private TextV2 buttonBuyLabel;

    [SerializeField]
    private TextV2 noDiscountPriceLabel;

    [SerializeField]
    private TextV2 smallTopLabel;

    [SerializeField]
    private TextV2 titleLabel;

    [SerializeField]
    private TextV2 milPacksCountLabel;

    [SerializeField]
    private TextV2 legBoxesCountLabel;

    [SerializeField]
    private TextV2 descriptionLabel;

    [SerializeField]
    private TextV2 incredibleSaleLabel;

    [SerializeField]
    private TextV2 busSkinLabel;

    [SerializeField]
    private TextV2 abilityDescriptionLabel;

    [SerializeField]
    private TextV2 automaticUpgradeLabelTop;

    [SerializeField]
    private TextV2 automaticUpgradeLabelBottom;

    [SerializeField]
    private RectTransform fakePriceRedLine;

    [SerializeField]
    private ShopBundleTimer timer;

    [SerializeField]
    private PrefabInstance currencyRewardPrefabInstance;

    [SerializeField]
    private OfferMenuElement[] elements;

    [SerializeField]
    private Image milPacksStart;

    [SerializeField]
    private Image legBoxesStart;

    [SerializeField]
    private Image[] paintImages;

    [SerializeField]
    private Transform paintsStart;

    [SerializeField]
    private PrefabInstance[] costManaPrefabInstances;

    [SerializeField]
    private PrefabInstance[] abilityBundlePrefabInstances;

    [SerializeField]
    private PrefabInstance[] abilityEachUnitPrefabInstances;

    [SerializeField]
    private Button closeBalloonsButton;

    /// <summary>
    /// Ability buttons shown for the current bundle; kept so their events can be unsubscribed and
    /// their balloons closed later.
    /// </summary>
    private List<UnitAbilityButton> currentAbilityButtons = new List<UnitAbilityButton>();

    private Shop.ShopBundleType CurrentBundle
    {
        get;
        set;
    }

    private Content CurrentContent
    {
        get;
        set;
    }

    private string CurrentContentStr
    {
        get;
        set;
    }

    private Billing.ProductId CurrentProduct
    {
        get;
        set;
    }

    private Billing.InApp CurrentInApp
    {
        get;
        set;
    }

    private Shop.ShopBundleInfo CurrentInfo
    {
        get;
        set;
    }

    private RewardPanel CurrencyRewardPanel
    {
        get;
        set;
    }

    /// <summary>
    /// Set by ShowCompleted; BuyClick ignores presses until then.
    /// </summary>
    public bool IsMenuReadyForRequestPayment
    {
        get;
        private set;
    }

    /// <summary>
    /// Discount percent used to work out the struck-out original price.
    /// </summary>
    private int DiscountValue
    {
        get;
        set;
    }

    /// <summary>
    /// StarterSale maps to Starter explicitly; any other bundle maps to the Content member with the
    /// same name ignoring case, or None if there is no such member.
    /// </summary>
    public static Content ConvertSBTToContent(Shop.ShopBundleType bundleType)
    {
        if (bundleType == Shop.ShopBundleType.StarterSale)
        {
            return Content.Starter;
        }
        return EnumUtils.TryParse(bundleType.ToString(), Content.None, ignoreCase: true);
    }

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        buttonBuy.onClick.AddListener(BuyClick);
        closeBalloonsButton.onClick.AddListener(CloseBalloons);
    }

    /// <summary>
    /// Order matters: AssignBundle must set the bundle, product and info first, SerializeLoad runs
    /// before every activeInHierarchy check so they reflect the state it leaves for this content,
    /// and DiscountValue must be set before UpdatePrice reads it.
    /// </summary>
    public void InitShopBundle(Shop.ShopBundleType bundle, string discountText, int discountValue)
    {
        AssignBundle(bundle);
        SerializeLoad(CurrentContent);
        DiscountValue = discountValue;
        UpdatePrice(CurrentInApp);
        buttonBuy.gameObject.SetActive(true);
        noDiscountPriceLabel.gameObject.SetActive(true);
        if (currencyRewardPrefabInstance.gameObject.activeInHierarchy)
        {
            CurrencyRewardPanel = currencyRewardPrefabInstance.GetInstance<RewardPanel>();
            CurrencyRewardPanel.Set(CurrentInfo.Currencies);
        }
        if (timer.gameObject.activeInHierarchy)
        {
            timer.Init(CurrentBundle, emptyText: false, Discount.ServiceTypes.ShopBundle);
        }
        if (smallTopLabel.gameObject.activeInHierarchy)
        {
            smallTopLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.topTitle.{0}", CurrentContentStr);
        }
        if (titleLabel.gameObject.activeInHierarchy)
        {
            titleLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.title.{0}", CurrentContentStr);
        }
        if (descriptionLabel.gameObject.activeInHierarchy)
        {
            descriptionLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.descr.{0}", CurrentContentStr);
        }
        // Counts are written only when their label is active; a mismatch between a nonzero count
        // and the label's state is just logged.
        bool flag = CurrentInfo.MilPacks != 0;
        if (milPacksCountLabel.gameObject.activeInHierarchy != flag)
        {
            Debug.LogWarning($"Detected MilPacks ({CurrentInfo.MilPacks}) in {CurrentBundle} but UI activeInHierarchy != haveMilPacks");
        }
        if (milPacksCountLabel.gameObject.activeInHierarchy)
        {
            milPacksCountLabel.text = CurrentInfo.MilPacks.ToString();
        }
        bool flag2 = CurrentInfo.LegBoxes != 0;
        if (legBoxesCountLabel.gameObject.activeInHierarchy != flag2)
        {
            Debug.LogWarning($"Detected LegBoxes ({CurrentInfo.LegBoxes}) in {CurrentBundle} but UI activeInHierarchy != haveLegBoxes");
        }
        if (legBoxesCountLabel.gameObject.activeInHierarchy)
        {
            legBoxesCountLabel.text = CurrentInfo.LegBoxes.ToString();
        }
        if (busSkinLabel.gameObject.activeInHierarchy)
        {
            busSkinLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.skinText");
        }
        PaintManager.Paint[] paintsUnlockingByShopBundle = Shop.Instance.GetPaintsUnlockingByShopBundle(CurrentBundle);
        // Paints fill paintImages by index in the order the shop returns them.
        for (int i = 0; i < paintsUnlockingByShopBundle.Length; i++)
        {
            PaintManager.Paint paint = paintsUnlockingByShopBundle[i];
            Sprite sprite = MenuManager.Instance.FlyingMoney.PaintsHolder.GetSprite(PaintManager.SpriteName(paint));
            paintImages[i].sprite = sprite;
            paintImages[i].SetNativeSize();
        }
        CreatureTemplate.CreatureType[] unitsUnlockingByShopBundle = Shop.Instance.GetUnitsUnlockingByShopBundle(CurrentBundle);
        // The j-th unlocked unit's cost goes into the j-th cost slot.
        for (int j = 0; j < unitsUnlockingByShopBundle.Length; j++)
        {
            CreatureTemplate.CreatureType unit = unitsUnlockingByShopBundle[j];
            CostMana instance = costManaPrefabInstances[j].GetInstance<CostMana>();
            instance.Init(UnitsManager.Instance.GetUnitCost(unit));
        }
        saleLabel.text = discountText;
        saleStar.gameObject.SetActive(true);
        // Buttons from a previous init are unsubscribed and hidden before the list is cleared, so
        // reopening the menu does not stack handlers.
        foreach (UnitAbilityButton currentAbilityButton in currentAbilityButtons)
        {
            currentAbilityButton.BalloonCreated -= OnAbilityButtonBalloonCreated;
            currentAbilityButton.RequestCloseBalloons -= CloseBalloons;
            currentAbilityButton.gameObject.SetActive(false);
        }
        currentAbilityButtons.Clear();
        closeBalloonsButton.gameObject.SetActive(false);
        Ability[] abilitiesBundle = null;
        // Shared bundle abilities apply only when the bundle unlocks more than one unit; otherwise
        // an empty array is used so the filter below keeps every unit ability.
        if (unitsUnlockingByShopBundle.Length > 1)
        {
            abilitiesBundle = UnitAbilitiesManager.Instance.GetAbilitiesForBundle(CurrentBundle);
            for (int k = 0; k < abilitiesBundle.Length; k++)
            {
                CreateAbilityButton(abilityBundlePrefabInstances[k], abilitiesBundle[k]);
            }
        }
        else
        {
            abilitiesBundle = new Ability[0];
        }
        // The slot index runs across all units, so per-unit buttons fill the slots consecutively:
        // two units with 3 and 2 non-bundle abilities use slots 0 to 4.
        int num = 0;
        CreatureTemplate.CreatureType[] array = unitsUnlockingByShopBundle;
        foreach (CreatureTemplate.CreatureType unitType in array)
        {
            IEnumerable<Ability> abilitiesForUnit = UnitAbilitiesManager.Instance.GetAbilitiesForUnit(UnitsManager.Instance.GetCreature(unitType));
            // Drops abilities already shown as bundle abilities so none appears twice.
            bool isNotBundleAbility(Ability a)
            {
                return !abilitiesBundle.Contains(a);
            }
            Ability[] array2 = abilitiesForUnit.Where(isNotBundleAbility).ToArray();
            foreach (Ability ability in array2)
            {
                CreateAbilityButton(abilityEachUnitPrefabInstances[num], ability);
                num++;
            }
        }
        if (abilityDescriptionLabel.gameObject.activeInHierarchy)
        {
            abilityDescriptionLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.abilityDescr");
        }
        if (automaticUpgradeLabelTop.gameObject.activeInHierarchy)
        {
            automaticUpgradeLabelTop.text = LocalizationManager.Instance.Get("gui.menu.shop.content.autoUpgrade");
        }
        if (automaticUpgradeLabelBottom.gameObject.activeInHierarchy)
        {
            automaticUpgradeLabelBottom.text = LocalizationManager.Instance.Get("gui.menu.shop.content.autoUpgrade");
        }
    }

    /// <summary>
    /// Activates the slot's button, hooks its balloon events and records it in
    /// currentAbilityButtons.
    /// </summary>
    private void CreateAbilityButton(PrefabInstance prefab, Ability ability)
    {
        UnitAbilityButton instance = prefab.GetInstance<UnitAbilityButton>();
        instance.gameObject.SetActive(value: true);
        instance.BalloonCreated += OnAbilityButtonBalloonCreated;
        instance.RequestCloseBalloons += CloseBalloons;
        instance.Setup(ability);
        currentAbilityButtons.Add(instance);
    }

    private void OnAbilityButtonBalloonCreated()
    {
        // A full-area close button appears once any balloon opens and is hidden again by
        // CloseBalloons.
        closeBalloonsButton.gameObject.SetActive(value: true);
    }

    /// <summary>
    /// Throws when no bundle is active; otherwise marks the current shop-bundle discount as
    /// watched, turns off its aggressive banner and initializes with that discount's text and
    /// percent.
    /// </summary>
    public void InitActiveShopBundle()
    {
        Debug.Log("=========OfferMenu.InitActiveShopBundle=====");
        Shop.ShopBundleType activeShopBundle = Shop.Instance.ActiveShopBundle;
        if (activeShopBundle == Shop.ShopBundleType.None)
        {
            throw new Exception("OfferMenu: trying to init but activeBundle is None");
        }
        Discount.ISavingDiscount current = DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].Current;
        Analytics.Instance.LogWatchOffer(activeShopBundle);
        current.IsWatched = true;
        DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle].RequireAgressiveBanner = false;
        InitShopBundle(activeShopBundle, DiscountsManager.Instance.GetDiscountPercentText(Discount.ServiceTypes.ShopBundle), DiscountsManager.Instance.GetDiscountPercent(Discount.ServiceTypes.ShopBundle));
    }

    private void AssignBundle(Shop.ShopBundleType bundle)
    {
        CurrentBundle = bundle;
        CurrentContent = ConvertSBTToContent(CurrentBundle);
        CurrentContentStr = CurrentContent.ToString();
        // Reverse lookup from bundle to product id; First throws if no product maps to this
        // bundle.
        CurrentProduct = Billing.InAppShopBundle.BundlesProductIds.First((KeyValuePair<Billing.ProductId, Shop.ShopBundleType> pair) => pair.Value == CurrentBundle).Key;
        CurrentInApp = Billing.StoreService.Instance.GetInAppById(CurrentProduct);
        CurrentInfo = Shop.Instance.GetShopBundleInfo(CurrentBundle);
    }

    private void OnEnable()
    {
        // Store and shop events are only listened to while enabled; OnDisable unsubscribes both
        // and closes open balloons.
        Billing.StoreService.Instance.ProductInfoReceived += OnProductInfoReceived;
        Shop.Instance.ShopBundleBought += ShopBundleBought;
    }

    private void OnDisable()
    {
        CloseBalloons();
        Billing.StoreService.Instance.ProductInfoReceived -= OnProductInfoReceived;
        Shop.Instance.ShopBundleBought -= ShopBundleBought;
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();
        IsMenuReadyForRequestPayment = true;
    }

    private void OnProductInfoReceived(Billing.InApp iap)
    {
        // Price updates for other products are ignored.
        if (iap.ProductId == CurrentProduct)
        {
            UpdatePrice(iap);
        }
    }

    private void ShopBundleBought(Shop.ShopBundleType bundle)
    {
        // Only a purchase of the bundle shown reacts: the old price and sale star are hidden,
        // rewards fly from the buy button and start points, and the menu closes when that
        // animation calls back.
        if (bundle == CurrentBundle)
        {
            noDiscountPriceLabel.gameObject.SetActive(value: false);
            saleStar.gameObject.SetActive(value: false);
            MenuManager.Instance.FlyingMoney.GiveRewardByShopBundle(bundle, CurrentInfo, buttonBuy, CurrencyRewardPanel, milPacksStart, legBoxesStart, paintsStart, ShopBundleBoughtComplete);
        }
    }

    private void ShopBundleBoughtComplete()
    {
        RaiseMenuClosed();
    }

    private void UpdatePrice(Billing.InApp iap)
    {
        // The buy label uses the incoming product's price, while the original price is derived
        // from CurrentInApp's price and the discount percent.
        buttonBuyLabel.text = iap.GetPriceString(iap.Price, null, "C");
        double priceWithoutDiscount = Billing.StoreService.GetPriceWithoutDiscount(CurrentInApp.Price, DiscountValue);
        // The original price is rounded to whole units with halves going up, so 9.5 shows as 10,
        // and is formatted with the C0 currency pattern.
        priceWithoutDiscount = Math.Round(priceWithoutDiscount, MidpointRounding.AwayFromZero);
        noDiscountPriceLabel.text = iap.GetPriceString(priceWithoutDiscount, string.Empty, "C0");
        incredibleSaleLabel.text = LocalizationManager.Instance.Get("gui.menu.shop.content.sale");
        // The red strike line shows only when an original price text was produced.
        fakePriceRedLine.gameObject.SetActive(!string.IsNullOrEmpty(noDiscountPriceLabel.text));
    }

    private void BuyClick()
    {
        CloseBalloons();
        if (IsMenuReadyForRequestPayment)
        {
            // Buying is refused and only logged when this bundle or a bundle with the same content
            // is already owned.
            if (Shop.Instance.IsShopBundleBought(CurrentBundle) || Shop.Instance.IsSameContentBundleBought(CurrentBundle))
            {
                Debug.LogWarning("Bundle or same content bundle already bought: " + CurrentBundle);
            }
            else
            {
                Billing.StoreService.Instance.RequestPayment(CurrentProduct);
            }
        }
    }

    public void CloseBalloons()
    {
        foreach (UnitAbilityButton currentAbilityButton in currentAbilityButtons)
        {
            currentAbilityButton.CloseBalloonInfoMessage();
        }
        closeBalloonsButton.gameObject.SetActive(value: false);
    }

    public void SearchElements()
    {
        // Includes inactive children so elements hidden by the current layout are still collected.
        elements = GetComponentsInChildren<OfferMenuElement>(includeInactive: true);
    }

    /// <summary>
    /// Each element saves its own state under the given content key.
    /// </summary>
    public void SerializeSave(Content content)
    {
        OfferMenuElement[] array = elements;
        foreach (OfferMenuElement offerMenuElement in array)
        {
            offerMenuElement.SerializeSave(content);
        }
    }

    public void SerializeLoad(Content content)
    {
        OfferMenuElement[] array = elements;
        foreach (OfferMenuElement offerMenuElement in array)
        {
            offerMenuElement.SerializeLoad(content);
        }
        // None clears the background sprite and collapses its size; any other content loads the
        // sprite named after it at native size.
        if (content == Content.None)
        {
            bgImage.sprite = null;
            bgImage.rectTransform.sizeDelta = Vector2.zero;
        }
        else
        {
            bgImage.sprite = bgHolder.GetSprite(content.ToString());
            bgImage.SetNativeSize();
        }
    }
}
