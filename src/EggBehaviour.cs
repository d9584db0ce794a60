/*
 * Runs an egg that hatches spheres when hurt. Any HP loss sets requireSpawnSphere. The main loop
 * then plays the hatch clip, spawns a z_sphere, drops the shield and charges for EggChargeCooldown
 * seconds, after which the shield comes back. While shielded, ranged hits only show a damage
 * effect and deal nothing; while charging, every hit goes through the base handling.
 */
using System;
using System.Collections;
using UnityEngine;

public class EggBehaviour : ZombieBehaviour
{
	private int ClipIdleCharging { get; set; }

	protected override void CustomZombieInit()
	{
		base.CustomZombieInit();
		this.ClipIdleCharging = this.BattleUnit.GetClip(ClipData.HashIdleCharging);
		this.clipSpecial = this.ClipSpecial;
		this.BattleUnit.SetShieldEffects(true);
		this.Creature.HealthPoints.Subtracted += this.OnHpSubtracted;
	}

	private void OnHpSubtracted()
	{
		if (this.IsDead)
		{
			return;
		}
		this.requireSpawnSphere = true;
	}

	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		if (this.nowCharging)
		{
			return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
		}
		if (this.IsDead)
		{
			return false;
		}
		// Ranged damage returns false without touching HP; other damage types reach the base
		// handling even while the egg is shielded.
		if (dmgType == DamageType.Range)
		{
			bool flag = options.TryGet(AttackOption.DenySpawnDamageEffect, false, true);
			if (!flag)
			{
				this.SpawnDamageEffect(dealer, dmgDirX, 0, dmgType, true);
			}
			return false;
		}
		return base.Attacked(dealer, damage, dmgType, dmgDirX, options);
	}

	protected override IEnumerator CoMain()
	{
		IEnumerator enumerator = null;
		int dirX = 1;
		if (this.WaitingBeforeMoving)
		{
			// An egg that is waiting faces a random side: a dirX of -1 flips its sprite against
			// the move direction.
			dirX = ((UnityEngine.Random.Range(0, 2) != 0) ? 1 : -1);
		}
		this.BattleUnit.SpriteScale = new Vector3((float)((float)this.Targeter.MoveDirectionX * (float)dirX), 1f, 1f);
		while (!this.IsDead)
		{
			this.CheckTimelessWhileInMainCoroutine();
			float t = BattleParams.Instance.EggChargeCooldown;
			// Charging ends on the first loop pass after EggChargeCooldown seconds of fixed time
			// have passed since the last spawn; for example, a spawn at 10 with a cooldown of 5
			// ends charging after 15.
			if (this.nowCharging && this.previousSpawnTime + t < UnityEngine.Time.fixedTime)
			{
				this.BattleUnit.SetShieldEffects(true);
				this.nowCharging = false;
			}
			if (this.nowCharging)
			{
				enumerator = base.CoPlayClipOnce(this.ClipIdleCharging, null);
				while (enumerator.MoveNext())
				{
					object obj = enumerator.Current;
					yield return obj;
				}
			}
			else if (this.requireSpawnSphere)
			{
				SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
				{
					m.PlayHatching(this.BattleUnit.AudioSource);
				});
				enumerator = base.CoPlayClipOnce(this.clipSpecial, null);
				while (enumerator.MoveNext())
				{
					object obj2 = enumerator.Current;
					yield return obj2;
				}
				// If the egg died during the hatch clip, no sphere spawns and the flags stay as
				// they were.
				if (!this.IsDead)
				{
					this.requireSpawnSphere = false;
					this.nowCharging = true;
					this.BattleUnit.SetShieldEffects(false);
					this.SpawnSphere();
					this.previousSpawnTime = UnityEngine.Time.fixedTime;
				}
			}
			else
			{
				enumerator = base.CoPlayClipOnce(this.ClipIdle, null);
				while (enumerator.MoveNext())
				{
					object obj3 = enumerator.Current;
					yield return obj3;
				}
			}
		}
		yield break;
	}

	private void SpawnSphere()
	{
		// The sphere spawns at the egg's X, 0.01 lower in Z, facing its team's direction.
		GameController.Instance.ZombieSpawner.SpawnUnit(CreatureTemplate.CreatureType.z_sphere, this.XYZ.x, this.XYZ.z - 0.01f, Spawner.TeamToDir(this.Team), Colors.DefaultUnitColor, CreatureTemplate.CreatureType.None, 0, false, false, UnitRandomizer.Bonus.None);
	}

	protected override void PlayDeathSound()
	{
		SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
		{
			m.PlayEggDeath();
		});
	}

	protected override void Die()
	{
		// Unsubscribing first means the HealthPoints event no longer holds this handler once the
		// egg is dead.
		this.Creature.HealthPoints.Subtracted -= this.OnHpSubtracted;
		GameController.Instance.Explosions.SpawnAlienDeathExplosion(this.XYZ);
		base.Die();
	}

	private float previousSpawnTime = float.MinValue;

	private bool nowCharging;

	private bool requireSpawnSphere;

	private int clipSpecial;
}
