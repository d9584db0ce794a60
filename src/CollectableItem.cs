/*
 * Holds one collectable item's rarity, prices and stat bonuses, filled from a parsed JSON
 * dictionary by FromJson. Items sort by rarity and then by descending stats. They also map their
 * stats to unit upgrade types, so crafting and unit upgrades can ask which stat an item improves.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class CollectableItem : IComparable<CollectableItem>
{
    /// <summary>
    /// A new item is CommonItem, and its stats, drop chance and prices stay at zero until FromJson
    /// sets them.
    /// </summary>
    public CollectableItem(string nId)
    {
        Id = nId;
        Type = ItemType.CommonItem;
    }

    public string Id { get; private set; }
    public ItemType Type { get; private set; }
    public int ChanceDropExplore { get; private set; }
    public int HealthPoints { get; private set; }
    public int Damage { get; private set; }
    public int BulletDamage { get; private set; }
    public int MoveSpeed { get; private set; }
    public int Fortune { get; private set; }
    public int BuyPrice { get; private set; }
    public int SellPrice { get; private set; }

    /// <summary>
    /// Every listed key must be present. If one is missing, a warning is logged and null is
    /// returned instead of a partly filled item, so callers must check for null.
    /// </summary>
    public static CollectableItem FromJson(string id, Dictionary<string, object> json)
    {
        var item = new CollectableItem(id);
        try
        {
            // The "type" text must match an ItemType member name exactly, because Enum.Parse is
            // called here without ignoring case.
            item.Type = (ItemType)Enum.Parse(typeof(ItemType), json["type"].ToString());
            item.ChanceDropExplore = Convert.ToInt32(json["chanceDropExplore"]);
            item.HealthPoints = Convert.ToInt32(json["healthPoints"]);
            item.Damage = Convert.ToInt32(json["damage"]);
            item.BulletDamage = Convert.ToInt32(json["bulletDamage"]);
            item.MoveSpeed = Convert.ToInt32(json["moveSpeed"]);
            item.Fortune = Convert.ToInt32(json["fortune"]);
            item.BuyPrice = Convert.ToInt32(json["buyPrice"]);
            item.SellPrice = Convert.ToInt32(json["sellPrice"]);
        }
        catch (KeyNotFoundException e)
        {
            UnityEngine.Debug.LogWarning(e.Message + e.StackTrace);
            return null;
        }
        return item;
    }

    public override string ToString()
    {
        return Id + " " + Type;
    }

    public override int GetHashCode()
    {
        // The hash uses only Id, so items with the same Id share a hash whatever their stats.
        return Id.GetHashCode();
    }

    /// <summary>
    /// Items are ordered by rarity first (legendary, rare, common), then by each stat in descending
    /// order: health, melee, ranged, speed, fortune. Example: for two common items with
    /// HealthPoints 5 and 3, -(5.CompareTo(3)) gives -1, so the 5-point item sorts first.
    /// </summary>
    public int CompareTo(CollectableItem other)
    {
        int result;
        result = GetItemTypeOrder(Type).CompareTo(GetItemTypeOrder(other.Type));
        if (result != 0)
        {
            return result;
        }
        result = -HealthPoints.CompareTo(other.HealthPoints);
        if (result != 0)
        {
            return result;
        }
        result = -Damage.CompareTo(other.Damage);
        if (result != 0)
        {
            return result;
        }
        result = -BulletDamage.CompareTo(other.BulletDamage);
        if (result != 0)
        {
            return result;
        }
        result = -MoveSpeed.CompareTo(other.MoveSpeed);
        if (result != 0)
        {
            return result;
        }
        result = -Fortune.CompareTo(other.Fortune);
        if (result != 0)
        {
            return result;
        }
        return Type.CompareTo(other.Type);
    }

    /// <summary>
    /// Gives the rarity rank that CompareTo uses, where a lower rank sorts earlier; any other
    /// ItemType value throws.
    /// </summary>
    private int GetItemTypeOrder(ItemType type)
    {
        switch (type)
        {
            case ItemType.LegendaryItem:
                return 0;
            case ItemType.RareItem:
                return 1;
            case ItemType.CommonItem:
                return 2;
            default:
                throw new Exception("GetItemTypeOrder unexpected item type: " + type);
        }
    }

    /// <summary>
    /// Walks the unit's three upgrade slots and returns true as soon as one slot's upgrade type has
    /// a non-zero value on this item. It returns false only if all three are zero.
    /// </summary>
    public bool IsEffectiveForUnit(CreatureTemplate creature)
    {
        for (int i = 0; i < 3; i++)
        {
            var upgradeType = UnitUpgradeManager.GetUpgradeTypeForSlot(i, creature);
            if (GetValue(upgradeType) != 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Maps an upgrade type to the matching stat; an upgrade type not listed here throws
    /// ArgumentException.
    /// </summary>
    public int GetValue(UnitUpgradeManager.UpgradeType upgradeType)
    {
        switch (upgradeType)
        {
            case UnitUpgradeManager.UpgradeType.Health:
                return HealthPoints;
            case UnitUpgradeManager.UpgradeType.Melee:
                return Damage;
            case UnitUpgradeManager.UpgradeType.Ranged:
                return BulletDamage;
            case UnitUpgradeManager.UpgradeType.Speed:
                return MoveSpeed;
            case UnitUpgradeManager.UpgradeType.Fortune:
                return Fortune;
            default:
                throw new ArgumentException("upgradeType");
        }
    }

    /// Returns the primary stat upgrade type for this can be used for crafting. There is alwaysn one
    /// primary stat non-zero.
    public UnitUpgradeManager.UpgradeType GetPrimaryStat()
    {
        // The checks run in a fixed order, so an item with several non-zero stats reports the
        // first one. MoveSpeed is checked last.
        if (HealthPoints != 0)
        {
            return UnitUpgradeManager.UpgradeType.Health;
        }
        if (Damage != 0)
        {
            return UnitUpgradeManager.UpgradeType.Melee;
        }
        if (BulletDamage != 0)
        {
            return UnitUpgradeManager.UpgradeType.Ranged;
        }
        if (Fortune != 0)
        {
            return UnitUpgradeManager.UpgradeType.Fortune;
        }
        if (MoveSpeed != 0)
        {
            return UnitUpgradeManager.UpgradeType.Speed;
        }
        // Reached only when all five stats are zero, and crafting calls this on each input item.
        throw new Exception(); // We should never end up here.
    }
}
