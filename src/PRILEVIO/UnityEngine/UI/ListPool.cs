/*
 * Keeps one static pool of List<T> per element type on top of ObjectPool, with null as the first
 * callback and a clearing action as the second.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace PRILEVIO.UnityEngine.UI
{
	internal static class ListPool<T>
	{
		private static readonly ObjectPool<List<T>> Pool = new ObjectPool<List<T>>(null, l => l.Clear());

		public static List<T> Get()
		{
			return Pool.Get();
		}

		public static void Release(List<T> toRelease)
		{
			Pool.Release(toRelease);
		}
	}
}
