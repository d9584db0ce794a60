/*
 * Represents a discount that grants a value pack. It is filled either from config (pack name,
 * visual discount and weight) or from a saved string, and it serializes back to just the pack
 * name. On Resolve it asks the shop to activate the value pack. It always reports itself available
 * and at tier 0.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A single discount element.
/// Used to manage a single ValuePack
/// </summary>
public sealed class DiscountElementValuePack : Discount.IElement
{
    public DiscountElementValuePack()
    {
    }

    public Discount.ElementType DiscountType { get { return Discount.ElementType.ValuePack; } }

    public Shop.ShopBundleType Bundle { get { return Pack; } }

    public Shop.ShopBundleType Pack { get; private set; }
    public int Weight { get; private set; }
    public int DiscountValue { get; private set; }
    public bool IsAvailable { get { return true; } }
    public int Tier { get { return 0; } }


    /// <summary>
    /// Restores the element from saved data, where content is the pack name written by Serialize.
    /// An unknown name makes Enum.Parse throw instead of failing quietly.
    /// </summary>
    public void Load(string content, int visualDiscount)
    {
        Weight = 0;                             // there is always one value
        DiscountValue = visualDiscount;         // Value of visual discount, when banner gonna appear, set from DiscountSaving.Load() method
        Pack = (Shop.ShopBundleType)System.Enum.Parse(typeof(Shop.ShopBundleType), content);
    }

    public bool ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId)
    {
        var type = DiscountsConfigLoader.GetEssenceValueMultiple(dict, essenceId, elementId, "packName");
        var discount = DiscountsConfigLoader.GetEssenceValueMultiple(dict, essenceId, elementId, "discount");
        var weight = DiscountsConfigLoader.GetEssenceValueMultiple(dict, essenceId, elementId, "weight");

        Shop.ShopBundleType valuePackType;
        // Only an unrecognized pack name is turned into a false result; a non-numeric discount or
        // weight still throws from Convert.ToInt32 below.
        try
        {
            valuePackType = (Shop.ShopBundleType)System.Enum.Parse(typeof(Shop.ShopBundleType), type);
        }
        catch (System.ArgumentException e)
        {
            Debug.LogWarning("DiscountShopBundle.ParseFromConfig: " + e);
            return false;
        }

        var visualDiscount  = System.Convert.ToInt32(discount);
        var weightInt       = System.Convert.ToInt32(weight);

        // Properties are assigned only after every value has parsed, so any failed parse leaves
        // the element unchanged.
        Pack = valuePackType;
        DiscountValue = visualDiscount;
        Weight = weightInt;
        return true;
    }

    public void Resolve()
    {
        Shop.Instance.ActivateValuePack();
    }

    public string Serialize()
    {
        return Pack.ToString();
    }
}
