/*
 * Base popup window. Show waits one frame, then scales and fades its CanvasGroup in. Hide shrinks
 * and fades it out, deactivates the object and raises hide-finished. A single sequence field holds
 * whichever animation is running, and each new animation kills the previous one first. Every
 * animation pushes a high-FPS request keyed by the runtime type name and phase, and that request
 * is popped in the sequence's OnKill.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WindowMenu : CommonMenu
{
    #region Fields

    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private RawImage fadeImage;
    [SerializeField]
    private Button buttonClose;

    /// <summary>
    /// Shared by the show and hide animations; each animation's OnKill resets it to null.
    /// </summary>
    private Sequence sequence;

    #endregion

    #region Properties

    public override RawImage FadeImage
    {
        get
        {
            return fadeImage;
        }
    }

    protected virtual Button ButtonClose
    {
        get
        {
            return buttonClose;
        }
    }

    protected virtual CanvasGroup CanvasGroup
    {
        get
        {
            return canvasGroup;
        }
    }

    /// <summary>
    /// Passed to SetUpdate; when true, the tweens ignore Time.timeScale.
    /// </summary>
    protected bool UseIndependentUpdate { get; set; }

    #endregion

    #region Overrides

    protected override void Awake()
    {
        base.Awake();

        if (ButtonClose != null)
        {
            ButtonClose.onClick.AddListener(RaiseMenuClosed);
            ButtonClose.GetOrAddComponent<OnClickSound>();
        }
        if (fadeImage != null)
        {
            // 153 of 255 gives about 0.6 alpha.
            fadeImage.color = new Color32(0, 24, 39, 153);
        }
    }

    /// <summary>
    /// Ends any running sequence when the object is destroyed; its OnKill then pops the pushed FPS
    /// request.
    /// </summary>
    protected virtual void OnDestroy()
    {
        TweenUtils.KillAndNull(ref sequence);
    }

    /// <summary>
    /// Called when the fade-in tween completes; subclasses override it.
    /// </summary>
    public virtual void ShowCompleted()
    {
    }

    public override void ShowFade()
    {
        if (FadeImage != null)
        {
            FadeImage.gameObject.SetActive(true);
        }
    }

    public override void HideFade()
    {
        if (FadeImage != null)
        {
            FadeImage.gameObject.SetActive(false);
        }
    }

    public override void Show()
    {
        base.Show();

        SoundManager.Instance.TryPlayOn<SoundsCommon>((m) => { m.MenuShow(); });
        StartCoroutine(CoShow());
        ShowFade();
    }


    private IEnumerator CoShow()
    {
        TweenUtils.KillAndNull(ref sequence);
        CanvasGroup.transform.localScale = new Vector3(1f, 1f, 1f);
        CanvasGroup.alpha = 0.0f;
        // The window stays invisible for one frame. If Hide runs in that frame, IsShowing is false
        // and no show animation or FPS push happens.
        yield return null;

        if (IsShowing)
        {
            // The key uses the subclass name, so each window type has its own entry, matched by
            // the PopFps in OnKill.
            FpsManager.Instance.PushHighFps(GetType().Name + "_Show_WindowMenu");

            CanvasGroup.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
            // Scales from 0.9 to 1 over 0.6 s with an elastic ease. The fade over ShowTime is
            // inserted at time 0, so both run together.
            sequence = DOTween.Sequence()
                .SetUpdate(UseIndependentUpdate)
                .OnKill(() => { FpsManager.Instance.PopFps(GetType().Name + "_Show_WindowMenu"); sequence = null; })
                .Append(CanvasGroup.transform.DOScale(new Vector3(1f, 1f, 1f), 0.6f).SetEase(Ease.OutElastic))
                .Insert(0f, CanvasGroup.DOFade(1f, ShowTime).OnComplete(ShowCompleted));
        }
    }

    public override void Hide()
    {
        base.Hide();

        SoundManager.Instance.TryPlayOn<SoundsCommon>((m) => { m.MenuShow(); });

        HideFade();

        // Starts the hide from fully visible, whatever state an interrupted show left.
        CanvasGroup.transform.localScale = new Vector3(1f, 1f, 1f);
        CanvasGroup.alpha = 1f;

        TweenUtils.KillAndNull(ref sequence);
        FpsManager.Instance.PushHighFps(GetType().Name + "_Hide_WindowMenu");
        // The scale to 0.75 and the fade to 0 run in parallel, followed by a 0.01 s interval.
        sequence = DOTween.Sequence()
            .SetUpdate(UseIndependentUpdate)
            .Append(CanvasGroup.transform.DOScale(new Vector3(0.75f, 0.75f, 1f), ShowTime))
                .Insert(0f, CanvasGroup.DOFade(0.0f, ShowTime))
            .AppendInterval(0.01f)
                .OnComplete(() =>
                {
                    CanvasGroup.transform.localScale = new Vector3(1f, 1f, 1f);
                    gameObject.SetActive(false);
                })
            .OnKill(() =>
            {
                // OnKill runs both when the completed sequence is auto-killed and when it is
                // killed early. In both cases the FPS request is popped and hide-finished is
                // raised.
                FpsManager.Instance.PopFps(GetType().Name + "_Hide_WindowMenu");
                sequence = null;
                RaiseHideFinished();
            })
            ;

    }
    #endregion
}
