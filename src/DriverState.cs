/// <summary>
/// The scene the bus driver plays when he leaves the bus: one per tutorial step, and the final
/// cut scene.
/// </summary>
public enum DriverState
{
    Tutorial1,
    Tutorial2,
    Tutorial3,
    Tutorial4,
    FinalCutScene,
}
