/*
 * Destroys its own game object whenever OnAnimationFinished is called.
 */
using UnityEngine;

public class FlyingMoneyExplosion : MonoBehaviour 
{
	public void OnAnimationFinished()
	{
		Destroy(gameObject);
	}
}
