/*
 * Turns a completed in-app purchase of a bundle product into a shop bundle grant. The constructor
 * resolves the product id to a bundle type once through the static table, and PurchaseSuccessful
 * later hands that type, the product id and the store product id to the shop singleton.
 */
using System.Collections.Generic;

namespace Billing
{
	public class InAppShopBundle : InApp
	{
		/// <summary>
		/// This table decides which product ids this class accepts. ValuePack1 to ValuePack4 also
		/// appear in the InAppValuePacks table, so those ids can build either class.
		/// </summary>
		public static readonly Dictionary<ProductId, Shop.ShopBundleType> BundlesProductIds = new Dictionary<ProductId, Shop.ShopBundleType>()
		{
			{ ProductId.StarterPack, Shop.ShopBundleType.Starter },
			{ ProductId.SwatShopBundle, Shop.ShopBundleType.Swat },
			{ ProductId.CircusShopBundle, Shop.ShopBundleType.Circus },
			{ ProductId.CoinsShopBundle1, Shop.ShopBundleType.CoinsBundle1 },
			{ ProductId.CoinsShopBundle2, Shop.ShopBundleType.CoinsBundle2 },
			{ ProductId.CoinsShopBundle3, Shop.ShopBundleType.CoinsBundle3 },
			{ ProductId.CoinsShopBundle4, Shop.ShopBundleType.CoinsBundle4 },
			{ ProductId.CoinsShopBundle5, Shop.ShopBundleType.CoinsBundle5 },
			{ ProductId.PremShopBundle1, Shop.ShopBundleType.PremBundle1 },
			{ ProductId.PremShopBundle2, Shop.ShopBundleType.PremBundle2 },
			{ ProductId.PremShopBundle3, Shop.ShopBundleType.PremBundle3 },
			{ ProductId.PremShopBundle4, Shop.ShopBundleType.PremBundle4 },
			{ ProductId.PremShopBundle5, Shop.ShopBundleType.PremBundle5 },
			{ ProductId.SpecopsShopBundle, Shop.ShopBundleType.Specops },
			{ ProductId.HeistShopBundle, Shop.ShopBundleType.Heist },
			{ ProductId.ValuePack1, Shop.ShopBundleType.ValuePack1 },
			{ ProductId.ValuePack2, Shop.ShopBundleType.ValuePack2 },
			{ ProductId.ValuePack3, Shop.ShopBundleType.ValuePack3 },
			{ ProductId.ValuePack4, Shop.ShopBundleType.ValuePack4 },
			{ ProductId.StarterPackSale, Shop.ShopBundleType.StarterSale },
			{ ProductId.Agent, Shop.ShopBundleType.Agent },			
		};

		private Shop.ShopBundleType bundleType;
		
		public InAppShopBundle(ProductId id, string shopProductId) : base (id, shopProductId)
		{
			// The dictionary indexer throws KeyNotFoundException for an id that is not in the
			// table, so construction fails instead of yielding a bundle with a default type.
			bundleType = InAppShopBundle.BundlesProductIds[id];
		}

		public override void PurchaseSuccessful()
		{
			Shop.Instance.BuyShopBundle(bundleType, ProductId, this.ShopProductId);
		}
	}
}
