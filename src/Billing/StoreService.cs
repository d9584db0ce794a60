/*
 * Coordinates in-app purchases between game code and a platform store object. Init builds the
 * product lists, wires store events to handlers and requests prices. It then starts a coroutine
 * that holds store callbacks in pendingActions until config loading and sync allow them to run. A
 * real payment goes RequestPayment → reachability check → Store.RequestPayment →
 * OnRealStoreItemPurchased, where the transaction either finishes at once or waits in
 * transactionsToValidate for a receipt check. FinishValidatedPayment grants the product, and
 * OnRealStorePaymentFullyFinished counts, saves, finalizes the transaction with the store and
 * lowers the UI blocker; coin-priced local products skip the store and are paid from the coin
 * balance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Billing
{
	public class StoreService : SaveGame.ISaveable
	{
		private class ActivePayment
		{
			public ActivePayment(ProductId id)
			{
				ProductId = id;
			}

			public ProductId ProductId { get; private set; }
		}

		/// <summary>
		/// Raised with each product whose price info is known: local products when prices are
		/// requested, store products when the store reports them. The empty delegate lets it be
		/// raised without a null check.
		/// </summary>
		public event Action<InApp> ProductInfoReceived = delegate {};
		/// <summary>
		/// Raised with the product's id after FinishValidatedPayment has granted it, for store and
		/// local products alike.
		/// </summary>
		public event Action<ProductId> PurchaseReceived = delegate {};

		public enum StorePriceType
		{
			Local, Shop
		}

		/// <summary>
		/// Key under which BoughtIAPCount is written to and read from the server-side save.
		/// </summary>
		public const string BoughtIAPCountKey = "StoreService.BoughtIAPCount";

		/// <summary>
		/// Single shared instance; the private constructor prevents creating others outside this
		/// class.
		/// </summary>
		public static readonly StoreService Instance = new StoreService();

		/// <summary>
		/// Store callbacks that arrive before CanDoPendingActions allows them are queued here. The
		/// list is non-null only until the coroutine started in Init drains it, and handlers test
		/// it for null to decide whether to queue or run.
		/// </summary>
		private List<Action> pendingActions = new List<Action>();

		/// <summary>
		/// Store-sold products, matched by ShopProductId for store callbacks and by ProductId for
		/// requests.
		/// </summary>
		private List<InApp> inApps;
		/// <summary>
		/// Products paid with in-game coins; they are never sent to the store.
		/// </summary>
		private List<InApp> localInApps;

		public IStore Store { get; private set; }

		/// <summary>
		/// Ids of real payments started here and not yet finished; each finish removes one entry,
		/// and the blocker is lowered only when none remain.
		/// </summary>
		private List<ProductId> activeRealPayments = new List<ProductId>();

		/// <summary>
		/// Number of completed store purchases, kept in the server save.
		/// </summary>
		public int BoughtIAPCount { get; private set; }
		/// <summary>
		/// True while promo products wait for processing or any real payment is still open.
		/// </summary>
		public bool HasUnconsumedPromoIAPs
		{
			get { return promoProductIAPs.Count != 0 || activeRealPayments.Count != 0; }
		}

		/// <summary>
		/// Store product ids of promo purchases awaiting ProcessPromoIAPs, in arrival order and
		/// without duplicates.
		/// </summary>
		private List<string> promoProductIAPs = new List<string>();
		/// <summary>
		/// A local product the player could not afford; the next successful store purchase retries
		/// it, and a failed one clears it.
		/// </summary>
		private InApp lastRequestedLocalInApp;

		/// <summary>
		/// Purchases whose transaction the validator has not accepted yet, keyed by transaction id
		/// with ordinal comparison, until a receipt check settles them.
		/// </summary>
		private Dictionary<string, InApp> transactionsToValidate = new Dictionary<string, InApp>(StringComparer.Ordinal);
		/// <summary>
		/// Per-transaction analytics senders, invoked only once their transaction passes
		/// validation.
		/// </summary>
		private Dictionary<string, Action<IOSIAPValidator.ReceiptType>> purchasesForAnalytics = new Dictionary<string, Action<IOSIAPValidator.ReceiptType>>();

		private UI.Blockers.IBlocker blocker;

		/// <summary>
		/// Set when a receipt check is requested during the queuing phase; the drain coroutine runs
		/// it before the queued actions.
		/// </summary>
		private bool pendingReceiptCheck;
		private IIOSIAPValidator iosIAPValidator;

		private StoreService()
		{
		}

		/// <summary>
		/// Recovers the undiscounted price from a discounted one. The discount's sign is ignored
		/// and it is capped at 100. Example: price 6.0 with 40 gives coeff 0.6 and returns 10.0. A
		/// discount of 100 or -150 gives coeff 0, and the method returns 0 instead of dividing by
		/// zero.
		/// </summary>
		public static double GetPriceWithoutDiscount(double price, int discountPercent)
		{
			var absDiscountPercentValue = Math.Abs(discountPercent);
			if (absDiscountPercentValue > 100) {
				absDiscountPercentValue = 100;
			}

			double coeff = 1.0 - 0.01 * (double)(absDiscountPercentValue);
			if (coeff == 0.0) {
				return 0.0;
			}

			return price / coeff;
		}

		/// <summary>
		/// Must run before other store methods, which use Store, inApps and localInApps set here.
		/// Later calls return at once because Store is already set.
		/// </summary>
		public void Init()
		{
			// initialization should be done only once
			if (Store != null) {
				return;
			}

			inApps = InAppFactory.InApps();

			localInApps = new List<InApp>();
			localInApps.Add(new InAppMyLocalInApp(ProductId.MyLocalInApp, "inAppMyInApp"));
			var androidIapValidator = new AndroidIAPValidator("com.torralio.DeadAheadTactics", Game.Instance);
			iosIAPValidator = androidIapValidator;
			Store = new AndroidStore(MainThreadQueue.Instance.BeginInvokeOnMainThread, androidIapValidator, Analytics.Instance.LogEventPurchaseInfo, !Game.IsProduction);
			if (Store is StoreIOS) {
				((StoreIOS)Store).BeforeItemPurchasedIos += OnBeforeItemPurchasedIos;
				((StoreIOS)Store).ItemPurchasedIos += OnItemPurchasedIos;
				((StoreIOS)Store).PromoIAPReceivedIos += OnPromoIAPReceivedIos;
			}
			if (Store is AndroidStore) {
				((AndroidStore)Store).OnItemPurchasedAndroid += OnItemPurchasedAndroid;
			}
			if (Store == null) {
				var iosFakeValidator = new IOSIAPValidatorFake(Game.Instance);
				iosIAPValidator = iosFakeValidator;
				Store = new StoreFake(inApps);
				((StoreFake)Store).BeforeFakeItemPurchased += OnBeforeItemPurchasedIos;
			}
			// These handlers are attached after the concrete store is chosen, so they receive that
			// store's events whichever one it is.
			Store.ProductInfoReceived += OnProductInfoReceived;
			Store.ItemPurchased += OnRealStoreItemPurchased;
			Store.PaymentFailed += OnRealStorePaymentFailed;
			Store.RestorePurchasesFinished += OnRestorePurchasesFinished;
			Store.LocaleLoaded += OnLocaleLoaded;
			// Dispose runs on application quit and detaches these handlers.
			Game.Instance.ApplicationQuitting += Dispose;

			// The store's replies are queued by OnProductInfoReceived until pending actions are
			// allowed.
			RequestPrices();

			SaveGame.SaveGameService.Instance.LoadedMultiple += OnSaveLoadedMultiple;

			// The coroutine polls once per frame until CanDoPendingActions is true, then ends the
			// queuing phase.
			Game.Instance.StartCoroutine(CoDoPendingActionsWhenAllowed());
		}

		/// <summary>
		/// Releases the local products and the store and detaches handlers. The null check makes a
		/// second call do nothing, and Store is null afterwards.
		/// </summary>
		private void Dispose()
		{
			if (Store == null) {
				return;
			}
			foreach (var inApp in localInApps) {
				inApp.Dispose();
			}
			localInApps = null;
			if (Store is StoreIOS) {
				((StoreIOS)Store).BeforeItemPurchasedIos -= OnBeforeItemPurchasedIos;
				((StoreIOS)Store).ItemPurchasedIos -= OnItemPurchasedIos;
			}
			if (Store is AndroidStore) {
				((AndroidStore)Store).OnItemPurchasedAndroid -= OnItemPurchasedAndroid;
			}
			Store.ProductInfoReceived -= OnProductInfoReceived;
			Store.ItemPurchased -= OnRealStoreItemPurchased;
			Store.PaymentFailed -= OnRealStorePaymentFailed;
			Store.RestorePurchasesFinished -= OnRestorePurchasesFinished;
			Store.LocaleLoaded -= OnLocaleLoaded;
			Store.Dispose();
			Store = null;
		}

		/// <summary>
		/// Only the purchase count is persisted, and only to the server saver.
		/// </summary>
		void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
		{
			saverServer.SaveItem(BoughtIAPCountKey, BoughtIAPCount);
		}

		void SaveGame.ISaveable.CleanupBeforeOnLoad()
		{
		}

		void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
		{
			// Defaults to 0 when the key is absent.
			this.BoughtIAPCount = loaderServer.LoadItem(BoughtIAPCountKey, 0);
		}

		private void OnSaveLoadedMultiple()
		{
			// Keeps the larger count, so a load never drops below the bundles already bought; e.g.
			// a shop count of 3 and a loaded 2 give 3.
			BoughtIAPCount = Math.Max(Shop.Instance.BoughtShopBundlesCount, BoughtIAPCount);
		}

		/// <summary>
		/// Replaces the blocker used during payments and restores. The old one is unsubscribed
		/// first; passing null detaches without attaching a new one.
		/// </summary>
		public void SetBlocker(UI.Blockers.IBlocker blocker)
		{
			if (this.blocker != null) {
				this.blocker.BlockRemovedManually -= OnBlockRemovedManually;
				this.blocker = null;
			}
			this.blocker = blocker;
			if (blocker != null) {
				this.blocker.BlockRemovedManually += OnBlockRemovedManually;
			}
		}

		#region Prices.

		/// <summary>
		/// Sends local product info straight away, then asks the store for all store products. Both
		/// arrays are built from the same list in the same order, so index i of each describes the
		/// same product. This is skipped on non-console platforms when the debug flag disables
		/// store prices.
		/// </summary>
		public void RequestPrices()
		{
			if (!Application.isConsolePlatform && DebugDefines.NoStorePrices) {
				return;
			}
			SendLocalPrices();
			var skus = inApps.Select(inApp => inApp.ShopProductId).ToArray();
			var consumables = inApps.Select(inApp => inApp.IsConsumable).ToArray();
			Store.RequestPrices(skus, consumables);
		}

		private void SendLocalPrices()
		{
			foreach (var localInApp in localInApps) {
				ProductInfoReceived(localInApp);
			}
		}
		#endregion

		public void CancelRequestPrices()
		{
			Store.CancelRequestPrices();
		}

		public bool CanMakePayments()
		{
			return Store.CanMakePayments();
		}

		/// <summary>
		/// Coroutine that handles queued promo purchases in order. A mapped bundle that is not yet
		/// bought, with no same-content bundle owned, gets a forced discount and an offer menu, and
		/// payment is requested once the menu reports ready; other promo products are dropped. An
		/// id with no matching product throws while still queued, because removal happens after the
		/// lookup.
		/// </summary>
		public IEnumerator ProcessPromoIAPs()
		{
			for (; promoProductIAPs.Count > 0;) {
				var iapString = promoProductIAPs[0];
				InApp inApp = inApps.Find(o => string.Equals(o.ShopProductId, iapString, StringComparison.Ordinal));
				if (inApp == null) {
					throw new ArgumentOutOfRangeException("IAP not found. OnPromoIAPReceivedIos: product = " + iapString);
				}

				var productId = inApp.ProductId;
				promoProductIAPs.RemoveAt(0);

				Shop.ShopBundleType bundle;
				if (InAppShopBundle.BundlesProductIds.TryGetValue(productId, out bundle)
					&& !Shop.Instance.IsShopBundleBought(bundle)
					&& !Shop.Instance.IsSameContentBundleBought(bundle)) {
					DiscountsManager.Instance.SetupShopBundleDiscountForce(bundle);
					Debug.Log("StoreService.ProcessPromoIAPs::::::::::::");
					var menu = MenuManager.Instance.Present<OfferMenu>(m => m.InitActiveShopBundle());
					yield return new WaitUntil(() => menu.IsMenuReadyForRequestPayment);
					RequestPayment(productId);
				}
			}
		}

		/// <summary>
		/// The debug free-purchases setting decides whether the store is bypassed.
		/// </summary>
		public void RequestPayment(ProductId id)
		{
			bool isFreePurchases = DebugDefines.IsFreePurchases;
			RequestPayment(id, isFreePurchases);
		}

		public void RequestPaymentForFree(ProductId id)
		{
			RequestPayment(id, true);
		}

		/// <summary>
		/// Shows an alert when the store cannot take payments and ignores unknown ids. A free
		/// request grants the product through the purchase handler with an empty transaction id.
		/// Otherwise the blocker is raised and the id is recorded before the store is asked, so the
		/// finishing handler can clear both later.
		/// </summary>
		private void RequestPayment(ProductId id, bool forFree)
		{
			if (!Store.CanMakePayments()) {
				NativeAlert.Instance.Show(LocalizationManager.Instance.Get("store.payments.unavailable"), null, null, null, false);
				return;
			}

			var inApp = GetInAppById(id);
			if (inApp == null) {
				return;
			}

			if (forFree) {
				OnRealStoreItemPurchasedInternal(inApp.ShopProductId, string.Empty, true);
				return;
			}

			if (blocker != null) {
				blocker.IsBlocked = true;
			}

			activeRealPayments.Add(id);
			Analytics.Instance.LogEventPurchaseInfo("Payment requested", inApp.ShopProductId);
			// With a validator set, the network is checked first and the store is asked only on
			// success.
			if (iosIAPValidator != null) {
				iosIAPValidator.CheckReachability(inApp.ShopProductId, success => OnCheckReachabilityComplete(inApp, success));
			} else {
				Store.RequestPayment(inApp.ShopProductId);
			}
		}

		/// <summary>
		/// On failure the payment closes as not purchased, which removes its entry and may lower
		/// the blocker, and a connection error is shown.
		/// </summary>
		private void OnCheckReachabilityComplete(InApp inApp, bool success)
		{
			if (success) {
				Store.RequestPayment(inApp.ShopProductId);
			} else {
				OnRealStorePaymentFullyFinished(inApp, string.Empty, false);
				NativeAlert.Instance.Show(LocalizationManager.Instance.Get("network.conn_error"), null, null, null, false);
			}
		}

		/// <summary>
		/// Pays for a coin-priced product from the coin balance. If coins are short, the product is
		/// remembered and nothing is spent. For example, price 50 with 30 coins remembers it, while
		/// exactly 50 coins is enough. The price is cast to int when coins are removed.
		/// </summary>
		public void RequestLocalPayment(ProductId id)
		{
			InApp inApp = GetLocalInAppById(id);

			if (inApp == null) {
				return;
			}

			if (inApp.Price > MoneyManager.Instance.Coins) {
				lastRequestedLocalInApp = inApp;
				return;
			}
			else {
				Plugins.IOSLogger.Log("StoreService, local product '" + id + "' successfully purchased.");
				MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, (int)inApp.Price);
				FinishValidatedPayment(inApp, string.Empty, true);
			}
		}

		/// <summary>
		/// Buys the chosen coin pack only when the prompt was accepted.
		/// </summary>
		private void OnEasyBuy(bool isAccepted, ProductId coinPackIAPToBuy)
		{
			if (!isAccepted) {
				return;
			}

			RequestPayment(coinPackIAPToBuy);
		}

		public bool CanRestorePurchases()
		{
			return Store.CanRestorePurchases();
		}

		/// <summary>
		/// Raises the blocker; OnRestorePurchasesFinished lowers it.
		/// </summary>
		public void RestorePurchases()
		{
			if (blocker != null) {
				blocker.IsBlocked = true;
			}
			Store.RestorePurchases();
		}

		/// <summary>
		/// Stores the reported currency code and price on the matching product and raises
		/// ProductInfoReceived. During the queuing phase the call is saved with its arguments and
		/// replayed later. Unknown ids are dropped.
		/// </summary>
		private void OnProductInfoReceived(string productId, string iso4217, double price)
		{
			if (pendingActions != null) {
				Plugins.IOSLogger.Log("OnProductInfoReceived, queued");
				pendingActions.Add(() => OnProductInfoReceived(productId, iso4217, price));
				return;
			}
			var inApp = inApps.FirstOrDefault(i => string.Equals(i.ShopProductId, productId, StringComparison.Ordinal));
			if (inApp != null) {
				inApp.CurrencyISO4217 = iso4217;
				inApp.Price = price;
				ProductInfoReceived(inApp);
			}
		}

		private void OnRealStoreItemPurchased(string productId, string transactionId)
		{
			OnRealStoreItemPurchasedInternal(productId, transactionId, false);
		}

		/// <summary>
		/// Common purchase path for store callbacks and free grants, queued during the queuing
		/// phase. Unknown product ids are ignored. A paid transaction the validator does not yet
		/// accept is parked, replacing any entry with the same id; free grants and accepted
		/// transactions finish at once.
		/// </summary>
		private void OnRealStoreItemPurchasedInternal(string productId, string transactionId, bool forFree)
		{
			Plugins.IOSLogger.Log("StoreService, product '" + productId + "' purchased by store.");
			Analytics.Instance.LogEventPurchaseInfo("Store item purchased", string.Format("productId:{0} transactionId:{1}", productId, transactionId));

			if (pendingActions != null) {
				Plugins.IOSLogger.Log("Purchase queued");
				Analytics.Instance.LogEventPurchaseInfo("Store item purchased", "Purchase queued");
				pendingActions.Add(() => OnRealStoreItemPurchasedInternal(productId, transactionId, forFree));
				return;
			}

			var inApp = inApps.FirstOrDefault(iap => iap.ShopProductId.Equals(productId, StringComparison.Ordinal));
			if (inApp == null) {
				return;
			}

			if (!forFree && iosIAPValidator != null && !iosIAPValidator.IsTransactionValid(transactionId)) {
				Plugins.IOSLogger.Log(string.Format("StoreService, added transaction {0} to validate productId: {1}", transactionId, productId));
				transactionsToValidate[transactionId] = inApp;
			} else {
				FinishValidatedPayment(inApp, transactionId, false);
			}
		}

		/// <summary>
		/// Only prepares analytics, which run after validation and learn whether the receipt was
		/// sandbox. Add throws if the same transaction id is already waiting.
		/// </summary>
		void OnItemPurchasedIos(string productId, string price, string currency, string transactionId, bool isRestored, string receipt, string localizedTitle, string localizedDescription, double localizedPrice)
		{
			Action<IOSIAPValidator.ReceiptType> sendAnalytics = (IOSIAPValidator.ReceiptType receiptType) => {
				var isSandbox = receiptType == IOSIAPValidator.ReceiptType.Sandbox;
				MRGSManager.Instance.SendPaymentInfo(productId, transactionId, receipt, localizedTitle, localizedDescription, localizedPrice, currency);
				Analytics.Instance.OnItemPurchasedIos(productId, price, currency, transactionId, isRestored, isSandbox, BoughtIAPCount);
			};

			purchasesForAnalytics.Add(transactionId, sendAnalytics);
		}

		/// <summary>
		/// Reports the purchase to analytics and payment info, deferring both during the queuing
		/// phase. The restored flag is passed as false.
		/// </summary>
		void OnItemPurchasedAndroid(string productId, string transactionId, string price, string currency, bool isSandbox, string originalJson, string signature)
		{
			if (pendingActions != null) {
				pendingActions.Add(() => {
					Analytics.Instance.OnItemPurchasedIos(productId, price, currency, transactionId, false, isSandbox, BoughtIAPCount);
					MRGSManager.Instance.SendPaymentInfo(originalJson, signature);
				});
			} else {
				Analytics.Instance.OnItemPurchasedIos(productId, price, currency, transactionId, false, isSandbox, BoughtIAPCount);
				MRGSManager.Instance.SendPaymentInfo(originalJson, signature);
			}
		}

		/// <summary>
		/// Starts a receipt check whose result settles every parked transaction. During the queuing
		/// phase only a flag is set, so several requests collapse into one check that the drain
		/// coroutine starts.
		/// </summary>
		private void OnBeforeItemPurchasedIos()
		{
			if (pendingActions != null) {
				Plugins.IOSLogger.Log("Receipt check queued");
				pendingReceiptCheck = true;
				return;
			}

			iosIAPValidator.ValidateAppReceipt((result, receiptType) => {
				// A cancelled check leaves parked transactions for a later check.
				switch (result) {
					case IOSIAPValidator.ValidationResult.Failed:
						OnValidationFailed();
						break;
					case IOSIAPValidator.ValidationResult.Success:
						OnValidationSucceeded(receiptType);
							break;
					case IOSIAPValidator.ValidationResult.Cancelled:
					default:
						Plugins.IOSLogger.Log("iosIAPValidator.ValidateAppReceipt cancelled");
						break;
				}
			});
		}

		private void OnPromoIAPReceivedIos(string product)
		{
			Plugins.IOSLogger.Log("OnPromoIAPReceivedIos. IAP found product = " + product);
			// check second time didn't process promo iap yet
			if (!promoProductIAPs.Contains(product)) {
				promoProductIAPs.Add(product);
			}
		}

		/// <summary>
		/// Closes every parked transaction as not purchased and shows one alert if any existed.
		/// Non-production builds on the fake store first record the first parked product id in the
		/// local save.
		/// </summary>
		private void OnValidationFailed()
		{
			Plugins.IOSLogger.Log("iosIAPValidator.ValidateAppReceipt failed");
			if (!Game.IsProduction && Store is StoreFake && transactionsToValidate.Count > 0) {
				Settings.Instance.LocalSave.FailedIAPID = transactionsToValidate.Values.First()
					.ShopProductId;
			}
			foreach (var transaction in transactionsToValidate) {
				var transactionId = transaction.Key;
				var inApp = transaction.Value;
				OnRealStorePaymentFullyFinished(inApp, transactionId, false);
			}
			if (transactionsToValidate.Count > 0) {
				NativeAlert.Instance.Show(LocalizationManager.Instance.Get("iap.validation_failed"), null, null, null, false);
			}
		}

		/// <summary>
		/// Finishes only the transactions the validator now accepts, running their stored analytics
		/// first; the others stay parked. Removals are applied after the loop because a dictionary
		/// cannot change while it is enumerated.
		/// </summary>
		private void OnValidationSucceeded(IOSIAPValidator.ReceiptType receiptType)
		{
			Plugins.IOSLogger.Log("iosIAPValidator.ValidateAppReceipt success");
			var transactionsToRemove = new List<string>();
			foreach (var transaction in transactionsToValidate) {
				var transactionId = transaction.Key;
				if (iosIAPValidator.IsTransactionValid(transactionId)) {
					transactionsToRemove.Add(transactionId);
					var inApp = transaction.Value;

					// send analytics only for validated iap
					if (purchasesForAnalytics.ContainsKey(transactionId)) {
						purchasesForAnalytics[transactionId](receiptType);
						purchasesForAnalytics.Remove(transactionId);
					}

					FinishValidatedPayment(inApp, transactionId, false);
				}
			}
			foreach (var transactionId in transactionsToRemove) {
				transactionsToValidate.Remove(transactionId);
			}
		}

		/// <summary>
		/// Grants the product and raises PurchaseReceived. It then clears the remembered local
		/// product for local payments, or completes the store transaction otherwise.
		/// </summary>
		private void FinishValidatedPayment(InApp inApp, string transactionId, bool isLocal)
		{
			Plugins.IOSLogger.Log(string.Format("StoreService.FinishValidatedPayment {0}, transactionId={1}", inApp.ProductId, transactionId));
			inApp.PurchaseSuccessful();

			PurchaseReceived(inApp.ProductId);

			if (isLocal) {
				if (lastRequestedLocalInApp != null) {
					lastRequestedLocalInApp = null;
				}
			} else {
				OnRealStorePaymentFullyFinished(inApp, transactionId, true);
			}
		}

		/// <summary>
		/// On Android, a payload error also shows the validation alert. Failures for unknown
		/// products are ignored; the others close as not purchased.
		/// </summary>
		private void OnRealStorePaymentFailed(string productId, string transactionId, IStore.StoreError error)
		{
			if (Utils.Platform.IsAndroid && error == IStore.StoreError.PAYLOAD) {
				NativeAlert.Instance.Show(LocalizationManager.Instance.Get("iap.validation_failed"), null, null, null, false);
			}
			Plugins.IOSLogger.Log(string.Format("StoreService.OnRealStorePaymentFailed productId={0}, transactionId={1}", productId, transactionId));
			var inApp = inApps.FirstOrDefault(iap => iap.ShopProductId.Equals(productId, StringComparison.Ordinal));
			if (inApp == null) {
				return;
			}
			OnRealStorePaymentFullyFinished(inApp, transactionId, false);
		}

		/// <summary>
		/// Final step for every store payment outcome; it does nothing once the game is marked
		/// crashed. A purchase raises the count, saves user data, finalizes the transaction with
		/// the store and retries a remembered local product. For a tracked product, one entry is
		/// removed and a sync starts. Example: with two open payments, finishing one leaves the
		/// blocker raised.
		/// </summary>
		private void OnRealStorePaymentFullyFinished(InApp iap, string transactionId, bool purchased)
		{
			if (Game.Instance.IsCrashed) {
				return;
			}
			Plugins.IOSLogger.Log(string.Format("StoreService.OnRealStorePaymentFullyFinished {0} transactionId={1}", iap.ProductId, transactionId));
			bool hasActivePayment = activeRealPayments.Contains(iap.ProductId);

			if (purchased) {
				BoughtIAPCount += 1;
				Analytics.Instance.LogEventPurchaseInfo("Purchase received", string.Format("productId:{0} iap count:{1}", iap.ShopProductId, BoughtIAPCount), true);
				SaveGame.SaveGameService.Instance.SaveUserData("OnRealStorePaymentFullyFinished, purchased " + iap.ShopProductId);
				Store.FinalizeSuccessfulPayment(iap.ShopProductId, transactionId);
				if (lastRequestedLocalInApp != null) {
					RequestLocalPayment(lastRequestedLocalInApp.ProductId);
				}
			} else {
				if (lastRequestedLocalInApp != null) {
					lastRequestedLocalInApp = null;
				}
			}

			if (hasActivePayment) {
				activeRealPayments.Remove(iap.ProductId);
				if (activeRealPayments.Count == 0 && blocker != null) {
					blocker.IsBlocked = false;
				}
				SyncManager.Instance.Synchronize(false);
			}
		}

		private void OnRestorePurchasesFinished()
		{
			if (blocker != null) {
				blocker.IsBlocked = false;
			}
		}

		/// <summary>
		/// Runs the version check with the localized update-prompt texts.
		/// </summary>
		private void OnLocaleLoaded(string locale)
		{
			string confirmBtnTrans = LocalizationManager.Instance.Get("gui.btn.updateConfirm");
			string cancelBtnTrans = LocalizationManager.Instance.Get("gui.btn.updateLater");
			string descriptionTrans = LocalizationManager.Instance.Get("gui.menu.UpdateAlert.description");
			string titleTrans = LocalizationManager.Instance.Get("gui.menu.UpdateAlert.title");

			bool isAppStore = Game.IsAppStore;
			ATAppUpdater.CheckVersion(locale, confirmBtnTrans, cancelBtnTrans, descriptionTrans, titleTrans, isAppStore);

		}

		/// <summary>
		/// Returns null when no product has the id.
		/// </summary>
		public InApp GetInAppById(ProductId id)
		{
			return inApps.FirstOrDefault(val => val.ProductId == id);
		}

		public InApp GetLocalInAppById(ProductId id)
		{
			return localInApps.FirstOrDefault(val => val.ProductId == id);
		}

		private void OnBlockRemovedManually()
		{
		}

		/// <summary>
		/// Waits a frame at a time, then nulls the field before running the queued actions, so
		/// handlers they call run directly instead of queuing again. The receipt check runs before
		/// the queued actions.
		/// </summary>
		private IEnumerator CoDoPendingActionsWhenAllowed()
		{
			for (; !CanDoPendingActions(); ) {
				yield return null;
			}
			Plugins.IOSLogger.Log("StoreService.CoDoPendingActionsWhenAllowed done waiting");
			var pendingActions = this.pendingActions;
			this.pendingActions = null;

			if (pendingReceiptCheck) {
				Plugins.IOSLogger.Log("StoreService.CoDoPendingActionsWhenAllowed calling OnBeforeItemPurchasedIos");
				OnBeforeItemPurchasedIos();
				pendingReceiptCheck = false;
			}

			Plugins.IOSLogger.Log("StoreService.CoDoPendingActionsWhenAllowed executing " + pendingActions.Count + " actions");
			foreach (var action in pendingActions) {
				action();
			}
		}

		/// <summary>
		/// Allowed only once config and date loading succeeded, sync has settled and no login is in
		/// progress. A logged-in user also needs one full sync, except on WSA, and an unknown login
		/// state throws.
		/// </summary>
		private bool CanDoPendingActions()
		{
			if (ConfigAndDateLoader.Instance.AllLoadStatus != ConfigAndDateLoader.LoadOperation.Success) {
				return false;
			}
			switch (SyncManager.Instance.State) {
			case SyncManager.SyncState.Ok:
			case SyncManager.SyncState.Failed:
			case SyncManager.SyncState.NeedToLogBackin:
				break;
			default:
				return false;
			}
			switch (SyncManager.Instance.LoginProvidersState) {
			case SyncManager.LoginProviderState.LoggedOut:
				// don't wait user to login
				return true;
			case SyncManager.LoginProviderState.LoggingIn:
				return false;
			case SyncManager.LoginProviderState.LoggedIn:
				return Utils.Platform.IsWSA || SyncManager.Instance.DidFullSyncAtLeastOnce;
			default:
				throw new Exception ("unexpected loginProvidersState:" + SyncManager.Instance.LoginProvidersState);
			}
		}
	}
}
