/*
 * Holds one discount essence: its config ID, selection weight, position in the loading order,
 * duration, post-completion cooldown and the elements it can grant. Two static builders fill it
 * from a flat config dictionary. One builds a tier item with one shop-bundle element and shared
 * timing; the other builds a default item with per-essence timing and numbered elements.
 * CreateSavingDiscount turns a loaded item into an active saving by picking one available element
 * by weight and resolving it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A single instance of DiscountSequenceItem.
/// Used to manage a single discount essence
/// </summary>
public sealed class DiscountSequenceItem : Discount.ISequenceItem
{
    public DiscountSequenceItem() { }

    public int ID                        { get; private set; }
    public int Weight                    { get; private set; }
    public int LoadingIndex              { get; private set; }
    public TimeSpan OnCompleteCooldown   { get; private set; }
    public TimeSpan Duration             { get; private set; }
	public List<Discount.IElement> Elements { get; private set; }

    public bool IsAvailable
    {
        // The item counts as available while at least one of its elements is; an empty element
        // list makes it unavailable.
        get { return Elements.Any(e => e.IsAvailable); }
    }

    public int Tier
    {
        get
        {
            // Tier is defined only for single-element items, which TierParseTo always produces;
            // reading it on a multi-element item throws.
            if (Elements.Count != 1)
                throw new Exception("Tier items supports only single element, real count: " + Elements.Count);

            return Elements.First().Tier;
        }
    }

    /// <summary>
    /// Tier items read their single shop-bundle element at element index 0 and take duration and
    /// cooldown from the caller instead of per-essence keys. Any parse failure or duplicate ID
    /// throws.
    /// </summary>
    public static void TierParseTo(Dictionary<string, object> dict, int id, int loadingIndex, TimeSpan duration, TimeSpan cooldown, List<Discount.ISequenceItem> storage)
    {
        var item = new DiscountSequenceItem();
        item.ID = id;
        item.Weight = 1;                        // tier items doesn't support weight
        item.LoadingIndex = loadingIndex;
        item.OnCompleteCooldown = cooldown;
        item.Duration = duration;
		item.Elements = new List<Discount.IElement>();

        var essence = Discount.CreateElementByType(Discount.ElementType.ShopBundle);
        if (essence.ParseFromConfig(dict, id, 0))
			item.Elements.Add(essence);
		else
			throw new Exception("Failed to parse tier item: " + id);

        // The duplicate check runs after parsing, so a repeated ID fails even when its element
        // parsed.
        if (storage.Any(c => c.ID == id))
            throw new Exception("DiscountEssence detected id duplicate. Id: " + id);

        storage.Add(item);
    }

    public static void DefaultParseTo(Dictionary<string, object> dict, int id, int loadingIndex, List<Discount.ISequenceItem> storage)
    {
        object durationContent;
        if (!CommonReader.TryGetDictionaryValue(dict, string.Format("discount_essence_{0}_duration", id), out durationContent))
            throw new Exception("Failed to load duration of discount from config");

        object cooldownContent;
        if (!CommonReader.TryGetDictionaryValue(dict, string.Format("discount_essence_{0}_cooldownOnComplete", id), out cooldownContent))
            throw new Exception("Failed to load cooldown of discount from config");

        object weightContent;
        if (!CommonReader.TryGetDictionaryValue(dict, string.Format("discount_essence_{0}_weight", id), out weightContent))
            throw new Exception("Failed to load weight of discount from config");

        var durationStr = durationContent.ToString();
        var cooldownStr = cooldownContent.ToString();
        var weightStr = weightContent.ToString();

        var item = new DiscountSequenceItem();
        item.ID = id;
        item.Weight = System.Convert.ToInt32(weightStr);
        item.LoadingIndex = loadingIndex;
        item.OnCompleteCooldown = TimeUtils.ParseInvariant(cooldownStr);
        item.Duration = TimeUtils.ParseInvariant(durationStr);
		item.Elements = new List<Discount.IElement>();

        // Elements are numbered from 1 and read until the first missing type key. For essence 5,
        // the loop tries discount_essence_5_element_1_type, then
        // discount_essence_5_element_2_type, and stops at the first gap.
        int elementIndex = 1;
        while (true)
        {
            object elementContent;
            string stuff = string.Format("discount_essence_{0}_element_{1}_type", id, elementIndex);
            if (!dict.TryGetValue(stuff, out elementContent))
                break;

            var elementType = elementContent.ToString();
            var type = Discount.CreateElementByType((Discount.ElementType)System.Enum.Parse(typeof(Discount.ElementType), elementType));

            // An element whose config parse returns false is skipped, but the numbering still
            // advances.
            if (type.ParseFromConfig(dict, id, elementIndex))
				item.Elements.Add(type);

            ++elementIndex;
        }

		if (storage.Any(c => c.ID == id))
			throw new Exception("DiscountEssence detected id duplicate. Id: " + id);

		// An essence with no parsed elements is only logged and left out of storage instead of
		// throwing.
		if(item.Elements.Count == 0)
			Debug.LogWarningFormat("DiscountEssence is empty. Id: {0}", id);
		else
			storage.Add(item);
    }

    public Discount.ISavingDiscount CreateSavingDiscount(DateTime now)
    {
        var availableElements = Elements.Where(c => c.IsAvailable).ToList();
        if (availableElements.Count < 1)
            throw new Exception("Failed to create Discount.ISavingDiscount, because haven't available elements. ID: " + ID);

        // Picks one available element through DropManager using each element's Weight, then
        // resolves it at once. The element's effect therefore happens when the saving is created;
        // for a value pack, that means activating it in the shop.
        var discount = DropManager.GenerateDrop(availableElements.Count, i => availableElements[i], index => availableElements[index].Weight) as Discount.IElement;
        discount.Resolve();

        var savingDiscount = new DiscountSaving();
		savingDiscount.Element = discount;
		// The discount ends Duration after the supplied time and starts unwatched.
		savingDiscount.ExpectedEnd = now + Duration;
		savingDiscount.OnCompleteCooldown = OnCompleteCooldown;
		savingDiscount.IsWatched = false;
        return savingDiscount;
    }

    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append(this.GetType());
        builder.Append(" ID: ");
        builder.Append(ID);
        return builder.ToString();
    }
}
