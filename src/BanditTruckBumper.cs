/*
 * When a collider enters this trigger, finds the CommonBehaviour on it or a parent and skips
 * bases, disintegrated or dead units. Any other unit takes melee damage from CarBumper, marked
 * critical and passing shields, with no attacker.
 */
using UnityEngine;

public class BanditTruckBumper : MonoBehaviour
{
    private void OnTriggerEnter(Collider collider)
    {
        var enemy = collider.GetComponentInParent<CommonBehaviour>();
        if (enemy == null || enemy.Type == UnitType.Base || enemy.Disintegrated || enemy.IsDead) {
            return;
        }

        int damage = CarBumper.GetDamageForTarget(enemy);
        AttackManager.DoAttack(null, enemy, damage, DamageType.Melee, -1,
            ao =>
            {
                ao[AttackOption.Critical] = true;
                ao[AttackOption.DamagePastShield] = true;
            });
    }
}
