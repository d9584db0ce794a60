/*
 * Drives a car part's wheel animators. A speed goes to the base part, then to every forward and
 * backward wheel animator, which play a state named from the part Id plus "f" or "b".
 */
using UnityEngine;

public class CarPartWheels : CarPartBase
{
    [SerializeField]
    private Animator[] wheelForward;
    [SerializeField]
    private Animator[] wheelBackward;

    public void Awake()
    {
        SetAnimationSpeed(0);
    }

    public override void SetAnimationSpeed(float speed)
    {
        base.SetAnimationSpeed(speed);

        SetWheelAnimationSpeed(speed, wheelForward, Id + "f");
        SetWheelAnimationSpeed(speed, wheelBackward, Id + "b");
    }

    private void SetWheelAnimationSpeed(float speed, Animator[] wheels, string stateName)
    {
        // Speeds within 0.001 of zero disable the animators instead of playing them, which covers
        // the zero set in Awake.
        if (Mathf.Abs(speed) < 0.001f)
        {
            foreach (Animator animator in wheels)
            {
                animator.enabled = false;
            }

            return;
        }

        foreach(Animator animator in wheels)
        {
            animator.SetFloat("Speed", speed);
            animator.enabled = true;
            animator.Play(stateName);
        }
    }
}
