/*
 * Runs a ranged human unit as one coroutine state loop. After resurrection and any blocked PvP
 * start screen, CoStates picks one action per pass: idle while frozen, step off the bus way, run a
 * custom action, or hand off to melee or no-melee handling. Shooting goes through CoAim (which
 * sets isAimedToTarget), optional extra aiming driven by Aggression, then a fire clip whose event
 * calls Fire to spend ammo and spawn bullets. Ammo lives in Creature.Weapon.Cage and is checked
 * before any shot, and idle or move steps reload a cage that is not full. Outside PvP the unit
 * remembers where the enemy spawner first came into range and stops advancing until
 * ValidateEnemyBaseReached or MoveAwayFromBusWay clears that state.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;


public class HumanRangeBehaviour : CommonHumanBehaviour
{
    /// <summary>
    /// Bounds in seconds of fixed time for one CoAim call, which picks a random duration between
    /// 0.3 and 0.5 each time.
    /// </summary>
    private const float MinAimTime = 0.3f;
    private const float MaxAimTime = 0.5f;

    private int clipAim;
    private int clipFire;
    private int clipReload;

    /// <summary>
    /// Does the range, angle and gizmo work, and is configured in InitHuman with a getter so it
    /// always reads the current BulletSpawnPos.
    /// </summary>
    private UnitShootingUtils shootingUtils = new UnitShootingUtils();

    /// <summary>
    /// Set by a finished CoAim and reset whenever SetTarget accepts a new target, so the first
    /// CoAimAndShoot pass on a new target only aims.
    /// </summary>
    private bool isAimedToTarget;

    /// <summary>
    /// Set when the enemy spawner line is inside shoot range, which makes the unit hold its x
    /// position and only adjust z.
    /// </summary>
    private bool isEnemyBaseReached;
    /// <summary>
    /// Enemy spawner x recorded when the flag was set; while null, ValidateEnemyBaseReached skips
    /// the spawner comparison.
    /// </summary>
    private float? enemyBaseCheckedSpawnerX = null;
    /// <summary>
    /// The unit's own x when the flag was set, used to detect being pushed back.
    /// </summary>
    private float enemyBaseReachedPositionX = float.MinValue;

	protected int ClipAim
	{
		get
		{
			return clipAim;
		}
		set
		{
			clipAim = value;
		}
	}

	/// <summary>
	/// Virtual so derived units can swap the fire clip; CoShoot reads the clip through this
	/// property.
	/// </summary>
	protected virtual int ClipFire
	{
		get
		{
			return clipFire;
		}
		set
		{
			clipFire = value;
		}
	}

	protected int ClipReload
	{
		get
		{
			return clipReload;
		}
		set
		{
			clipReload = value;
		}
	}

    /// <summary>
    /// Muzzle point in the XZ plane, shifted along x by the weapon OffsetX toward the move
    /// direction; e.g. XZ (10, 5), OffsetX 0.5, direction -1 gives (9.5, 5).
    /// </summary>
    protected virtual Vector2 BulletSpawnPos => this.XZ + new Vector2(this.Creature.Weapon.OffsetX * Targeter.MoveDirectionX, 0f);

    protected UnitShootingUtils ShootingUtils => shootingUtils;

    /// <summary>
    /// Clears the base-reached state so the unit searches for a shooting position again after
    /// leaving the bus way.
    /// </summary>
    public override void MoveAwayFromBusWay()
    {
        this.isEnemyBaseReached = false;
        base.MoveAwayFromBusWay();
    }

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);

        // The lambda makes each check use the live spawn position, while the range radius and
        // shoot angle are read once here.
        shootingUtils.Init(Targeter, () => BulletSpawnPos, Creature.Weapon.RangeRadius, Creature.Weapon.ShootAngle);

        // The state loop starts only after base initialization and shooting setup are done.
        StartCoroutine(CoStates());
    }

    protected override void InitAnimationClips()
    {
        base.InitAnimationClips();
        // Clip ids are looked up by hash once and reused by CoAim, CoShoot and CoReload.
        clipAim = this.BattleUnit.GetClip(ClipData.HashAim);
        clipFire = this.BattleUnit.GetClip(ClipData.HashFire);
		clipReload = this.BattleUnit.GetClip(ClipData.HashReload);
    }

    /// <summary>
    /// Nested routines are stepped by hand with MoveNext and their Current is yielded, so all of
    /// them run inside this single coroutine.
    /// </summary>
    protected virtual IEnumerator CoStates()
    {
        bool result = false;

        IEnumerator routine = CoResurrect();
        while (routine.MoveNext())
            yield return routine.Current;

        SpawnBalloon(UnitReplics.ReplicType.HumanStartPVP, true);

        // While the PvP GUI is blocked the unit keeps replaying the idle clip, and the inner loop
        // stops mid-clip as soon as the block lifts.
        if (GameController.Settings.Mode == GameController.Mode.PvP && GameController.Instance.PVPBattleGui.Blocked)
        {
            while (GameController.Instance.PVPBattleGui.Blocked)
            {
                routine = CoIdle(ClipIdle);
                while (routine.MoveNext() && GameController.Instance.PVPBattleGui.Blocked)
                {
                    SpawnBalloon(UnitReplics.ReplicType.HumanStartPVP, false);
                    yield return routine.Current;
                }
            }
        }

        // The visual bonus effect is applied only to a unit that survived the start phase.
        if (!IsDead)
            Randomizer.UpdateVisualBonusEffect();


        // харахтерное поведение юнита (при отсутствии каких-либо триггеров) 
        // -------------------------------------------------------
        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            // Dropping a dead target lets the targeters search afresh on this pass.
            if (Target != null && Target.IsDead)
                ClearTarget();

            // A frozen unit with an idle clip sits out the pass, and continue restarts the checks
            // from the top.
            if (FreezeDebuffActive && HaveIdle)
            {
                routine = CoIdle(ClipIdle);
                while (routine.MoveNext())
                    yield return routine.Current;
                continue;
            }

            if (IsMovingAwayFromBusWay)
            {
                routine = CoMoveAwayFromBusWay();
                while (routine.MoveNext())
                    yield return routine.Current;
                continue;
            }

            /*
             * main action, the battle itself
             */

            #region MAIN ACTION

            if (CustomMainLoopAction != null)
            {
                // The custom action runs until it finishes or is cleared from outside, then is
                // cleared so the next pass returns to normal behaviour.
                routine = CustomMainLoopAction;
                while (CustomMainLoopAction != null && routine.MoveNext())
                    yield return routine.Current;
                CustomMainLoopAction = null;
            }
            else
            {
                // need to change move direction
                result = UnitMover.ApplyChangeMoveDirByForcedTarget();

                // new move creates new target
                if (result)
                    ClearTarget();

                // find target
                ICommonBehaviour meleeTarget = Targeter.GetMeleeTarget(Target, 0f);

                // With no melee target the unit falls back to ranged logic.
                if (meleeTarget == null)
                {
                    routine = CoHasNoMeleeTarget();
                    while (routine.MoveNext())
                        yield return routine.Current;
                }
                else
                {
                    routine = CoMeleeAttackTarget(meleeTarget);
                    while (routine.MoveNext())
                        yield return routine.Current;
                }
            }

            #endregion
        }
    }

    /// <summary>
    /// Shoots at a close target when it can and melees otherwise: push, a melee-only target or too
    /// little ammo go straight to melee; a good angle shoots; a bad angle tries a z move, and only
    /// when no z move happens does it melee.
    /// </summary>
    protected virtual IEnumerator CoMeleeAttackTarget(ICommonBehaviour target)
    {   
        IEnumerator routine = CoSetTarget(target, ClipIdle);
        while (routine.MoveNext())
            yield return routine.Current;

        if (Creature.Template.PushInfo.HavePush || WillOnlyMeleeAttackTarget(target) || !CanShootWithoutReload())
        {
            // push, melee-only target or no gun bullets - use melee attack
        } 
        else
        {
            // if we can shoot, good, shoot at the target
            if (shootingUtils.IsGoodShootAngle(target))
            {
                routine = CoAimAndShoot();
                while (routine.MoveNext())
                    yield return routine.Current;
                yield break;
            }

            // The first MoveNext reports whether MoveByZ moved; if the routine ends without
            // yielding, control falls through to melee.
            routine = CoMoveToTargetVertically(target);
            if (routine.MoveNext())
            {
                yield return routine.Current;
                while (routine.MoveNext())
                    yield return routine.Current;
                yield break;
            }
        }

        routine = CoAttackMelee(target, ClipIdle);
        while (routine.MoveNext())
            yield return routine.Current;
    }

    /// <summary>
    /// Clears the base-reached flag when the unit was pushed back behind its stop x or the enemy
    /// spawner line moved further along the move direction; e.g. moving right, stopped at x 20 with
    /// spawner 30, the flag clears at x 18 or spawner 32.
    /// </summary>
    private void ValidateEnemyBaseReached(float checkSpawnerX)
    {
        if (!isEnemyBaseReached)
            return;

        // reset flag to keep moving and kill enemy units
        if (Targeter.MoveDirectionX > 0)
        {
            if (enemyBaseReachedPositionX > XYZ.x || (enemyBaseCheckedSpawnerX != null && checkSpawnerX > enemyBaseCheckedSpawnerX))
                isEnemyBaseReached = false;
        }
        else
        {
            if (enemyBaseReachedPositionX < XYZ.x || (enemyBaseCheckedSpawnerX != null && checkSpawnerX < enemyBaseCheckedSpawnerX))
                isEnemyBaseReached = false;
        }
    }

    /// <summary>
    /// Priority order: reload when a shot can't be covered, let a bandit leave, check the enemy
    /// base line, then find and handle a ranged target.
    /// </summary>
    protected virtual IEnumerator CoHasNoMeleeTarget()
    {
        IEnumerator routine;

        // if no gun bullets - reload
        if (!CanShootWithoutReload())
        {
            routine = CoReload();
            while (routine.MoveNext())
                yield return routine.Current;
        }
        else if (IsBanditLeavingBase())
        {
            routine = CoMoveWithoutTarget();
            while (routine.MoveNext())
                yield return routine.Current;
        }
        else
        {
            // supposed player building spawn "line" - which spawner almosts reached

            if (GameController.Settings.Mode != GameController.Mode.PvP)
            {
                float enemySpawnerX = GameController.Instance.GetOtherTeam(Team).Spawner.XPosUnderShooterFire;

                // validate is enemy base was reached yet
                ValidateEnemyBaseReached(enemySpawnerX);

                if (!isEnemyBaseReached)
                { // find position to shoot enemy base
                    float checkPositionX = float.MaxValue;
                    if (!GameController.Instance.IsTeamWon(Team))
                    {
                        // Point one unit plus ExtraMoveX past the spawner line along the move
                        // direction; e.g. spawner 30, ExtraMoveX 0.5, direction +1 gives 31.5.
                        checkPositionX = enemySpawnerX + (1f + ExtraMoveX) * Targeter.MoveDirectionX;

                        if (shootingUtils.IsPositionInShootRangeRadius(checkPositionX))
                        {
                            // enemy base crystal is in attack zone
                            isEnemyBaseReached = true;
                            // Both positions are recorded so ValidateEnemyBaseReached can later
                            // tell whether to advance again.
                            enemyBaseCheckedSpawnerX = enemySpawnerX;
                            enemyBaseReachedPositionX = XYZ.x;

                            // Idles and ends this pass; the next pass repeats the checks.
                            BattleUnit.PlayClip(ClipIdle);
                            yield break;
                        }
                    }
                }
            }

            // ok. look for target - nearest distance, excluding Base
            ICommonBehaviour target = Targeter.FindBestDistTargetForRangedHumanAttacker(Target, FindNearestDistTargetFilter);
            // No target found: a unit holding at the base waits, otherwise it walks on or idles in
            // PvP.
            if (target == null)
            {
                if (isEnemyBaseReached)
                {
                    // One idle step, which also reloads through the override below if the cage is
                    // not full.
                    yield return CoIdleForOneFixedUpdate();
                    yield break;
                }

                if (GameController.Settings.Mode != GameController.Mode.PvP)
                    routine = CoMoveWithoutTarget();
                else
                    routine = CoIdle(ClipIdle); // на случай если юнит должен остаться на арене ждать

                while (routine.MoveNext())
                    yield return routine.Current;

                // After a targetless step, a unit that has left the battlefield raises the
                // run-away event and is destroyed.
                if (IsAwayFromBattlefield())
                {
                    RaiseRunAwayEvent();
                    Destroy();
                }
            }
            else
            {
                // ok, found next target
                routine = CoSetTarget(target, ClipIdle);
                while (routine.MoveNext())
                    yield return routine.Current;

                bool onlyMeleeHit = WillOnlyMeleeAttackTarget(target);

                if (onlyMeleeHit)
                {
                    // The enumerator itself is yielded, so it passes up through CoStates to Unity,
                    // which runs it as a nested coroutine.
                    yield return CoMoveTo(target);
                    yield break;
                }

                // Out of range: before the base line is reached the unit approaches; after it,
                // only z is adjusted so it keeps its stop position.
                if (!shootingUtils.IsTargetInShootRangeRadius(target))
                {
                    if (!isEnemyBaseReached)
                    {
                        routine = CoMoveToTarget(target);
                        while (routine.MoveNext())
                            yield return routine.Current;
                    }
                    else
                    {
                        routine = CoMoveToTargetVertically(target);
                        if (routine.MoveNext()) // moveTo function needs one call MoveNext to get move direction
                        {
                            yield return routine.Current;
                            while (routine.MoveNext())
                                yield return routine.Current;
                        }
                        else
                            yield return CoIdleForOneFixedUpdate();
                    }

                    yield break;
                }

                // if we can shoot, good, shoot at the target
                if (shootingUtils.IsGoodShootAngle(target))
                {
                    routine = CoAimAndShoot();
                    while (routine.MoveNext())
                        yield return routine.Current;
                }
                else
                {
                    routine = CoMoveToTargetVertically(target);
                    if (routine.MoveNext())
                    {
                        yield return routine.Current;
                        while (routine.MoveNext())
                            yield return routine.Current;
                    }
                    else
                    {
                        yield return WaitFor.FixedUpdate;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Waiting units top up ammo: an idle step becomes a reload while the cage is not full.
    /// </summary>
    protected override IEnumerator CoIdleForOneFixedUpdate()
    {
        if (!Creature.Weapon.Cage.IsReloaded())
        {
            IEnumerator routine = CoReload();
            while (routine.MoveNext())
                yield return routine.Current;
        }
        else
        {
            yield return base.CoIdleForOneFixedUpdate();
        }
    }

    protected override bool SetTarget(ICommonBehaviour newTarget)
    {
        // Any accepted target change forces a fresh aim before the next shot.
        if (base.SetTarget(newTarget))
        {
            isAimedToTarget = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Target filter: bases are excluded, and after leaving the bus way only targets with z below
    /// 64 count.
    /// </summary>
    private bool FindNearestDistTargetFilter(ICommonBehaviour t)
    {
        // exclude base at first
        if (t.Type == UnitType.Base)
            return false;

        // if already moved away - look only for z < 64 targets
        if (DidMoveAwayFromBusWay)
            return t.XYZ.z < 64f;

        // otherwise - all distance targets are okay
        return true;
    }

    /// <summary>
    /// Makes one z step toward the target; it yields exactly once when moving and ends without
    /// yielding otherwise, which callers detect through the first MoveNext.
    /// </summary>
    protected IEnumerator CoMoveToTargetVertically(ICommonBehaviour target)
    {
        bool haveTarget = UnitMover.MoveByZ(target);

        if (haveTarget)
        {
            BattleUnit.PlayClipIfNotPlaying(ClipMove);
            yield return WaitFor.FixedUpdate;
        }
        else
            BattleUnit.PlayClipIfNotPlaying(ClipIdle);
    }

    /// <summary>
    /// The fire clip's event calls OnShootTriggered; the routine waits for the clip to end or the
    /// unit to die, then removes the event delegate.
    /// </summary>
    protected IEnumerator CoShoot()
    {
        if (UnitsManager.IsHumanPersonOrUnCollectibleHuman(CreatureType))
            SpawnBalloon(UnitReplics.ReplicType.HumanShoot, false);
        else if (UnitsManager.IsBandit(CreatureType))
            SpawnBalloon(UnitReplics.ReplicType.BanditShoot, false);
        // Stored so the delegate is cleared on the same clip it was attached to.
        int fireClip = ClipFire;
        BattleUnit.PlayClip(fireClip, OnShootTriggered);

        while (!IsDead && !BattleUnit.IsClipEnded)
            yield return WaitFor.FixedUpdate;

        BattleUnit.ClearEventDelegate(fireClip);
    }

    protected IEnumerator CoReload()
    {
		// Default reload with the standard clip and the weapon's AmmoOnReload amount.
		return CoReload(clipReload, this.Creature.Weapon.Cage.AmmoOnReload);
    }

    /// <summary>
    /// Ammo is added only if the unit is still alive after the clip, so dying mid-reload adds
    /// nothing.
    /// </summary>
    protected IEnumerator CoReload(int clip, int ammoOnReload)
    {
        if (!IsDead)
        {
            SpawnBalloon(UnitsManager.IsHumanPersonOrUnCollectibleHuman(CreatureType) ? UnitReplics.ReplicType.HumanReload : UnitReplics.ReplicType.BanditReload, false);
            BattleUnit.PlayClip(clip);
        }

        while (!IsDead && !BattleUnit.IsClipEnded)
            yield return WaitFor.FixedUpdate;

        if (!IsDead)
			Creature.Weapon.Cage.Reload(ammoOnReload);
    }

    /// <summary>
    /// True when the cage holds enough for NeedAmmoToShoot.
    /// </summary>
    protected bool CanShootWithoutReload()
    {
        // update info
        if (Creature.Weapon.Cage.CanSpendAmmo(Creature.Weapon.NeedAmmoToShoot))
            return true;
        return false;
    }

    /// <summary>
    /// Not a generator: it returns a reload routine instead of the move routine while the cage is
    /// not full.
    /// </summary>
    protected override IEnumerator CoMoveWithoutTarget()
    {
        // go to reload
        if (!Creature.Weapon.Cage.IsReloaded())
            return CoReload();

        return base.CoMoveWithoutTarget();
    }

    /// <summary>
    /// Works over two calls: without aim it only aims and returns, and the next state-loop pass
    /// does the extra aiming and the shot.
    /// </summary>
    private IEnumerator CoAimAndShoot()
    {
        IEnumerator routine;

        if (!isAimedToTarget)
        {
            routine = CoAim();
            while (routine.MoveNext())
                yield return routine.Current;
            yield break;
        }

        routine = CoAimBeforeShoot();
        while (routine.MoveNext())
            yield return routine.Current;

        // The target may have died during the aiming delay.
        if (!IsDead && !Target.IsDead)
        {
            routine = CoShoot();
            while (routine.MoveNext())
                yield return routine.Current;
        }
    }

    /// <summary>
    /// Skips extra aiming with an Aggression percent chance: off is 0 to 99, so Aggression 70 skips
    /// when off is below 70. Otherwise it aims IdleCount times, and with Aggression 0 it keeps
    /// aiming until the unit or target dies.
    /// </summary>
    protected IEnumerator CoAimBeforeShoot()
    {
        // IdleCount - сколько раз юнит тормознет перед тем как выстрелить
        int aggression = Aggression;
        int off = Random.Range(0, 100);
        if (aggression > off && Aggression != 0)
            yield break;

        IEnumerator routine;

        for (int n = 0; n < Creature.Template.IdleCount; n++)
        {
            routine = CoAim();
            while (routine.MoveNext())
                yield return routine.Current;

            if (IsDead || Target.IsDead)
                yield break;
        }

        while (Aggression == 0)
        {
            routine = CoAim();
            while (routine.MoveNext())
                yield return routine.Current;

            if (IsDead || Target.IsDead)
                yield break;
        }
    }

    private IEnumerator CoAim()
    {
        // случайное число в рамках [MinAimTime, MaxAimTime]
        float aimingTime = Random.Range(MinAimTime, MaxAimTime);

        float waitTime = Time.fixedTime + aimingTime;

        BattleUnit.PlayClip(clipAim);
        while (!IsDead && Time.fixedTime < waitTime)
            yield return WaitFor.FixedUpdate;

        if (!IsDead)
            isAimedToTarget = true;
    }

    /// <summary>
    /// Animation-event callback fired during the fire clip.
    /// </summary>
    protected void OnShootTriggered()
    {
        // Make a sound ( choose random sound from list )
        // Choose suitable if needed
        // Spawn bullet
        Fire(true);
    }

    /// <summary>
    /// Each call spends one ammo even when Charges spawns several bullets, and emits weapon noise
    /// if the unit has a noise emitter.
    /// </summary>
    protected virtual void Fire(bool spawnBullet, bool playSound = true)
    {
        if (playSound)
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.WeaponShoot(BattleUnit.AudioSource, Creature.Weapon.Type, null));

        Creature.Weapon.Cage.SpendAmmo(1);

        if (spawnBullet)
            for (int n = 0; n < Creature.Weapon.Charges; n++)
                SpawnBullet();

        ((NoiseManager.INoiseEntity)this).NoiseEmitter?.EmitNoise(Creature.Weapon.WeaponNoise);
    }

    /// <summary>
    /// Places a bullet at the muzzle with y set to 0 and passes the unit's position, shoot angle,
    /// layer, move direction and team to it.
    /// </summary>
    private void SpawnBullet()
    {
        Vector2 spawnPos = BulletSpawnPos;

        Bullet newBullet = Instantiate(GameController.Instance.Bullet);
        newBullet.transform.position = new Vector3(spawnPos.x, 0, spawnPos.y);
        newBullet.Init(this, this.Creature.Weapon, transform.position, this.Creature.Weapon.ShootAngle, gameObject.layer, Targeter.MoveDirectionX, Team);
    }

    protected virtual void OnDrawGizmos()
    {
        shootingUtils.DrawGizmosHRBehaviour(Target);
    }

    /// <summary>
    /// Only an h_heavyGuard facing a CommonBaseBehaviour target is forced to melee.
    /// </summary>
    protected virtual bool WillOnlyMeleeAttackTarget(ICommonBehaviour target)
    {
        switch (this.CreatureType)
        {
            case CreatureTemplate.CreatureType.h_heavyGuard:
                if (target is CommonBaseBehaviour)
                    return true;
                break;
        }

        return false;
    }
}
