/*
 * Plays one of three hit animation variants at random, then destroys the object once the clip has
 * ended, checking every fixed update.
 */
using System.Collections;
using UnityEngine;

public class FxBulletHit : BaseBattleFx
{
    private const int AnimationCount = 3;

    private int currentAnimation;

	protected override void Start ()
    {
        // Integer Random.Range excludes its upper bound, so this gives 1, 2 or 3, which is
        // appended to StateName.
        currentAnimation = Random.Range(1, AnimationCount+1);
        Animator.Play(StateName + currentAnimation, 0, 0.0001f);
        StartCoroutine(Coroutine());
    }

    private IEnumerator Coroutine()
    {
        yield return WaitFor.FixedUpdate;//prevent time == 0
        while (!IsClipEnded())
        {
            yield return WaitFor.FixedUpdate;
        }

        Destroy(gameObject);
    }
}
