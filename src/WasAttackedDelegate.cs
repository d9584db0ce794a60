/// <summary>
/// Raised by a battle object for every hit it takes (CommonBehaviour.WasAttacked): who dealt it
/// (null for barrels, zones and fire), who took it, the damage before resistance, its kind, the
/// side it came from (-1 or 1) and the attack's options.
/// </summary>
public delegate void WasAttackedDelegate(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage,
    DamageType dmgType, int dmgDirX, AttackOptions options);
