/*
 * Destroys a Unity object with Destroy in play mode and with DestroyImmediate otherwise; null is
 * ignored.
 */
using UnityEngine;

public static class UnityObjectExtensions
{
    public static void DestroyUniversal(this Object obj)
    {
		if (obj == null)
		{
			return;
		}

		if (Application.isPlaying)
		{
			Object.Destroy(obj);
		}
		else
		{
			Object.DestroyImmediate(obj);
		}
    }
}
