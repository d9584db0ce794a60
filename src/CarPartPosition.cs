/*
 * Plain record pairing a position id with a category and coordinates.
 */
using UnityEngine;

public class CarPartPosition
{
	public int Id
	{
		get;
		set;
	}

	public CarPartCategory Category
	{
		get;
		set;
	}

	public Vector2 Coords
	{
		get;
		set;
	}
}
