/*
 * Forwards a successful purchase to the shop, passing only the product id and not the store
 * product id.
 */
namespace Billing
{
	public class InAppSupplyPacks : InApp
	{
		public InAppSupplyPacks(ProductId id, string shopProductId ) : base (id, shopProductId)
		{
		}

		public override void PurchaseSuccessful()
		{
			Shop.Instance.BuyShoxBox1PackForIAP(ProductId);
		}
	}
}
