/*
 * Splits three stats (attack, health, luck) into per-level increments of 1 to 3. The increments go
 * into rows 0, 1 and 2 of a 3 by level array, with one column per level.
 */
using System;

public static class UnitUpgradeInfoConverter
{
	/// <summary>
	/// Расчёт нового значения параметров юнита в зависимости от уровня и текущих значений параметров.
	/// </summary>
	public static int[ , ] Convert (int attack, int health, int luck, int level)
	{
		const string message = "Value is too large or too small.";
		// Bounds are inclusive, so levels 0 through 19 are accepted.
		ThrowIfNotBetween (level, 0, 19, message, "level");

		if (level == 0)
		{
			if (attack == 0 && health == 0 && luck == 0)
			{
				// Level 0 is valid only with all stats at 0 and yields a 3 by 0 array.
				var levelsForEmptyArray = new int[3, 0];
				return levelsForEmptyArray;
			}

			throw new ArgumentException ("Level is 0, but any stat isn't 0");
		}

		// Each stat must lie between level and 3 × level so that every column can hold a value
		// from 1 to 3.
		ThrowIfNotBetween (attack, level, level * 3, message, "attack");
		ThrowIfNotBetween (health, level, level * 3, message, "health");
		ThrowIfNotBetween (luck, level, level * 3, message, "luck");

		var newItemLevels = new int[3, level];
		FillArray (newItemLevels, attack, 0, level);
		FillArray (newItemLevels, health, 1, level);
		FillArray (newItemLevels, luck, 2, level);

		return newItemLevels;
	}

	/// <summary>
	/// Fills the row from the last column backward. It keeps the largest value, starting at 3, that
	/// leaves at least 1 per remaining column. Values never rise again, so the row never decreases
	/// left to right. For stat 5 at level 2, column 1 gets 3 and leaves 2, then column 0 gets 2,
	/// giving 2,3.
	/// </summary>
	private static void FillArray (int[ , ] newItemLevels, int stat, int statNumber, int level)
	{
		int coeff = level, sum = 0, item = 0, item3 = 3, sumTwo = 0;
		while (stat > 0 && coeff > 0)
		{
			item = coeff - 1;
			sum = stat - item3;
			// On the last column item is 0, and float division by zero yields infinity or NaN
			// instead of throwing. A value is written there once stat minus item3 is not negative.
			if ((float)sum / item < 1)
			{
				item3--;
			}
			else
			{
				sumTwo++;
				newItemLevels[statNumber, level - sumTwo] = item3;
				stat = sum;
				coeff = item;
			}
		}
	}

	private static void ThrowIfNotBetween (int value, int min, int max, string message, string paramName)
	{
		if (value.CompareTo (min) < 0 || value.CompareTo (max) > 0)
		{
			throw new ArgumentException (string.Format ("{0} Here: {1}. Min: {2}. Max: {3}", message, value, min, max), paramName);
		}
	}
}
