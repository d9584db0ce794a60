// Stand-in for the platforms' native billing services (Google Play Billing, App Store StoreKit) behind the game's store bridges: there is no store here, so no product has a price, every payment is answered unpaid and nothing is restored.
using System;

namespace NativeBilling
{
    public enum PaymentError
    {
        Unknown = 0,
        Cancelled = 1,
        Unavailable = 2,
        Payload = 3
    }

    public static class NativeStore
    {
        /// <summary>
        /// Whether the device's store can take payments: never here.
        /// </summary>
        public static bool CanMakePayments { get { return false; } }

        /// <summary>
        /// The store's locale ("" when unknown).
        /// </summary>
        public static string Locale { get { return string.Empty; } }

        /// <summary>
        /// Asks for prices; the store knows none of the products, so only onFinished is called.
        /// onProduct(productId, iso4217, price) would be called for each known product.
        /// </summary>
        public static void RequestProducts(string[] productIds, Action<string, string, double> onProduct, Action onFinished)
        {
            if (onFinished != null)
                onFinished();
        }

        /// <summary>
        /// Starts a payment; answered at once as unpaid. onPaid(productId, transactionId, receipt,
        /// signature) is never called by this stand-in.
        /// </summary>
        public static void Purchase(string productId, Action<string, string, string, string> onPaid, Action<string, PaymentError> onFailed)
        {
            if (onFailed != null)
                onFailed(productId, PaymentError.Unavailable);
        }

        /// <summary>
        /// Confirms a delivered purchase to the store; nothing to confirm here.
        /// </summary>
        public static void FinishTransaction(string productId, string transactionId)
        {
        }

        /// <summary>
        /// Restores earlier purchases: none here, so only onFinished is called.
        /// </summary>
        public static void RestorePurchases(Action<string, string, string, string> onRestored, Action onFinished)
        {
            if (onFinished != null)
                onFinished();
        }

        /// <summary>
        /// The newest app version the store offers, or null when unknown (always here).
        /// </summary>
        public static string GetStoreAppVersion()
        {
            return null;
        }
    }
}
