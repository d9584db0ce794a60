/// <summary>
/// Immutable stats for one bus level: durability, damage, cost to upgrade, and slot names unlocked
/// at that level, null when none are unlocked.
/// </summary>
public class BusCharacteristics
{
    public int Durability { get; private set; }

    public int Damage { get; private set; }

    public int UpgradeCost { get; private set; }

    public string[] UnlockedSlots { get; private set; }

    public BusCharacteristics(int durability, int damage, int upgradeCost, string[] unlockedSlots)
    {
        Durability = durability;
        Damage = damage;
        UpgradeCost = upgradeCost;
        UnlockedSlots = unlockedSlots;
    }
}
