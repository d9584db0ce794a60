/*
 * Converts a PVP deck to and from a flat sequence of byte-sized values, using one of two record
 * layouts: two values per unit (type, position) or six (type, level, health, attack, luck,
 * position). In the six-value layout, Serialize takes level and bonuses from UnitUpgradeManager by
 * creature type, not from the PVPUnit itself. Deserialize reads a byte array in the same order and
 * builds PVPUnit objects. Both return null for an option outside the enum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

public class PVPUnitsSerializer
{
    public enum PVPUnitsSerializerOptions
    {
	OnlyPositions	    = 0,
	WithUpgradeRates    = 1
    }
    
    /// <summary>
    /// These are record sizes in values per unit; Deserialize steps through the array by these
    /// strides.
    /// </summary>
    private const int VPUFull = 6;//CreatureType - byte, UnitLevel - byte, HealthBonus - byte, AttackBonus - byte, LuckBonus - byte, Position - byte
    private const int VPUCompact = 2;//CreatureType - byte, Position - byte

    public PVPUnitsSerializer()
    {
    }
    public static JArray Serialize(List<PVPUnit> deck, PVPUnitsSerializerOptions option)
    {
	Debug.Log(string.Format("Serialize deck started with option {0}", option.ToString()));
	JArray serializedUnits = new JArray();
	switch (option)
	{
	    case PVPUnitsSerializerOptions.OnlyPositions:
		foreach (PVPUnit pvpUnit in deck)
		{
		    serializedUnits.Add((byte)pvpUnit.CreatureType);
		    serializedUnits.Add(pvpUnit.Position);
		    Debug.Log(string.Format("{0} serialized", pvpUnit.ToString()));
		}
		break;
	    case PVPUnitsSerializerOptions.WithUpgradeRates:
		foreach (PVPUnit pvpUnit in deck)
		{
		    UnitUpgradeManager.UnitUpgradeRecord record = UnitUpgradeManager.Instance.GetRecord(pvpUnit.CreatureType);
		    // The attack slot holds the Melee or Ranged upgrade total, depending on whether the
		    // creature is melee.
		    UnitUpgradeManager.UpgradeType attackType = (UnitsManager.Instance.GetCreature(pvpUnit.CreatureType).IsMeleeUnit) ? UnitUpgradeManager.UpgradeType.Melee : UnitUpgradeManager.UpgradeType.Ranged;
		    serializedUnits.Add((byte)pvpUnit.CreatureType);
		    // Each stat is cast to byte, matching the one-value-per-byte layout Deserialize reads.
		    serializedUnits.Add((byte)record.CurrentRank);
		    serializedUnits.Add((byte)record.GetTotalUpgrade(UnitUpgradeManager.UpgradeType.Health));
		    serializedUnits.Add((byte)record.GetTotalUpgrade(attackType));
		    serializedUnits.Add((byte)record.GetTotalUpgrade(UnitUpgradeManager.UpgradeType.Fortune));
		    serializedUnits.Add(pvpUnit.Position);

		    Debug.Log(string.Format("{0} serialized", pvpUnit.ToString()));
		}
		break;
	    default:
		Debug.LogError("Unknown option");
		return null;
	}
	Debug.Log("Serialize deck finished");
	return serializedUnits;
    }
    public static List<PVPUnit> Deserialize(byte[] serializedDeck, PVPUnitsSerializerOptions option)
    {
	Debug.Log(string.Format("Deserialize deck started with option {0}", option.ToString()));
	List<PVPUnit> deck = new List<PVPUnit>();
	switch (option)
	{
	    case PVPUnitsSerializerOptions.OnlyPositions:
		// Integer division drops a trailing partial record: 5 bytes give 2 units and the last byte
		// is ignored.
		for (int i = 0; i < serializedDeck.Length / VPUCompact; i++)
		{
		    CreatureTemplate.CreatureType creatureType = (CreatureTemplate.CreatureType)serializedDeck[i * VPUCompact];
		    byte position = serializedDeck[i * VPUCompact + 1];
		    deck.Add(new PVPUnit(
			creatureType,
			position
		    ));
		    Debug.Log(string.Format("{0} deserialized with params:{1}Position: {2}",
			creatureType,
			Environment.NewLine,
			position
		    ));
		}
		break;
	    case PVPUnitsSerializerOptions.WithUpgradeRates:
		// Unit i starts at index i * 6, so 13 bytes give units at 0 and 6 and the last byte is
		// never read.
		for (int i = 0; i < serializedDeck.Length / VPUFull; i++)
		{
		    CreatureTemplate.CreatureType creatureType = (CreatureTemplate.CreatureType)serializedDeck[i * VPUFull];
		    byte unitLevel = serializedDeck[i * VPUFull + 1];
		    byte healthBonus = serializedDeck[i * VPUFull + 2];
		    byte attackBonus = serializedDeck[i * VPUFull + 3];
		    byte luckBonus = serializedDeck[i * VPUFull + 4];
		    byte position = serializedDeck[i * VPUFull + 5];
		    deck.Add(new PVPUnit(
			creatureType,
			unitLevel,
			healthBonus,
			attackBonus,
			luckBonus,
			position
		    ));
		    Debug.Log(string.Format("{0} deserialized with params:{1}Lvl: {2}, Health: {3}, Attack: {4}, Luck: {5}, Position: {6}",
			creatureType,
			Environment.NewLine,
			unitLevel,
			healthBonus,
			attackBonus,
			luckBonus,
			position
		    ));
		}
		break;
	    default:
		Debug.LogError("Unknown option");
		return null;
	}
	Debug.Log("Deserialize deck finished");
	return deck;
    }
}
