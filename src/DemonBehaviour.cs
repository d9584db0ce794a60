/*
 * Gives the zombie a corpse-eating move that charges its next attack. During rest it may play a
 * suck clip when corpses exist and no charge is held. That clip's animation event puts an effect
 * on every corpse, adds a bonus per corpse to extraDamage, fades the corpses and sets
 * hasMegahitCharge. The next attack spends the charge on a megahit clip; its successive animation
 * events spawn explosions of rising strength that deal melee damage plus extraDamage and ignore
 * the demon's own team.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DemonBehaviour : ZombieBehaviour
{
	protected override void CustomZombieInit()
	{
		base.CustomZombieInit();
		this.clipSuck = this.BattleUnit.GetClip(ClipData.HashSuck);
		this.clipMegahit = this.BattleUnit.GetClip(ClipData.HashMegahit);
	}


	protected override IEnumerator CoRest()
	{
		// Random.Range(0, 100) yields 0 to 99, so SpecialActionProbability works as a percent: at
		// 30, about 30 of every 100 eligible rests become a suck. Otherwise the base rest runs.
		if (this.CanSuck() && UnityEngine.Random.Range(0, 100) < this.Creature.Template.SpecialActionProbability)
		{
			IEnumerator enumerator = this.CoSuck();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
			yield break;
		}

		IEnumerator enumerator2 = base.CoRest();
		while (enumerator2.MoveNext())
		{
			yield return enumerator2.Current;
		}
		yield break;
	}

	protected override IEnumerator CoAttack()
	{
		if (this.hasMegahitCharge)
		{
			// Clearing the charge before the megahit lets CanSuck allow another feed on later
			// rests.
			this.hasMegahitCharge = false;
			IEnumerator enumerator = this.CoMegahit();
			while (enumerator.MoveNext())
			{
				object obj = enumerator.Current;
				yield return obj;
			}
		}
		else
		{
			IEnumerator enumerator2 = base.CoAttack();
			while (enumerator2.MoveNext())
			{
				object obj2 = enumerator2.Current;
				yield return obj2;
			}
		}
		yield break;
	}

	private bool CanSuck()
	{
		return !this.hasMegahitCharge && GameController.Instance.CorpseManager.HasCorpses;
	}

	private IEnumerator CoSuck()
	{
		SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
		{
			m.PlayDemonEating(this.BattleUnit.AudioSource);
		});
		IEnumerator enumerator = base.CoPlayClipOnce(this.clipSuck, new BattleUnit.AnimationEventDelegate(this.OnSuckEvent));
		while (enumerator.MoveNext())
		{
			object obj = enumerator.Current;
			yield return obj;
		}
		yield break;
	}

	private void OnSuckEvent()
	{
		UnityEngine.Object.Instantiate<FxDustExplosion>(GameController.Instance.BattleEffects.FxDustExplosion, base.transform.position, Quaternion.identity);
		// Corpses are checked again because they may be gone between CoRest's check and this
		// animation event; with none left, no charge is granted.
		if (GameController.Instance.CorpseManager.HasCorpses)
		{
			this.hasMegahitCharge = true;
			UnitDataScriptableObject unitDataScriptableObject = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(this.CreatureType);

			string animatorName = this.CreatureType + "_effect";

			// Picks the effect animator named after the creature type plus "_effect", ignoring
			// case.
			RuntimeAnimatorController animCont = unitDataScriptableObject.Animators.Find
			(p =>  animatorName.Equals(p.name, StringComparison.OrdinalIgnoreCase));

				CorpseManager corpseManager = GameController.Instance.CorpseManager;
				IEnumerable<Vector3> corpsePositions = corpseManager.GetCorpsePositions();
				using (IEnumerator<Vector3> enumerator = corpsePositions.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Vector3 vector = enumerator.Current;
						AnimatedBattleFx animatedBattleFx =
							UnityEngine.Object.Instantiate<AnimatedBattleFx>(GameController.Instance.BattleEffects.AnimatedBattleFx);
						animatedBattleFx.transform.SetParent(GameController.Instance.EffectsParent, false);
						animatedBattleFx.transform.localPosition = vector;
						animatedBattleFx.Init(animCont, new Vector3(0f, -8f, -0.01f));
						// Each corpse adds DemonBonusDmg once; with 3 corpses and a bonus of 5,
						// extraDamage grows by 15.
						this.extraDamage += BattleParams.Instance.DemonBonusDmg;
					}
				}
			corpseManager.FadeAllCorpses();
		}
	}

	private IEnumerator CoMegahit()
	{
		this.explosionStrength = 1;
		IEnumerator enumerator = base.CoPlayClipOnce(this.clipMegahit, new BattleUnit.AnimationEventDelegate(this.OnMegahitAnimEvent));
		while (enumerator.MoveNext())
		{
			object obj = enumerator.Current;
			yield return obj;
		}
		yield break;
	}

	private void OnMegahitAnimEvent()
	{
		// Only the first event of a megahit adds the dust effect; strength then runs 1, 2, 3 and
		// so on across events, and CoMegahit resets it to 1.
		if (this.explosionStrength == 1)
		{
			UnityEngine.Object.Instantiate<FxDustExplosion>(GameController.Instance.BattleEffects.FxDustExplosion, base.transform.position, Quaternion.identity);
		}
		int strength;
		this.explosionStrength = (strength = this.explosionStrength) + 1;
		this.SpawnExplosion(strength);
	}

	private void SpawnExplosion(int strength)
	{
		DamageExplosion damageExplosion = UnityEngine.Object.Instantiate<DamageExplosion>(GameController.Instance.Explosions.DamageExplosion);
		damageExplosion.transform.position = XYZ;
		// Damage is the template's melee damage plus all extraDamage gathered so far, which
		// nothing in this class resets.
		int num = this.Creature.Template.MeleeDamage.Value + this.extraDamage;
		DamageExplosion.ExplosionInfo explosionInfo = new DamageExplosion.ExplosionInfo(strength, this, num)
		{
			IgnoreTeam = new UnitTeam?(this.Team)
		};
		damageExplosion.InitUnitExplosion(explosionInfo);
	}

	private int clipSuck;

	private int clipMegahit;

	private bool hasMegahitCharge;

	private int extraDamage;

	private int explosionStrength = 1;
}
