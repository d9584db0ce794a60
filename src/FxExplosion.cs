/*
 * Hides the explosion object, instead of destroying it, when its animation event handler fires.
 */
using UnityEngine;

public class FxExplosion : MonoBehaviour
{
    [SerializeField] private Animator explosionAnimator;
    [SerializeField] private AnimationEventHandler animationEventHandler;

    void Awake()
    {
        animationEventHandler.AnimationEvent = () =>
        {
            gameObject.SetActive(false);
        };
    }
}
