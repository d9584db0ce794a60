/*
 * Shows stamina as a count, a fill and a refill countdown, animating the changes StaminaManager
 * reports. Live bars share one static timer loop: the first bar to wake while the count is zero
 * starts it on Game.Instance, and it raises OnTimerUpdate once per real-time second until the
 * count falls to zero. Init can turn the bar into a button.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FuelBar : MonoBehaviour
{
    [SerializeField]
    private TextV2 fuelCount = default;
    [SerializeField]
    private FuelBarSubtract subtract = default;
    [SerializeField]
    private Image filledBg = default;
    [SerializeField]
    private TextV2 timer = default;
    [SerializeField]
    private OutlineV2 timerOutline = default;
    [SerializeField]
    private Image icon = default;
    [SerializeField]
    private RectTransform uiTransform = default;

    private int displayValue;
    private Tweener tween;

    public Image Icon { get { return icon; } }
    public RectTransform UITransform { get { return uiTransform; } }

    private static int timersCount = 0;
    private static event Action OnTimerUpdate = delegate { };
    static IEnumerator CoUpdateTimer()
    {
        while (timersCount > 0)
        {
            OnTimerUpdate();
            // Realtime waiting keeps the countdown ticking while time scale is zero.
            yield return new WaitForSecondsRealtime(1f);
        }
    }

    void Awake()
    {
        FuelBar.OnTimerUpdate += UpdateTimer;
        StaminaManager.Instance.StaminaVisualChanged += OnStaminaVisualChanged;
        // Draws the current value at once, so the first change animates from it.
        SetTextAndFill(StaminaManager.Instance.StaminaVisual);

        var isStarter = timersCount == 0;
        timersCount++;
        if (isStarter)
            Game.Instance.StartCoroutine(CoUpdateTimer());
    }

    public void Init(bool clickable)
    {
        // The component check keeps repeated Init calls from adding a second BarButton.
        if (clickable && GetComponent<BarButton>() == null)
        {
            var barButton = gameObject.AddComponent<BarButton>();
            barButton.Init(MenuManager.Bar.FuelBar, icon);
        }
    }

    private void OnDestroy()
    {
        tween?.Kill(false);
        StaminaManager.Instance.StaminaVisualChanged -= OnStaminaVisualChanged;
        FuelBar.OnTimerUpdate -= UpdateTimer;
        timersCount--;
    }


    private void UpdateTimer()
    {
        // A full tank has no refill time, so the timer text is cleared.
        if (StaminaManager.Instance.Stamina >= StaminaManager.Instance.MaxStamina)
        {
            timer.text = string.Empty;
            return;
        }

        var remainingTime = StaminaManager.Instance.RemainingTime;
        timer.text = TimeUtils.GetFormatTimerTextHMS(remainingTime);
    }

    private void OnStaminaVisualChanged(int newValue)
    {
        if (subtract != null)
        {
            // Plays only on decreases, with the amount lost; e.g. going from 5 to 3 passes 2.
            if (displayValue > newValue)
                subtract.PlaySubtractAnimation(displayValue - newValue);
        }

        if (tween != null)
        {
            tween.Kill();
            tween = null;
        }

        // Steps of one are set at once; larger jumps count over half a second from displayValue,
        // which SetTextAndFill updates on each tween step, so a replacing tween resumes from the
        // shown number. SetUpdate(true) makes it ignore time scale.
        if (Mathf.Abs(newValue - displayValue) <= 1)
            SetTextAndFill(newValue);
        else
        {

            tween = DOTween.To(() => displayValue, (v) => SetTextAndFill(v), newValue, 0.5f)
                .SetEase(Ease.OutCubic)
                .SetUpdate(true)
                .OnKill(() =>
                {
                    tween = null;
                });
        }
    }

    private void SetTextAndFill(int newValue)
    {
        displayValue = newValue;
        fuelCount.text = newValue + "/" + StaminaManager.Instance.MaxStamina;
        // Float division gives the fill; e.g. 12 of 20 is 0.6.
        filledBg.fillAmount = (float)newValue / StaminaManager.Instance.MaxStamina;
        UpdateTimer();
    }

    public void SetTimerTextStyle(Color textColor, Color outlineColor, bool extraShadow)
    {
        timer.color = textColor;
        timerOutline.EffectColor = outlineColor;
        timerOutline.ExtraDownShadow = extraShadow;
    }
}
