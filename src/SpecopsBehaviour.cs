/*
 * A ranged soldier that switches to a pistol with a three-round cage when it dies, fires when its
 * death animation event arrives, and scales that animation along its movement direction.
 */
using UnityEngine;

public class SpecopsBehaviour : HumanRangeBehaviour
{
    protected override void Die()
    {
        Creature.Weapon.Name = Weapon.WeaponType.Pistol.ToString();
        Creature.Weapon.Cage = new AmmoCage(3);
        base.Die();
    }

    protected override void OnDieAnimEvent()
    {
        base.OnDieAnimEvent();
        Fire(true, true);
    }

    protected override Vector3 GetDieAnimationScaleX()
    {
        return new Vector3(Targeter.MoveDirectionX, 1, 1);
    }
}
