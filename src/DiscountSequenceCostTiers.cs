/*
 * Chooses the next shop-bundle discount by cost tier relative to the service's current tier,
 * skipping items whose IDs the service has already shown in this iteration. SelectNext chains tier
 * selectors in an order that depends on why a new discount is needed. It can fall back to an
 * optional alternative sequence and finally to a restart that clears the service's shown-ID set.
 * Within any tier, the item with the lowest LoadingIndex (the earliest in the config list) wins.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class DiscountSequenceCostTiers : Discount.ISequence
{
    public DiscountSequenceCostTiers()
    {
    }


    /// <summary>
    /// Optional; it is consulted only on cooldown completion when no bundle has been bought.
    /// </summary>
    public Discount.ISequence AlternativeSequence { get; set; }

    public List<Discount.ISequenceItem> Discounts { get; private set; }

    public void Init(List<Discount.ISequenceItem> discounts)
    {
        Discounts = discounts;
    }

    public IEnumerable<Discount.ISequenceItem> GetAvailableForSelect(Discount.IService service)
    {
        return Discounts.Where(d => IsElementAvailable(d, service));
    }

    /// <summary>
    /// Returns the first available item whose elements are all shop-bundle elements for the given
    /// bundle; already-shown items are not excluded here.
    /// </summary>
    public Discount.ISequenceItem GetByBundle(Discount.IService service, Shop.ShopBundleType bundle)
    {
		var available = Discounts.Where(d => IsElementAvailable(d, service));
		return available.FirstOrDefault(c => c.Elements.All(e => e is DiscountElementShopBundle && (e as DiscountElementShopBundle).Bundle == bundle));
    }

    /// <summary>
    /// Availability here depends only on the item itself; shown IDs are filtered later by each tier
    /// selector.
    /// </summary>
    private bool IsElementAvailable(Discount.ISequenceItem item, Discount.IService service)
    {
        return item.IsAvailable;
    }

    public Discount.ISequenceItem SelectNext(Discount.IService service, IEnumerable<Discount.ISequenceItem> available, Discount.SelectNextReasons reason)
    {
        Discount.Log("Select by tiers. Reason: " + reason);

        Discount.ISequenceItem elm = default(Discount.ISequenceItem);
        switch (reason)
        {
            // After a purchase, prefer the nearest higher tier, then stay in the current tier,
            // then restart.
            case Discount.SelectNextReasons.Purchase:
                {
                    elm = SelectFromNextTier(service, available);
                    if (elm == null)
                        elm = SelectFromCurrentTier(service, available);

                    if (elm == null)
                        elm = SelectByRestart(service);
                }
                break;

            case Discount.SelectNextReasons.CooldownComplete:
                {
                    elm = SelectFromCurrentTier(service, available);
                    if (elm == null)
                    {
                        // When the current tier is exhausted, buyers step down to the nearest
                        // lower tier first; players who never bought get the alternative
                        // sequence's pick instead.
                        if (Shop.Instance.IsAnyBundleBought)
                        { 
                            elm = SelectFromPrevTier(service, available);
                            if (elm == null)
                                elm = SelectFromNextTier(service, available);

                            if (elm == null)
                                elm = SelectByRestart(service);
                        }
                        else
                        {
							elm = SelectLastChanceConvertionPack(service);
							if (elm == null)
								elm = SelectFromNextTier(service, available);

							if (elm == null)
								elm = SelectByRestart(service);
						}
                    }
                }
                break;

            default:
                // Any other reason, including Default, is rejected with an exception.
                throw new System.Exception("Unexpected Discount.SelectNextReasons " + reason);
        }
        return elm;
    }

    private IEnumerable<Discount.ISequenceItem> GetUnseen(Discount.IService service, IEnumerable<Discount.ISequenceItem> items)
    {
        return items.Where(a => !service.ShowedDiscountsIds_CurrentIteration.Contains(a.ID));
    }

    private Discount.ISequenceItem SelectFromPrevTier(Discount.IService service, IEnumerable<Discount.ISequenceItem> available)
    {
        Discount.Log("Select from prev tier");
        var unseen = GetUnseen(service, available);
        // Example: with CurrentTier 2 and unseen tiers 1, 1, 3 and 5, this keeps both tier 1 items
        // and returns the one with the smaller LoadingIndex.
        var tiers = unseen.Where(a => a.Tier < service.CurrentTier);
        if (!tiers.Any())
            return null;

        var maxTier = tiers.Max(a => a.Tier);
        tiers = tiers.Where(a => a.Tier == maxTier);
        tiers = tiers.OrderBy(a => a.LoadingIndex);
        return tiers.FirstOrDefault();
    }

    private Discount.ISequenceItem SelectFromCurrentTier(Discount.IService service, IEnumerable<Discount.ISequenceItem> available)
    {
        Discount.Log("Select from current tier");
        var unseen = GetUnseen(service, available);
        var tiers = unseen.Where(a => a.Tier == service.CurrentTier);
        tiers = tiers.OrderBy(a => a.LoadingIndex);
        return tiers.FirstOrDefault();
    }

    private Discount.ISequenceItem SelectFromNextTier(Discount.IService service, IEnumerable<Discount.ISequenceItem> available)
    {
        Discount.Log("Select from next tier");
        var unseen = GetUnseen(service, available);
        // In the same example, tier 3 is the nearest higher tier and its item is returned; if
        // nothing lies above the current tier, the result is null.
        var tiers = unseen.Where(a => a.Tier > service.CurrentTier);
        if (!tiers.Any())
            return null;

        var minTier = tiers.Min(a => a.Tier);
        tiers = tiers.Where(a => a.Tier == minTier);
        tiers = tiers.OrderBy(a => a.LoadingIndex);
        return tiers.FirstOrDefault();
    }

	private Discount.ISequenceItem SelectLastChanceConvertionPack(Discount.IService service)
	{
		Discount.Log("Select last chance convertion");
		if (AlternativeSequence == null)
			return null;

        // The alternative sequence is given its own available set and the Default reason.
        return AlternativeSequence.SelectNext(service, AlternativeSequence.GetAvailableForSelect(service), Discount.SelectNextReasons.Default);
    }

    private Discount.ISequenceItem SelectByRestart(Discount.IService service)
    {
        Discount.Log("Select by restart");
        // Clearing the service's shown-ID set changes shared state, so every item counts as unseen
        // again for this and later selections.
        service.ShowedDiscountsIds_CurrentIteration.Clear();
        var available = GetAvailableForSelect(service);
		if(!available.Any())
			return null;

        // The restart begins at the lowest tier among available items and returns null only when
        // no item is available at all.
        var minTier = available.Min(a => a.Tier);
        available = available.Where(a => a.Tier == minTier);
        available = available.OrderBy(a => a.LoadingIndex);
        return available.FirstOrDefault();
    }
}
