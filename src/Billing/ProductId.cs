namespace Billing
{
	/// <summary>
	/// The game's in-app products (InAppFactory pairs each with its store product string). Each
	/// pack section's ids stay adjacent and in order: ShopUtils computes index = id - FirstProductId.
	/// </summary>
	public enum ProductId
	{
		SupplyPack1,
		SupplyPack2,
		SupplyPack3,
		SupplyPack4,
		CoinPack1,
		CoinPack2,
		CoinPack3,
		CoinPack4,
		StarterPack,
		SwatShopBundle,
		CircusShopBundle,
		CoinsShopBundle1,
		CoinsShopBundle2,
		CoinsShopBundle3,
		CoinsShopBundle4,
		CoinsShopBundle5,
		PremShopBundle1,
		PremShopBundle2,
		PremShopBundle3,
		PremShopBundle4,
		PremShopBundle5,
		LegendaryBoxes1,
		LegendaryBoxes2,
		LegendaryBoxes3,
		LegendaryBoxes4,
		SpecopsShopBundle,
		HeistShopBundle,
		ValuePack1,
		ValuePack2,
		ValuePack3,
		ValuePack4,
		StarterPackSale,
		Agent,
		/// <summary>
		/// A product of the game's own, not sold through a store.
		/// </summary>
		MyLocalInApp
	}
}
