/*
 * Grants a value pack after a successful purchase. The constructor maps the product id to a bundle
 * type through a four-entry table, and PurchaseSuccessful passes that type and the product id to
 * the shop.
 */
using System.Collections.Generic;

namespace Billing
{
	public class InAppValuePacks : InApp
	{
		public static readonly Dictionary<ProductId, Shop.ShopBundleType> ValuePacksProducrIds = new Dictionary<ProductId, Shop.ShopBundleType>()
		{
			{ ProductId.ValuePack1, Shop.ShopBundleType.ValuePack1 },
			{ ProductId.ValuePack2, Shop.ShopBundleType.ValuePack2 },
			{ ProductId.ValuePack3, Shop.ShopBundleType.ValuePack3 },
			{ ProductId.ValuePack4, Shop.ShopBundleType.ValuePack4 },
		};
		
		private Shop.ShopBundleType valuePackType;

		public InAppValuePacks(ProductId id, string shopProductId ) : base(id, shopProductId)
		{
			// An id outside the four value packs throws KeyNotFoundException here.
			valuePackType = ValuePacksProducrIds[id];
		}

		public override void PurchaseSuccessful()
		{
			Shop.Instance.BuyValuePackForIAP(valuePackType, ProductId);
		}
	}
}
