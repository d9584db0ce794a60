/*
 * Base for sprite battle effects whose Animator is stepped by hand. Awake disables the animator so
 * it does not advance itself, and FixedUpdate advances it by the fixed time step. Start plays a
 * state named Fx if the controller has one. Otherwise it picks one of the numbered states Fx1, Fx2
 * and so on at random. Subclasses poll IsClipEnded to learn when the played clip has finished.
 */
using System;

using UnityEngine;

public class BaseBattleFx : MonoBehaviour
{
    protected const string StateName = "Fx";
    private static readonly int HashStateName = ClipData.HashFx;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private SpriteRenderer sprite;

    private AnimationEventHandler animationEventHandler;

    protected Animator Animator {
        get {
            return this.animator;
        }
    }

    protected SpriteRenderer Sprite
    {
        get {
            return this.sprite;
        }
    }

    public AnimationEventHandler AnimationHandler
    {
        get {
            // Created on first access on the sprite's object and cached afterwards.
            return this.animationEventHandler
                ?? (this.animationEventHandler = this.Sprite.gameObject.AddComponent<AnimationEventHandler>());
        }
    }

    protected virtual void Awake()
    {
        this.animator.enabled = false;
    }

    protected virtual void Start()
    {
        if (this.animator.HasState(0, HashStateName)) {
            this.animator.Play(StateName);
            return;
        }

        // Counts up from Fx1 until a state is missing, so count ends one past the last state; with
        // Fx1 to Fx3, count is 4 and Random.Range(1, 4) picks 1, 2 or 3.
        var count = 1;
        for (;;) {
            var hash =  Animator.StringToHash(StateName + count);
            if (!this.animator.HasState(0, hash)) {
                if (count == 1) {
                    throw new Exception("FadingBattleFx expect at least one state Fx<N>, object: "
                            + this.gameObject.name);
                }
                break;
            }
            count += 1;
        }

        var random = UnityEngine.Random.Range(1, count);
        this.animator.Play(StateName + random);
    }

    protected virtual void FixedUpdate()
    {
        this.animator.Update(Time.fixedDeltaTime);
    }

    protected bool IsClipEnded()
    {
        // Normalized time reaches 1 after one full pass of the clip; for looping clips it keeps
        // rising past 1, so the check still holds.
        return this.animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1;
    }
}
