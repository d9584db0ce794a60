/// <summary>
/// Rarity of collectable items and car parts, parsed from the config by name. Crafting moves one
/// rarity up by adding 1, so the order is from common to legendary.
/// </summary>
public enum ItemType
{
    CommonItem,
    RareItem,
    LegendaryItem,
}
