/*
 * Holds one unit of a PVP deck (creature type, level, three bonuses and board position), read from
 * bytes and exposed as ints.
 */
using UnityEngine;

public class PVPUnit
{
    public PVPUnit(CreatureTemplate.CreatureType creatureType, byte unitLevel, byte healthBonus, byte attackBonus, byte luckBonus, byte position)
    {
	CreatureType = creatureType;
	UnitLevel = unitLevel;
	HealthBonus = healthBonus;
	AttackBonus = attackBonus;
	LuckBonus = luckBonus;
	Position = position;
    }
    /// <summary>
    /// The compact form leaves level and the three bonuses at 0.
    /// </summary>
    public PVPUnit(CreatureTemplate.CreatureType creatureType, byte position)
    {
	CreatureType = creatureType;
	Position = position;
    }

    public CreatureTemplate.CreatureType CreatureType { get; private set; }
    public int UnitLevel { get; private set; }
    public int HealthBonus { get; private set; }
    public int AttackBonus { get; private set; }
    public int LuckBonus { get; private set; }
    public int Position { get; private set; }
}
