/*
 * Sets up and drives a human combat unit. On spawn it picks upgrade bonuses: for the right team in
 * PvP they come from the enemy deck, otherwise from the upgrade manager. It then builds the
 * creature instance, caches the animation clip ids and hooks the unit into the targeter, the mover
 * and the unit register. Coroutines for melee attacks, moving to targets, resurrecting and
 * stepping off the bus way run nested enumerators by hand, yielding each inner value in turn.
 * Incoming damage runs through resist and critical doubling before it reaches health and can end
 * in Die. One speech balloon at a time is kept in a field, and heal particles are created on first
 * heal and stopped on death or disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class CommonHumanBehaviour : CommonUnitBehaviour, NoiseManager.INoiseEntity
{
	protected IEnumerator CustomMainLoopAction
	{
		get;
		set;
	}

	protected int ClipMove
	{
		get;
		set;
	}

	protected int ClipResurrect
	{
		get;
		private set;
	}

	protected int ClipDeath
	{
		get;
		set;
	}

	protected bool IsMovingAwayFromBusWay
	{
		get
		{
			// True once fixedTime reaches the scheduled start and the move has not finished.
			// Setting true schedules the start 0 to 0.3 s ahead, so setting it at 5.0 with a draw
			// of 0.2 makes this true from 5.2. Setting false stores MaxValue, which keeps it
			// false.
			return !DidMoveAwayFromBusWay && Time.fixedTime >= this.moveAwayStartTime;
		}
		private set
		{
			if (value)
			{
				float num = UnityEngine.Random.Range(0f, 0.3f);
				this.moveAwayStartTime = Time.fixedTime + num;
			}
			else
			{
				this.moveAwayStartTime = float.MaxValue;
			}
		}
	}

	protected bool DidMoveAwayFromBusWay
	{
		get;
		private set;
	}

	public bool IsMoraleLow
	{
		get;
		private set;
	}

	protected FxBalloon Balloon
	{
		get
		{
			return this.balloon;
		}
	}

	NoiseManager.NoiseEmitter NoiseManager.INoiseEntity.NoiseEmitter
	{
		get;
		set;
	}

	public override void SpawnerInitialization(Spawner.SpawnInfo info)
	{
		base.SpawnerInitialization(info);
		this.InitHuman(info);
	}

	public virtual void InitHuman(Spawner.SpawnInfo info)
	{
		UnitTeam team = info.Team;
		CreatureTemplate.CreatureType realType = info.RealType;
		BattleUnit battleUnit = info.BattleUnit;
		int spawnLookDirectionX = info.SpawnLookDirectionX;
		CreatureTemplate.CreatureType resurrectFrom = info.ResurrectFrom;
		base.Init(team);
		string str = realType.ToString();
		// The counter is static, so it is shared by every human unit, and it is pre-incremented:
		// the first unit gets suffix 1, the next 2, and so on.
		base.name = str + "_" + (++CommonHumanBehaviour.nameGenerator);
		this.SpawnLookDirectionX = spawnLookDirectionX;
		this.ResurrectFrom = resurrectFrom;
		this.BattleUnit = battleUnit;
		UnitUpgradeManager.BonusBattle bonusBattle;
		// The enemy deck must hold an entry of realType, because First throws when nothing
		// matches.
		if (GameController.Settings.Mode == GameController.Mode.PvP && team == UnitTeam.Right)
		{
			bool isMeleeUnit = UnitsManager.Instance.GetCreature(realType).IsMeleeUnit;
			PVPUnit pvpunit = (from x in GameController.Settings.PVPSettings.CurrentEnemy.Deck
			where x.CreatureType == realType
			select x).First<PVPUnit>();
			UnitUpgradeManager.BonusTotal bonusTotal = new UnitUpgradeManager.BonusTotal();
			bonusTotal.SetValue(UnitUpgradeManager.UpgradeType.Health, (int)pvpunit.HealthBonus);
			bonusTotal.SetValue(UnitUpgradeManager.UpgradeType.Fortune, (int)pvpunit.LuckBonus);
			// The attack bonus goes to the Melee or the Ranged upgrade type, whichever fits the
			// creature template.
			bonusTotal.SetValue((isMeleeUnit ? UnitUpgradeManager.UpgradeType.Melee : UnitUpgradeManager.UpgradeType.Ranged), (int)pvpunit.AttackBonus);
			UnitUpgradeManager.UnitUpgradeRecord unitUpgradeRecord = new UnitUpgradeManager.UnitUpgradeRecord();
			// The deck bonuses become one gained rank on a fresh record, and the battle bonus is
			// then read from that record, as for other units.
			unitUpgradeRecord.GainNextRank(bonusTotal);
			bonusBattle = new UnitUpgradeManager.BonusBattle();
			bonusBattle.SetFromUpgradeRecord(unitUpgradeRecord);
		}
		else
		{
			bonusBattle = UnitUpgradeManager.Instance.GetBonusBattle(realType);
		}
		// A ResurrectCounter above zero marks this creature instance as resurrected.
		this.Creature = new CreatureInstance(UnitsManager.Instance.GetCreature(realType), bonusBattle, info.ResurrectCounter > 0);
		this.BattleUnit.TrackSpeed(this.Creature.Speed);
		this.ClipResurrect = this.BattleUnit.GetClip(ClipData.HashSpawn);
		this.ClipIdle = this.BattleUnit.GetClip(ClipData.HashIdle);
		this.ClipMove = this.BattleUnit.GetClip(ClipData.HashMove);
		this.clipMeleeLoopStart = this.BattleUnit.GetClip(ClipData.HashMeleeLoopStart);
		this.clipMeleeLoop = this.BattleUnit.GetClip(ClipData.HashMeleeLoop);
		this.clipDeath = this.BattleUnit.GetClip(ClipData.HashDeath);
		this.Type = UnitType.Human;
		this.Randomizer = UnitRandomizer.Create(this);
		this.CreateHealthBar();
		if (this.Creature.Weapon != null)
		{
			// With int arguments Random.Range excludes the upper bound, so each unit's weapon
			// range shifts by -15 to +15.
			this.Creature.Weapon.RangeRadius += UnityEngine.Random.Range(-15, 16);
			this.Creature.Weapon.CheckSandstormDebuff();
		}
		this.InitAnimationClips();
		// Only the Left team faces +1; any other team gets -1. The same sign mirrors the sprite
		// and is passed to the targeter.
		int scaleX = (this.Team != UnitTeam.Left) ? -1 : 1;
		this.BattleUnit.SpriteScale = new Vector3((float)scaleX, 1f, 1f);
		CreatureTemplate.ApplyAnimOffsetY(realType, this.BattleUnit.Animator.transform);
		this.Targeter.Init(scaleX, this, this.GetTargets(), info.FindsTargetsEverywhere, this.Creature.Template.AoeRadius, this.Creature.Template.AoeHalfRadiusZ);
		// The fire zone tracker goes to the mover only when HaveIdle is true and the fire resist
		// is below 1; otherwise the mover gets null.
		FireZonesTracker fireZonesTracker = (!this.HaveIdle || !(this.Creature.Template.DamageResist.GetResist(DamageType.Fire) < 1f)) ? null : GameController.Instance.FireZonesTracker;
		this.UnitMover.Init(this, this.Targeter, fireZonesTracker);
		GameController.Instance.UnitRegister.RegisterUnit(this);
		this.BattleUnit.PlayClip(this.ClipMove, null);
		if (SandEffect.Active)
		{
			// Subscribing rechecks the sandstorm slowdown every time the move direction is set,
			// and the direct call covers the current direction.
			this.Targeter.MoveDirectionSetEvent += base.CheckSlowdownBySandstorm;
			base.CheckSlowdownBySandstorm();
		}
	}

	public override IEnumerable<ICommonBehaviour> GetTargets()
	{
		return this.Targeter.GetHumanTargets();
	}

	protected IEnumerator CoResurrect()
	{
		// Runs only for units spawned from another creature type. The health bar stays hidden
		// until the resurrect animation finishes.
		if (this.ResurrectFrom != CreatureTemplate.CreatureType.None)
		{
			this.HealthBar.HiddenByPreparing = true;
			this.ResurrectActions();
			IEnumerator resurrect = this.ProcessResurrect(this.ClipResurrect);
			while (resurrect.MoveNext())
			{
				yield return resurrect.Current;
			}
			this.HealthBar.HiddenByPreparing = false;
		}
		yield break;
	}

	protected virtual IEnumerator CoAttackMelee(ICommonBehaviour meleeTarget, int clipWait)
	{
		// Two paths follow. Units with a loop-start clip play it, then loop the melee clip while
		// the target stays in the zone. Other units wait, roll a critical and play one attack
		// clip. OnMeleeAttackTriggered deals the damage on animation events, so each exit clears
		// the delegate.
		IEnumerator setTarget = this.CoSetTarget(meleeTarget, clipWait);
		while (setTarget.MoveNext())
		{
			yield return setTarget.Current;
		}
		base.IsAttackingMeleeTarget = true;
		// A clip id of 0 is treated as "no such clip".
		if (this.clipMeleeLoopStart == 0)
		{
			IEnumerator beforeAttack = this.CoBeforeMeleeAttack(clipWait);
			while (beforeAttack.MoveNext())
			{
				yield return beforeAttack.Current;
			}
		}
		// The waits above can outlast either unit, so both are checked again before the swing
		// starts.
		if (base.IsDead || this.Target.IsDead)
		{
			yield break;
		}
		this.SpawnBalloon((!UnitsManager.IsHumanPerson(this.CreatureType)) ? UnitReplics.ReplicType.BanditMeleeSwing : UnitReplics.ReplicType.HumanMeleeSwing, false);
		if (this.clipMeleeLoopStart != 0)
		{
			int clip = this.clipMeleeLoopStart;
			this.BattleUnit.PlayClip(clip, new BattleUnit.AnimationEventDelegate(this.OnMeleeAttackTriggered));
			do
			{
				if (base.IsDead || this.Target == null || this.Target.IsDead)
				{
					this.BattleUnit.ClearEventDelegate(clip);
					yield break;
				}
				yield return WaitFor.FixedUpdate;
			}
			while (!this.BattleUnit.IsClipEnded);
			this.BattleUnit.ClearEventDelegate(clip);
			clip = this.clipMeleeLoop;
			this.BattleUnit.PlayClip(clip, new BattleUnit.AnimationEventDelegate(this.OnMeleeAttackTriggered));
			// The looping clip keeps triggering hits until this unit dies, the target dies or is
			// gone, or the target leaves the melee zone widened by ExtraMoveX.
			while (!base.IsDead && this.Target != null && !this.Target.IsDead && this.Targeter.IsTargetInMeleeZone(this.Target, base.ExtraMoveX))
			{
				yield return WaitFor.FixedUpdate;
			}
			this.BattleUnit.ClearEventDelegate(clip);
		}
		else
		{
			// The critical is rolled once before the clip plays, so GetMeleeClip and the hit
			// callback both see the same flag.
			this.IsNextAttackCritical = this.Creature.MeleeDamage.CheckIfCritical();
			if (this.IsNextAttackCritical)
			{
				SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle s)
				{
					s.SpecialMeleeHit(this, this.BattleUnit.AudioSource);
				});
			}
			IEnumerator attack = this.CoPerformNonLoopMeleeAttack();
			while (attack.MoveNext())
			{
				yield return attack.Current;
			}
		}
		yield break;
	}

	protected bool IsNeedCriticalAttack()
	{
		return this.ClipMeleeCritical != 0 && this.IsNextAttackCritical;
	}

	protected virtual int GetMeleeClip()
	{
		int result;
		if (this.ClipMeleeCritical != 0 && this.IsNextAttackCritical)
		{
			result = this.ClipMeleeCritical;
		}
		else
		{
			result = base.GetRandomMeleeAttackClip();
		}
		return result;
	}

	protected virtual IEnumerator CoPerformNonLoopMeleeAttack()
	{
		int clip = this.GetMeleeClip();
		this.BattleUnit.PlayClip(clip, new BattleUnit.AnimationEventDelegate(this.OnMeleeAttackTriggered));
		// The do-while waits at least one fixed update. A dead unit waits one more frame and
		// leaves before the clip ends, and the delegate is cleared either way.
		do
		{
			if (this.IsDead)
			{
				yield return WaitFor.FixedUpdate;
				break;
			}
			yield return WaitFor.FixedUpdate;
		}
		while (!this.BattleUnit.IsClipEnded);
		this.BattleUnit.ClearEventDelegate(clip);
		yield break;
	}

	private IEnumerator CoWaitAfterTargetChanged(ICommonBehaviour newTarget, int clipIdle)
	{
		// The pause after a target change applies only to units without a loop-start melee clip.
		if (this.clipMeleeLoopStart == 0)
		{
			IEnumerator part1 = this.CoWaitAfterTargetChangedPart1(newTarget, clipIdle);
			while (part1.MoveNext())
			{
				yield return part1.Current;
			}
			if (!this.IsDead && !newTarget.IsDead)
			{
				IEnumerator part2 = this.CoWaitAfterTargetChangedPart2(newTarget, clipIdle);
				while (part2.MoveNext())
				{
					yield return part2.Current;
				}
			}
		}
		yield break;
	}

	protected virtual IEnumerator CoWaitAfterTargetChangedPart1(ICommonBehaviour newTarget, int clipIdle)
	{
		// Agility acts as the percent chance to skip the idle pause. The roll is 0 to 99, so with
		// agility 30 the rolls 0 to 29 skip and 30 to 99 idle. Agility 0 always idles, and 100 or
		// more never does. The idle ends early if the new target dies.
		int num = this.Agility;
		int num2 = UnityEngine.Random.Range(0, 100);
		if (num <= num2)
		{
			IEnumerator idle = this.CoIdle(clipIdle, () => newTarget.IsDead);
			while (idle.MoveNext())
			{
				yield return idle.Current;
			}
		}
		yield break;
	}

	private IEnumerator CoWaitAfterTargetChangedPart2(ICommonBehaviour newTarget, int clipIdle)
	{
		// With Agility 0 the idle clip repeats until this unit or the new target dies.
		while (this.Agility == 0)
		{
			IEnumerator playOnce = this.CoPlayClipOnce(clipIdle, null);
			while (playOnce.MoveNext())
			{
				yield return playOnce.Current;
			}
			if (this.IsDead || newTarget.IsDead)
			{
				break;
			}
		}
		yield break;
	}

	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		if (this.IsDead)
		{
			return false;
		}
		if (this.IsImmortal)
		{
			return false;
		}
		// Resist is applied first and the critical doubling after it, so damage 10 resisted to 7
		// becomes 14. The blood splash and critical text appear only when the result is positive.
		bool isCritical = options.TryGet(AttackOption.Critical, false, true);
		bool flag = options.TryGet(AttackOption.DenySpawnDamageEffect, false, true);
		bool flag2 = base.NeedSparkSpawn(dmgType);
		int num = base.ApplyResistToDamage(dealer, dmgType, damage);
		if (options.TryGet(AttackOption.PlaySound, true, true))
		{
			if (dmgType == DamageType.Poison)
			{
				SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
				{
					m.PoisonDamage(this.BattleUnit.AudioSource);
				});
			}
			else if (dmgType == DamageType.Range)
			{
				SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
				{
					m.RangeHit(dealer);
				});
			}
			else
			{
				SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
				{
					m.MeleeHit(isCritical, dealer);
				});
			}
		}
		if (isCritical)
		{
			num *= 2;
			if (num > 0)
			{
				this.SpawnBloodSplashAndCritText(dmgDirX);
			}
		}
		if (num > 0)
		{
			this.Creature.HealthPoints.Subtract(num, options.TryGet(AttackOption.DamagePastShield, false, true));
			base.SpawnDamageText(num, dmgType, isCritical, dealer);
		}
		if (!flag)
		{
			base.SpawnDamageEffect(dealer, dmgDirX, num, dmgType, flag2);
		}
		// The base handler receives the raw damage, not the resisted amount.
		base.Attacked(dealer, damage, dmgType, dmgDirX, options);
		// Returns true only when this hit killed the unit. A survivor may turn its move direction
		// toward the dealer, hence the negated direction.
		if (this.IsDead)
		{
			Events.Instance.RaiseUnitReceivedFatalDamage(this);
			this.Die();
			return true;
		}
		this.UnitMover.CheckChangeMoveDirByForcedTarget(-dmgDirX, dealer);
		return false;
	}

	protected override void Die()
	{
		// Death plays the cached death clip in a coroutine, adds a death balloon and stops any
		// heal particle emission.
		base.Die();
		SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
		{
			m.PlayHumanDeath(UnitsManager.GetGender(this.CreatureType));
		});
		base.StartCoroutine(this.CoDie(this.clipDeath));
		this.SpawnBalloon((!UnitsManager.IsHumanPersonOrUnCollectibleHuman(this.CreatureType)) ? UnitReplics.ReplicType.BanditDeath : UnitReplics.ReplicType.HumanDeath, false);
		this.healParticlesControler.StopMinToMaxEmit(this.healParticles);
	}

	public override void Heal(int healValue)
	{
		// Dead units ignore healing. The particle system is created on the first heal, parented
		// under the sprite 30 units up, and reused after that.
		if (this.IsDead)
		{
			return;
		}
		this.Creature.HealthPoints.Restore(healValue);
		if (this.healParticles == null)
		{
			this.healParticles = UnityEngine.Object.Instantiate<ParticleSystem>(GameController.Instance.BattleEffects.HealParticles, this.BattleUnit.SpriteContainer.transform, false);
			this.healParticles.transform.localPosition = new Vector3(0f, 30f, 1f);
		}
		this.healParticlesControler.EmitFromMaxToMin(this.healParticles, FxEmitRateController.EmitReason.UnitHeal);
	}

	protected virtual IEnumerator CoMoveTo(ICommonBehaviour target)
	{
		// Sets and waits on the target, then takes a single movement step, so callers repeat this
		// each loop.
		IEnumerator setTarget = this.CoSetTarget(target, this.ClipIdle);
		while (setTarget.MoveNext())
		{
			yield return setTarget.Current;
		}
		IEnumerator moveToTarget = this.CoMoveToTarget(target);
		while (moveToTarget.MoveNext())
		{
			yield return moveToTarget.Current;
		}
		yield break;
	}

	protected IEnumerator CoMoveToTarget(ICommonBehaviour target)
	{
		// When no intercept step is made, the unit idles for one fixed update. That coroutine is
		// yielded as an object here, not drained.
		if (this.UnitMover.MoveInterceptStep(target))
		{
			this.BattleUnit.PlayClipIfNotPlaying(this.ClipMove);
			yield return WaitFor.FixedUpdate;
		}
		else
		{
			yield return this.CoIdleForOneFixedUpdate();
		}
		yield break;
	}

	protected virtual IEnumerator CoIdleForOneFixedUpdate()
	{
		this.BattleUnit.PlayClipIfNotPlaying(this.ClipIdle);
		yield return WaitFor.FixedUpdate;
	}

	protected IEnumerator CoSetTarget(ICommonBehaviour target, int clipWait)
	{
		// The unit always turns toward the target. The change wait and the melee flag follow only
		// when SetTarget returns true.
		this.UnitMover.LookAt(target);
		if (this.SetTarget(target))
		{
			IEnumerator waitAfterTargetChanged = this.CoWaitAfterTargetChanged(target, clipWait);
			while (waitAfterTargetChanged.MoveNext())
			{
				yield return waitAfterTargetChanged.Current;
			}
			if (!this.IsDead && !target.IsDead && this.Targeter.IsTargetInMeleeZone(target, 0f))
			{
				this.IsAttackingMeleeTarget = true;
			}
		}
		yield break;
	}

	protected virtual IEnumerator CoMoveWithoutTarget()
	{
		// If no forward step is possible, the idle clip plays once instead.
		if (this.UnitMover.MoveForward())
		{
			this.BattleUnit.PlayClipIfNotPlaying(this.ClipMove);
			yield return WaitFor.FixedUpdate;
		}
		else
		{
			yield return this.CoPlayClipOnce(this.ClipIdle, null);
		}
		yield break;
	}

	protected virtual void OnMeleeAttackTriggered()
	{
		// Noise is emitted before the hit resolves. A true result from Attack picks a kill balloon
		// by target type; other target types get none.
		NoiseManager.NoiseEmitter noiseEmitter = ((NoiseManager.INoiseEntity)this).NoiseEmitter;
		if (noiseEmitter != null)
		{
			noiseEmitter.EmitNoise(this.Creature.Template.Noise);
		}
		bool flag = base.Attack(this.IsNextAttackCritical);
		if (flag)
		{
			if (this.Target.Type == UnitType.Zombie)
			{
				this.SpawnBalloon(UnitReplics.ReplicType.HumanMeleeKill, false);
			}
			else if (this.Target.Type == UnitType.Human)
			{
				this.SpawnBalloon(UnitReplics.ReplicType.BanditMeleeKill, false);
			}
		}
	}

	protected bool IsBanditLeavingBase()
	{
		// Non-bandits always return false. A right-team bandit counts once x reaches the spawner's
		// XPosUnderShooterFire or more, a left-team bandit once x is at or below it.
		if (UnitsManager.IsBandit(this.CreatureType))
		{
			float xposUnderShooterFire = GameController.Instance.GetTeam(this.Team).Spawner.XPosUnderShooterFire;
			if (this.Team == UnitTeam.Right)
			{
				if (this.XYZ.x >= xposUnderShooterFire)
				{
					return true;
				}
			}
			else if (this.XYZ.x <= xposUnderShooterFire)
			{
				return true;
			}
		}
		return false;
	}

	public void SpawnBalloon(UnitReplics.ReplicType replicType, bool ignoreCooldown = false)
	{
		// Skips while a balloon still exists (Unity's null check also treats a destroyed one as
		// null), during the cooldown unless ignoreCooldown is set, or when the replic text is
		// empty. The balloon sits at SpawnBarOffset, slightly in front on z.
		if (this.balloon != null || !FxBalloon.CanSpawnBalloon(ignoreCooldown))
		{
			return;
		}
		string replic = UnitReplics.Instance.GetReplic(replicType);
		if (string.IsNullOrEmpty(replic))
		{
			return;
		}
		FxBalloon fxBalloon = UnityEngine.Object.Instantiate<FxBalloon>(GameController.Instance.BattleEffects.FxBalloon);
		fxBalloon.transform.SetParent(this.BattleUnit.SpriteContainer.transform, false);
		fxBalloon.transform.localPosition = new Vector3(0f, this.SpawnBarOffset, -0.01f);
		fxBalloon.Text = replic;
		this.balloon = fxBalloon;
	}

	public virtual void MoveAwayFromBusWay()
	{
		// The safe band is z from 10 to 62. A unit already inside is marked done at once.
		// Otherwise a move is scheduled toward a random z inside the band, so a unit at z 70 might
		// aim for 40.
		float num = 10f;
		if (this.XYZ.z <= RoadTopAfterBusMoved && this.XYZ.z >= num)
		{
			this.DidMoveAwayFromBusWay = true;
		}
		else
		{
			this.IsMovingAwayFromBusWay = true;
			this.randomZAwayFromBusWay = UnityEngine.Random.Range(num, RoadTopAfterBusMoved);
		}
	}

	protected IEnumerator CoMoveAwayFromBusWay()
	{
		this.BattleUnit.PlayClipIfNotPlaying(this.ClipMove);
		// Each call makes one step toward a point offset by dz on z and by the same amount along
		// the move direction. From z 70 aiming at 40 while facing +1, the point is x+30, z-30. The
		// move ends once z is within 0.0001 of the goal.
		float num = this.randomZAwayFromBusWay - this.XYZ.z;
		float b = Mathf.Abs(num) * (float)this.Targeter.MoveDirectionX;
		Vector2 vector = this.XZ + new Vector2(b, num);
		this.UnitMover.MoveToXZ(vector.x, vector.y);
		if (Mathf.Abs(this.XYZ.z - this.randomZAwayFromBusWay) <= 0.0001f)
		{
			this.IsMovingAwayFromBusWay = false;
			this.DidMoveAwayFromBusWay = true;
		}
		yield return WaitFor.FixedUpdate;
	}

	protected override void OnMoralDebuffApplied(bool debuffApplied)
	{
		this.IsMoraleLow = debuffApplied;
		// The fear indication starts only during the Battle state; every other call stops it.
		if (debuffApplied && GameController.Instance.BattleState == GameController.State.Battle)
		{
			this.BattleUnit.StartMoraleIndication(FearAndRageAnimation.AnimationType.Fear);
		}
		else
		{
			this.BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Fear);
		}
	}

	protected override void OnDisable()
	{
		// Stops heal emission before the base disable runs.
		this.healParticlesControler.StopMinToMaxEmit(this.healParticles);
		base.OnDisable();
	}

	/// <summary>
	/// Upper z bound of the band that units step into when clearing the bus way.
	/// </summary>
	private const float RoadTopAfterBusMoved = 62f;

	private static int nameGenerator;

	private float randomZAwayFromBusWay;

	/// <summary>
	/// MaxValue means no move away from the bus way is scheduled.
	/// </summary>
	private float moveAwayStartTime = float.MaxValue;

	private FxBalloon balloon;

	private int clipMeleeLoopStart;

	private int clipMeleeLoop;

	private int clipDeath;

	/// <summary>
	/// One controller serves both the heal emission and its stop on death or disable.
	/// </summary>
	private FxEmitRateController healParticlesControler = new FxEmitRateController();

	private ParticleSystem healParticles;
}
