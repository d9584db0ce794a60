/// <summary>
/// One inventory entry: an item and how many copies of it are held. A value type, so ItemStorage
/// can change the count of a copy and write it back without touching the original entry.
/// </summary>
public struct InventoryItem
{
    public InventoryItem(CollectableItem item, int count)
    {
        Item = item;
        Count = count;
    }

    public CollectableItem Item;

    public int Count;
}
