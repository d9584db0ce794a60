/*
 * Maps integer keys to part positions, with a built-in table exposed as Default. GetPosition
 * resolves a key and throws instead of returning null when the key is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarPartPositionsStorage
{
	/// <summary>
	/// The key, not the stored Id, is what GetPosition matches: keys 1 to 13 equal their Ids, key
	/// 14 is absent, and keys 15 to 17 hold Ids 14 to 16.
	/// </summary>
	private static readonly Dictionary<int, CarPartPosition> CarPartPositionsHardcoded = 
		new Dictionary<int, CarPartPosition>()
{
            { 1, new CarPartPosition() { Id = 1, Category = CarPartCategory.Window, Coords = new Vector2(-101f, -13f) } },
            { 2, new CarPartPosition() { Id = 2, Category = CarPartCategory.Window, Coords = new Vector2(-79f, -13f) } },
            { 3, new CarPartPosition() { Id = 3, Category = CarPartCategory.Window, Coords = new Vector2(-57f, -13f) } },
            { 4, new CarPartPosition() { Id = 4, Category = CarPartCategory.Window, Coords = new Vector2(-35f, -13f) } },
            { 5, new CarPartPosition() { Id = 5, Category = CarPartCategory.Window, Coords = new Vector2(-13f, -13f) } },
            { 6, new CarPartPosition() { Id = 6, Category = CarPartCategory.Window, Coords = new Vector2(8f, -13f) } },
            { 7, new CarPartPosition() { Id = 7, Category = CarPartCategory.Window, Coords = new Vector2(30f, -13f) } },
            { 8, new CarPartPosition() { Id = 8, Category = CarPartCategory.Window, Coords = new Vector2(52f, -13f) } },
            { 9, new CarPartPosition() { Id = 9, Category = CarPartCategory.Window, Coords = new Vector2(74f, -13f) } },

            { 10, new CarPartPosition() { Id = 10, Category = CarPartCategory.Step, Coords = new Vector2(99f, -58f) } },

            { 11, new CarPartPosition() { Id = 11, Category = CarPartCategory.Pipe, Coords = new Vector2(68f, -55f) } },

            { 12, new CarPartPosition() { Id = 12, Category = CarPartCategory.TopPipe, Coords = new Vector2(82f, -34f) } },

            { 13, new CarPartPosition() { Id = 13, Category = CarPartCategory.BusWheels, Coords = new Vector2(132f, -51f) } },

            { 15, new CarPartPosition() { Id = 14, Category = CarPartCategory.Pipe, Coords = new Vector2(46f, -55f) } },
            { 16, new CarPartPosition() { Id = 15, Category = CarPartCategory.Pipe, Coords = new Vector2(24f, -55f) } },
            { 17, new CarPartPosition() { Id = 16, Category = CarPartCategory.Pipe, Coords = new Vector2(2f, -55f) } }
};

    /// <summary>
    /// Default shares the static table itself, so changes made through its Positions dictionary
    /// affect every user of Default.
    /// </summary>
    public static readonly CarPartPositionsStorage Default = new CarPartPositionsStorage(CarPartPositionsHardcoded);

	/// <summary>
	/// The given dictionary is kept as is and not copied, so later edits by the caller show up in
	/// lookups.
	/// </summary>
	public CarPartPositionsStorage(Dictionary<int, CarPartPosition> positions)
	{
		Positions = positions;
	}

	public Dictionary<int, CarPartPosition> Positions
	{
		get;
		private set;
	}

	/// <summary>
	/// With Default, GetPosition(14) throws because no entry uses that key, while GetPosition(15)
	/// returns the pipe position whose Id is 14.
	/// </summary>
	public CarPartPosition GetPosition(int id)
	{
		CarPartPosition position;

		if (!Positions.TryGetValue(id, out position))
			throw new Exception($"Failed to get position ID: {id}");

		return position;
	}
}
