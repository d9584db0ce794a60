/// <summary>
/// A visual of an AoE zone (decal, fire, snow): it is spawned with the zone and told which zone it
/// shows, and reads the zone template's visual options.
/// </summary>
public interface IAoeEffectSubscriber
{
    void AoeSubscribe(AoeObject aoe);
}
