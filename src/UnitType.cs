/// <summary>
/// What a battle object is: a unit of either side, a base (the bus, barricades), or a support
/// object (barrels, turrets, medkits). None is the default until the spawner sets it.
/// </summary>
public enum UnitType
{
    None,
    Human,
    Zombie,
    Base,
    Support,
}
