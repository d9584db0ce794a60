using System;

namespace Billing
{
	/// <summary>
	/// A store the game sells its products through. Implementations report prices, purchases,
	/// failures and restores through the events; StoreService decides what a purchase gives.
	/// </summary>
	public abstract class IStore : IDisposable
	{
		public enum StoreError
		{
			UNKNOWN = 0,
			CANCELLED = 1,
			UNAVAILABLE = 2,
			/// <summary>
			/// The purchase's developer payload did not match.
			/// </summary>
			PAYLOAD = 3
		}

		/// <summary>
		/// productId, iso4217 currency code, price.
		/// </summary>
		public event Action<string, string, double> ProductInfoReceived = delegate { };

		/// <summary>
		/// productId, transactionId.
		/// </summary>
		public event Action<string, string> ItemPurchased = delegate { };

		/// <summary>
		/// productId, transactionId, error.
		/// </summary>
		public event Action<string, string, StoreError> PaymentFailed = delegate { };

		public event Action RestorePurchasesFinished = delegate { };

		/// <summary>
		/// The store's locale, once known.
		/// </summary>
		public event Action<string> LocaleLoaded = delegate { };

		public abstract void Dispose();

		public abstract void RequestPrices(string[] ids, bool[] consumableTypes);

		public abstract void CancelRequestPrices();

		public abstract bool CanMakePayments();

		public abstract void RequestPayment(string productId);

		public abstract void FinalizeSuccessfulPayment(string productId, string transactionId);

		public abstract bool CanRestorePurchases();

		public abstract void RestorePurchases();

		protected void RaiseProductInfoReceived(string productId, string iso4217, double price)
		{
			ProductInfoReceived(productId, iso4217, price);
		}

		protected void RaiseItemPurchased(string productId, string transactionId)
		{
			ItemPurchased(productId, transactionId);
		}

		protected void RaisePaymentFailed(string productId, string transactionId, StoreError error)
		{
			PaymentFailed(productId, transactionId, error);
		}

		protected void RaiseRestorePurchasesFinished()
		{
			RestorePurchasesFinished();
		}

		protected void RaiseLocaleLoaded(string locale)
		{
			LocaleLoaded(locale);
		}
	}
}
