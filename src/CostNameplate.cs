/*
 * Shows a price and tints it by whether the player can afford it, tracking the money manager's
 * visual amount for one currency while the component is enabled. Both SetCost overloads end in
 * SetCostPrivate, which drops the old subscription when the currency or amount changes and
 * subscribes again if the object is active. Subscribe registers OnCurrencyChanged and runs
 * UpdateState at once, and every later currency event repeats that check. The label to tint is
 * resolved once and cached, from the reward panel or from the local text. HasEnoughCurrencyChanged
 * fires only when the affordability flag flips.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CostNameplate : MonoBehaviour
{
  [SerializeField]
  private TextV2 text;
  private TextV2 realText;
  private int cost;
  private bool subscribed;
  private bool isActive;
  private bool hasEnoughCurrency;
  private RewardPanel rewardPanel;
  private InGameCurrencies currentCurrency = InGameCurrencies.None;

  public event Action<bool> HasEnoughCurrencyChanged = delegate (bool a) { };

  public bool HasEnoughCurrency
  {
    get
    {
      return this.hasEnoughCurrency;
    }
    // Raises the event only on a real change, so repeated UpdateState calls with the same outcome
    // don't notify listeners again.
    private set
    {
      if (this.hasEnoughCurrency == value)
        return;
      this.hasEnoughCurrency = value;
      this.HasEnoughCurrencyChanged(value);
    }
  }

  public void SetCost(QuestReward costReward, RewardPanel rewardPanel)
  {
    this.rewardPanel = rewardPanel;
    rewardPanel.Set(costReward, false, false);
    this.SetCostPrivate(costReward.CurrencyType, costReward.CurrencyAmount);
  }

  public void SetCost(InGameCurrencies currency, int value)
  {
    // This overload throws once the reward-panel overload has stored a panel, so one instance
    // can't mix the two display modes.
    if (!ReferenceEquals((object) this.rewardPanel, (object) null))
      throw new Exception();
    this.GetText().text = FxMoneyFormatter.FormatMoney(value, false);
    this.SetCostPrivate(currency, value);
  }

  private void SetCostPrivate(InGameCurrencies newCurrency, int newValue)
  {
    // Unsubscribe has to run before currentCurrency is overwritten, because it removes the handler
    // from the dictionary entry keyed by the old currency.
    if (this.currentCurrency != newCurrency || this.cost != newValue)
      this.Unsubscribe();
    if (newCurrency == InGameCurrencies.None)
    {
      Debug.LogWarningFormat("CostNameplate.SetCost: Currency == None");
    }
    else
    {
      if (newValue < 0)
        Debug.LogWarningFormat("CostNameplate.SetCost: Value < 0");
      this.currentCurrency = newCurrency;
      this.cost = newValue;
      // While disabled only the values are stored; OnEnable subscribes later and refreshes the
      // state then.
      if (this.isActive)
        this.Subscribe();
    }
  }

  private void OnEnable()
  {
    this.isActive = true;
    this.Subscribe();
  }

  private void OnDisable()
  {
    this.Unsubscribe();
    this.isActive = false;
  }

  private void Subscribe()
  {
    if (this.currentCurrency == InGameCurrencies.None || this.subscribed)
      return;
    MoneyManager.Instance.CurrencyVisualChanged[this.currentCurrency] += new MoneyManager.ChangedDelegate(this.OnCurrencyChanged);
    this.subscribed = true;
    this.UpdateState();
  }

  private void Unsubscribe()
  {
    if (this.currentCurrency == InGameCurrencies.None || !this.subscribed)
      return;
    MoneyManager.Instance.CurrencyVisualChanged[this.currentCurrency] -= new MoneyManager.ChangedDelegate(this.OnCurrencyChanged);
    this.subscribed = false;
  }

  /// <summary>
  /// The result is cached in realText after the first call, so a reward panel's label is looked up
  /// by whichever currency is current at that first call.
  /// </summary>
  private TextV2 GetText()
  {
    if ((UnityEngine.Object) this.realText != (UnityEngine.Object) null)
      return this.realText;
    if ((UnityEngine.Object) this.rewardPanel != (UnityEngine.Object) null)
      this.realText = this.rewardPanel.GetTextForCurrency(this.currentCurrency);
    else
      this.realText = this.text ?? this.GetComponent<TextV2>();
    return this.realText;
  }

  private void OnCurrencyChanged(int current, int delta)
  {
    this.UpdateState();
  }

  private void UpdateState()
  {
    // Example: cost 100 with a visual amount of 80 gives false, so the label turns
    // MoneyTextInsufficient; at 100 or more it takes the currency's own color.
    bool flag = this.cost <= MoneyManager.Instance.CurrencyVisualAmount(this.currentCurrency);
    Color color = !flag ? Colors.MoneyTextInsufficient : Colors.InGameCurrenciesColors[this.currentCurrency];
    this.GetText().color = color;
    this.HasEnoughCurrency = flag;
  }
}
