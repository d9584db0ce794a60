/*
 * Reuses component instances: Get reactivates a pooled one, or instantiates prefab when the pool
 * is empty, and ReturnObject deactivates it and parks it under the pool's transform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class ObjectPool<T> : MonoBehaviour where T : Component
{
  Stack<T> pool = new Stack<T>();

  public T Get()
  {
    T t;
    if (pool.Count == 0)
    {
      t = Instantiate(prefab);
    }
    else
    {
      t = pool.Pop();
    }
    t.gameObject.SetActive(true);
    return t;
  }

  public virtual void ReturnObject(T t)
  {
    // Only the last returned object is compared, so a second return of the same object is caught
    // just when nothing was returned in between.
    if (pool.Count > 0 && ReferenceEquals(pool.Peek(), t))
    {
      Debug.LogError("Trying to destroy object that is already released to pool.");
    }
    else
    {
      t.gameObject.SetActive(false);
      t.transform.SetParent(transform, false);
      pool.Push(t);
    }
  }
}
