/*
 * Countdown for a shop bundle that reads the time left from the discount manager once per
 * WaitFor.Second. Init picks one of two text styles by building closures, then starts the
 * coroutine if the component is enabled; OnEnable and OnDisable do nothing before Init. When time
 * runs out the coroutine writes the zero text, raises SetAsBundleEnded and stops. After a matching
 * purchase, freezeTimer blocks further text changes and the end event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopBundleTimer : MonoBehaviour
{
  [SerializeField]
  private TextV2 timer;
  private System.Action setZeroTimerText;
  private System.Action<System.TimeSpan> setTimerText;
  private bool inited;
  private UnityEngine.Coroutine updateCoroutine;
  private bool freezeTimer;
  private Shop.ShopBundleType bundle;
  private Discount.ServiceTypes serviceType;

  public event System.Action SetAsBundleEnded = delegate () { };

  public void Init(Shop.ShopBundleType bundle, bool emptyText, Discount.ServiceTypes serviceType)
  {
    this.bundle = bundle;
    this.serviceType = serviceType;
    if (emptyText)
    {
      // Empty-text mode blanks the label at zero and shows only the duration while running.
      this.setZeroTimerText = new System.Action(() =>
      {
        this.timer.text = string.Empty;
      });
      this.setTimerText = new System.Action<System.TimeSpan>((timeleft) =>
      {
        this.timer.text = TimeUtils.GetDurationText(timeleft, 2);
      });
    }
    else
    {
      // The localized strings are fetched once here and captured by the closures.
      string lastChance = LocalizationManager.Instance.Get("gui.menu.shop.content.timer.lastChance");
      this.setZeroTimerText = new System.Action(() =>
      {
        this.timer.text = lastChance;
      });
      string timerText = LocalizationManager.Instance.Get("gui.menu.shop.content.timerText") + " ";
      this.setTimerText = new System.Action<System.TimeSpan>((timeleft) =>
      {
        this.timer.text = timerText + TimeUtils.GetDurationText(timeleft, 2);
      });
    }
    this.inited = true;
    // An already enabled component gets no new OnEnable callback, so it is called directly to
    // start the timer.
    if (!this.enabled)
      return;
    this.OnEnable();
  }

  private void OnEnable()
  {
    if (!this.inited)
      return;
    this.updateCoroutine = this.StartCoroutine(this.UpdateTimer());
    Shop.Instance.ShopBundleBought += new System.Action<Shop.ShopBundleType>(this.OnShopBundleBought);
  }

  private void OnDisable()
  {
    if (!this.inited)
      return;
    if (this.updateCoroutine != null)
      this.StopCoroutine(this.updateCoroutine);
    Shop.Instance.ShopBundleBought -= new System.Action<Shop.ShopBundleType>(this.OnShopBundleBought);
  }

  private void OnShopBundleBought(Shop.ShopBundleType bundle)
  {
    // A bundle of None matches any purchase; otherwise only the same bundle freezes the timer.
    if (this.bundle != Shop.ShopBundleType.None && this.bundle != bundle)
      return;
    this.freezeTimer = true;
  }

  private IEnumerator UpdateTimer()
  {
    while (true)
    {
      System.TimeSpan timeLeft = DiscountsManager.Instance.GetTimeLeft(this.serviceType, this.bundle);
      if (timeLeft.Ticks <= 0L)
      {
        if (!this.freezeTimer)
        {
          this.setZeroTimerText();
          this.SetAsBundleEnded();
        }
        // Cleared so that OnDisable does not try to stop a coroutine that has already finished.
        this.updateCoroutine = (UnityEngine.Coroutine) null;
        yield break;
      }
      if (!this.freezeTimer)
        this.setTimerText(timeLeft);
      yield return (object) WaitFor.Second;
    }
  }
}
