/*
 * Adapts the native billing plugin to IStore. Every plugin callback is queued onto the main thread
 * through the supplied delegate and is dropped once the store is disposed. A payment runs
 * Purchase, then OnPaid, then the validator's asynchronous check. Only a checked and valid
 * transaction raises the purchase events; anything else is reported as a failed payment. Restored
 * purchases go through the same OnPaid path.
 */
using System;
using NativeBilling;

namespace Billing
{
	/// <summary>
	/// The store on Android: hands every request to the platform's billing service and reports a
	/// purchase as bought only after the service answered paid and the validator has accepted the
	/// transaction.
	/// </summary>
	public class AndroidStore : IStore
	{
		private readonly Action<Action> invokeOnMainThread;
		private readonly IAndroidStoreValidator validator;
		private readonly Action<string, string, bool> logPurchaseInfo;
		private readonly bool isSandbox;
		/// <summary>
		/// Set by Dispose and read inside each queued callback; native requests already sent are
		/// not cancelled, and their answers are ignored.
		/// </summary>
		private bool isDisposed;
		private bool isLocaleReported;

		/// <summary>
		/// productId, transactionId, price, currency, isSandbox, originalJson, signature.
		/// </summary>
		public event Action<string, string, string, string, bool, string, string> OnItemPurchasedAndroid = delegate { };

		public AndroidStore(Action<Action> invokeOnMainThread, IAndroidStoreValidator validator, Action<string, string, bool> logPurchaseInfo, bool isSandbox)
		{
			this.invokeOnMainThread = invokeOnMainThread;
			this.validator = validator;
			this.logPurchaseInfo = logPurchaseInfo;
			this.isSandbox = isSandbox;
		}

		public override void Dispose()
		{
			isDisposed = true;
		}

		public override void RequestPrices(string[] ids, bool[] consumableTypes)
		{
			// The store's locale comes with its first answer.
			if (!isLocaleReported) {
				// Set before queueing so that later price requests don't report the locale again.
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
			logPurchaseInfo("RequestPayment", productId, false);
			NativeStore.Purchase(productId, OnPaid, OnPaymentFailed);
		}

		public override void FinalizeSuccessfulPayment(string productId, string transactionId)
		{
			// Hands the transaction to the plugin to finish; this class keeps no record of it.
			NativeStore.FinishTransaction(productId, transactionId);
		}

		public override bool CanRestorePurchases()
		{
			return false;
		}

		public override void RestorePurchases()
		{
			NativeStore.RestorePurchases(OnPaid, () => OnMainThread(RaiseRestorePurchasesFinished));
		}

		/// <summary>
		/// The service says paid: the transaction is checked before anything is reported bought.
		/// </summary>
		private void OnPaid(string productId, string transactionId, string originalJson, string signature)
		{
			OnMainThread(() => {
				logPurchaseInfo("Paid", productId + " " + transactionId, false);
				validator.AddNewTransaction(transactionId, productId, transactionId, string.Empty, originalJson, signature,
					(isChecked, isValid) => {
						if (isChecked && isValid) {
							// Price and currency are sent empty, and the Android event goes out
							// before the generic purchase event.
							OnItemPurchasedAndroid(productId, transactionId, string.Empty, string.Empty, isSandbox, originalJson, signature);
							RaiseItemPurchased(productId, transactionId);
						}
						else {
							logPurchaseInfo("Invalid", productId + " " + transactionId, true);
							// A transaction that was not checked counts as failed just like an
							// invalid one, with UNKNOWN as the error.
							RaisePaymentFailed(productId, transactionId, StoreError.UNKNOWN);
						}
					});
			});
		}

		private void OnPaymentFailed(string productId, PaymentError error)
		{
			OnMainThread(() => {
				logPurchaseInfo("Failed", productId + " " + error, false);
				RaisePaymentFailed(productId, string.Empty, ToStoreError(error));
			});
		}

		private void OnMainThread(Action action)
		{
			invokeOnMainThread(() => {
				// Checked when the action runs, not when it is queued, so callbacks queued just
				// before Dispose are dropped too.
				if (!isDisposed) {
					action();
				}
			});
		}

		internal static StoreError ToStoreError(PaymentError error)
		{
			switch (error) {
				case PaymentError.Cancelled:
					return StoreError.CANCELLED;
				case PaymentError.Unavailable:
					return StoreError.UNAVAILABLE;
				case PaymentError.Payload:
					return StoreError.PAYLOAD;
				// Any plugin error without its own mapping becomes UNKNOWN.
				default:
					return StoreError.UNKNOWN;
			}
		}
	}
}
