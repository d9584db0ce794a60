/*
 * Keeps at most one shop-bundle discount running and decides when the next one starts, using tier
 * sequences from config and state saved on the server. ConfigLoad must succeed before Process
 * runs, and CleanupBeforeOnLoad must run before OnLoad. Process and CreateDiscount rely on the
 * sequences and the shown-ID set that these calls set up. Process first closes an expired or
 * unavailable discount, which sets CooldownCompleteDate from its end time plus cooldown, and then
 * picks a new item on map load or after a purchase. CreateDiscount and RemoveDiscountInternal are
 * the only places that replace Current, and each raises Changed.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using static Discount;
using SaveGame;
using static Shop;

public sealed class DiscountShopBundleService : IService, ISaveable
{
    /// <summary>
    /// Server save keys. OnSave writes each one only when its value differs from the default that
    /// OnLoad falls back to, so a missing key restores the same state.
    /// </summary>
    private const string SBTiersCurrent = "DiscountManager.SBTiers_Current";
    private const string SBTiersIteration = "DiscountManager.SBTiers_Iteration";
    private const string SBTiersTier = "DiscountManager.SBTiers_Tier";
    private const string SBCooldownCompleteDate = "DiscountManager.SBTiers_CooldownCompleteDate";
    private const string SBRequireAgressiveBanner = "DiscountManager.SBRequireAgressiveBanner";
    private const int DefaultTier = 1;

    public bool RequireAgressiveBanner { get; set; }
    public ISequence SequenceShopBundles { get; private set; }
    public ISequence SequenceConvertion { get; private set; }
    public ISavingDiscount Current { get; private set; }
    public HashSet<int> ShowedDiscountsIds_CurrentIteration { get; private set; }
    public int CurrentTier { get; private set; }
    public DateTime? CooldownCompleteDate { get; private set; }

    public ServiceTypes ServiceType { get { return ServiceTypes.ShopBundle; } }

    /// <summary>
    /// Starts with an empty handler, so Invoke works without a null check even when nothing has
    /// subscribed.
    /// </summary>
    DelegateISericeChanged onChanged = service => { };
    public event DelegateISericeChanged Changed
    {
        add { onChanged += value; }
        remove { onChanged -= value; }
    }

    public void ConfigClear()
    {
        SequenceShopBundles = null;
        SequenceConvertion = null;
    }

    public bool ConfigLoad(Dictionary<string, object> dict, IConfigLoader configLoader)
    {
        SequenceShopBundles = configLoader.Load(dict, Sequence.ShopBundleTiers);
        SequenceConvertion = configLoader.Load(dict, Sequence.ShopBundleConvertion);

        // When the tier sequence is a DiscountSequenceCostTiers, the conversion sequence is
        // attached to it as its alternative; any other sequence type skips this link.
        var sequenceTiers = this.SequenceShopBundles as DiscountSequenceCostTiers;
        if (sequenceTiers != null)
            sequenceTiers.AlternativeSequence = this.SequenceConvertion;

        // Success needs both sequences; if either is missing, the whole load reports false.
        return (SequenceShopBundles != null && SequenceConvertion != null);
    }

    /// <summary>
    /// Sets the same defaults that OnLoad uses for absent keys; the shown-ID set stays null until
    /// OnLoad builds it.
    /// </summary>
    public void CleanupBeforeOnLoad()
    {
        Current = null;
        ShowedDiscountsIds_CurrentIteration = null;
        CurrentTier = DefaultTier;
        CooldownCompleteDate = null;

        RequireAgressiveBanner = false;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        JObject jCurrent;
        if (loaderServer.LoadItem(SBTiersCurrent, out jCurrent))
        {
            Current = new DiscountSaving();
            Current.Load(jCurrent);
        }

        var jDiscounts = loaderServer.LoadItem(SBTiersIteration, new JArray());
        // An absent key yields an empty array, so the set is an empty, non-null HashSet after
        // load.
        ShowedDiscountsIds_CurrentIteration = jDiscounts.ToObject<HashSet<int>>();

        CurrentTier = loaderServer.LoadItem(SBTiersTier, DefaultTier);

        DateTime cooldownComplete;
        if (loaderServer.LoadItem(SBCooldownCompleteDate, out cooldownComplete))
            CooldownCompleteDate = cooldownComplete;

        RequireAgressiveBanner = loaderServer.LoadItem(SBRequireAgressiveBanner, false);
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        if (Current != null)
            saverServer.SaveItem(SBTiersCurrent, Current.CreateJObject());

        if (ShowedDiscountsIds_CurrentIteration.Count > 0)
            saverServer.SaveItem(SBTiersIteration, JArray.FromObject(ShowedDiscountsIds_CurrentIteration));

        if (CurrentTier != DefaultTier)
            saverServer.SaveItem(SBTiersTier, CurrentTier);

        if (CooldownCompleteDate != null)
            saverServer.SaveItem(SBCooldownCompleteDate, CooldownCompleteDate.Value);

        if (RequireAgressiveBanner)
            saverServer.SaveItem(SBRequireAgressiveBanner, RequireAgressiveBanner);


    }

    public void Process(ProcessReasons reason, DateTime now)
    {
        Discount.Log("ShopService process requested " + reason.ToString());

        if (Current != null)
        {
            if (Current.Element.IsAvailable)
            {
                var inProgress = now < Current.ExpectedEnd;
                if (inProgress)
                {
                    Discount.Log("In progress. Return");
                    // Returning here skips selection for every reason, including ShopBundleBought,
                    // while a discount is still running.
                    return;
                }
                // An expired discount is closed as of its ExpectedEnd, not as of now, so the
                // cooldown counts from when it actually ended: ExpectedEnd 12:00,
                // OnCompleteCooldown 2h and now 13:00 give CooldownCompleteDate 14:00.
                Discount.Log("End by ExpectedEnd");
                RemoveDiscountInternal(Current.ExpectedEnd, Current.OnCompleteCooldown);
            }
            else
            {
                Discount.Log("Current is not available. Removing...");
                // An element that is no longer available is dropped at now with zero cooldown, so
                // the map-load check below already sees the cooldown as complete.
                RemoveDiscountInternal(now, TimeSpan.Zero);
            }
        }

        Discount.Log("Trying to make new discount...");

        ISequenceItem selected = null;

        switch (reason)
        {
            case ProcessReasons.MapLoader:
                // A missing cooldown date counts as complete. With the 14:00 example, a map load
                // at 13:00 selects nothing and one at 14:00 selects the next item.
                var needSelectNext = !CooldownCompleteDate.HasValue || now >= CooldownCompleteDate;
                if (needSelectNext)
                {
                    Discount.Log("Cooldown complete. Select next...");
                    selected = SequenceShopBundles.SelectNext(this, SequenceShopBundles.GetAvailableForSelect(this), SelectNextReasons.CooldownComplete);
                    RequireAgressiveBanner = true;
                }
                else
                {
                    Discount.Log("Cooldown is NOT complete");
                }
                break;
            case ProcessReasons.ShopBundleBought:
                // A purchase selects the next item at once, without checking the cooldown.
                selected = SequenceShopBundles.SelectNext(this, SequenceShopBundles.GetAvailableForSelect(this), SelectNextReasons.Purchase);
                RequireAgressiveBanner = true;
                break;
            default:
                // Any other reason, ProcessReasons.None included, throws; DiscountsManager passes
                // the same reason to every service.
                throw new Exception("Unexpected process reason: " + reason);
        }

        // RequireAgressiveBanner is raised on each selection attempt and lowered again when
        // nothing was chosen, so it stays true only alongside a newly created discount.
        if (selected == null)
        {
            Discount.Log("Selected is NULL");
            RequireAgressiveBanner = false;
        }
        else
            CreateDiscount(selected, now);

        Discount.Log("ShopService process complete");
    }

    /// <summary>
    /// Replaces the current discount with the tier item for the given bundle, outside the cooldown
    /// flow. The current discount is removed before the lookup result is checked, so a bundle with
    /// no item still ends it, with the cooldown complete at now, before the exception.
    /// </summary>
    public void SetupShopBundleDiscountForce(ShopBundleType bundle, DateTime now)
    {
        var sequenceTiers = this.SequenceShopBundles as DiscountSequenceCostTiers;
        if (sequenceTiers == null)
            throw new Exception("Failed to parse sequence as " + typeof(DiscountSequenceCostTiers).Name + " so can't force set shop bundle");

        var discount = sequenceTiers.GetByBundle(this, bundle);
        if (Current != null)
            RemoveDiscountInternal(now, TimeSpan.Zero);
        if (discount == null)
            throw new Exception("Failed to force set discount for " + bundle);

        CreateDiscount(discount, now);
    }

    /// <summary>
    /// Clears the cooldown, records the item ID in the shown set (the HashSet ignores a repeated
    /// ID) and takes the item's tier as CurrentTier.
    /// </summary>
    private void CreateDiscount(ISequenceItem discount, DateTime now)
    {
        Discount.Log("Create discount");
        Current = discount.CreateSavingDiscount(now);
        CooldownCompleteDate = null;
        ShowedDiscountsIds_CurrentIteration.Add(discount.ID);
        CurrentTier = discount.Tier;

        onChanged.Invoke(this);
    }
    /// <summary>
    /// Requires a current discount; the cooldown ends at cancelTime plus cooldown.
    /// </summary>
    private void RemoveDiscountInternal(DateTime cancelTime, TimeSpan cooldown)
    {
        Discount.Log("Remove discount");
        if (Current == null)
            throw new Exception("Failed to remove discount, because current discount is null");

        CooldownCompleteDate = cancelTime + cooldown;
        Current = null;
        onChanged.Invoke(this);
    }
}
