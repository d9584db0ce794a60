/*
 * Discount element that targets one shop bundle. It is built from config keys or from a
 * "bundle;tier" string, reports availability from shop and currency state, and Resolve activates
 * the bundle in the shop.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using Fentedor;

public sealed class DiscountElementShopBundle : Discount.IElement
{
    public DiscountElementShopBundle()
    {
    }

    public int DiscountValue { get; private set; }

    public int Tier { get; private set; }

    public int Weight
    {
        // Fixed at 0 for this element.
        get { return 0; }
    }

    public Shop.ShopBundleType Bundle { get; private set; }

    public bool IsAvailable
    {
        get
        {
            // Unavailable once this bundle, or one with the same content, is bought. Premium
            // random bundles need the premium currency visible and coin random bundles need it
            // hidden; other categories pass.
            if (Shop.Instance.IsShopBundleBought(Bundle))
                return false;

            if (Shop.Instance.IsSameContentBundleBought(Bundle))
                return false;

            var category = Shop.GetShopBundleCategory(Bundle);
            if (category == Shop.ShopBundleCategory.RandomPremBundle)
            {
                if (MoneyManager.Instance.IsCurrencyInvisible(InGameCurrencies.Prem))
                    return false;
            }
            else if (category == Shop.ShopBundleCategory.RandomCoinsBundle)
            {
                if (!MoneyManager.Instance.IsCurrencyInvisible(InGameCurrencies.Prem))
                    return false;
            }
            return true;
        }
    }

    public Discount.ElementType DiscountType { get { return Discount.ElementType.ShopBundle; } }

    public bool ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId)
    {
        // Reads discount_bundle_N and its _percent and _tier keys for essence N. An unknown bundle
        // name throws, and Convert.ToInt32 throws on a non-numeric percent or tier.
        string type = DiscountsConfigLoader.GetEssenceValueSingle(dict, string.Format("discount_bundle_{0}", essenceId));
        string discount = DiscountsConfigLoader.GetEssenceValueSingle(dict, string.Format("discount_bundle_{0}_percent", essenceId));
        string tier = DiscountsConfigLoader.GetEssenceValueSingle(dict, string.Format("discount_bundle_{0}_tier", essenceId));

        Shop.ShopBundleType bundle = EnumUtils.TryParse(type, Shop.ShopBundleType.None, true);
        if (bundle == Shop.ShopBundleType.None)
            throw new Exception("Failed to parse shop bundle id: " + type);
        int discountVal = Convert.ToInt32(discount);
        int tierVal = Convert.ToInt32(tier);

        Bundle = bundle;
        DiscountValue = discountVal;
        Tier = tierVal;

        return true;
    }

    public void Resolve()
    {
        Shop.Instance.ActivateBundle(Bundle);
    }

    public void Load(string content, int discount)
    {
        // Expects exactly "BundleName;Tier", the form Serialize writes. Empty entries are dropped,
        // so "A;;2" also parses. The discount comes from the argument, not the string.
        string[] tokens = content.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length != 2)
            throw new Exception("Expected tokens count = 2, content: " + content);

        var bundle = EnumUtils.TryParse(tokens[0], Shop.ShopBundleType.None, true);
        if (bundle == Shop.ShopBundleType.None)
            throw new Exception("Unexpected bundle: " + bundle);

        int tierVal = Convert.ToInt32(tokens[1]);

        Bundle = bundle;
        DiscountValue = discount;
        Tier = tierVal;
    }

    public string Serialize()
    {
        // Example: a bundle with Tier 2 becomes its enum name followed by ";2"; DiscountValue is
        // not included.
        return string.Concat(Bundle.ToString(), ";", Tier.ToString());
    }
}
