/*
 * Runs a melee zombie unit from setup to death. InitMeleeZombie, also reached through
 * SpawnerInitialization, sets up creature data, targeting, movement, registration and the health
 * bar, and then starts CoMain unless that start is denied. CoMain first plays an optional
 * resurrection and an idle wait. It then loops until death: it drops dead or redirected targets,
 * picks a melee target and either attacks it or rests or walks. Attacked applies resistance,
 * critical doubling, sounds and effects, then either kills the unit, possibly disintegrating it,
 * or lets the mover react. Subclasses hook in through the virtual methods.
 */
using System.Collections;
using UnityEngine;

public class ZombieBehaviour : CommonUnitBehaviour
{
    /// <summary>
    /// Shared by every zombie and pre-incremented, so the first zombie of type T is named "T_1",
    /// the next one of any type gets suffix 2, and so on.
    /// </summary>
    private static int nameGenerator;
    private int clipResurrect;
    private int clipDeath;

    protected int ClipMove { get; set; }

    public bool InitedInBusZone { get; private set; }

    protected bool WaitingBeforeMoving { get; private set; }

    public bool FromFinalWave { get; private set; }

    protected int ClipResurrect
    {
        get { return clipResurrect; }
    }

    public void InitMeleeZombie(
        UnitTeam team, 
        CreatureTemplate.CreatureType creatureType, 
        BattleUnit battleUnit, 
        int spawnLookDirectionX,
        CreatureTemplate.CreatureType resFrom = CreatureTemplate.CreatureType.None,
        bool waitingBeforeMoving = false,
        bool fromFinalWave = false)
    {
        InitCommonZombie(
            team, 
            creatureType, 
            battleUnit, 
            spawnLookDirectionX, 
            resFrom, 
            waitingBeforeMoving, 
            fromFinalWave);
        
        // Runs after the common setup and before CoMain starts, so a subclass can set state the
        // main loop reads.
        CustomZombieInit();
        
        // When this is set, the caller has to start CoMain itself.
        if (!DenyStartMainCoroutineOnInit)
            StartCoroutine(CoMain());
    }

    protected virtual void CustomZombieInit(){}
    
    protected virtual void InitCommonZombie(
        UnitTeam team, 
        CreatureTemplate.CreatureType creatureType, 
        BattleUnit battleUnit, 
        int spawnLookDirectionX,
        CreatureTemplate.CreatureType resFrom = CreatureTemplate.CreatureType.None,
        bool waitingBeforeMoving = false,
        bool fromFinalWave = false)
    {
        // Runs first so that Team is set before GetMoveDirectionX and GetTargets read it.
        Init(team);

        var type = creatureType.ToString();
        name = type + "_" + ++nameGenerator;

        BattleUnit = battleUnit;
        Creature = new CreatureInstance(UnitsManager.Instance.GetCreature(creatureType));
        battleUnit.TrackSpeed(Creature.Speed);
        SpawnLookDirectionX = spawnLookDirectionX;
        ResurrectFrom = resFrom;
        Randomizer = UnitRandomizer.Create(this);

        InitedInBusZone = battleUnit.transform.position.x < -217;
        // Example: a request to wait with a template IdleCount of 0 yields false, so the zombie
        // walks at once.
        WaitingBeforeMoving = waitingBeforeMoving && Creature.Template.IdleCount > 0;
        FromFinalWave = fromFinalWave;

        InitAnimationClips();

        var moveDirectionX = GetMoveDirectionX();
        Targeter.Init(moveDirectionX, this, GetTargets(), false, Creature.Template.AoeRadius, Creature.Template.AoeHalfRadiusZ);
        Type = UnitType.Zombie;
        GameController.Instance.UnitRegister.RegisterUnit(this);
        UnitMover.Init(this, Targeter, null);

        CreatureTemplate.ApplyAnimOffsetY(creatureType, BattleUnit.Animator.transform);

        CreateHealthBar();

        // The subscription makes the slowdown get rechecked on every later direction change, and
        // the direct call covers the direction already set.
        if (SandEffect.Active)
        {
            Targeter.MoveDirectionSetEvent += CheckSlowdownBySandstorm;
            CheckSlowdownBySandstorm();
        }
    }

    protected override void InitAnimationClips()
    {
        // The base clips load first. ClipIdle is then replaced with this unit's HashIdle clip.
        base.InitAnimationClips();
        clipResurrect = BattleUnit.GetClip(ClipData.HashSpawn);
        ClipMove = BattleUnit.GetClip(ClipData.HashMove);
        ClipIdle = BattleUnit.GetClip(ClipData.HashIdle);
        clipDeath = BattleUnit.GetClip(ClipData.HashDeath);
    }

