/*
 * Places a short flame near a target, with a random offset and clip, then destroys it after
 * BurnTime (0.6 s).
 */
using UnityEngine;

public class FxBurning : MonoBehaviour
{
	[SerializeField] Animator animator;

	public const float BurnTime = 0.6f;

	public void Ignite(Vector3 target, bool moving = true)
	{
		if(Random.Range(0, 2) == 1)
		{
			animator.Play("burning2");
		}

		if(moving)
		{
			// Integer Random.Range excludes its max, so x lands in -4..-1 and y in 0..19.
			target += new Vector3(Random.Range(-4, 0), 10 + Random.Range(-10, 10), -0.01f);
		}
		else
		{
			target += new Vector3(Random.Range(-10, 10), Random.Range(-5, 5), -0.01f);
		}


		transform.position = target;

		Destroy(gameObject, BurnTime);
	}
}
