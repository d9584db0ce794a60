/*
 * Cached yield instructions shared by coroutines, and an enumerator that waits one frame per step
 * forever.
 */
using System.Collections;
using UnityEngine;

public static class WaitFor
{
	public static readonly YieldInstruction FixedUpdate = new WaitForFixedUpdate();
	public static readonly YieldInstruction Second = new WaitForSeconds(1);

	public static IEnumerator Ever()
	{
		while (true)
		{
			yield return null;
		}
	}
}
