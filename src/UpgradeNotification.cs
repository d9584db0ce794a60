/*
 * Shows or hides the red-mark badges on menu buttons according to the state of the game's
 * singleton managers. OnEnable subscribes to each manager's change events and refreshes once, and
 * OnDisable removes the same handlers. The two lists have to stay in step, or a disabled object
 * keeps receiving events. Most events route to OnNotificationChanged, which recomputes every
 * badge, while item changes refresh only the two team badges through UpdateTeamNotifications. The
 * leaderboard authentication event is used only on Android, which is also the only platform where
 * the login badge can show.
 */
using UnityEngine;

public class UpgradeNotification : MonoBehaviour {
	[SerializeField] RectTransform teamNotificationIcon;
	[SerializeField] RectTransform assistantPackNotification;
	[SerializeField] RectTransform availableUnitUpgradeNotification;
	[SerializeField] RectTransform carPartsNotification;
	[SerializeField] RectTransform busUpgradeIcon;
	[SerializeField] RectTransform zombiepediaNotification;
	[SerializeField] RectTransform ktplayNotification;
	[SerializeField] RectTransform weeklyEventNotification;
    [SerializeField] RectTransform googlePlayNotification;

    private void OnEnable() {
		BusManager.Instance.RequireRedMarkRefresh += OnNotificationChanged;
		Shop.Instance.NotificationUpdated += OnNotificationChanged;
		UnitsManager.Instance.UnitLockingChanged += OnUnitLockingChanged;
		// One subscription per currency, since CurrencyVisualChanged is indexed by currency.
		foreach (var currency in MoneyManager.AllCurrencies) {
			MoneyManager.Instance.CurrencyVisualChanged[currency] += OnCoinsChanged;
		}
		SetManager.Instance.SetChanged += OnNotificationChanged;
		RankStorage.Instance.LevelGained += OnNotificationChanged;
		BusManager.Instance.BusUpgraded += OnNotificationChanged;
		ZombiepediaManager.Instance.NotVisitedUnitsChanged += OnNotificationChanged;

        ItemStorage.Instance.ItemChanged += OnItemAddedOrRemoved;
        UnitsManager.Instance.NeedCheckUnitsCost += OnNotificationChanged;
        KTPlayManager.Instance.ActivityNotificationChanged += OnNotificationChanged;

        CarPartsManager.Instance.PartsChanged += OnNotificationChanged;
        PaintManager.Instance.PaintsChanged += OnNotificationChanged;

        PVPScheduler.Instance.LeagueEnded += OnNotificationChanged;

        // Android only, matching the same condition in OnDisable.
        if (Utils.Platform.IsAndroid) {
            Leaderboards.LeaderboardService.Instance.AuthenticationChanged += OnNotificationChanged;
        }

        // Sets every badge straight away instead of waiting for the first event.
        OnNotificationChanged();
	}

	private void OnDisable() {
		BusManager.Instance.RequireRedMarkRefresh -= OnNotificationChanged;
		Shop.Instance.NotificationUpdated -= OnNotificationChanged;
		UnitsManager.Instance.UnitLockingChanged -= OnUnitLockingChanged;
		// Must mirror OnEnable exactly; any handler left attached would keep calling into this
		// component after it is disabled.
		foreach (var currency in MoneyManager.AllCurrencies) {
			MoneyManager.Instance.CurrencyVisualChanged[currency] -= OnCoinsChanged;
		}
		SetManager.Instance.SetChanged -= OnNotificationChanged;
		RankStorage.Instance.LevelGained -= OnNotificationChanged;
		BusManager.Instance.BusUpgraded -= OnNotificationChanged;
		ZombiepediaManager.Instance.NotVisitedUnitsChanged -= OnNotificationChanged;

        ItemStorage.Instance.ItemChanged -= OnItemAddedOrRemoved;
        UnitsManager.Instance.NeedCheckUnitsCost -= OnNotificationChanged;
        KTPlayManager.Instance.ActivityNotificationChanged -= OnNotificationChanged;

        CarPartsManager.Instance.PartsChanged -= OnNotificationChanged;
        PaintManager.Instance.PaintsChanged -= OnNotificationChanged;

        PVPScheduler.Instance.LeagueEnded -= OnNotificationChanged;

        if (Utils.Platform.IsAndroid) {
            Leaderboards.LeaderboardService.Instance.AuthenticationChanged -= OnNotificationChanged;
        }
	}

	private void OnWeeklyEventNotificationUpgraded() {
		OnNotificationChanged();
	}

	private void OnUnitLockingChanged() {
		OnNotificationChanged();
	}

	/// <summary>
	/// The parameters only match the currency event's signature; every badge is recomputed
	/// regardless of the amounts.
	/// </summary>
	private void OnCoinsChanged(int current, int delta) {
		OnNotificationChanged();
	}

	/// <summary>
	/// Reads the current state from each manager and sets every badge, so the result doesn't depend
	/// on which event triggered it.
	/// </summary>
	private void OnNotificationChanged() {
		var assistantPackAvailable = Shop.Instance.NeedNotification;
		var haveAvailableSet = SetManager.Instance.IsRequireNotification();
        var carPartsMarked = BusManager.Instance.IsRedMarkActive;
		var busCanUpgrade = BusManager.Instance.UpgradeAvailable;
		var haveNotVisitedUnits = ZombiepediaManager.Instance.HaveNotVisitedUnits;
        var loginRequired = Utils.Platform.IsAndroid && !Leaderboards.LeaderboardService.Instance.IsAuthenticated;
        var pvpNotify = PVPScheduler.Instance.NeedShowNotification;

		UpdateTeamNotifications();
		assistantPackNotification.gameObject.SetActive(assistantPackAvailable);
		// The set badge lives on the menu's set-change button rather than in a field here.
		var setButtonNotification = MenuManager.Instance.SetChangeButton.Notification;
		setButtonNotification.gameObject.SetActive(haveAvailableSet);
		carPartsNotification.gameObject.SetActive(carPartsMarked);
		// The bus upgrade icon is hidden while the car-parts mark shows, so at most one of the two
		// is visible.
		busUpgradeIcon.gameObject.SetActive(!carPartsMarked && busCanUpgrade);
		zombiepediaNotification.gameObject.SetActive(haveNotVisitedUnits);
		ktplayNotification.gameObject.SetActive(KTPlayManager.Instance.NeedActivityNotification);
        // Login badge shows only on Android while the leaderboard service isn't authenticated.
        googlePlayNotification.gameObject.SetActive(loginRequired);
        weeklyEventNotification.gameObject.SetActive(pvpNotify);
    }

    /// <summary>
    /// Item changes refresh only the two team badges, not the rest.
    /// </summary>
    private void OnItemAddedOrRemoved() {
        UpdateTeamNotifications();
    }

    /// <summary>
    /// Upgrades take priority: the team icon appears only when a unit can be bought and no human
    /// unit can be upgraded.
    /// </summary>
    public void UpdateTeamNotifications() {
        var canBuyUnit = UnitsManager.Instance.CanBuyAnyUnitForInGameCurrency;
        var canUpgradeUnit = UnitsManager.Instance.CanUpgradeAnyHumanUnit;
        availableUnitUpgradeNotification.gameObject.SetActive(canUpgradeUnit);
        teamNotificationIcon.gameObject.SetActive(canBuyUnit && !canUpgradeUnit);
    }
}
