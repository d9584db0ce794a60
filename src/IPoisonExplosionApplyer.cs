/// <summary>
/// A unit whose death explosion poisons the units it hits: they then take PoisonDamage again and
/// again (PoisonManager).
/// </summary>
public interface IPoisonExplosionApplyer
{
    int PoisonDamage { get; }
}
