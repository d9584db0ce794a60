/*
 * Snapshots the stats that effects change on a live unit and writes them back later: aggression,
 * agility, melee damage and crit, melee reach, freeze resistance and custom speed. Save must come
 * before Restore, or Restore writes zeros and a null speed. Each Save replaces the previous
 * snapshot.
 */
using UnityEngine;

public class UnitState {

	private int restoreAgression;

	private int restoreAgility;

	private float restoreMovePPS;

	private int restoreDamage;

	private float restoreCrit;

	private float restoreMeleeZoneX;

	private float restoreMeleeZoneZ;

	private bool restoreHaveResistForFreezeDebuff;

	private float? restoreCustomSpeed;

	public UnitState()
	{
	}

	public void Save(CommonUnitBehaviour unit)
	{
		CreatureInstance creature = unit.Creature;
		UnitTargeter targeter = unit.Targeter;
		restoreAgression = creature.Aggression;
		restoreAgility = creature.Agility;
		// Copies the numbers rather than the Damage object, so later edits to MeleeDamage do not
		// change the snapshot.
		restoreDamage = creature.MeleeDamage.Value;
		restoreCrit = creature.MeleeDamage.CritChance;
		restoreMeleeZoneX = targeter.MeleeZoneX;
		restoreMeleeZoneZ = targeter.MeleeZoneZ;
		restoreHaveResistForFreezeDebuff = unit.HaveResistForFreezeDebuff;
		restoreCustomSpeed = creature.Speed.CustomSpeed;
	}

	public void Restore(CommonUnitBehaviour unit)
	{
		CreatureInstance creature = unit.Creature;
		UnitTargeter targeter = unit.Targeter;
		creature.Aggression = restoreAgression;
		creature.Agility = restoreAgility;
		creature.MeleeDamage.Value = restoreDamage;
		creature.MeleeDamage.CritChance = restoreCrit;
		targeter.MeleeZoneX = restoreMeleeZoneX;
		targeter.MeleeZoneZ = restoreMeleeZoneZ;
		unit.HaveResistForFreezeDebuff = restoreHaveResistForFreezeDebuff;
		// Speed goes back through SetCustomSpeed with the saved value, which may be null.
		unit.Creature.Speed.SetCustomSpeed(restoreCustomSpeed);
	}

}
