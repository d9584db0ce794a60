/*
 * Gives a zombie a chance to spend its rest turn on a special action that refills the shields of
 * nearby allied zombies. CoRest rolls against the template's probability and, on success, runs
 * CoSpecial, which plays the sneeze sound and the special clip with GiveShields as its callback.
 * GiveShields first spawns the dust, smoke and optional debug effects, then restores full shields
 * on every zombie of the same team within ShieldRadius.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class ShielderBehaviour : ZombieBehaviour
{
	/// <summary>
	/// Clip id read once in CustomZombieInit and replayed on each special action.
	/// </summary>
	private int clipSpecial;

	protected override void CustomZombieInit()
	{
		base.CustomZombieInit();
		BattleUnit.SetShieldEffects(true);
		clipSpecial = ClipSpecial;
	}

	protected override IEnumerator CoRest()
	{
		// Random.Range with ints excludes the upper bound, so the roll is 0..99; a probability of
		// 30 succeeds on 30 of 100 values.
		if (Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
		{
			yield return CoSpecial();
			// A successful special action replaces the normal rest for this turn.
			yield break;
		}
		yield return base.CoRest();
	}

	private IEnumerator CoSpecial()
	{
		SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
		{
			m.PlayShielderSneeze(BattleUnit.AudioSource);
		});
		yield return CoPlayClipOnce(clipSpecial, GiveShields);
	}

	private void GiveShields()
	{
		SpawnShieldEffects();
		IUnitRegister unitRegister = GameController.Instance.UnitRegister;
		foreach (ICommonBehaviour unit in unitRegister.GetUnits(Team))
		{
			// The shielder never shields itself.
			if (ReferenceEquals(unit, this))
			{
				continue;
			}
			ZombieBehaviour zombie = unit as ZombieBehaviour;
			if (ReferenceEquals(zombie, null))
			{
				continue;
			}
			// The distance is truncated to int, so with radius 40 a zombie 40.9 away still counts
			// as 40 and gets a shield.
			int distance = (int)Vector2.Distance(XZ, zombie.XZ);
			if (distance > BattleParams.Instance.ShieldRadius)
			{
				continue;
			}
			zombie.Creature.HealthPoints.RestoreFullShield();
		}
	}

	private void SpawnShieldEffects()
	{
		Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, base.transform.position, Quaternion.identity);
		int r = BattleParams.Instance.ShieldRadius;
		if (!Game.IsProduction && Settings.Instance.LocalSave.IsDebugEffectsOn)
		{
			// 0.707 is about 1/√2, so the diagonal crosses also sit r away from the centre, giving
			// eight marks on the shield circle.
			float a = (float)r * 0.707f;
			SpawnDebugCross(XYZ + new Vector3(r, 0f, 0f));
			SpawnDebugCross(XYZ + new Vector3(-r, 0f, 0f));
			SpawnDebugCross(XYZ + new Vector3(0f, 0f, r));
			SpawnDebugCross(XYZ + new Vector3(0f, 0f, -r));
			SpawnDebugCross(XYZ + new Vector3(a, 0f, a));
			SpawnDebugCross(XYZ + new Vector3(-a, 0f, -a));
			SpawnDebugCross(XYZ + new Vector3(-a, 0f, a));
			SpawnDebugCross(XYZ + new Vector3(a, 0f, -a));
		}
		for (int i = 0; i < 10; i++)
		{
			ShielderSmoke smoke = Instantiate(GameController.Instance.BattleEffects.ShielderSmokePrefab);
			smoke.transform.SetParent(GameController.Instance.EffectsParent, worldPositionStays: false);
			// The smoke starts 12 units below the unit's position.
			smoke.transform.localPosition = XYZ + new Vector3(0f, -12f, 0f);
			// r / 2 is integer division: a radius of 25 passes 12.
			smoke.Init(r / 2);
		}
	}

	private void SpawnDebugCross(Vector3 pos)
	{
		// The height is replaced by the sprite offset for this depth so the cross lines up with
		// sprites at that z.
		pos.y = ApplySpriteOffsetY.Get(pos.z);
		SpriteRenderer cross = Instantiate(GameController.Instance.BattleEffects.RedCrossPrefab);
		cross.transform.SetParent(GameController.Instance.EffectsParent, worldPositionStays: false);
		cross.transform.localPosition = pos;
		// The cross stays visible for 2 seconds, fades to transparent over 1 second, then its
		// object is destroyed.
		DOTween.ToAlpha(() => cross.color, delegate(Color c)
		{
			cross.color = c;
		}, 0f, 1f).SetDelay(2f).OnComplete(delegate
		{
			Object.Destroy(cross.gameObject);
		});
	}
}
