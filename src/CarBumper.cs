/*
 * Handles trigger contacts by finding the CommonBehaviour on or above the collider, then either
 * damaging it or removing it outright. Support-type targets get an attack equal to their full
 * health total through AttackManager. Any other target that is not a Base and not disintegrated is
 * destroyed, with a blood effect, an explosion and a sound. GetDamageForTarget is shared with
 * ColliderSupportTypeDestroyer.
 */
using UnityEngine;

public class CarBumper : MonoBehaviour
{
    /// <summary>
    /// Fallback damage, used only when the target is neither a unit nor a base that exposes
    /// HealthPoints.
    /// </summary>
    public const int BumperDamage = 500;

    void OnTriggerEnter(Collider collider)
    {
        // GetComponentInParent also checks the collider's own object, so a hit on a child collider
        // still reaches the owning behaviour; a null result is handled in KillByBumper.
        var target = collider.GetComponentInParent<CommonBehaviour>();
        KillByBumper(target);
    }

    public static void KillByBumper(CommonBehaviour target)
    {
        if (target == null)
            return;

        if (target.Type == UnitType.Base)
            return;

        if (target.Disintegrated)
            return;

        if (target.Type == UnitType.Support)
        {
            var damage = GetDamageForTarget(target);
            // The attacker is null and the damage is the target's full Total, with
            // DamagePastShield set in the attack options.
            AttackManager.DoAttack(null, target, damage, DamageType.Melee, 1, c =>
            {
                c[AttackOption.DamagePastShield] = true;
            });
        }
        else
        {
            // The effects read target.XYZ, so they are spawned before Destroy runs.
            var fxBlood = Object.Instantiate(GameController.Instance.BattleEffects.FxBloodSplash);
            fxBlood.transform.position = target.XYZ + new Vector3(0f, 50f + ApplySpriteOffsetY.Get(target.XYZ.z), 0.02f);
            GameController.Instance.Explosions.SpawnSmallDeathExploson(target.XYZ);

            SoundManager.Instance.TryPlayOn<SoundsBattle>(m =>
            {
                m.CarBumperZombieDeath();
            });

            target.Destroy();
        }
    }

    public static int GetDamageForTarget(CommonBehaviour target)
    {
        var unit = target as CommonUnitBehaviour;
        HealthPoints healthPoints = null;

        if (unit != null)
        {
            healthPoints = unit.Creature.HealthPoints;
        }
        else
        {
            var building = target as CommonBaseBehaviour;
            if (building != null)
                healthPoints = building.HealthPoints;
        }

        // Example: a unit whose HealthPoints.Total is 120 takes 120; a target that is neither kind
        // takes 500.
        var damage = healthPoints == null
            ? BumperDamage
            : healthPoints.Total;

        return damage;
    }
}
