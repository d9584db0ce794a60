/*
 * Carries an inspector-set layer tag so other code can read which car layer an object belongs to.
 */
using System;
using UnityEngine;

public class CarLayer : MonoBehaviour
{
	public enum LayerType
	{
		Parent = 0,
		Back = 1,
		Middle = 2,
		Front = 3,
		NonJump = 4
	}

	[SerializeField]
	private LayerType layer = LayerType.Parent;

	public LayerType Type
	{
		get
		{
			return layer;
		}
	}
}
