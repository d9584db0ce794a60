/*
 * Each frame, in the editor as well as in play, places this object at local (0, z * 0.5, 0), where
 * z is its world depth, so that depth becomes a vertical sprite offset. The static Get overloads
 * give other code the same half-of-z mapping.
 */
#region Using Directives

using UnityEngine;
using UnityEngine.Serialization;

#endregion

[ExecuteInEditMode]
public class ApplySpriteOffsetY : MonoBehaviour
{
	#region Constants

	public const float Coef = .5f;

	#endregion

	#region Config

	#endregion

	#region Runtime Data

	#endregion

	#region Cached Components

	#endregion

	#region Properties

	#endregion

	#region Unity API

	private void Start()
	{
		ApplyOffsetY();
	}

	private void LateUpdate()
	{
		ApplyOffsetY();
	}

	#endregion

	#region Events Handlers

	#endregion

	#region Other Methods

	public static float Get(float z)
	{
		return z * Coef;
	}

	/// <summary>
	/// Moves half of z into y and zeroes z, dropping the old y: (4, 1, 20) becomes (4, 10, 0).
	/// </summary>
	public static Vector3 Get(Vector3 original)
	{
		original.y = Get(original.z);
		original.z = 0f;
		return original;
	}

	public void ApplyOffsetY()
	{
		var z = transform.position.z;
		var y = Get(z);
		var localPosition = new Vector3(0f, y, 0f);
		transform.localPosition = localPosition;
	}

	#endregion

	#region Editor

	#endregion

	#region Debug

	#endregion
}
