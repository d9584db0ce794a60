/*
 * Shows a buff effect. Init tints the gradient with the buff's color and picks the glow sprite. It
 * then builds one DOTween sequence that fades both renderers in over 0.1 s. With autoDestroy, both
 * start fading out at 1.1 s in the same sequence, and the object is destroyed when the sequence
 * completes. Without it, the effect stays visible.
 */
using UnityEngine;
using DG.Tweening;

public class FxBuff : MonoBehaviour
{
    #region Variables

    private const float MaxGradientAlpha = 0.39f;

    private const float LifeTime = GlowFadeOutTime;
    
    private const float GlowFadeOutTime = 1f;
    
    private const float GradientFadeOutTime = 0.6f;

    private const float FadeInTime = 0.1f;    
    
    [SerializeField] private SpriteRenderer glow;
    [SerializeField] private SpriteRenderer gradient;

    [SerializeField] private Animator animator;

    [SerializeField] private SpriteHolder lightsHolder;
    #endregion

    #region Properties

    public BuffManager.Type Type { get; private set; }

    #endregion

    public void Init(BuffManager.Type type, bool autoDestroy = true, float fadeGlow = 1)
    {
        Type = type;

        gradient.color = Colors.BuffColors[Type];
        glow.sprite = BuffManager.GetBuffLight(type, lightsHolder);

        var sequence = DOTween.Sequence();

        // fadeGlow is the glow's target alpha, so a caller can show a dimmer glow. Both fade-ins
        // start at 0 and run in parallel.
        sequence.Insert(0, DOTween.ToAlpha(() => glow.color, x => glow.color = x, fadeGlow, FadeInTime));

        sequence.Insert(0, DOTween.ToAlpha(() => gradient.color, x => gradient.color = x, MaxGradientAlpha, FadeInTime));

        if (autoDestroy)
        {
            // The glow fades for 1 s from 1.1 s, so the sequence completes at 2.1 s, after the 0.6
            // s gradient fade has ended at 1.7 s.
            sequence.Insert(1.1f, DOTween.ToAlpha(() => glow.color, x => glow.color = x, 0f, 1f));

            sequence.Insert(1.1f, DOTween.ToAlpha(() => gradient.color, x => gradient.color = x, 0f, GradientFadeOutTime));

            sequence.OnComplete(OnComplete);
        }
    }

    void OnComplete()
    {
        Destroy(gameObject);
    }
}
