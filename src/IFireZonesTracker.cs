/// <summary>
/// Knows the burning AoE zones on the ground, so units can avoid walking into them.
/// </summary>
public interface IFireZonesTracker
{
    void Track(AoeObject zone);
    void Untrack(AoeObject zone);
    bool IsInAnyFireZone(IBounds obj);
}
