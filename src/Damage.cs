/*
 * A mutable damage value made of a type, an integer amount and a crit chance. Clone gives an
 * independent copy, and each Load method overwrites one field from config.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Damage {

	private DamageType type;

	private int val;

	private float critChance;

	public Damage(DamageType type, int value, float critChance)
	{
		Type = type;
		Value = value;
		CritChance = critChance;
	}

	public DamageType Type
	{
		get {
			return type;
		}
		set {
			type = value;
		}
	}

	public int Value {
		get {
			return val;
		}
		set {
			val = value;
		}
	}

	public float CritChance {
		get {
			return critChance;
		}
		set {
			critChance = value;
		}
	}

	public Damage Clone()
	{
		Damage damage = new Damage(Type, Value, CritChance);
		return damage;
	}

	public void LoadConfigDamage(int value)
	{
		Value = value;
	}

	public void TryLoadConfigDamage(Dictionary<string, object> dict, string key)
	{
		object obj;
		if (dict.TryGetValue(key, out obj))
		{
			// The stored value must be a boxed long; any other boxed type throws on unboxing. A
			// missing key leaves Value unchanged.
			Value = (int)((long)obj);
		}
	}

	public void LoadConfigCrit(float critChance)
	{
		CritChance = critChance;
	}

	public bool CheckIfCritical()
	{
		return CritChance >= UnityEngine.Random.Range(0f, 1f);
	}
}
