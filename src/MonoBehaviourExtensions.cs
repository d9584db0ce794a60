/*
 * Runs an action once after a delay, as a coroutine started on the given behaviour.
 */
using System;
using System.Collections;
using UnityEngine;

public static class MonoBehaviourExtensions
{
  public static void CallAfter(this MonoBehaviour beh, float delay, Action action)
  {
    beh.StartCoroutine(Co(delay, action));
  }

  static IEnumerator Co(float delay, Action action)
  {
    yield return new WaitForSeconds(delay);
    action();
  }
}
