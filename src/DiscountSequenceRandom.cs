/*
 * Picks the next discount by weighted random draw among items that are available and not yet shown
 * in the service's current iteration.
 */
using System.Collections.Generic;
using System.Linq;

public sealed class DiscountSequenceRandom : Discount.ISequence
{
    public DiscountSequenceRandom()
    {
    }

    public List<Discount.ISequenceItem> Discounts { get; private set; }

    public void Init(List<Discount.ISequenceItem> discounts)
    {
        Discounts = discounts;
    }

    public IEnumerable<Discount.ISequenceItem> GetAvailableForSelect(Discount.IService service)
    {
        return Discounts.Where(d => IsElementAvailable(d, service));
    }

	private bool IsElementAvailable(Discount.ISequenceItem item, Discount.IService service)
    {
        // Items already shown in this iteration are excluded before the item's own availability is
        // checked.
        if (service.ShowedDiscountsIds_CurrentIteration.Contains(item.ID))
            return false;

        if (!item.IsAvailable)
            return false;
        return true;
    }

    /// <summary>
    /// The reason is ignored; the draw uses only the given items and their Weight values.
    /// </summary>
    public Discount.ISequenceItem SelectNext(Discount.IService service, IEnumerable<Discount.ISequenceItem> available, Discount.SelectNextReasons reason)
    {
        var availableList = available.ToList();
        var discount = DropManager.GenerateDrop(availableList.Count, index =>
        {
			return availableList[index];
        }, index => availableList[index].Weight);
        return discount as Discount.ISequenceItem;
    }
}
