using UnityEngine;
using System.Collections;

/// <summary>
/// Runs slow toward a target, charges, strikes once and then kills itself.
/// </summary>
public class KamikazeBehaviour : WitchBehaviour
{
	#region FIELDS & PROPERTIES

	private int clipTargetSelected;
	private bool suicideTrigger;

	#endregion

	#region ZombieBehaviour IMPLEMENTATION

	protected override void CustomZombieInit ()
	{
		// Fight animations.

		clipTargetSelected = BattleUnit.GetClip (ClipData.HashTargetSelected);

		ClipRunSlow = BattleUnit.GetClip (ClipData.HashMove);
		ClipRunFast = BattleUnit.GetClip (ClipData.HashMove2);

		SpeedSlowPPS = UnitRandomizer.GetRandomizedMoveSpeed (Creature.Speed.DefaultSpeed, false);
		// Fast speed is 24 times the default before randomizing; it is only switched on by Cry.
		SpeedFastPPS = UnitRandomizer.GetRandomizedMoveSpeed (Creature.Speed.DefaultSpeed * 24f, false);

		// Rest state - slow & run to target.

		this.BattleUnit.SpriteScale = new Vector3 ((float)Targeter.MoveDirectionX, 1, 1);
		Slow ();

		BattleUnit.PlayClip (ClipRunSlow, null);

		IgnoreRunToBase = false;
		CanWalk = true;
	}

	protected override void Cry ()
	{
		// When hitting an enemy: Just set fast speed.

		base.IsRunningFast = true;
		base.Creature.Speed.SetCustomSpeed (SpeedFastPPS);
	}

	protected override IEnumerator CoAttack ()
	{
		// Melee attack.

		this.IsNextAttackCritical = Creature.MeleeDamage.CheckIfCritical ();
		Attack (IsNextAttackCritical);

		// Self Kill!

		suicideTrigger = true;
		base.MakeFatalDamage (this);
		yield break;
	}

	protected override void Die ()
	{
		// No death animation for Kamikaze.

		if (suicideTrigger) {
			MarkDisintegrated ();
		}

		base.Die ();
	}

	protected override IEnumerator CoTargetFound ()
	{
		// Charge XX frames before Explosion.

		if (IsDead == false)
		{
			SoundManager.Instance.TryPlayOn<SoundsBattle> (m => m.PlayKamikazeCharge (BattleUnit.AudioSource));

			// NOTE: Fired when "this.Target.IsDead == true" - must die in same time.
			//		 Target may be destroyed during animation, but assert in BattleUnit.PlayClip().

			BattleUnit.PlayClip (clipTargetSelected, null);

			// Exits early if the unit dies mid-charge, so the coroutine never waits on a clip for
			// a dead unit.
			while (IsDead == false && BattleUnit.IsClipEnded == false)
			{
				yield return WaitFor.FixedUpdate;
			}
		}
	}

	protected override void SpawnDamageText (int dmg, DamageType dmgType, bool isCritical, ICommonBehaviour dealer)
	{
		// "Disintegrated" doesn't show any Zombie's name (#2063).

		if ((dealer as KamikazeBehaviour) == this) {
			return;
		}
		base.SpawnDamageText (dmg, dmgType, isCritical, dealer);
	}

	#endregion
}
