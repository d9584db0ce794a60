/*
 * A boss zombie that cycles through fixed phases and switches between taking damage and ignoring
 * it. Each CoMain pass walks, poses with the god idle clip if no target is found, attacks, idles,
 * then attacks again. While walking or posing it is immortal and shows shield effects. Attacked
 * turns every hit in that state into a zero-damage ImmortalBoss hit. Each phase draws a new random
 * step budget from the constants once it finishes. Attack strikes every registered unit except
 * bosses, with a fixed, smaller damage against bases.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossBehaviour : ZombieBehaviour {
    private const float ShakeDuration = 2f;
    private const float ColliderRadius = 25f;
    private const int DamageToBase = 5;

    /// <summary>
    /// MoveMin equals MoveMax, so Range(2, 3) always gives a walk budget of exactly 2 steps.
    /// </summary>
    private const int MoveMin = 2;
    private const int MoveMax = 2;
    /// <summary>
    /// The maxima have 1 added before Range because Range excludes its int upper bound. Both idle
    /// budgets therefore fall in 3 to 10 steps.
    /// </summary>
    private const int IdleGodMin = 3;
    private const int IdleGodMax = 10;
    private const int IdleMin = 3;
    private const int IdleMax = 10;

    private int ClipIdleGod { get; set; }

    private int moveStepsLeft;
    private int idleGodStepsLeft;
    private int idleStepsLeft;

    private bool isMortal = true;

    /// <summary>
    /// Every phase sets this on entry. The setter keeps the shield visuals on BattleUnit in step
    /// with invulnerability: shields show while the boss is not mortal.
    /// </summary>
    private bool IsMortal {
        get { return isMortal; }

        set {
            isMortal = value;
            BattleUnit.SetShieldEffects(!isMortal);
        }
    }

    public override void SpawnerInitialization(Spawner.SpawnInfo info) {
        // The radius is set before the base initialization runs.
        info.BattleUnit.CapsuleCollider.radius = ColliderRadius;
        base.SpawnerInitialization(info);
    }

    protected override void CustomZombieInit() {
        // The animation freeze callback plays the kick sound.
        BattleUnit.AnimationHandler.AnimationFreeze = OnKick;
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
        ClipIdleGod = BattleUnit.GetClip(ClipData.HashIdle2);
        moveStepsLeft = UnityEngine.Random.Range(MoveMin, MoveMax + 1);
        idleGodStepsLeft = UnityEngine.Random.Range(IdleGodMin, IdleGodMax + 1);
        idleStepsLeft = UnityEngine.Random.Range(IdleMin, IdleMax + 1);
    }

    protected override IEnumerator CoMain() {
        // wait a step while not on the lane yet (it teleports upon its spawn)
        if (XYZ == Vector3.zero) {
            yield return WaitFor.FixedUpdate;
        }

        while (!IsDead) {
            CheckTimelessWhileInMainCoroutine();
        
            ICommonBehaviour target = Targeter.GetMeleeTarget(Target, ExtraMoveX);
            SetTarget(target);

            IEnumerator coIterator = null;

            // Walking always comes first, even when a target is already set.
            coIterator = DoWalk();
            while (coIterator.MoveNext()) {
                yield return coIterator.Current;
            }

            if (Target == null) {
                coIterator = DoIdleGod();
                while (coIterator.MoveNext()) {
                    yield return coIterator.Current;
                }
            }

            coIterator = DoAttack();
            while (coIterator.MoveNext()) {
                yield return coIterator.Current;
            }

            coIterator = DoIdle();
            while (coIterator.MoveNext()) {
                yield return coIterator.Current;
            }

            coIterator = DoAttack();
            while (coIterator.MoveNext()) {
                yield return coIterator.Current;
            }

            if (IsAwayFromBattlefield()) {
                Destroy();
                break;
            }
        }
    }

    private IEnumerator DoWalk() {
        if (IsDead) {
            yield break;
        }

        IsMortal = false;

        // A step counts against the budget only while the boss's x is below the ZombieBase x.
        // Until then CoWalk repeats without limit. Once counting starts, the boss stops after two
        // steps.
        while (!IsDead && moveStepsLeft > 0) {
            Vector3 position = XYZ;
            if (position.x < GameController.Instance.ZombieBase.transform.position.x) {
                moveStepsLeft--;
            }

            IEnumerator coIterator = CoWalk();
            while (coIterator.MoveNext()) {
                yield return coIterator.Current;
            }
        }

        // The budget is refilled here, so the next cycle starts fresh.
        moveStepsLeft = UnityEngine.Random.Range(MoveMin, MoveMax + 1);
    }

    private IEnumerator DoIdleGod() {
        if (IsDead) {
            yield break;
        }

        IsMortal = false;

        while (!IsDead && idleGodStepsLeft > 0) {
            idleGodStepsLeft--;

            IEnumerator coIterator = CoIdle(ClipIdleGod);
            while (coIterator.MoveNext()) {
                yield return coIterator.Current;
            }
        }

        idleGodStepsLeft = UnityEngine.Random.Range(IdleGodMin, IdleGodMax + 1);
    }

    private IEnumerator DoIdle() {
        if (IsDead) {
            yield break;
        }

        IsMortal = true;

        // The boss is vulnerable only here and in DoAttack.
        while (!IsDead && idleStepsLeft > 0) {
            idleStepsLeft--;

            IEnumerator coIterator = CoIdle(ClipIdle);
            while (coIterator.MoveNext()) {
                yield return coIterator.Current;
            }
        }

        idleStepsLeft = UnityEngine.Random.Range(IdleMin, IdleMax + 1);
    }

    private IEnumerator DoAttack() {
        if (IsDead) {
            yield break;
        }

        IsMortal = true;

        IEnumerator coIterator = CoAttack();
        while (coIterator.MoveNext()) {
            yield return coIterator.Current;
        }
    }

    private void OnKick() {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => { m.PlayBossKick(BattleUnit.AudioSource); });
    }

    protected override bool Attack(bool isCritical) {
        // for now it will be 0 battle noise and so far so good
        Events.Instance.RaiseBattleNoise(0);
        // shake only in Attack cause its +2 shakes when attacked with smokey etc.

        GameController.Instance.CameraController.ShakeOnGroundHit(ShakeDuration, 1);

        // Targets are gathered into a separate list first, so the damage loop does not iterate
        // UnitRegister.Units directly. There is no distance or side check: every registered unit
        // other than a z_boss is hit.
        List<ICommonBehaviour> targets = new List<ICommonBehaviour>();
        foreach (ICommonBehaviour behaviour in GameController.Instance.UnitRegister.Units) {
            if (behaviour.CreatureType != CreatureTemplate.CreatureType.z_boss) {
                targets.Add(behaviour);
            }
        }

        foreach (ICommonBehaviour defender in targets) {
            const DamageType dmgType = DamageType.Melee;
            int dirX = Targeter.MoveDirectionX;
            bool isHBase = defender.CreatureType == CreatureTemplate.CreatureType.h_base;
            bool isZBase = defender.CreatureType == CreatureTemplate.CreatureType.z_base;
            bool isOtherBoss = defender.CreatureType == CreatureTemplate.CreatureType.z_boss;

            // Both the human and zombie bases take the flat DamageToBase of 5. Every other unit
            // takes the boss's current melee damage.
            if (isHBase || isZBase) {
                AttackManager.DoAttack(this, defender, DamageToBase, dmgType, dirX, null);
            } else if (!isOtherBoss) {
                AttackManager.DoAttack(this, defender, Creature.MeleeDamage.Value, dmgType, dirX, null);
            }
        }

        return true; // we shake anyway just above
    }

    public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
        AttackOptions options) {
        // Critical is also cleared, so an immune hit can never show as a crit.
        if (!IsMortal) {
            dmgType = DamageType.ImmortalBoss;
            damage = 0; // mark as Miss yellow
            options[AttackOption.Critical] = false;
        }

        return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
    }
}
