/*
 * Each frame, in the editor as well as in play, sets this object's local position to (0, y, 0),
 * where y is half of how far its world z lies past the configured fixedZ, so that the sprite is
 * raised in proportion to its depth.
 */
#region Using Directives

using UnityEngine;
using UnityEngine.Serialization;

#endregion

[ExecuteInEditMode]
public class ApplyFixedSpriteOffsetY : MonoBehaviour
{
	#region Constants

	public const float Coef = .5f;

	#endregion

	#region Config

	[FormerlySerializedAs("FixedZ")] [SerializeField] private float fixedZ;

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

	private void ApplyOffsetY()
	{
		var z = transform.position.z;
		// For example, a world z of 30 with fixedZ 10 gives y = (30 - 10) * 0.5 = 10.
		var y = Get(z - fixedZ);
		var localPosition = new Vector3(0f, y, 0f);
		transform.localPosition = localPosition;
	}

	public static float Get(float z)
	{
		return z * Coef;
	}

	#endregion

	#region Editor

	#endregion

	#region Debug

	#endregion
}
