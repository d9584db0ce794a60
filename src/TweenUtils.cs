/*
 * KillAndNull clears the caller's field before killing the tween, so any callback run during Kill
 * already sees null.
 */
using UnityEngine;
using DG.Tweening;

public static class TweenUtils
{
	public static void KillAndNull<T>(ref T tween, bool complete = false) where T : Tween
	{
		if (tween != null)
		{
			var tweenToKill = tween;
			tween = null;

			tweenToKill.Kill(complete);
		}
	}

	public static void SetToNull<T>(ref T source, ref T reference) where T : Tween
	{
		if (reference == source)
		{
			reference = null;
		}

		source = null;
	}
}
