/*
 * Shows the countdown and discount badge for one discount service. Refresh sets the badge and
 * restarts the timer coroutine, which runs only while enabled and while the service has a current
 * offer. Each loop writes the remaining time, waits for a fixed update, refits the label's
 * anchoring to its width, then waits one real-time second. The text is rewritten only when the
 * whole-second value changes, and a zero remaining time shows a localized last-chance string.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OfferTimer : MonoBehaviour
{
  private const int TextDiscountSection = 0;
  private const int X2Section = 1;
  private const int X3Section = 2;
  private const int X4Section = 3;
  private UnityEngine.Coroutine timerUpdate;
  [SerializeField]
  private TextV2 timer;
  [SerializeField]
  private TextV2 discount;
  [SerializeField]
  private SectionSelector discountSection;
  /// <summary>
  /// Keys are values from GetDiscountPercent and values are child indices of discountSection
  /// matching the section constants, e.g. 3 maps to 2 (X3Section); an unlisted percent makes the
  /// indexer throw KeyNotFoundException.
  /// </summary>
  private readonly Dictionary<int, int> discountMap;
  private Discount.ServiceTypes internalServiceType;
  private bool isEnabled;
  private int totalSeconds;

  public OfferTimer()
  {
    Dictionary<int, int> dictionary = new Dictionary<int, int>();
    dictionary.Add(2, 1);
    dictionary.Add(3, 2);
    dictionary.Add(4, 3);
    dictionary.Add(50, 1);
    dictionary.Add(75, 3);
    this.discountMap = dictionary;
    // -1 marks the zero-time state, so the last-chance text is not rewritten while that state
    // holds.
    this.totalSeconds = -1;
    this.internalServiceType = Discount.ServiceTypes.ShopBundle;
  }

  public Discount.ServiceTypes ServiceType
  {
    get
    {
      return this.internalServiceType;
    }
    set
    {
      this.internalServiceType = value;
    }
  }

  public void Refresh()
  {
    if ((UnityEngine.Object) this.discount != (UnityEngine.Object) null)
    {
      if (this.ServiceType == Discount.ServiceTypes.ValuePack)
      {
        // Value packs show a prebuilt graphic section picked by percent; other services use
        // section 0 with the percent written as text.
        this.discountSection.ActiveSectionIndex = this.discountMap[DiscountsManager.Instance.GetDiscountPercent(this.ServiceType)];
      }
      else
      {
        this.discountSection.ActiveSectionIndex = 0;
        this.discount.text = DiscountsManager.Instance.GetDiscountPercentText(this.ServiceType);
      }
    }
    this.StartTimerCoroutine();
  }

  private void OnEnable()
  {
    this.isEnabled = true;
    this.StartTimerCoroutine();
  }

  private void OnDisable()
  {
    this.isEnabled = false;
    this.StopTimerCoroutine();
  }

  private void StartTimerCoroutine()
  {
    // Stopping first means repeated Refresh or OnEnable calls never leave two coroutines running.
    this.StopTimerCoroutine();
    if (!this.isEnabled || DiscountsManager.Instance.Services[this.ServiceType].Current == null)
      return;
    this.timerUpdate = this.StartCoroutine(this.CoUpdateTimer());
  }

  private void StopTimerCoroutine()
  {
    if (this.timerUpdate == null)
      return;
    this.StopCoroutine(this.timerUpdate);
    this.timerUpdate = (UnityEngine.Coroutine) null;
  }

  private void SetTimerText(TimeSpan remainingTime)
  {
    if (remainingTime.Ticks == 0L)
    {
      if (this.totalSeconds == -1)
        return;
      this.totalSeconds = -1;
      this.timer.text = LocalizationManager.Instance.Get("offers.lastChance");
    }
    else
    {
      // Example: 90.7 s truncates to 90, so later reads within the same second leave the text
      // untouched.
      int totalSeconds = (int) remainingTime.TotalSeconds;
      if (totalSeconds == this.totalSeconds)
        return;
      this.totalSeconds = totalSeconds;
      this.timer.text = TimeUtils.GetDurationText(remainingTime, 2);
    }
  }

  private void FitTimerText()
  {
    Vector2 anchoredPosition = this.timer.rectTransform.anchoredPosition;
    // A label narrower than 54 units is centered on the bottom edge; a wider one is pinned by its
    // top-right corner to the bottom-right, shifted 10 units right.
    if ((double) this.timer.rectTransform.sizeDelta.x < 54.0)
    {
      this.timer.rectTransform.pivot = new Vector2(0.5f, 1f);
      this.timer.rectTransform.anchorMin = new Vector2(0.5f, 0.0f);
      this.timer.rectTransform.anchorMax = new Vector2(0.5f, 0.0f);
      this.timer.rectTransform.anchoredPosition = new Vector2(0.0f, anchoredPosition.y);
    }
    else
    {
      this.timer.rectTransform.pivot = new Vector2(1f, 1f);
      this.timer.rectTransform.anchorMin = new Vector2(1f, 0.0f);
      this.timer.rectTransform.anchorMax = new Vector2(1f, 0.0f);
      this.timer.rectTransform.anchoredPosition = new Vector2(10f, anchoredPosition.y);
    }
  }

  private IEnumerator CoUpdateTimer()
  {
    while (true)
    {
      this.SetTimerText(DiscountsManager.Instance.GetTimeLeft(this.ServiceType, Shop.ShopBundleType.None));
      yield return (object) new WaitForFixedUpdate();
      // sizeDelta is read only after the fixed-update wait rather than right after the text
      // changes.
      this.FitTimerText();
      yield return (object) new WaitForSecondsRealtime(1f);
    }
  }
}