    /// <summary>
    /// Left always moves toward +x and Right toward -x. Neutral heads toward the nearest target the
    /// targeter finds, or picks a direction by a 50/50 coin flip when none is found.
    /// </summary>
    private int GetMoveDirectionX()
    {
        switch (Team)
        {
            case UnitTeam.Left:
                return 1;
            case UnitTeam.Right:
                return -1;
            case UnitTeam.Neutral:
                int moveX;
                var leftTarget = Targeter.FindNearestTargetForNeutralZombieAttacker(this, 
                    GetTargets(), out moveX);
                if (leftTarget != null) return moveX;
                return Random.Range(0, 2) == 0 ? 1 : -1;
        }
        // Reached only for a team value that has no case above.
        throw new UnityException();
    }

    public override System.Collections.Generic.IEnumerable<ICommonBehaviour> GetTargets()
    {
        var reg = GameController.Instance.UnitRegister;
        return reg.GetUnitsForOtherTeam(Team);
    }

    protected virtual IEnumerator CoBeforeMainLoop()
    {
        if (ResurrectFrom != CreatureTemplate.CreatureType.None)
        {
            HealthBar.HiddenByPreparing = true;
            ResurrectActions();
            
            // Prefers a per-source state such as "SpawnFrom_T" when Animator layer 0 has it, and
            // otherwise falls back to the generic spawn clip.
            var resClip = Animator.StringToHash("SpawnFrom_" + ResurrectFrom);
            var resurrect = BattleUnit.Animator.HasState(0, resClip) ? resClip : clipResurrect;
            var process = ProcessResurrect(resurrect);
            // Steps the nested enumerator by hand and forwards each yielded value, so the outer
            // coroutine waits on the same instructions.
            while (process.MoveNext())
                yield return process.Current;
            HealthBar.HiddenByPreparing = false;
        }

        if (!IsDead)
        {
            Randomizer.UpdateVisualBonusEffect();
            if (WaitingBeforeMoving)
            {
                // A waiting zombie faces a random side, because its x scale is the move direction
                // times ±1.
                int xRand = Random.Range(0, 2) == 0 ? -1 : 1;
                BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX * xRand, 1, 1);
                yield return CoWaitBeforeMoving();
            }
            else 
                BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
        }
    }

    protected IEnumerator CoWaitBeforeMoving()
    {
        // Rests one cycle at a time. The loop stops when the unit dies, when CanRest turns false,
        // or when a human unit is hired or the bus bill has fired.
        while (WaitingBeforeMoving && CanRest)
        {
            yield return CoRest();

            if (IsDead)
                yield break;

            var bus = GameController.Instance.BattleBus;
            // Unity's bool conversion treats a destroyed bus as absent.
            var bill = bus ? bus.Bill : null;

            if (GameController.Instance.UnitRegister.HumanUnitHired ||
                bill && bill.DidFire)
            {
                WaitingBeforeMoving = false;
                // Turns the sprite back to face its real move direction before walking starts.
                BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
                yield break;
            }
        }
    }

    protected virtual IEnumerator CoMain()
    {
        var routine = CoBeforeMainLoop();
        while (routine.MoveNext())
            yield return routine.Current;

        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();

            if (Target != null && Target.IsDead)
                ClearTarget();

            // When a forced target changes the move direction, the old target is dropped so it is
            // chosen again in the new direction.
            var moveChanged = UnitMover.ApplyChangeMoveDirByForcedTarget();
            if (moveChanged)
                ClearTarget();

            bool attackingTargetInZone;
            // A target already under melee attack is kept while it stays in range, and otherwise
            // the targeter picks a new one, which may be null.
            if (Target != null && IsAttackingMeleeTarget && Targeter.IsTargetInMeleeZone(Target, ExtraMoveX))
                attackingTargetInZone = true;
            else
            {
                var meleeTarget = Targeter.GetMeleeTarget(Target, ExtraMoveX);
                SetTarget(meleeTarget);
                attackingTargetInZone = meleeTarget != null;
            }

            if (attackingTargetInZone)
            {
                routine = CoBeforeMeleeAttack(ClipIdle);
                while (routine.MoveNext())
                    yield return routine.Current;

                if (IsDead) break;

                // After the pre-attack wait, the target is checked again with no extra reach. If
                // it died or left range, the loop restarts without attacking.
                if (Target.IsDead || !Targeter.IsTargetInMeleeZone(Target, 0))
                    continue;
                
                routine = CoAttack();
                while (routine.MoveNext())
                    yield return routine.Current;
            }
            else
            {
                // Resting happens only when it is allowed and NeedWalk returns false, so a zombie
                // without a target may idle instead of advancing.
                if (CanRest && !NeedWalk())
                {
                    routine = CoRest();
                    while (routine.MoveNext())
                        yield return routine.Current;
                    continue;
                }
                
                routine = CoWalk();
                while (routine.MoveNext())
                    yield return routine.Current;
                // Each walk cycle ends with a check for leaving the battlefield. A unit that has
                // left is destroyed and the coroutine stops.
                if (IsAwayFromBattlefield())
                {
                    Destroy();
                    yield break;
                }
            }
        }
    }

    protected virtual IEnumerator CoRest()
    {
        var idle = CoIdle(ClipIdle);
        while (idle.MoveNext())
            yield return idle.Current;
    }

    protected virtual IEnumerator CoAttack()
    {
        IsAttackingMeleeTarget = true;
        // The critical roll happens before the clip is chosen. The clip event then passes
        // IsNextAttackCritical to Attack, so the clip and the damage agree.
        IsNextAttackCritical = Creature.MeleeDamage.CheckIfCritical();
        bool useCriticalClip = ClipMeleeCritical != 0 && IsNextAttackCritical;
        int attackClip = useCriticalClip ? ClipMeleeCritical : GetRandomMeleeAttackClip();
        BattleUnit.PlayClip(attackClip, OnAttackTriggered);
        // Polls every FixedUpdate until the clip ends. On death it waits one more tick and exits,
        // and the clip's event delegate is cleared in both cases.
        do
        {
            if (IsDead)
            {
                yield return WaitFor.FixedUpdate;
                break;
            }
            yield return WaitFor.FixedUpdate;
        } while (!BattleUnit.IsClipEnded);
        BattleUnit.ClearEventDelegate(attackClip);
    }

    protected virtual void OnAttackTriggered()
    {
        Attack(IsNextAttackCritical);
    }

    protected virtual void OnWalkTriggered() { }
    
    /// <summary>
    /// PvP always walks. Campaign walks for mission 808 or inside its own base, and WallMart, Xmas
    /// and Rage walk past the barricade x. Otherwise rand takes 0–99, so Agility 30 walks for rand
    /// 0–29, a 30% chance.
    /// </summary>
    protected virtual bool NeedWalk()
    {
        switch (GameController.Settings.Mode)
        {
            case GameController.Mode.PvP:
                return true;
            case GameController.Mode.Campaign:
                if (GameController.Settings.Mission.Id == 808 ||
                    IsInsideOwnBase)
                    return true;
                break;
            
            case GameController.Mode.WallMart:
            case GameController.Mode.Xmas:
            case GameController.Mode.Rage:
                if (XYZ.x > GameController.BarricadePosition.x)
                    return true;
                break;
        }
        var rand = Random.Range(0, 100);
        return Agility > rand;
    }

    protected virtual IEnumerator CoWalk()
    {
        // Stops early when the unit dies or a melee target appears, and otherwise moves forward
        // once per FixedUpdate until the move clip ends.
        BattleUnit.PlayClip(ClipMove, OnWalkTriggered);
        do
        {
            if (IsDead) 
                yield break;
            if (Targeter.GetMeleeTarget(Target, ExtraMoveX) != null)
                yield break;
            UnitMover.MoveForward();
            yield return WaitFor.FixedUpdate;
        } while (!BattleUnit.IsClipEnded);
    }

    public override bool Attacked(
        ICommonBehaviour dealer, 
        int damage, 
        DamageType dmgType, 
        int dmgDirX, 
        AttackOptions options)
    {
        if (IsDead)
            return false;

        if (IsImmortal)
            return false;

        var hasSpark = NeedSparkSpawn(dmgType);
        // Resistance is applied before the critical doubling. Example: 10 damage reduced to 8 by
        // resistance becomes 16 when the hit is critical.
        var damageApplied = ApplyResistToDamage(dealer, dmgType, damage);

        var isCritical = options.TryGet(AttackOption.Critical, false, true);
        var dontSpawnDamageEffect = options.TryGet(AttackOption.DenySpawnDamageEffect, 
            false, true);

        if (isCritical)
        {
            damageApplied *= 2;
            // The blood splash and crit text appear only when some damage remains after
            // resistance.
            if (damageApplied > 0)
                SpawnBloodSplashAndCritText(dmgDirX);
        }
        // Health before the subtraction, used by the strong-hit test when choosing disintegration.
        var oldHearth = Creature.HealthPoints.Current;
        Creature.HealthPoints.Subtract(damageApplied, 
            options.TryGet<bool>(AttackOption.DamagePastShield, false, true));

        if (options.TryGet(AttackOption.PlaySound, true, true))
        {
            if (dmgType == DamageType.Range)
            {
                SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.RangeHit(dealer));
            }
            else
            {
                SoundManager.Instance.TryPlayOn<SoundsBattle>(m => 
                    m.MeleeHit(isCritical, dealer));
            }
        }
        
        if (!dontSpawnDamageEffect)
            SpawnDamageEffect(dealer, dmgDirX, damageApplied, dmgType, hasSpark);
        
        if (damageApplied > 0)
            SpawnDamageText(damageApplied, dmgType, isCritical, dealer);

        // Base receives the raw damage argument, not damageApplied.
        base.Attacked(dealer, damage, dmgType, dmgDirX, options);

        if (IsDead)
        {
            // Disintegration needs a suitable creature, a suitable damage type and either a
            // critical or a strong hit. The death clip then becomes "Empty", so CoDie shows no
            // normal death.
            if (FxZombieMegaDamage.IsSuitableCreature(CreatureType) &&
                FxZombieMegaDamage.IsSuitableDamage(dmgType))
            {
                if (isCritical || FxZombieMegaDamage.IsStrongHit(oldHearth, damageApplied))
                {
                    MarkDisintegrated();
                    clipDeath = BattleUnit.GetClip("Empty");
                    SpawnMegaDamage();
                }
            }
            Die();
            return true;
        }
        // A unit that survives passes the reversed hit direction and the dealer, so the mover may
        // turn it toward the attacker.
        UnitMover.CheckChangeMoveDirByForcedTarget(-dmgDirX, dealer);
        return false;
    }

    private void SpawnMegaDamage()
    {
        var effect = Instantiate(GameController.Instance.BattleEffects.FxZombieMegaDamagePrefab,
            GameController.Instance.EffectsParent, false);
        effect.transform.position = XYZ;
        effect.transform.localScale = Scale;
    }

    protected void MakeFatalDamage(CommonUnitBehaviour target)
    {
        const DamageType fatalDmgType = DamageType.Explosion;
        // The shield is struck first with its full current value. Health is read only after that,
        // so the second attack uses whatever health remains.
        var shieldFatalDmg = target.Creature.HealthPoints.ShieldCurrent;

        if (shieldFatalDmg > 0)
        {
            AttackManager.DoAttack(this, 
                target, 
                shieldFatalDmg, 
                fatalDmgType, 
                Targeter.MoveDirectionX, 
                null);
        }
        
        var healthFatalDmg = target.Creature.HealthPoints.Current;

        AttackManager.DoAttack(this, 
            target, 
            healthFatalDmg, 
            fatalDmgType, 
            Targeter.MoveDirectionX, 
            null);
    }

    protected void ToggleSpecialGlow(bool enable)
    {
        // The glow starts only on a live unit that has a BattleUnit. Stopping it needs only the
        // BattleUnit, so it also runs after death.
        if (enable)
        {
            if (BattleUnit != null && !IsDead)
            {
                BattleUnit.StartMoraleIndication(
                    FearAndRageAnimation.AnimationType.ZombieSpecial);
            }
        }
        else
        {
            if (BattleUnit != null)
            {
                BattleUnit.StopMoraleIndication(
                    FearAndRageAnimation.AnimationType.ZombieSpecial);
            }
        }
    }
    
    protected override void Die()
    {
        base.Die();
        // Uses clipDeath, which Attacked may already have swapped to the "Empty" clip for a
        // disintegrated unit.
        StartCoroutine(CoDie(clipDeath));
        PlayDeathSound();
    }

    protected virtual void PlayDeathSound()
    {
        if (UnitsManager.IsBigZombie(CreatureType))
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.BigZombieDeath());
        else
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.CommonZombieDeath());
    }
    
    public override void SpawnerInitialization(Spawner.SpawnInfo info)
    {
        base.SpawnerInitialization(info);
        // The spawner's FromStartWave flag becomes waitingBeforeMoving.
        InitMeleeZombie(info.Team, info.RealType, info.BattleUnit, info.SpawnLookDirectionX,
            info.ResurrectFrom, info.FromStartWave, info.FromFinalWave);
    }
}
