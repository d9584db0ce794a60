/*
 * A builder zombie that opens with a boosted charge and then returns to ordinary behaviour. Init
 * saves its normal state, raises its stats and starts CoMain by hand. CoBeforeMainLoop runs the
 * charge until it meets a melee target or takes ordinary damage. It then plays a special clip and
 * restores the saved state. A charge that reaches its target ends in a guaranteed critical hit,
 * blood, and damage to itself.
 */
using System.Collections;
using UnityEngine;

public class BuilderRunBehaviour : ZombieBehaviour {
    private UnitState defaultState;
    private bool stopRunningByDamage;

    protected override void CustomZombieInit() {
        // The flag is set before the base call, and CoMain is started only at the end, after the
        // charge stats are in place.
        DenyStartMainCoroutineOnInit = true;

        base.CustomZombieInit();

        ClipMove = ClipData.HashMove2;

        defaultState = new UnitState();
        // The state is saved before the boosts below, so RestoreAfterSpecial returns to the
        // unboosted values.
        defaultState.Save(this);

        Creature.Aggression = 100;
        Creature.Agility = 100;
        Creature.Speed.SetCustomSpeed(
            CreatureSpeed.MoveSpeedVisualToBattle(BattleParams.Instance.BuilderRunSpecialSpeed));
        Creature.MeleeDamage.Value *= 2;
        Creature.MeleeDamage.CritChance = 1;
        Targeter.MeleeZoneX = 1;
        HaveResistForFreezeDebuff = true;

        StartCoroutine(CoMain());
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
        AttackOptions options) {
        // Only positive damage of type Common breaks the charge. Other damage types and zero hits
        // do not.
        if (damage > 0 && dmgType == DamageType.Common) {
            stopRunningByDamage = true;
        }

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }

    protected override IEnumerator CoBeforeMainLoop() {
        IEnumerator coIterator = null;

        yield return base.CoBeforeMainLoop();

        stopRunningByDamage = false;

        while (!IsDead && !stopRunningByDamage) {
            ICommonBehaviour target = Targeter.GetMeleeTarget(Target, ExtraMoveX);
            if (target != null) {
                SetTarget(target);
                break;
            }

            coIterator = CoWalk();
            // MoveNext runs before the flag check, so a walk step can be cut off partway when
            // damage arrives.
            while (coIterator.MoveNext() && !stopRunningByDamage) {
                yield return coIterator.Current;
            }

            if (IsAwayFromBattlefield()) {
                Destroy();
                yield break;
            }
        }

        // if have been killed before
        if (IsDead) {
            yield break;
        }

        // Reached only on a found target, since the loop's other exits return early: death is
        // caught above and leaving the field destroys the unit.
        if (!stopRunningByDamage) {
            // dont spawn blood if stoped by damage
            SpawnBlood();
            Attack(true);
            // The self-damage is dealt in the direction opposite the unit's movement, as a recoil.
            AttackManager.DoAttack(this, this, BattleParams.Instance.BuilderRunSelfDamage, DamageType.Melee,
                -Targeter.MoveDirectionX, null);
        }

        if (IsDead) {
            yield break;
        }

        // The special clip and the restore happen even when the charge was stopped by damage.
        yield return CoPlayClipOnce(ClipData.HashMeleeSpecial, null);

        if (IsDead) {
            yield break;
        }

        RestoreAfterSpecial();
    }

    private void SpawnBlood() {
        // Blood appears 30 units ahead of the unit in its move direction.
        Vector3 add = new Vector3(Targeter.MoveDirectionX * 30, 0, 0);
        Vector3 position = XYZ + add;
        GameController.Instance.Explosions.SpawnSmallDeathExploson(position);
    }

    private void RestoreAfterSpecial() {
        ClipMove = ClipData.HashMove;
        defaultState.Restore(this);
    }
}
