/*
 * Drives the UI for one shop bundle offer. Init stores the inspector references and the bundle
 * type, resolves the store product id and wires the buy button. Enabled subscribes to purchase and
 * product-info events, then fills the reward panel, discount display, counts and price. Disabled
 * removes those two subscriptions, so Enabled and Disabled must be called in pairs or handlers
 * pile up. A buy click requests payment only when neither this bundle nor one with the same
 * content is already bought; a later purchase event for this bundle hands the bundle info and UI
 * anchors to FlyingMoney.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class APshopContentController
{
    /// <summary>
    /// Section index shown for every bundle whose category is not RandomValuePack; random value
    /// packs take an index from discountMap instead.
    /// </summary>
    private const int TextDiscountSection = -1;
    private const int X2Section = 0;
    private const int X3Section = 1;
    private const int X4Section = 2;
    
    /// <summary>
    /// Maps the ValuePack discount percent to a section index, so 50 selects X2Section (0) and 75
    /// selects X4Section (2). The lookup uses the indexer, so a percent missing from this table
    /// throws KeyNotFoundException when a section selector is set.
    /// </summary>
    private readonly Dictionary<int, int> discountMap = new Dictionary<int, int>
    {
        { 2, X2Section },
        { 3, X3Section },
        { 4, X4Section },
        { 50, X2Section },
        { 75, X4Section }
    };

    private InitInfo initInfo;
    private Shop.ShopBundleType bundleType;
    private Billing.ProductId productID;

    /// <summary>
    /// Scene references filled in the inspector and read through the getters. ButtonBuy and
    /// LabelButtonBuy are used without a null check, while the labels, section selector, star
    /// object and reward panel place are checked first.
    /// </summary>
    [Serializable]
    public class InitInfo
    {
        [SerializeField] private Button buttonBuy;
        [SerializeField] private TextV2 labelButtonBuy;
        [SerializeField] private Image packsStart;
        [SerializeField] private Image legBoxesStart;
        [SerializeField] private TextV2 labelPacksCount;
        [SerializeField] private SectionSelector valueSections;
        [SerializeField] private GameObject discountStarObject;
        [SerializeField] private TextV2 labelDiscount;
        [SerializeField] private TextV2 labelUnitsCount;
        [SerializeField] private TextV2 labelLegBoxesCount;
        [SerializeField] private Transform paintsStart;
        [SerializeField] private PrefabInstance currencyRewardPanelPlace;
        
        public Button ButtonBuy
        {
            get { return buttonBuy; }
        }

        public TextV2 LabelButtonBuy
        {
            get { return labelButtonBuy; }
        }

        public Image MilPacksStart
        {
            get { return packsStart; }
        }

        public Image LegBoxesStart
        {
            get { return legBoxesStart; }
        }

        public TextV2 LabelMilPacksCount
        {
            get { return labelPacksCount; }
        }

        public SectionSelector ValueSections
        {
            get { return valueSections; }
        }

        public GameObject DiscountStarObject
        {
            get { return discountStarObject; }
        }

        public TextV2 LabelDiscount
        {
            get { return labelDiscount; }
        }

        public TextV2 LabelUnitsCount
        {
            get { return labelUnitsCount; }
        }

        public TextV2 LabelLegBoxesCount
        {
            get { return labelLegBoxesCount; }
        }

        public Transform PaintsStart
        {
            get { return paintsStart; }
        }

        public PrefabInstance CurrencyRewardPanelPlace
        {
            get { return currencyRewardPanelPlace; }
        }
    }

    public bool ControllerEnabled { get; set; }

    public void Init(InitInfo initInfo, Shop.ShopBundleType bundleType)
    {
        this.initInfo = initInfo;
        this.bundleType = bundleType;

        // The product id is the key of the first BundlesProductIds entry whose value equals this
        // bundle type; both the payment request and the product-info filter compare against it.
        productID = Billing.InAppShopBundle
            .BundlesProductIds
            .FirstOrDefault(c => c.Value == bundleType)
            .Key;

        // The listener stays attached across Enabled and Disabled, which toggle only the event
        // subscriptions.
        initInfo.ButtonBuy.onClick.AddListener(BuyClick);
    }

    public void Enabled()
    {
        Shop.Instance.ShopBundleBought += ShopBundleBought;
        Billing.StoreService.Instance.ProductInfoReceived += OnProductInfoReceived;

        // Bundle info supplies the currencies for the reward panel and the leg box and pack counts
        // below.
        var bundleInfo = Shop.Instance.GetShopBundleInfo(bundleType);
        var category = Shop.GetShopBundleCategory(bundleType);

        if (initInfo.CurrencyRewardPanelPlace != null)
        {
            var rewardPanel = initInfo.CurrencyRewardPanelPlace.GetInstance<RewardPanel>();
            rewardPanel.Set(bundleInfo.Currencies);
        }

        // Non-random bundles show the text discount section, the star and the ShopBundle discount
        // text. Random value packs hide the star and pick a section from the ValuePack percent.
        if (category != Shop.ShopBundleCategory.RandomValuePack)
        {
            if (initInfo.ValueSections != null)
            {
                initInfo.ValueSections.ActiveSectionIndex = TextDiscountSection;
            }
            if (initInfo.DiscountStarObject != null)
            {
                initInfo.DiscountStarObject.SetActive(true);
            }
            var discountString = DiscountsManager.Instance.GetDiscountPercentText(Discount.ServiceTypes.ShopBundle);
            TrySetText(initInfo.LabelDiscount, discountString);
        }
        else
        {
            if (initInfo.DiscountStarObject != null)
            {
                initInfo.DiscountStarObject.SetActive(false);
            }

            var discount = DiscountsManager.Instance.GetDiscountPercent(Discount.ServiceTypes.ValuePack);
            if (initInfo.ValueSections != null)
            {
                initInfo.ValueSections.ActiveSectionIndex = discountMap[discount];
            }
        }

        // Shows the length of the array of units the bundle unlocks; three units display as "3".
        TrySetText(initInfo.LabelUnitsCount, Shop.Instance.GetUnitsUnlockingByShopBundle(bundleType).Length.ToString());
        TrySetText(initInfo.LabelLegBoxesCount, bundleInfo.LegBoxes.ToString());
        TrySetText(initInfo.LabelMilPacksCount, bundleInfo.MilPacks.ToString());

        // Sets the price from the current store data; OnProductInfoReceived updates it again when
        // info for this product arrives.
        var iap = Billing.StoreService.Instance.GetInAppById(productID);
        UpdatePrice(iap);

        ControllerEnabled = true;
    }

    private void UpdatePrice(Billing.InApp iap)
    {
        initInfo.LabelButtonBuy.text = iap.GetPriceString(iap.Price);
    }

    private void TrySetText(TextV2 label, string text)
    {
        if (label == null)
        {
            return;
        }
        label.text = text;
    }

    public void Disabled()
    {
        Shop.Instance.ShopBundleBought -= ShopBundleBought;
        Billing.StoreService.Instance.ProductInfoReceived -= OnProductInfoReceived;

        ControllerEnabled = false;
    }

    private void BuyClick()
    {
        // Blocks a repeat purchase of this bundle, or of one with the same content, and logs a
        // warning instead of requesting payment.
        if (Shop.Instance.IsShopBundleBought(bundleType) || Shop.Instance.IsSameContentBundleBought(bundleType))
        {
            Debug.LogWarning("Bundle or same content bundle already bought: " + bundleType);
            return;
        }

        Billing.StoreService.Instance.RequestPayment(productID);
    }

    private void OnProductInfoReceived(Billing.InApp iap)
    {
        // This store event fires for every product, so only info for this controller's productID
        // updates the label.
        if (iap.ProductId != productID)
            return;

        UpdatePrice(iap);
    }

    private void ShopBundleBought(Shop.ShopBundleType bundle)
    {
        // Purchase events arrive for every bundle; only this controller's own bundle triggers the
        // reward hand-off.
        if (bundle != bundleType)
            return;
        
        // Bundle info is fetched again at purchase time. The reward panel is passed only when a
        // place is configured, and null otherwise.
        MenuManager.Instance.FlyingMoney.GiveRewardByShopBundle(
            bundle, 
            Shop.Instance.GetShopBundleInfo(bundleType),
            
            initInfo.ButtonBuy,
            initInfo.CurrencyRewardPanelPlace != null ? initInfo.CurrencyRewardPanelPlace.GetInstance<RewardPanel>() : null,
            initInfo.MilPacksStart,
            initInfo.LegBoxesStart,
            initInfo.PaintsStart,
            null
        );
    }
}
