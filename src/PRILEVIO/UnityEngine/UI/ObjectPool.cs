using System;
using System.Collections.Generic;

namespace PRILEVIO.UnityEngine.UI
{
	/// <summary>
	/// A pool of plain objects (not components): Get hands out a free one or a new one, Release takes
	/// it back. The optional actions run on each object as it is handed out and as it is taken back.
	/// </summary>
	internal class ObjectPool<T> where T : new()
	{
		private readonly Stack<T> m_Stack = new Stack<T>();
		private readonly Action<T> m_ActionOnGet;
		private readonly Action<T> m_ActionOnRelease;

		public ObjectPool(Action<T> actionOnGet, Action<T> actionOnRelease)
		{
			m_ActionOnGet = actionOnGet;
			m_ActionOnRelease = actionOnRelease;
		}

		public T Get()
		{
			T element = m_Stack.Count == 0 ? new T() : m_Stack.Pop();
			if (m_ActionOnGet != null)
			{
				m_ActionOnGet(element);
			}
			return element;
		}

		public void Release(T element)
		{
			// Releasing the object that was released last is a caller's mistake: it would be handed out twice.
			if (m_Stack.Count > 0 && ReferenceEquals(m_Stack.Peek(), element))
			{
				global::UnityEngine.Debug.LogError("Internal error. Trying to destroy object that is already released to pool.");
				return;
			}
			if (m_ActionOnRelease != null)
			{
				m_ActionOnRelease(element);
			}
			m_Stack.Push(element);
		}
	}
}
