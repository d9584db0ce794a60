/*
 * Runs the in-battle buff panel. It owns a buttons viewer that it creates itself, fades the
 * viewer's bar, plays a fly-in effect for the chosen buff, then shows a timer with an enlarged
 * button until the buff expires. Clicks from the viewer are only passed on as BuffButtonClicked;
 * the active buff is set through the public AnimateClickedBuff. That method hides the bar, runs
 * DoBuffAppearanceEffect once the fade finishes, and BuffAppearanceEffectComplete then starts the
 * UpdateTimer coroutine. BuffExpired from BuffActionsManager fades out the timer group and resets
 * buffCalled to None so the bar can come back. isHidden, set by Cleanup on battle end, exit or
 * disable, makes the refresh and effect steps do nothing.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BuffPanel_v2 : MonoBehaviour
{
    private const float FadeTime = 0.2f;

    [SerializeField] private CanvasGroup panelCanvas;
    [SerializeField] private CanvasGroup timerGroupCanvas;
    [SerializeField] private Transform scaledButtonHolder;
    [SerializeField] private TextV2 timer;
    [SerializeField] private BuffPanel_buttonsViewer buffsViewerPrefab;
    [SerializeField] private RectTransform buffsViewerHolder;

    private BuffActionsManager buffActionsManager;

    /// <summary>
    /// The buff being shown; None means no buff is running and the bar may be visible.
    /// AnimateClickedBuff sets it, and it is cleared after the timer group fades out on expiry.
    /// </summary>
    private BuffManager.Type buffCalled = BuffManager.Type.None;

    /// <summary>
    /// The temporary large button flown in by the appearance effect. It must be null when the
    /// effect starts and is destroyed when the effect completes.
    /// </summary>
    private BuffButton buttonForEffect;
    /// <summary>
    /// The enlarged copy of the active buff's button shown beside the timer; it is made again each
    /// time the timer group is shown.
    /// </summary>
    private BuffButton scaledButton;

    private DG.Tweening.Sequence buffAppearanceSequence;

    private bool isHidden;
    /// <summary>
    /// Handle of the running UpdateTimer coroutine, kept so expiry and Cleanup can stop it.
    /// </summary>
    private Coroutine coTimer;

    public event Action<BuffManager.Type> BuffButtonClicked = (BuffManager.Type a) => { };

    private BuffPanel_buttonsViewer buffsViewer;

    private void Awake()
    {
        // Created once in Awake, so the same viewer and its buttons persist across later disable
        // and enable cycles of the panel.
        buffsViewer = Instantiate(buffsViewerPrefab);
        buffsViewer.transform.SetParent(buffsViewerHolder, false);
        buffsViewer.BuffCalled += OnBuffCalled;
    }

    private void OnEnable()
    {
        buffActionsManager = GameController.Instance.BuffActionsManager;
        GameController.Instance.BattleEnded += HidePanel;
        GameController.Instance.ExitProcessBegin += HidePanel;

        buffActionsManager.BuffExpired += OnBuffExpired;

        // With the feature unavailable or no buffs held, the panel switches itself off right after
        // subscribing, and OnDisable then removes those subscriptions.
        var available = BuffManager.Instance.IsFeatureAvailable &&
            BuffManager.Instance.TotalBuffCount > 0;
        if (!available)
        {
            gameObject.SetActive(false);
            return;
        }

        isHidden = false;
        CheckBuffButtons(null, true);
    }

    /// <summary>
    /// Cleanup sets isHidden; OnEnable clears it again when the panel is shown.
    /// </summary>
    private void OnDisable()
    {
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= HidePanel;
            GameController.Instance.ExitProcessBegin -= HidePanel;
        }

        buffActionsManager.BuffExpired -= OnBuffExpired;
        Cleanup();
    }

    private void CheckBuffButtons(DG.Tweening.TweenCallback callback = null, bool allowRemoveButtons = true)
    {
        // After HidePanel or a disable, nothing is refreshed until OnEnable clears isHidden.
        if (isHidden)
        {
            return;
        }
        buffsViewer.CheckBuffButtons(allowRemoveButtons);

        // The bar shows only when there are buttons and no buff is active. For example, three
        // buttons while buffCalled holds a running buff gives alpha 0 and no raycasts.
        var barVisible = buffsViewer.Buttons.Count > 0 && buffCalled == BuffManager.Type.None;
        var barAlpha = barVisible ? 1f : 0f;
        buffsViewer.BarCanvas.blocksRaycasts = barVisible;
        // The callback runs when the bar fade completes, which is how AnimateClickedBuff starts
        // the appearance effect only after the bar has faded out.
        buffsViewer.BarCanvas.DOFade(barAlpha, FadeTime).OnComplete(callback);
        foreach (var button in buffsViewer.Buttons)
        {
            button.ToggleActiveReason(BuffButton.ActiveReason.ActiveByPanel, barVisible);
            button.CanvasGroup.DOFade(barAlpha, FadeTime);
        }
    }

    private void OnBuffCalled(BuffButton buffButton)
    {
        BuffButtonClicked(buffButton.Type);
    }

    public void AnimateClickedBuff(BuffManager.Type buffType)
    {
        buffCalled = buffType;
        // Removal is disallowed here, so buttons with a count of 0 are kept for now; they can be
        // removed on the refresh that follows expiry.
        CheckBuffButtons(DoBuffAppearanceEffect, false);

        SoundManager.Instance.TryPlayOn<SoundsBattle>((m) => { m.BuffBattle(); });

    }

    private void DoBuffAppearanceEffect()
    {
        if (isHidden)
        {
            return;
        }
        if (buffCalled == BuffManager.Type.None)
        {
            throw new InvalidOperationException($"BuffPanel_v2 Failed to make appearance effect. BuffCalled unexpected type: {buffCalled}");
        }

        if (buttonForEffect != null)
        {
            throw new InvalidOperationException($"BuffPanel_v2 Expected that button for effect = null. BuffCalled type: {buffCalled}");
        }

        buttonForEffect = Instantiate(buffsViewer.BuffButtonPrefab);
        buttonForEffect.name = "BuffAppearanceEffect_button";
        buttonForEffect.transform.SetParent(GameController.Instance.CanvasHUD.transform, false);
        buttonForEffect.Init(buffCalled);
        buttonForEffect.gameObject.SetActive(true);
        buttonForEffect.SetAsActive(true);
        buttonForEffect.ToggleActiveReason(BuffButton.ActiveReason.ActiveByPanel, false);
        // Starts at 24 times normal size and fully transparent; the sequence shrinks it to 1 and
        // fades it in.
        buttonForEffect.transform.localScale = Vector3.one * 24f;
        buttonForEffect.CanvasGroup.alpha = 0f;
        buttonForEffect.CanvasGroup.blocksRaycasts = false;
        buttonForEffect.CanvasGroup.interactable = false;

        // Timeline in seconds: scale from 24 to 1 over 0–0.5 with OutBack, fade in over 0–0.3,
        // camera shake and screen glow at 0.35, fade out over 1.3–1.9, so
        // BuffAppearanceEffectComplete runs at 1.9. OnKill resets the field to null once the
        // sequence ends or is killed.
        buffAppearanceSequence = DOTween.Sequence()
            .OnKill(() => buffAppearanceSequence = null)
            .Append(buttonForEffect.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack, 0.5f))
            .Insert(0f, buttonForEffect.CanvasGroup.DOFade(1f, 0.3f))
            .InsertCallback(0.35f, () =>
            {
                GameController.Instance.CameraController.ShakeOnGroundHit(0.5f, 1);
                GameController.Instance.ScreenGlow.SetActive(true, buffCalled);
            })
            .Insert(1.3f, buttonForEffect.CanvasGroup.DOFade(0f, 0.6f))
            .OnComplete(BuffAppearanceEffectComplete);
    }

    private void BuffAppearanceEffectComplete()
    {
        if (buffCalled == BuffManager.Type.None)
        {
            throw new InvalidOperationException($"BuffPanel_v2 Failed to complete starting buff. BuffCalled unexpected type: {buffCalled}");
        }

        if (buttonForEffect == null)
        {
            throw new InvalidOperationException($"BuffPanel_v2 Expected that buttonForEffect != null. BuffCalled type: {buffCalled}");
        }

        // The effect button is destroyed and cleared, so the null check in DoBuffAppearanceEffect
        // passes for the next buff.
        Destroy(buttonForEffect.gameObject);
        buttonForEffect = null;

        SetTimerGroupState(true);
        coTimer = StartCoroutine(UpdateTimer());
    }

    private IEnumerator UpdateTimer()
    {
        if (buffCalled == BuffManager.Type.None)
        {
            throw new InvalidOperationException($"BuffPanel_v2 Failed to update timer. BuffCalled unexpected type: {buffCalled}");
        }

        // Seeded with int.MaxValue so the first frame writes the text.
        var prevSeconds = int.MaxValue;
        while (true)
        {
            var remainingTime = buffActionsManager.GetRemainingTime(buffCalled);
            // The text is rewritten only when the whole-second part changes. For example, 12.9 s
            // and 12.1 s both truncate to 12 and share one update.
            var seconds = (int)remainingTime.TotalSeconds;
            if (seconds != prevSeconds)
            {
                prevSeconds = seconds;
                timer.text = TimeUtils.GetFormatTimerTextMS(remainingTime);
            }
            // Repeats once per frame until OnBuffExpired or Cleanup stops it.
            yield return null;
        }
    }

    private void OnBuffExpired(BuffManager.Type buffType)
    {
        if (coTimer != null)
        {
            StopCoroutine(coTimer);
            coTimer = null;
        }

        // The glow is switched off for the current buff now, because buffCalled is only reset
        // later in the fade callback.
        GameController.Instance.ScreenGlow.SetActive(false, buffCalled);

        // buffCalled returns to None, and the bar is rebuilt with removal allowed, only after the
        // timer group has faded out.
        SetTimerGroupState(false, () =>
        {
            buffCalled = BuffManager.Type.None;
            CheckBuffButtons(null, true);
        });
    }

    private void SetTimerGroupState(bool visible, DG.Tweening.TweenCallback callback = null)
    {
        if (visible)
        {
            // Any earlier enlarged button is destroyed first, so only one exists.
            if (scaledButton != null)
            {
                Destroy(scaledButton.gameObject);
                scaledButton = null;
            }

            scaledButton = Instantiate(buffsViewer.BuffButtonPrefab);
            scaledButton.transform.SetParent(scaledButtonHolder, false);
            scaledButton.Init(buffCalled);
            scaledButton.gameObject.SetActive(true);
            scaledButton.SetAsActive(true);
            scaledButton.SetScale(2);
        }

        // When hiding, an existing enlarged button is faded out with the timer group but not
        // destroyed.
        if (scaledButton != null)
        {
            scaledButton.ToggleActiveReason(BuffButton.ActiveReason.ActiveByPanel, visible);
        }

        var alpha = visible ? 1f : 0f;
        timerGroupCanvas.DOFade(alpha, FadeTime).OnComplete(callback);
        if (scaledButton != null)
        {
            scaledButton.CanvasGroup.DOFade(alpha, FadeTime);
        }
    }

    private void HidePanel()
    {
        if (isHidden)
        {
            return;
        }

        Cleanup();

        // Only the panel fade and the button states change here; the viewer's buttons and
        // scaledButton stay alive.
        panelCanvas.DOFade(0f, FadeTime);
        GameController.Instance.ScreenGlow.SetActive(false, BuffManager.Type.None);

        foreach (var button in buffsViewer.Buttons)
        {
            button.ToggleActiveReason(BuffButton.ActiveReason.ActiveByPanel, false);
        }

        if (buttonForEffect != null)
        {
            buttonForEffect.ToggleActiveReason(BuffButton.ActiveReason.ActiveByPanel, false);
            buttonForEffect.gameObject.SetActive(false);
        }

        if (scaledButton != null)
        {
            scaledButton.ToggleActiveReason(BuffButton.ActiveReason.ActiveByPanel, false);
        }
    }

    private void KillTweens()
    {
        TweenUtils.KillAndNull(ref buffAppearanceSequence);
    }

    private void Cleanup()
    {
        if (coTimer != null)
        {
            StopCoroutine(coTimer);
            coTimer = null;
        }

        isHidden = true;
        // Killing the appearance sequence also drops its completion callback, so the timer is not
        // started after a hide.
        KillTweens();
    }
}
