/*
 * Shows a sprite decal for a set time, fades its alpha to zero with DOTween, then destroys its
 * game object. Init fills in the sprite, timings and optional z offset and then starts the timing
 * coroutine. AoeSubscribe reads the visual lifetime and fade time from the area-of-effect template
 * options and feeds them to Init, keeping the sprite already on the renderer.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxDecal : MonoBehaviour, IAoeEffectSubscriber
{
    [SerializeField] private SpriteRenderer spriteRenderer;
    private float durationVisible;
    private float durationHiding;

    public Vector3 Scale
    {
        get { return spriteRenderer.transform.localScale; }
        set { spriteRenderer.transform.localScale = value; }
    }

    public SpriteRenderer SpriteRenderer
    {
        get { return spriteRenderer; }
    }

    /// <summary>
    /// offsetZ defaults to 0, so the renderer's local z is reset to 0 unless null is passed
    /// explicitly; only null keeps the existing z.
    /// </summary>
    public void Init(Sprite sprite, float durationVisible, float durationHiding, float? offsetZ = 0)
    {
        spriteRenderer.sprite = sprite;
        this.durationVisible = durationVisible;
        this.durationHiding = durationHiding;
        if (offsetZ != null)
        {
            var localPosition = spriteRenderer.transform.localPosition;
            localPosition.z = offsetZ.Value;
            spriteRenderer.transform.localPosition = localPosition;
        }

        StartCoroutine(CoMain());
    }

    private IEnumerator CoMain()
    {
        // Uses scaled Time.time, so with durationVisible 2 started at t=10 the loop yields each
        // frame until Time.time reaches 12.
        var endTime = Time.time + durationVisible;

        while (Time.time < endTime)
        {
            yield return null;
        }

        var hideTween = DOTween.ToAlpha(() => spriteRenderer.color, c => spriteRenderer.color = c, 0, durationHiding);
        yield return hideTween.WaitForCompletion();

        Destroy(gameObject);
    }

    public void AoeSubscribe(AoeObject aoe)
    {
        TimeSpan lifeTime;
        // A missing option falls back to TimeSpan.Zero, so the visible wait ends on the first
        // check and the fade takes no time.
        aoe.Template.Options.TryGetOption(Aoe.TemplateOption.VisualLifeTime, out lifeTime, TimeSpan.Zero, true);

        TimeSpan fadeTime;
        aoe.Template.Options.TryGetOption(Aoe.TemplateOption.VisualFadeTime, out fadeTime, TimeSpan.Zero, true);

        Init(SpriteRenderer.sprite, (float) lifeTime.TotalSeconds, (float) fadeTime.TotalSeconds, 0);
    }
}
