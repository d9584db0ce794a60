/*
 * Animates a character image sliding and tilting into place with an elastic bounce, and optionally
 * fades in a backdrop; it later slides the image back out and hides the object. A State value
 * guards the calls: BeginAppearing works only from None on an inactive object, and
 * BeginDisappearing works only from Appearing or Active on an active object. Disabling the object
 * resets the state to None, which lets the cycle start again. Subclasses hook into both phases
 * through the two virtual methods. Listeners learn the progress through the three events.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Character : MonoBehaviour
{
    public enum State
    {
        None,
        Appearing,
        Active,
        Hiding
    }

    /// <summary>
    /// Horizontal distance, in anchored units, to the left of the rest position. The image starts
    /// its appearance here and ends its disappearance here.
    /// </summary>
    private const float AppearShift = 76f;

    public event System.Action CharacterAppeared = delegate { };
    public event System.Action CharacterStartedDisappearing = delegate { };
    public event System.Action CharacterDisappeared = delegate { };

    protected State CurrentState { get; set; }

    [SerializeField] private Image characterImg;
    [SerializeField] private RawImage fade;

    private Vector2 startPos;
    private Tween activeTween;


    private void Awake()
    {
        // Captured once, so every slide is measured from the layout position. Example: with
        // startPos.x = 100, the image enters from 24 and returns to 100.
        startPos = characterImg.rectTransform.anchoredPosition;
    }

    private void OnDisable()
    {
        // StopTweens(false) kills the running tween without completing it. Setting the state back
        // to None is what lets BeginAppearing run again after a hide.
        StopTweens(false);
        gameObject.SetActive(false);
        CurrentState = State.None;
    }

    private void StopTweens(bool complete)
    {
        TweenUtils.KillAndNull(ref activeTween, complete);
    }

    public void BeginAppearing()
    {
        if (CurrentState != State.None)
        {
            Debug.LogWarningFormat("Character.BeginAppearing state is {0}", CurrentState);
            return;
        }

        if (gameObject.activeSelf)
        {
            Debug.LogWarningFormat("Character object is active");
            return;
        }

        gameObject.SetActive(true);
        StartCoroutine(CoBeginAppearing());
    }

    protected virtual void OnBeginAppearing()
    {

    }

    private IEnumerator CoBeginAppearing()
    {
        CurrentState = State.Appearing;
        OnBeginAppearing();

        if (fade != null)
        {
            fade.gameObject.SetActive(true);
            // SetUpdate(true) runs the tween on unscaled time, so the fade still plays when
            // Time.timeScale is 0. The sequences below use the same setting.
            fade.DOFade(0.6f, 0.3f).SetUpdate(true);
        }

        // Completes any leftover tween first, so its end values cannot override the start position
        // set next.
        StopTweens(true);

        characterImg.rectTransform.SetAnchoredPosX(startPos.x - AppearShift);
        // Rotate adds 20 degrees of z-rotation to the current angle. The sequence then springs the
        // angle back to zero.
        characterImg.rectTransform.Rotate(new Vector3(0f, 0f, 20f));

        activeTween = DOTween.Sequence()
                             .SetUpdate(true)
                             .OnKill(() => { activeTween = null; })
                             .Insert(0f, characterImg.rectTransform.DOAnchorPosX(startPos.x, 0.85f, false).SetEase(Ease.OutElastic))
                             .Insert(0f, characterImg.rectTransform.DORotate(Vector3.zero, 0.85f).SetEase(Ease.OutElastic));
        yield return activeTween.WaitForCompletion();

        // If BeginDisappearing ran while this was waiting, the state is now Hiding. Its
        // StopTweens(true) completes this tween, and this check keeps CharacterAppeared from
        // firing.
        if (CurrentState != State.Appearing)
        {
            yield break;
        }

        CurrentState = State.Active;
        CharacterAppeared();
    }

    public void BeginDisappearing()
    {
        // Hiding may interrupt an appearance that is still running, not only an active character.
        if ((CurrentState != State.Active) && (CurrentState != State.Appearing))
        {
            Debug.LogWarningFormat("Character.BeginDisappearing state is {0}", CurrentState);
            return;
        }

        if (gameObject.activeSelf == false)
        {
            Debug.LogWarningFormat("Character object is inactive");
            return;
        }

        StartCoroutine(CoBeginDisappearing());
    }

    protected virtual void OnBeginDisappearing()
    {

    }

    private IEnumerator CoBeginDisappearing()
    {
        CurrentState = State.Hiding;
        OnBeginDisappearing();

        if (fade != null)
        {
            fade.DOFade(0f, 0.1f).SetUpdate(true).OnComplete(() => fade.gameObject.SetActive(false));
        }

        StopTweens(true);

        activeTween = characterImg.rectTransform.DOAnchorPosX(startPos.x - AppearShift, 0.1f, false).SetEase(Ease.InQuad).SetUpdate(true).OnKill(() => { activeTween = null; });
        CharacterStartedDisappearing();
        yield return activeTween.WaitForCompletion();

        // Deactivating the object triggers OnDisable, which returns the state to None.
        gameObject.SetActive(false);
        CharacterDisappeared();
    }
}
