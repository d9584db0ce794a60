/*
 * Falling-leaf effect. Awake gives each leaf a random leftward velocity and acceleration,
 * FixedUpdate integrates both, and the leaf destroys itself once it passes x = -432.
 */
using System;
using UnityEngine;

public class FxLeaf : MonoBehaviour
{


	private const int AnimationsCount = 2;

	[SerializeField]
	private Animator animator;

	private Vector3 velocity;

	private Vector3 accel;

	public void PlayAnimation()
	{

		// The integer Range excludes its upper bound, so this plays Leaf_1 or Leaf_2.
		this.animator.Play("Leaf_" + UnityEngine.Random.Range(1, 3));
	}

	private void Awake()
	{
		this.velocity = new Vector3(UnityEngine.Random.Range(-300f, -100f), UnityEngine.Random.Range(-80f, 20f), 0f);
		this.accel = new Vector3(UnityEngine.Random.Range(-10f, -30f), UnityEngine.Random.Range(-5f, 5f), 0f);
	}

	private void FixedUpdate()
	{
		float fixedDeltaTime = Time.fixedDeltaTime;
		this.velocity += this.accel * fixedDeltaTime;
		base.transform.position += this.velocity * fixedDeltaTime;
		if (base.transform.position.x < -432f)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
