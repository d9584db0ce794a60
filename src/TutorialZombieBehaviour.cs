/*
 * Makes a zombie with Agility and Aggression set to zero after the normal zombie setup.
 */
using UnityEngine;

public class TutorialZombieBehaviour : ZombieBehaviour
{
	protected override void InitCommonZombie(UnitTeam team, CreatureTemplate.CreatureType creatureType, BattleUnit battleUnit, int spawnLookDirectionX, CreatureTemplate.CreatureType resFrom, bool waitingForHumansHire = false, bool fromFinalWave = false)
	{
		base.InitCommonZombie(team, creatureType, battleUnit, spawnLookDirectionX, resFrom);
		Creature.Agility = 0;
		Creature.Aggression = 0;
	}
}
