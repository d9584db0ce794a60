/*
 * Stores per-type resist and anti-resist fractions for a creature, returning 0 for any type never
 * set; ApplyResistToDamage combines the two.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageResist
{
	private Dictionary<DamageType, float> data = new Dictionary<DamageType, float>();
   private Dictionary<DamageType, float> antiResists = new Dictionary<DamageType, float>();

	public DamageResist()
	{
	}

	/// <summary>
	/// Anti-resist removes part of the resist, and any resist left removes at least 1 point.
	/// Example: damage 10, resist 0.6 and antiResist 0.5 give resist 0.3, so 3 is removed and 7
	/// returned. Damage 1 with resist 0.2 rounds to 0, is raised to 1, and returns 0. Both
	/// fractions must lie between 0 and 1.
	/// </summary>
	public static int ApplyResistToDamage(DamageType type, int damage, float resist, float antiResist)
	{
		ThrowUtils.ThrowIfNotBetween(0f, 1f, resist, string.Format("{0}: {1}", "invalid resist value", resist));
		ThrowUtils.ThrowIfNotBetween(0f, 1f, antiResist, string.Format("{0}: {1}", "invalid antiResist value", antiResist));
		resist -= resist * antiResist;
		if (resist < 0.0001f)
		{
			return damage;
		}
		int num = Mathf.RoundToInt((float)damage * resist);
		if (num == 0)
		{
			num = 1;
		}
		damage -= num;
		if (damage < 0)
		{
			damage = 0;
		}
		return damage;
	}

	public void SetResist(DamageType type, float amount)
	{
		data[type] = amount;
	}

	public void SetAntiResist(DamageType type, float amount)
	{
		antiResists[type] = amount;
	}

	public float GetResist(DamageType type)
	{
		float result = 0f;
		data.TryGetValue(type, out result);
		return result;
	}

	public float GetAntiResist(DamageType type)
	{
		float result = 0f;
		antiResists.TryGetValue(type, out result);
		return result;
	}

}
