using System;

/// <summary>
/// The one way a hit is dealt in battle. The dealer fills the attack's options, and the target
/// takes the hit through its Attacked: it applies its resistance to the damage (with the dealer's
/// anti-resistance), doubles a critical hit, takes the result off its shield and health, raises
/// WasAttacked, and on reaching zero health dies (Died) and reports true.
/// </summary>
public static class AttackManager
{
    /// <summary>
    /// Returns what the target's Attacked returns: true when this hit killed it. A missing or
    /// destroyed target takes no hit and gives false. The source may be null (barrels, zones, fire)
    /// and may be the target itself (self damage). A hit on a unit that is already dead is passed on
    /// as well; the units ignore it.
    /// </summary>
    public static bool DoAttack(ICommonBehaviour source, ICommonBehaviour target, int damage, DamageType damageType,
        int dmgDirX, Action<AttackOptions> options = null)
    {
        if (target == null)
        {
            return false;
        }

        // A destroyed unit compares equal to null through the engine's object check.
        var targetObject = target as UnityEngine.Object;
        if (ReferenceEquals(targetObject, null) == false && targetObject == null)
        {
            return false;
        }

        // Health only ever falls through an attack; a negative value (e.g. a distance fall-off
        // gone past its range) deals nothing.
        if (damage < 0)
        {
            damage = 0;
        }

        var attackOptions = new AttackOptions();
        if (options != null)
        {
            options(attackOptions);
        }

        return target.Attacked(source, damage, damageType, dmgDirX, attackOptions);
    }

    /// <summary>
    /// The same hit with no options, for callers that name the dealer attacker and the side dirX.
    /// </summary>
    public static bool DoAttack(ICommonBehaviour attacker, ICommonBehaviour target, int damage, DamageType damageType,
        int dirX)
    {
        return DoAttack(attacker, target, damage, damageType, dirX, null);
    }
}
