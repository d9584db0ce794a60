/// <summary>
/// Kinds of damage; resistances (DamageResist) and freezing (CreatureTemplate.Freeze) are kept per
/// kind. ImmortalBoss is dealt to a boss that cannot be hurt and shows a spark instead of blood.
/// </summary>
public enum DamageType
{
    Common,
    Melee,
    Range,
    Explosion,
    Fire,
    Poison,
    ImmortalBoss,
}
