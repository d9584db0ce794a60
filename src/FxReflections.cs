/*
 * Exposes its serialized Animator to other code through a read-only property.
 */
using UnityEngine;

public class FxReflections : MonoBehaviour
{
	[SerializeField] private Animator animator;

	public Animator ReflectionsAnimator
	{
		get
		{
			return animator;
		}
	}
}
