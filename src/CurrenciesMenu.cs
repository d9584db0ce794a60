/*
 * Shows a links menu with five ways to get more of a currency the player tried to spend. Init must
 * run before Show, because it stores the attempted spend amount. That amount's currency type picks
 * the caption and, for Coins, brings the coins bar forward while the menu is open. The video panel
 * opens a coins video quest, and the currency pack panel plays an ad whose completion grants
 * coins.
 */
using UnityEngine;


public class CurrenciesMenu : LinksMenu
{
	private static readonly LinksMenuPanel.LinksMenuPanelType[] CurrenciesPanels = new[]
		{
			LinksMenuPanel.LinksMenuPanelType.getCurrencyFromTimeBox,
			LinksMenuPanel.LinksMenuPanelType.watchCurrencyVideo,
			LinksMenuPanel.LinksMenuPanelType.currencyPack,
			LinksMenuPanel.LinksMenuPanelType.applyToTheSeller,
			LinksMenuPanel.LinksMenuPanelType.mission,
		};

	private string captionKey;

	public QuestReward AttemptedSpendAmount { get; private set; }

	protected override string Caption { get { return captionKey; } }

	protected override LinksMenuPanel.LinksMenuPanelType[] PanelsToSpawn { get { return CurrenciesPanels; } }

	protected override void Awake()
	{
		base.Awake();

		// Both panel types looked up here are listed in CurrenciesPanels, so these lookups depend
		// on that array keeping them.
		LinksMenuPanel videoPanel = SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.watchCurrencyVideo];
		LinksMenuContent.RectTransformChanger.RectParamsIndex = 1;
		videoPanel.ButtonClicked += OnVideoPanelButtonClicked;

		LinksMenuPanel buyCurrencyPanel = SpawnedPanels[LinksMenuPanel.LinksMenuPanelType.currencyPack];
		buyCurrencyPanel.ButtonClicked += OnButtonBuyCurrencyClicked;
	}

	public override void Show()
	{
		base.Show();
		InGameCurrencies type = AttemptedSpendAmount.CurrencyType;
		switch (type)
		{
			case InGameCurrencies.Coins:
				MenuManager.Instance.MoveBarToFront(MenuManager.Bar.CoinsBar);
				break;
		}
	}

	public override void Hide()
	{
		base.Hide();
		InGameCurrencies type = AttemptedSpendAmount.CurrencyType;
		switch (type)
		{
			case InGameCurrencies.Coins:
				MenuManager.Instance.MoveBarToBack(MenuManager.Bar.CoinsBar);
				break;
		}
	}

	public void Init(QuestReward attemptedSpendAmount)
	{
		AttemptedSpendAmount = attemptedSpendAmount.Clone();
		// For a Coins spend the key becomes gui.menu.Currencies.Coins.title.
		captionKey = string.Format("gui.menu.Currencies.{0}.title", AttemptedSpendAmount.CurrencyType);
	}

	private void OnVideoPanelButtonClicked()
	{
		MenuManager.Instance.Present<QuestUnitMenu>(m => m.InitVideo(BaseQuestButton.QuestType.CoinsVideo, false),
			MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed);
	}

	private void OnButtonBuyCurrencyClicked()
	{
		Debug.Log(":::::::::CurrenciesMenu.OnButtonBuyCurrencyClicked:::::::");

		// Coins are granted only in the ad callback, in the amount YAdsController.gold_value,
		// whatever currency type was attempted.
		YAdsController.ShowVideo(CurrentAdPosition.GoldForGold, "金币不足的时候 弹出从商店获得金币 下面的获得按钮  1000金币",(()=> {

		MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins,YAdsController.gold_value);

		}));
	}
}
