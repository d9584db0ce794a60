/*
 * Returns the T component on the same GameObject, adding one when GetComponent finds none.
 */
using UnityEngine;

public static class UnityComponentExtensions
{
	public static T GetOrAddComponent<T> (this Component component) where T : Component
	{
		var result = component.GetComponent<T> ();
		if (result == null)
		{
			result = component.gameObject.AddComponent<T> ();
		}

		return result;
	}
}
