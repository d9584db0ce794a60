/*
 * Lowers an undead zombie's health after each resurrection according to a per-type table. The
 * percentage of max HP is 1 - ResurrectCounter × DeathDebuff, floored at HpPercentMin, and never
 * less than 1 HP; any type missing from the table throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UndeadBehaviour : ZombieBehaviour
{
	private class ResurrectData
	{
		public float DeathDebuff { get; private set; }

		public float HpPercentMin { get; private set; }

		public ResurrectData(float deathDebuff, float minHpPercent)
		{
			DeathDebuff = deathDebuff;
			HpPercentMin = minHpPercent;
		}
	}

	/// <summary>
	/// Only z_undead and z_soldier have entries; both floor at 1% of max HP.
	/// </summary>
	private static readonly Dictionary<CreatureTemplate.CreatureType, ResurrectData> UnitsDebuff;

	protected override void ResurrectActions()
	{
		base.ResurrectActions();
		if (!UnitsDebuff.ContainsKey(CreatureType))
		{
			throw new Exception("Undead debuff options missing: " + CreatureType);
		}
		ResurrectData d = UnitsDebuff[CreatureType];
		// For z_soldier, counter 1 gives 0.5; counter 2 gives 0, which is raised to 0.01, so with
		// max HP 200 the unit comes back with 2 HP.
		float newPercent = 1f - (float)ResurrectCounter * d.DeathDebuff;
		if (newPercent < d.HpPercentMin)
		{
			newPercent = d.HpPercentMin;
		}
		int beforeResurrectHP = Mathf.RoundToInt((float)Creature.HealthPoints.Max * newPercent);
		if (beforeResurrectHP < 1)
		{
			beforeResurrectHP = 1;
		}
		// The health bar's animation is suppressed only for the duration of this drop.
		HealthBar.NoAnimationFlags.Add(FxHealthBar.NoAnimationReasons.Undead);
		Creature.HealthPoints.Subtract(Creature.HealthPoints.Current - beforeResurrectHP);
		HealthBar.NoAnimationFlags.Remove(FxHealthBar.NoAnimationReasons.Undead);
	}

	static UndeadBehaviour()
	{
		Dictionary<CreatureTemplate.CreatureType, ResurrectData> debuffs = new Dictionary<CreatureTemplate.CreatureType, ResurrectData>();
		debuffs.Add(CreatureTemplate.CreatureType.z_undead, new ResurrectData(0.2f, 0.01f));
		debuffs.Add(CreatureTemplate.CreatureType.z_soldier, new ResurrectData(0.5f, 0.01f));
		UnitsDebuff = debuffs;
	}
}
