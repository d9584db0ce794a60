/*
 * Starts the base battle effect, waits a fixed update at a time until its clip ends, then destroys
 * the object.
 */
using System.Collections;
using UnityEngine;

public class FxDustExplosion : BaseBattleFx
{
    protected override void Start()
    {
        base.Start();
        StartCoroutine(Coroutine());
    }

    private IEnumerator Coroutine()
    {
        while (!IsClipEnded())
        {
            yield return WaitFor.FixedUpdate;
        }

        Destroy(gameObject);
    }
}
