/*
 * Replaces some rests with a special clip whose animation event knocks back enemies. The event
 * gathers other-team units that the push manager accepts. It damages and pushes those on the side
 * the unit faces, then spawns a displacement explosion and plays a blast sound. Death hides the
 * unit and leaves an alien explosion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PsyBehaviour : ZombieBehaviour
{
    int clipSpecial;

    protected override void CustomZombieInit()
    {
        base.CustomZombieInit();
        clipSpecial = ClipSpecial;
    }

    protected override IEnumerator CoRest()
    {
        if (UnityEngine.Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
        {
            return CoPlayClipOnce(clipSpecial, AnimationEvent);
        }

        return base.CoRest();
    }

    protected override void Die()
    {
        MarkDisintegrated();
        BattleUnit.ColorController.InstantHide();

        GameController.Instance.Explosions.SpawnAlienDeathExplosion(XYZ);

        base.Die();
    }

    public void ApplyPushByZone(Vector2 center, List<ICommonBehaviour> targets, int maxDamage)
    {
        float speed = BattleParams.Instance.PsyPushSpeed;
        float force = BattleParams.Instance.PsyPushForce;
        float dist = BattleParams.Instance.PsyMaxPushDistance;
        // Largest possible push, reached by a target standing at the centre. It is used to scale
        // damage.
        float concreteDist = dist * force;

        foreach (var target in targets)
        {
            int targetDirection = (target.XZ.x < center.x) ? -1 : 1;
            // Units on the side the unit is not facing are skipped.
            if (targetDirection != Targeter.MoveDirectionX) continue;

            float realDist = Vector2.Distance(center, target.XZ);
            // The push shrinks linearly with distance. For example, with dist 100 and force 0.5, a
            // target at 40 is pushed 30 and a target at 94 is pushed 3.
            float pushDist = (dist - realDist) * force;

            // Pushes shorter than 3 give neither damage nor push.
            if (pushDist < 3) continue;

            // Damage is the push's share of the maximum push. In the example, 30 / 50 gives 60% of
            // maxDamage.
            int damage = Mathf.RoundToInt(pushDist / concreteDist * maxDamage);
            AttackManager.DoAttack(null, target, damage, DamageType.Melee, -targetDirection);

            // Only targets that survive the hit are pushed. The push lasts distance divided by
            // speed.
            if (!target.IsDead)
            {
                float pushTime = pushDist / speed;
                GameController.Instance.PushManager.ApplyPushTo(target, pushDist, targetDirection, pushTime);
            }
        }
    }

    void SpawnExplosion(Vector2 center)
    {
        GameController.Instance.InitDisplacementShader();

        var bundle = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(CreatureType);

        // Finds the effect prefab by exact, case-sensitive name in this creature type's bundle.
        var prefab = bundle.Prefabs.Find(p => "FxPsyDisplacementExplosion".Equals(p.name, StringComparison.Ordinal));

        FxPsyDisplacementExplosion explosion = Instantiate(prefab, GameController.Instance.EffectsParent, false).GetComponent<FxPsyDisplacementExplosion>();
        explosion.transform.position = XYZ;

        SoundManager.Instance.TryPlayOn((SoundsBattle m) =>
        {
            m.PlayTelecineticBlast(BattleUnit.AudioSource);
        });
    }

    void AnimationEvent()
    {
        var targets = GameController.Instance.UnitRegister.GetUnitsForOtherTeam(Team).Where(c => GameController.Instance.PushManager.IsCanApplyPushTo(c));
        // Damage scales from this creature's melee damage.
        ApplyPushByZone(XZ, targets.ToList(), Creature.MeleeDamage.Value);
        SpawnExplosion(XYZ);
    }
}
