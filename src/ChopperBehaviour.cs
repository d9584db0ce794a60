/*
 * When an attack fires, spawns a dust explosion 35 units ahead of the zombie along its move
 * direction.
 */
using UnityEngine;

public class ChopperBehaviour : ZombieBehaviour
{
	protected override void OnAttackTriggered()
	{
		base.OnAttackTriggered();
		Vector3 b = new Vector3((float)(Targeter.MoveDirectionX * 35), 0f, 0f);
		Vector3 position = XYZ + b;
		Object.Instantiate<FxDustExplosion>(GameController.Instance.BattleEffects.FxDustExplosion, position, Quaternion.identity);
	}
}
