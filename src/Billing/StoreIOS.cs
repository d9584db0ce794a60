using System;
using NativeBilling;

namespace Billing
{
	/// <summary>
	/// The store on iOS: hands every request to the App Store service. A paid transaction is
	/// reported with its receipt; StoreService validates the receipt before giving anything.
	/// </summary>
	public class StoreIOS : IStore
	{
		private readonly Action<Action> invokeOnMainThread;
		private bool isDisposed;
		private bool isLocaleReported;

		/// <summary>
		/// Raised before a purchase is reported, so the receipt can be checked first.
		/// </summary>
		public event Action BeforeItemPurchasedIos = delegate { };

		/// <summary>
		/// productId, price, currency, transactionId, isRestored, receipt, localizedTitle,
		/// localizedDescription, localizedPrice.
		/// </summary>
		public event Action<string, string, string, string, bool, string, string, string, double> ItemPurchasedIos = delegate { };

		/// <summary>
		/// A product the player started buying from the App Store's promotion.
		/// </summary>
		public event Action<string> PromoIAPReceivedIos = delegate { };

		public StoreIOS(Action<Action> invokeOnMainThread)
		{
			this.invokeOnMainThread = invokeOnMainThread;
		}

		public override void Dispose()
		{
			isDisposed = true;
		}

		public override void RequestPrices(string[] ids, bool[] consumableTypes)
		{
			// The store's locale comes with its first answer.
			if (!isLocaleReported) {
				isLocaleReported = true;
				OnMainThread(() => RaiseLocaleLoaded(NativeStore.Locale));
			}
			NativeStore.RequestProducts(ids,
				(productId, iso4217, price) => OnMainThread(() => RaiseProductInfoReceived(productId, iso4217, price)),
				null);
		}

		public override void CancelRequestPrices()
		{
		}

		public override bool CanMakePayments()
		{
			return NativeStore.CanMakePayments;
		}

		public override void RequestPayment(string productId)
		{
			NativeStore.Purchase(productId, (id, transactionId, receipt, signature) => OnPaid(id, transactionId, receipt, false), OnPaymentFailed);
		}

		public override void FinalizeSuccessfulPayment(string productId, string transactionId)
		{
			NativeStore.FinishTransaction(productId, transactionId);
		}

		public override bool CanRestorePurchases()
		{
			return NativeStore.CanMakePayments;
		}

		public override void RestorePurchases()
		{
			NativeStore.RestorePurchases((id, transactionId, receipt, signature) => OnPaid(id, transactionId, receipt, true),
				() => OnMainThread(RaiseRestorePurchasesFinished));
		}

		private void OnPaid(string productId, string transactionId, string receipt, bool isRestored)
		{
			OnMainThread(() => {
				BeforeItemPurchasedIos();
				ItemPurchasedIos(productId, string.Empty, string.Empty, transactionId, isRestored, receipt, string.Empty, string.Empty, 0d);
				RaiseItemPurchased(productId, transactionId);
			});
		}

		private void OnPaymentFailed(string productId, PaymentError error)
		{
			OnMainThread(() => RaisePaymentFailed(productId, string.Empty, AndroidStore.ToStoreError(error)));
		}

		private void OnMainThread(Action action)
		{
			invokeOnMainThread(() => {
				if (!isDisposed) {
					action();
				}
			});
		}
	}
}
