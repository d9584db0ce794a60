/*
 * Drives a flying zombie that picks a distant non-Support target and speeds up as it closes in.
 * When it reaches a unit, it turns that unit into z_offal and kills itself; against other targets
 * it makes one melee attack once in melee range and then kills itself. With no target it falls
 * back to resting or walking forward, and it is destroyed once it leaves the battlefield.
 */
using System;
using System.Collections;
using UnityEngine;

public class SphereBehaviour : ZombieBehaviour
{
	private const CreatureTemplate.CreatureType ConvertingPreyTo = CreatureTemplate.CreatureType.z_offal;

	private FxRotatingLight rotatingLight;

	/// <summary>
	/// Set just before the sphere kills itself, so PlayDeathSound stays silent for a suicide.
	/// </summary>
	private bool suicideTrigger;

	protected override void CustomZombieInit()
	{
		base.CustomZombieInit();
		Color color = new Color(1f, 1f, 1f, 0.6f);
		rotatingLight = Game.Instance.LightsStorage.SpawnLight(LightsStorage.Color.LightBlue, BattleUnit.AnimatorSprite.transform.parent, color);
		rotatingLight.transform.localPosition = new Vector3(2f, 15f, 0.01f);
	}

	private ICommonBehaviour FindDistantTarget()
	{
		Func<ICommonBehaviour, bool> unitsFilter = (ICommonBehaviour t) => t.Type != UnitType.Support;
		return Targeter.FindBestDistTargetForHumanAttacker(unitsFilter);
	}

	private IEnumerator MoveTo(ICommonBehaviour target)
	{
		// Movement waits while the unit is frozen; each call then moves for a single fixed step,
		// so CoMain re-checks the target every step.
		while (IsFrozen)
		{
			yield return WaitFor.FixedUpdate;
		}
		BattleUnit.PlayClipIfNotPlaying(ClipMove);
		if (target.Type == UnitType.Base)
		{
			UnitMover.MoveForward();
		}
		else
		{
			UnitMover.MoveToXZ(target.XYZ.x, target.XYZ.z);
		}
		yield return WaitFor.FixedUpdate;
	}

	protected override IEnumerator CoMain()
	{
		yield return CoBeforeMainLoop();
		while (!IsDead)
		{
			CheckTimelessWhileInMainCoroutine();
			if (Target != null && Target.IsDead)
			{
				ClearTarget();
			}
			bool isChanged = UnitMover.ApplyChangeMoveDirByForcedTarget();
			if (isChanged)
			{
				ClearTarget();
			}
			if (Target == null)
			{
				ICommonBehaviour distTarget = FindDistantTarget();
				if (distTarget != null)
				{
					SetTarget(distTarget);
					SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
					{
						m.PlaySphereAgression(BattleUnit.AudioSource);
					});
				}
			}
			if (Target != null)
			{
				Vector2 pos = Target.XZ;
				if (Target.Type == UnitType.Base)
				{
					// For a base target the near edge is used instead of its centre: moving left
					// (-1) aims at its Right edge.
					pos.x = ((Targeter.MoveDirectionX == -1) ? Target.Right : Target.Left);
				}
				float sqrDistance2 = (XZ - pos).sqrMagnitude;
				// Capping the squared distance at 10000 (distance 100) keeps the speed formula
				// below from going negative.
				if (sqrDistance2 > 10000f)
				{
					sqrDistance2 = 10000f;
				}
				if (Target is CommonUnitBehaviour targetUnit)
				{
					// A squared distance of 100 means contact within 10 units.
					if (sqrDistance2 <= 100f)
					{
						GameController.Instance.Explosions.SpawnSmallDeathExploson(targetUnit.XYZ);
						targetUnit.ConvertTo(CreatureTemplate.CreatureType.z_offal);
						suicideTrigger = true;
						MakeFatalDamage(this);
						break;
					}
				}
				else if (Targeter.IsTargetInMeleeZone(Target))
				{
					IsNextAttackCritical = Creature.MeleeDamage.CheckIfCritical();
					Attack(IsNextAttackCritical);
					suicideTrigger = true;
					MakeFatalDamage(this);
					break;
				}
				// Speed grows as the target nears: at distance 50, (10000 - 2500) / 20 = 375; at
				// 100 or more it is 0 and is raised to DefaultSpeed.
				float layer2SpeedK = (10000f - sqrDistance2) / 20f;
				if (layer2SpeedK < Creature.Speed.DefaultSpeed)
				{
					layer2SpeedK = Creature.Speed.DefaultSpeed;
				}
				Creature.Speed.SetCustomSpeed(layer2SpeedK);
				yield return MoveTo(Target);
				continue;
			}
			// With no target, the custom speed is cleared before resting or walking.
			Creature.Speed.SetCustomSpeed(null);
			if (CanRest && !NeedWalk())
			{
				yield return CoRest();
			}
			else
			{
				yield return CoWalk();
				if (IsAwayFromBattlefield())
				{
					Destroy();
					yield break;
				}
			}
		}
	}

	protected override IEnumerator CoWalk()
	{
		BattleUnit.PlayClip(ClipMove);
		// Walks forward until the move clip ends or the unit dies.
		while (!BattleUnit.IsClipEnded && !IsDead)
		{
			UnitMover.MoveForward();
			yield return WaitFor.FixedUpdate;
		}
	}

	protected override void PlayDeathSound()
	{
		if (!suicideTrigger)
		{
			SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
			{
				m.PlaySphereDeath();
			});
		}
	}

	protected override void Die()
	{
		// The sphere is marked disintegrated and its light hidden before the base death logic
		// runs.
		MarkDisintegrated();
		if (rotatingLight != null)
		{
			rotatingLight.Hide();
		}
		base.Die();
	}
}
