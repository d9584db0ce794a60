/*
 * Shows one in-game currency's amount with an icon and animates changes to it. Init must run
 * before Start, because Start subscribes to MoneyManager's visual-change event for the chosen
 * currency and shows the current visual amount. OnDestroy removes that subscription and stops any
 * counting tween.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Valdavio {
    public class CurrencyBar : MonoBehaviour {
        [SerializeField] private TextV2 counter;
        [SerializeField] private TextV2 timer;
        [SerializeField] private FuelBarSubtract subtractAnimation;
        [SerializeField] private Image icon;

        /// <summary>
        /// Last amount written to the counter; the tween reads it as its start value.
        /// </summary>
        private int displayValue;
        private DG.Tweening.Tweener tween;
        private InGameCurrencies currency;

        public virtual Image Icon {
            get { return icon; }
        }

        public Color TimerColor {
            set { timer.color = value; }
        }

        public Color TimerOutLineColor {
            set { timer.gameObject.GetComponent<OutlineV2>().EffectColor = value; }
        }

        public void Init(InGameCurrencies currency, bool clickable) {
            this.currency = currency;

            // The icon lookup passes the lowercased currency name, for example "coins" for Coins.
            icon.sprite = Game.Instance.RewardResources.BarIcons.GetSprite("bar_{0}", currency.ToString().ToLowerInvariant());
            if (clickable) {
                MakeClickable();
            }

            counter.color = Colors.InGameCurrenciesColors[currency];
        }

        void Start() {
            icon.SetNativeSize();
            MoneyManager.Instance.CurrencyVisualChanged[currency] += OnCurrencyChanged;
            SetText(MoneyManager.Instance.CurrencyVisualAmount(currency));
        }

        void OnDestroy() {
            TweenUtils.KillAndNull(ref tween);
            MoneyManager.Instance.CurrencyVisualChanged[currency] -= OnCurrencyChanged;
        }

        private void OnCurrencyChanged(int newValue, int delta) {
            // Only losses play the subtract effect, with the amount taken.
            if (delta < 0 && subtractAnimation != null)
                subtractAnimation.PlaySubtractAnimation(-delta);

            // Killing first makes a new change start counting from whatever value is currently
            // displayed.
            TweenUtils.KillAndNull(ref tween);
            // Changes of at most 1 are shown at once. Larger ones, such as 100 to 250, count over
            // 0.5 s with an easing that slows at the end.
            if (Mathf.Abs(newValue - displayValue) <= 1) {
                SetText(newValue);
            } else {
                tween = DOTween.To(() => displayValue, v => SetText(v), newValue, 0.5f).SetEase(Ease.OutCubic)
                    .OnKill(() => tween = null);
            }
        }

        private void SetText(int newValue) {
            displayValue = newValue;
            counter.text = FxMoneyFormatter.FormatMoney(newValue);
        }

        private void MakeClickable() {
            // An existing BarButton means the bar was already made clickable, so no second button
            // is added.
            if (GetComponent<BarButton>() != null) {
                return;
            }

            MenuManager.Bar bar;
            switch (currency) {
                case InGameCurrencies.Coins:
                    bar = MenuManager.Bar.CoinsBar;
                    break;
                case InGameCurrencies.Prem:
                    bar = MenuManager.Bar.PremBar;
                    break;
                default:
                    // Only Coins and Prem map to a menu bar; any other currency throws here.
                    throw new Exception();
            }

            BarButton button = gameObject.AddComponent<BarButton>();
            button.Init(bar, icon);
        }
    }
}
