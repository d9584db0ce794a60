/*
 * Shows a creature's death sprite for a given time, then raises CorpseLifeTimeEnded and leaves
 * removal to whoever listens. Hide either fades the sprite out over 2 s and then destroys it, or
 * destroys it at once. The destroyed flag and tweenerHide stop the event from firing after hiding
 * has begun. They also keep the object from being destroyed twice.
 */
using System.Collections;
using DG.Tweening;
using System;
using UnityEngine;

public class FxCreatureCorpse : MonoBehaviour
{
    private const float HidingLifeTime = 2f;
    
    [SerializeField] SpriteRenderer spriteRenderer;

    private bool destroyed;

    private Tweener tweenerHide;
    
    /// <summary>
    /// The empty default handler lets the event be raised without a null check.
    /// </summary>
    public event Action<FxCreatureCorpse> CorpseLifeTimeEnded = a => {};

    #region Properties

    public Vector3 Scale
    {
        get
        {
            return spriteRenderer.transform.localScale;
        }
        set
        {
            spriteRenderer.transform.localScale = value;
        }
    }

    /// <summary>
    /// Reads and writes a shader color on the renderer's material, which Unity instantiates per
    /// renderer when it is accessed this way.
    /// </summary>
    public Color SpriteBlendColor
    {
        get
        {
            return spriteRenderer.material.GetColor(Colors.LerpColor.Id);
        }
        set
        {
            spriteRenderer.material.SetColor(Colors.LerpColor.Id, value);
        }
    }

    #endregion


    #region Public methods

    public void Init(CreatureTemplate.CreatureType corpseType, float corpseLifeTime)
    {
        CreatureTemplate.ApplyAnimOffsetY(corpseType, spriteRenderer.transform);
        StartCoroutine(Coroutine(corpseType, corpseLifeTime));
    }

    IEnumerator Coroutine(CreatureTemplate.CreatureType corpseType, float corpseLifeTime)
    {
        spriteRenderer.sprite = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(corpseType).SpriteDeath;

        var time = Time.fixedTime;
        // The wait is measured in fixed time and advances once per fixed update. A lifetime of
        // zero or less skips the loop.
        while (Time.fixedTime - time < corpseLifeTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        // If Hide began a fade or the corpse was destroyed during the wait, the owner is not told
        // the lifetime ended.
        if (tweenerHide != null || destroyed)
        {
            yield break;
        }

        CorpseLifeTimeEnded(this);
    }

    public void Hide(bool fade = true)
    {
        if (destroyed)
        {
            return;
        }

        if (fade)
        {
            // A repeated faded Hide while a fade is running keeps the existing tween, so only one
            // fade runs.
            if (tweenerHide == null)
                tweenerHide = DOTween.ToAlpha(() => spriteRenderer.color, x => spriteRenderer.color = x, 0, HidingLifeTime).OnComplete(OnHideFinished);
        }
        else
        {
            DestroyNow();
        }
    }

    #endregion


    #region Private methods

    void OnHideFinished()
    {
        // Cleared first, since this tween has already completed and needs no killing in
        // DestroyNow.
        tweenerHide = null;
        DestroyNow();
    }

    void DestroyNow()
    {
        if (destroyed)
        {
            return;
        }

        // Set before Destroy so that any later Hide or DestroyNow call returns early.
        destroyed = true;

        TweenUtils.KillAndNull(ref tweenerHide, false);
        Destroy(gameObject);
    }

    #endregion
}
