/*
 * Trigger that acts only on Support-type behaviours, giving each an attack sized by
 * CarBumper.GetDamageForTarget with DamagePastShield set, and ignores every other collider.
 */
using UnityEngine;

public class ColliderSupportTypeDestroyer : MonoBehaviour
{
    private void OnTriggerEnter(Collider collider)
    {
        var target = collider.GetComponentInParent<CommonBehaviour>();

        if (target == null || target.Type != UnitType.Support)
            return;

        var damage = CarBumper.GetDamageForTarget(target);
        AttackManager.DoAttack(null, target, damage, DamageType.Melee, 1, c =>
        {
            c[AttackOption.DamagePastShield] = true;
        });
    }
}
