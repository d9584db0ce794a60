/*
 * Builds one unit's battle stats from a template plus an optional upgrade bonus, which defaults to
 * an empty bonus, adding the bonuses to cloned damage and weapon objects rather than to the
 * template's own.
 */
using System.Linq;
using UnityEngine;

public class CreatureInstance
{
	/// <summary>
	/// natural is false for built things (a turret), isPlayerUnit false for objects of no side's
	/// army (the generator); both are kept as given.
	/// </summary>
	public CreatureInstance(CreatureTemplate template, UnitUpgradeManager.BonusBattle bonus = null, bool resurrectedUnit = false,
		bool natural = true, bool isPlayerUnit = true)
	{
		Natural = natural;
		IsPlayerUnit = isPlayerUnit;
		if (bonus == null) {
			bonus = new UnitUpgradeManager.BonusBattle();
		}

		Template = template;

		var haveShield = UnitAbilitiesManager.Instance.GetAbilitiesForUnit(template)
			.Any(ability => ability.Id == UnitAbilitiesManager.AbilityId.Shield);
		// With the MillionHP save flag, a z_cephalopoda gets the mission's HP and every other unit
		// 1000000, ignoring the bonus; otherwise HP is MaxHP plus bonus health.
		HealthPoints = new HealthPoints(Settings.Instance.LocalSave.MillionHP
				? template.UnitId == CreatureTemplate.CreatureType.z_cephalopoda
					? (int) GameController.Settings.Mission.HP
					: 1000000
				: template.MaxHP + bonus.Health,
			haveShield
				? template.MaxShield
				: BattleParams.Instance.ShieldSize);

		// Units with the Shield ability get their template's shield and start with it full; others
		// get the battle-wide ShieldSize, which is not filled here.
		if (haveShield)
		{
			HealthPoints.RestoreFullShield();
		}

		Morale = template.MoraleV2.InitialMoral;

		MeleeDamage = template.MeleeDamage.Clone();
		MeleeDamage.Value += bonus.MeleeDamage;
		MeleeDamage.CritChance += bonus.MeleeDamageCritChance;

		if (template.Weapon != null) {
			Weapon = template.Weapon.Clone();
			Weapon.Damage.Value += bonus.RangedDamage;
		}
		
		
		Speed = new CreatureSpeed();
		Speed.SetDefaultSpeed(template, bonus);

		Agility = template.Agility + bonus.Agility;
		Aggression = template.Aggression;
	}



	public CreatureTemplate Template { get; private set; }
	public HealthPoints HealthPoints { get; set; }
	public int Morale { get; set; }
	public Damage MeleeDamage { get; set; }
	public Weapon Weapon { get; set; }
	public CreatureSpeed Speed { get; set; }
	public int Agility { get; set; }
	public int Aggression { get; internal set; }
	public bool Natural { get; private set; }
	public bool IsPlayerUnit { get; private set; }
}
