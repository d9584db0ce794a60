/*
 * Scales the death animation's X by the move direction, mirroring it when that direction is
 * negative.
 */
using UnityEngine;

public class CopBehaviour : ZombieBehaviour
{
	protected override Vector3 GetDieAnimationScaleX()
	{
		return new Vector3((float)Targeter.MoveDirectionX, 1f, 1f);
	}
}
