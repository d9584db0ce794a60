using UnityEngine;

/// <summary>
/// Dummy that is used for walking area calculation on battle ground.
/// </summary>
public class BoundsDummy : IBounds
{
	public float Left { get; private set; }
	public float Right { get; private set; }
	public float Front { get; private set; }
	public float Back { get; private set; }

	/// <summary>
	/// Copies another bounds offset by shift: x moves Left and Right, y moves Front and Back, so a
	/// shift of (5, 2) on Left 10 gives 15.
	/// </summary>
	public void Set(IBounds copyFrom, Vector2 shift)
	{
		Left = copyFrom.Left + shift.x;
		Right = copyFrom.Right + shift.x;
		Front = copyFrom.Front + shift.y;
		Back = copyFrom.Back + shift.y;
	}
}
