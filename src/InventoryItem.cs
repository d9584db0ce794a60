/// <summary>
/// Pairs a collectable item with how many of it are held.
/// </summary>
public struct InventoryItem
{
    public InventoryItem(CollectableItem item, int count)
    {
        Item = item;
        Count = count;
    }

    public CollectableItem Item { get; set; }
    public int Count { get; set; }
}
