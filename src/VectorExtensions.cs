/*
 * Quarter-turn rotations of 2D vectors, and parsing of a space-separated "x y z" string into a
 * Vector3.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class VectorExtensions
{
	/// <summary>
	/// Swaps components and negates one: (1, 0) becomes (0, -1).
	/// </summary>
	public static Vector2 Rotate90DegreesClockwise(this Vector2 vector)
	{
		return new Vector2(vector.y, -vector.x);
	}

	public static Vector2 Rotate90DegreesCounterclockwise(this Vector2 vector)
	{
		return new Vector2(-vector.y, vector.x);
	}

	public static Vector3 Parse(string str)
	{
		// Repeated spaces are ignored, and numbers use invariant culture, so the decimal separator
		// is a dot. Tokens after the third are ignored.
		var split = str.Split (new [] {' '}, StringSplitOptions.RemoveEmptyEntries);
		var x = Convert.ToSingle (split[0], CultureInfo.InvariantCulture);
		var y = Convert.ToSingle (split[1], CultureInfo.InvariantCulture);
		var z = Convert.ToSingle (split[2], CultureInfo.InvariantCulture);

		return new Vector3(x, y, z);
	}
}
