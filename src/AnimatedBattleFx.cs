/*
 * Plays a battle effect with the base class's start logic, then checks each fixed step whether its
 * clip has played through and destroys the object once it has.
 */
using System.Collections;

using UnityEngine;

public class AnimatedBattleFx : BaseBattleFx
{
    protected override void Start()
    {
        base.Start();
        this.StartCoroutine(this.Coroutine());
    }

    private IEnumerator Coroutine()
    {
        while (!this.IsClipEnded()) {
            yield return WaitFor.FixedUpdate;
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Swaps in the controller and sprite offset; Start plays a state from whatever controller is
    /// assigned when Start runs.
    /// </summary>
    public void Init(RuntimeAnimatorController controller, Vector3 spriteOffset)
    {
        this.Animator.runtimeAnimatorController = controller;
        this.Sprite.transform.localPosition = spriteOffset;
    }
}
