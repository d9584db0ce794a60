/*
 * A zombie that walks toward the enemy, stands idle while a melee target is in range, and dies in
 * a burst. CoMain loops until death, choosing idle, walk or rest each pass. On death, Die drops a
 * body part and a blood burst. Each die-animation event then sets off a damage explosion, and each
 * one is stronger than the last.
 */
using System;
using System.Collections;
using UnityEngine;

public class BoomerBehaviour : ZombieBehaviour {
    /// <summary>
    /// Strength for the next death explosion. OnDieAnimEvent raises it by one after each use, so
    /// the explosions go 1, 2, 3 and so on.
    /// </summary>
    private int expStrength = 1;

    protected override void CustomZombieInit() {
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
    }

    protected override IEnumerator CoMain() {
        while (!IsDead) {
            ICommonBehaviour target = Targeter.GetMeleeTarget(Target, ExtraMoveX);
            SetTarget(target);

            IEnumerator coIterator;

            // With a melee target found, the boomer only plays its idle clip and never calls an
            // attack here. The continue skips the walk and rest branch.
            if (Target != null) {
                coIterator = CoIdle(ClipIdle);
                while (coIterator.MoveNext()) {
                    yield return coIterator.Current;
                }
                continue;
            }

            if (NeedWalk()) {
                coIterator = CoWalk();
                while (coIterator.MoveNext()) {
                    yield return coIterator.Current;
                }

                // Only checked after a walk step, since resting does not move the unit off the
                // field.
                if (IsAwayFromBattlefield()) {
                    Destroy();
                    break;
                }
            } else {
                coIterator = CoRest();
                while (coIterator.MoveNext()) {
                    yield return coIterator.Current;
                }
            }
        }
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
        AttackOptions options) {
        // The dealer's dmgDirX is discarded. The hit is always reported as coming opposite to the
        // boomer's own move direction.
        return base.Attacked(dealer, damage, dmgType, -Targeter.MoveDirectionX, options);
    }

    protected override void Die() {
        // Marked before base.Die runs.
        MarkDisintegrated();
        base.Die();

        SpawnPart();

        GameController.Instance.Explosions.SpawnBloodExplosion(XYZ);
    }

    private void SpawnPart() {
        float dirX = 1;
        // Range(0, 2) on ints returns 0 or 1, so each side is equally likely.
        if (UnityEngine.Random.Range(0, 2) == 0) {
            dirX = -1;
        }

        // The int ranges exclude the upper bound: x lands 65 to 69 units out and y gets -2 to 4
        // plus the depth offset. For example, dirX -1 with a roll of 67 puts the part 67 units to
        // the left.
        Vector3 position = XYZ + new Vector3(UnityEngine.Random.Range(65, 70) * dirX,
            UnityEngine.Random.Range(-2, 5) + ApplySpriteOffsetY.Get(XYZ.z), 0);
        UnitDataScriptableObject unitData = GameController.Instance.AssetBundleLoaderUnitData
            .LoadBundle(CreatureType);
        // The part prefab is looked up by exact, case-sensitive name in the unit-data bundle for
        // this creature type.
        GameObject myPart = unitData.Prefabs.Find(p =>
            "FxBoomerPart".Equals(p.name, StringComparison.Ordinal));

        FxBoomerPart part = Instantiate(myPart).GetComponent<FxBoomerPart>();
        part.transform.position = position;
        part.SetDirection(dirX);
        part.SetParentZ(XYZ.z);
    }

    protected override void OnDieAnimEvent() {
        SpawnExplosion(expStrength);
        expStrength++;
    }

    protected override void OnDieAnimationComplete() {
        base.OnDieAnimationComplete();
        if (BattleUnit != null && BattleUnit.ColorController != null) {
            BattleUnit.ColorController.InstantHide();
        }
    }

    private void SpawnExplosion(int expStrength) {
        var damageExplosion = Instantiate(GameController.Instance.Explosions.DamageExplosion);
        damageExplosion.transform.position = XYZ;
        // Damage comes from the creature template's melee value, not the live
        // Creature.MeleeDamage.
        int damage = Creature.Template.MeleeDamage.Value;
        damageExplosion.InitUnitExplosion(new DamageExplosion.ExplosionInfo(expStrength, this, damage));
    }
}
