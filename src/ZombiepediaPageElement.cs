/*
 * Base for zombiepedia page parts; Init does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class ZombiepediaPageElement : MonoBehaviour
{
	public virtual void Init(ZombiepediaInitInfo info)
	{
	}
}
