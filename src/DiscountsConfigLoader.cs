/*
 * Builds discount sequences from a flat string-keyed config dictionary. For the requested kind,
 * Load picks the key holding a space-separated ID list and the sequence class to fill. It parses
 * every listed essence into a DiscountSequenceItem and hands the list to the sequence's Init.
 * Missing keys and unparsable IDs throw.
 */
using System;
using System.Collections.Generic;

public sealed class DiscountsConfigLoader : Discount.IConfigLoader
{
    public DiscountsConfigLoader()
    {
    }

    public static string GetEssenceValueSingle(Dictionary<string, object> dict, string key)
    {
        object value;
        if (!dict.TryGetValue(key, out value))
            throw new Exception("Not found key " + key + " at config");

        return value.ToString();
    }

    /// <summary>
    /// Builds per-element keys: for essence 3, element 2 and field weight, it looks up
    /// discount_essence_3_element_2_weight and throws if that key is absent.
    /// </summary>
    public static string GetEssenceValueMultiple(Dictionary<string, object> dict, int essenceId, int elementId, string field)
    {
        var key = string.Format("discount_essence_{0}_element_{1}_{2}", essenceId, elementId, field);
        object value;
        if (!dict.TryGetValue(key, out value))
            throw new Exception("Not found key " + key + " at config");

        return value.ToString();
    }

    public Discount.ISequence Load(Dictionary<string, object> dict, Discount.Sequence sequenceType)
    {
        switch (sequenceType)
        {
		case Discount.Sequence.ValuePack:
			return LoadDefaultSequence(dict, "discount_valuePackSequence", new DiscountSequenceRandom());
		case Discount.Sequence.ShopBundleTiers:
			return LoadShopBundleTiers(dict, "discount_shopBundles", new DiscountSequenceCostTiers());
		// Last-chance conversion items are parsed as tier items but selected by weighted random
		// draw.
		case Discount.Sequence.ShopBundleConvertion:
			return LoadShopBundleTiers(dict, "discount_lastChanceConvertion", new DiscountSequenceRandom());

			default:
			throw new Exception("ConfigDiscountsLoader invalid type: " + sequenceType);
        }
    }

    private Discount.ISequence LoadDefaultSequence(Dictionary<string, object> dict, string sequenceKey, Discount.ISequence sequence)
    {
        var ids = ParseIds(dict, sequenceKey);
        var items = new List<Discount.ISequenceItem>();
        for (int i = 0; i < ids.Length; i++)
        {
            var id = ids[i];
			// The position i in the ID list becomes the item's LoadingIndex, which tier selection
			// uses to break ties.
			DiscountSequenceItem.DefaultParseTo(dict, id, i, items);
        }
        sequence.Init(items);
        return sequence;
    }

    /// <summary>
    /// Every tier item in the sequence shares the one bundle duration and cooldown read here.
    /// </summary>
    private Discount.ISequence LoadShopBundleTiers(Dictionary<string, object> dict, string idsKey, Discount.ISequence sequence)
    {
		object tmpDuration;
        if (!CommonReader.TryGetDictionaryValue(dict, "discount_bundle_duration", out tmpDuration))
            throw new Exception("Failed to load discount_bundle_duration from config");

        var duration = TimeUtils.ParseInvariant(tmpDuration.ToString());

        object tmpCooldown;
        if (!CommonReader.TryGetDictionaryValue(dict, "discount_bundle_cooldown", out tmpCooldown))
            throw new Exception("Failed to load discount_bundle_cooldown from config");

        var cooldown = TimeUtils.ParseInvariant(tmpCooldown.ToString());

        var ids = ParseIds(dict, idsKey);
        var items = new List<Discount.ISequenceItem>();
        for (int i = 0; i < ids.Length; i++)
        {
            var id = ids[i];
			DiscountSequenceItem.TierParseTo(dict, id, i, duration, cooldown, items);
        }
        sequence.Init(items);
        return sequence;
    }

    private int[] ParseIds(Dictionary<string, object> dict, string key)
    {
        object val;
        if (!dict.TryGetValue(key, out val))
            throw new Exception("DiscountEssencesLoader: Failed to parse ids for " + key);

        var content = val.ToString();
        // IDs are separated by spaces, and repeated spaces are ignored, so "4 7  9" gives 4, 7 and
        // 9. An empty value gives no IDs and therefore an empty sequence.
        var valArr = content.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var ids = new int[valArr.Length];
        for (int i = 0; i < ids.Length; i++)
        {
            int id;
            // A token that is not an integer, such as "4,7", aborts the whole load.
            if (!int.TryParse(valArr[i], out id))
                throw new Exception("Failed to parse discount essence id: " + valArr[i] + "; At " + content + "; Key: " + key);
            ids[i] = id;
        }
        return ids;
    }
}
