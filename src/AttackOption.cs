/// <summary>
/// Keys of the extra settings an attack carries (AttackOptions). The value types the callers store:
/// Critical, DamagePastShield, DenySpawnDamageEffect, PlaySound: bool;
/// TransformPosition: the Transform of the hitting object (where sparks appear);
/// DealerUnitId: the CreatureTemplate.CreatureType of an item that dealt the hit.
/// </summary>
public enum AttackOption
{
    Critical,
    DamagePastShield,
    DenySpawnDamageEffect,
    PlaySound,
    TransformPosition,
    DealerUnitId,
}
