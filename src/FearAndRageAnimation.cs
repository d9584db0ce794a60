using UnityEngine;

/// <summary>
/// The sign shown above a unit's head while a state lasts: fear of a human, the rage buff, an elite
/// unit, a zombie's special mode. It plays the animator state named after the type.
/// </summary>
public class FearAndRageAnimation : MonoBehaviour
{
    public enum AnimationType
    {
        Fear,
        Rage,
        Elite,
        ZombieSpecial,
    }

    [SerializeField] private Animator animator;

    public AnimationType Type { get; private set; }

    public void Show(AnimationType type)
    {
        Type = type;
        gameObject.SetActive(true);
        if (animator != null)
        {
            animator.Play(Animator.StringToHash(type.ToString()), 0, 0f);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
