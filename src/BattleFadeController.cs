/*
 * Drives a full-screen RawImage overlay. It starts opaque and fades out over half a second one
 * frame after Start. Later it fades back in over fadeDuration while music fades to silence, then
 * invokes a callback once covered. Tweens use independent update, so a paused timescale does not
 * stall them. ShowFinalFade runs at most once, while ShowFade can repeat.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BattleFadeController : MonoBehaviour
{
    private const Ease FadeEase = Ease.OutQuad;

    [SerializeField]
    private float fadeDuration;

    private RawImage fade;
    private Color originalColor;
    private bool isFinalFade;

    public Color FadeColor 
    {
        get
        {
            return fade.color;
        }

        set
        {
            fade.color = value;
        }
    }

    public Color OriginalColor
    {
        get { return originalColor; }
    }

    private void Awake()
    {
        fade = GetComponent<RawImage>();
        fade.SetAlpha(1);
        originalColor = fade.color.Clone();
    }

    private void Start()
    {
        StartCoroutine(CoInitialFadeIn());
    }

    public void SetFadeDuration(float duration)
    {
        fadeDuration = duration;
    }

    private IEnumerator CoInitialFadeIn()
    {
        yield return null;
        fade.DOFade(0f, 0.5f)
            .SetUpdate(isIndependentUpdate: true)
            .OnComplete(InstantHideFade);
    }

    public void ShowFinalFade(Action onComplete)
    {
        if (isFinalFade)
        {
            return;
        }
        isFinalFade = true;
        ShowFade(onComplete);
    }

    public void ShowFade(Action onComplete)
    {
        fade.gameObject.SetActive(true);
        fade.SetAlpha(0);
        AudioPlayer.Instance.FadeMusic(new AudioPlayer.FadeSettings(fadeDuration, AudioPlayer.Instance.MusicVolume, 0f));
        
        StartCoroutine(CoShowFade(() =>
        {
            // onComplete is invoked unconditionally when the tween finishes, so callers must pass
            // a non-null action.
            onComplete();
        }));
    }

    private IEnumerator CoShowFade(TweenCallback onComplete)
    {
        yield return null;
        fade.DOFade(1f, fadeDuration)
            .SetUpdate(isIndependentUpdate: true)
            .OnComplete(onComplete)
            .SetEase(FadeEase);
    }

    /// <summary>
    /// Also ends the initial fade-out: deactivating the overlay's object stops it drawing at all.
    /// </summary>
    public void InstantHideFade()
    {
        fade.gameObject.SetActive(false);
        fade.SetAlpha(0);
    }
}
