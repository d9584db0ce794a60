/*
 * Keeps a battle effect fully visible for crackLifeTime milliseconds of fixed time, then fades its
 * Sprite's alpha to zero over hidingLifeTime milliseconds. When that tween is killed, the object
 * is destroyed. Both durations are serialized in milliseconds and divided by 1000 to get seconds.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FadingBattleFx : BaseBattleFx
{
    [SerializeField]
    private int crackLifeTime = 5000;

    [SerializeField]
    private int hidingLifeTime = 2000;

    private Tweener alphaTweener;

    protected override void Start()
    {
        base.Start();
        StartCoroutine(CoMain());
    }

    protected override void Awake()
    {
        Debug.Log("FadingBattleFx.Awake：：：：：：：：：：：：" + gameObject.name);
    }

    /// <summary>
    /// Replaces the base FixedUpdate with no work.
    /// </summary>
    protected override void FixedUpdate()
    {
    }

    IEnumerator CoMain()
    {
        var startTime = Time.fixedTime;

        // With the default of 5000, the wait ends after 5 s of fixed time, checked once per fixed
        // step.
        while(Time.fixedTime - startTime < crackLifeTime / 1000.0f)
        {
            yield return WaitFor.FixedUpdate;
        }

        // The fade also runs on fixed updates, and OnKill fires when the tween ends or is killed,
        // which leads to the object being destroyed.
        alphaTweener = DOTween.ToAlpha(() => Sprite.color,
                                       x => Sprite.color = x,
                                       0f,
                                       hidingLifeTime / 1000.0f)
                              .SetUpdate(UpdateType.Fixed)
                              .OnKill(OnTweenKill);
    }

    private void OnTweenKill()
    {
        // this != null uses Unity's destroyed-object check, so a kill that arrives after the
        // object is gone does not call Destroy again.
        if (this != null && gameObject != null)
        {
            Destroy(gameObject);
        }
        alphaTweener = null;
    }

    void OnDestroy()
    {
        // Only a fade that is still referenced is passed on, because OnTweenKill clears the field
        // once a kill has run.
        if(alphaTweener != null)
        {
            TweenUtils.KillAndNull(ref alphaTweener);
        }
    }
}
