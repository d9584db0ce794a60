/// <summary>
/// The player's cars. Saved by name. Ids from Pickup up to MaxBusId are walked when default parts
/// are fitted; the pickups get none.
/// </summary>
public enum CarId
{
    None = 0,
    Pickup = 1,
    Pickup2 = 2,
    Bus1 = 3,
    /// <summary>
    /// End marker: one past the last car.
    /// </summary>
    MaxBusId = 4
}
