/*
 * Debug window for the shop-bundle discount service. It lists the shop-bundle elements of the
 * service's conversion and cost-tier sequences as buttons grouped into tier panels, colours them
 * by state, and shows the service clocks. Awake switches local save into debug-discount mode,
 * clones the prototypes into the scroll, and subscribes to service and shop events that trigger
 * Refresh; OnDestroy clears the flag and the subscriptions. The timer buttons push the saved debug
 * time past the current time-left or cooldown and ask DiscountsManager to process discounts again.
 * Clicking a bundle starts a store payment for its product id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuDiscounts : MonoBehaviour
{
    [SerializeField] private Button close;
    [SerializeField] private ScrollRect scroll;
    [SerializeField] private DebugDiscountsTierPanel panelPrototype;
    [SerializeField] private DebugDiscountsBundle bundlePrototype;
    [SerializeField] private RectTransform prototypesHolder;

    /// <summary>
    /// These swatches are read only for their colours: one per bundle state and one for the current
    /// tier.
    /// </summary>
    [SerializeField] private RawImage colorCurrent;
    [SerializeField] private RawImage colorVisited;
    [SerializeField] private RawImage colorUnavailable;
    [SerializeField] private RawImage colorCurrentTier;

    [SerializeField] private Text time;
    [SerializeField] private Text timeleft;
    [SerializeField] private Text cooldown;
    [SerializeField] private Button timeleftButton;
    [SerializeField] private Button cooldownButton;
    
    /// <summary>
    /// Panels are keyed by element tier, so bundles from either sequence with the same tier number
    /// share one panel.
    /// </summary>
    private Dictionary<int, DebugDiscountsTierPanel> panelsInstances = new Dictionary<int, DebugDiscountsTierPanel>();
    private List<DebugDiscountsBundle> bundlesInstances = new List<DebugDiscountsBundle>();

    /// <summary>
    /// The cast uses as, so this yields null if the registered ShopBundle service is of another
    /// type.
    /// </summary>
    private DiscountShopBundleService Service
    {
        get
        {
            return (DiscountsManager.Instance.Services[Discount.ServiceTypes.ShopBundle] as
                DiscountShopBundleService);
        }
    }

    private void Awake()
    {
        close.onClick.AddListener(CloseClick);
        timeleftButton.onClick.AddListener(TimeLeftButtonClick);
        cooldownButton.onClick.AddListener(CooldownButtonClick);

        // The debug clock is seeded from the real Now only when debug mode is entered. The flag is
        // set just after this check and cleared in OnDestroy, so the next opening of the window
        // reseeds it.
        if (Settings.Instance.LocalSave.IsDebugDiscounts == false)
        {
            Settings.Instance.LocalSave.DebugDiscountsTime = DiscountsManager.Instance.Now;
        }
        
        Settings.Instance.LocalSave.IsDebugDiscounts = true;
        // Moving the prototypes under prototypesHolder keeps them from being destroyed when
        // CreateTierPanels clears scroll.content. Emptying the panel prototype's own list makes
        // each cloned panel start without bundles.
        panelPrototype.transform.SetParent(prototypesHolder, false);
        bundlePrototype.transform.SetParent(prototypesHolder, false);
        panelPrototype.Scroll.content.DestroyChilds();

        CreateTierPanels();
        Refresh();

        Service.Changed += ServiceChanged;
        Shop.Instance.ShopBundleBought += BundleBought;
    }

    private void BundleBought(Shop.ShopBundleType bundle)
    {
        Refresh();
    }

    private void ServiceChanged(Discount.IService service)
    {
        Refresh();
    }

    private void CreateTierPanels()
    {
        scroll.content.DestroyChilds();
        panelsInstances.Clear();
        bundlesInstances.Clear();

        var convers = Service.SequenceConvertion as DiscountSequenceRandom;
        // Conversion elements are created first, so a tier number that appears in both sequences
        // gets a panel titled Convertion.
        foreach(var item in convers.Discounts)
        {
            foreach (var element in item.Elements)
            {
                CreateFor(item, element, true);
            }
        }

        var tiers = Service.SequenceShopBundles as DiscountSequenceCostTiers;
        foreach (var item in tiers.Discounts)
        {
            foreach (var element in item.Elements)
            {
                CreateFor(item, element, false);
            }
        }
    }

    private void Refresh()
    {
        foreach (var item in panelsInstances.Values)
        {
            item.Bg.color = item.TierID == Service.CurrentTier
                ? colorCurrentTier.color
                : panelPrototype.Bg.color;
        }

        foreach (var item in bundlesInstances)
        {
            // Colour priority is: unavailable, then the service's current bundle, then bundles
            // whose item ID was already shown in the current iteration, and otherwise the
            // prototype colour.
            if(item.Element.IsAvailable == false)
            {
                item.Bg.color = colorUnavailable.color;
                continue;
            }

            if (Service.Current != null)
            {
                var current = (Service.Current.Element as DiscountElementShopBundle);
                if (current != null && current.Bundle == item.Element.Bundle)
                {
                    item.Bg.color = colorCurrent.color;
                    continue;
                }
            }

            if(Service.ShowedDiscountsIds_CurrentIteration.Contains(item.Item.ID) == true)
            {
                item.Bg.color = colorVisited.color;
                continue;
            }

            item.Bg.color = bundlePrototype.Bg.color;
        }

        UpdateTimers();
    }

    /// <summary>
    /// The timers are rewritten every frame, so the countdowns move even when no service event
    /// fires.
    /// </summary>
    private void Update()
    {
        UpdateTimers();
    }

    private void UpdateTimers()
    {
        time.text = "NOW: " + DiscountsManager.Instance.Now.ToString("yyyy dd MMM HH:mm:ss");
        timeleft.text = "TIMELEFT: " + TimeUtils.GetFormatTimerTextHMS(DiscountsManager.Instance.GetTimeLeft(Discount.ServiceTypes.ShopBundle, Shop.ShopBundleType.None));
        var cooldownTime = "NULL"; 
        // The cooldown text reads NULL when no completion date is set, shows the remaining time
        // while the date is in the future, and reads Complete once Now has reached it.
        if (Service.CooldownCompleteDate.HasValue)
        {
            if(DiscountsManager.Instance.Now < Service.CooldownCompleteDate.Value)
            {
                cooldownTime = TimeUtils.GetFormatTimerTextHMS(Service.CooldownCompleteDate.Value - DiscountsManager.Instance.Now);
            }
            else
            {
                cooldownTime = "Complete";
            }
        }
        cooldown.text = "COOLDOWN: " + cooldownTime;
    }

    private void CreateFor(Discount.ISequenceItem item, Discount.IElement element, bool isConvertion)
    {
        var asp = element as DiscountElementShopBundle;
        // Elements that are not shop bundles are logged and skipped, so they get neither a panel
        // nor a button.
        if(asp == null) 
        {
            Debug.LogWarning("Element is not shop bundle: " + element.DiscountType);
            return;
        }

        DebugDiscountsTierPanel panel = null;
        if (panelsInstances.ContainsKey(element.Tier) == true)
        {
            panel = panelsInstances[element.Tier];
        }
        else
        {
            panel = Instantiate(panelPrototype, scroll.content, false);
            panel.name = "Tier_" + element.Tier;
            panelsInstances[element.Tier] = panel;
            // The dictionary key and the title use the element tier. TierID comes from the
            // sequence item instead, and Refresh compares it with Service.CurrentTier.
            panel.TierID = item.Tier;
            panel.Title.text = String.Format(isConvertion ? "Convertion [{0}]" : "Tier [{0}]", element.Tier);
        }

        var bundle = Instantiate(bundlePrototype, panel.Scroll.content, false);
        bundle.name = "Bundle_" + item.ID;
        bundle.Title.text = asp.Bundle.ToString();
        bundle.Element = asp;
        bundle.Item = item;
        bundle.Clicked += OnBundleClicked;

        bundlesInstances.Add(bundle);
    }

    private void OnBundleClicked(DebugDiscountsBundle sender)
    {
        // Reverse lookup from bundle type to product id. If nothing matches, FirstOrDefault yields
        // a default pair, and the Key passed on is the key type's default.
        var productId = Billing.InAppShopBundle.BundlesProductIds.FirstOrDefault(c => c.Value == sender.Element.Bundle).Key;
        Billing.StoreService.Instance.RequestPayment(productId);
    }

    private void CooldownButtonClick()
    {
        if (!Service.CooldownCompleteDate.HasValue || DiscountsManager.Instance.Now >= Service.CooldownCompleteDate.Value) return;
        
        // The extra tick moves the debug time past the completion date instead of onto it. For
        // example, with 90 s left the saved debug time advances by 90 s plus one tick before
        // discounts are processed again.
        var remaining = Service.CooldownCompleteDate.Value - DiscountsManager.Instance.Now + TimeSpan.FromTicks(1) ;
        Settings.Instance.LocalSave.DebugDiscountsTime += remaining;
        DiscountsManager.Instance.ProcessDiscounts(Discount.ProcessReasons.MapLoader);
    }

    void TimeLeftButtonClick()
    {
        // Same jump as the cooldown button, one tick past the target, but sized by the time left
        // on the shop-bundle discount and with no early return.
        var remaining = DiscountsManager.Instance.GetTimeLeft(Discount.ServiceTypes.ShopBundle, Shop.ShopBundleType.None) + TimeSpan.FromTicks(1);
        Settings.Instance.LocalSave.DebugDiscountsTime += remaining;
        DiscountsManager.Instance.ProcessDiscounts(Discount.ProcessReasons.MapLoader);
    }

    private void CloseClick()
    {
        Destroy(this.gameObject);
    }

    private void OnDestroy()
    {
        // Leaving debug mode lets the next Awake reseed the debug time from Now.
        Settings.Instance.LocalSave.IsDebugDiscounts = false;
        Service.Changed -= ServiceChanged;
        Shop.Instance.ShopBundleBought -= BundleBought;
    }
}
