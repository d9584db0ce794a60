/*
 * Simulates a platform store without real billing. Price requests, payments and restores each
 * start a coroutine on Game.Instance that waits one second and then raises the base class's result
 * events with random data. The product list passed in is the only source for prices and restores,
 * and a purchase id left in the local save is replayed once during construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Random = System.Random;

namespace Billing
{
	class StoreFake : IStore
	{
		private readonly static TimeSpan WaitingTimePrices = TimeSpan.FromSeconds(1);
		private readonly static TimeSpan WaitingTimePurchase = TimeSpan.FromSeconds(1);
		private static Random staticRandom = new Random();

		private List<InApp> products;

		public StoreFake(List<InApp> inApps)
		{
			this.products = inApps;

			// The saved id is cleared as soon as the retry coroutine starts, so a later StoreFake
			// will not replay the same id.
			if(!string.IsNullOrEmpty(Settings.Instance.LocalSave.FailedIAPID))
			{
				Game.Instance.StartCoroutine(CoRetryFailedPurchase(Settings.Instance.LocalSave.FailedIAPID));
				Settings.Instance.LocalSave.FailedIAPID = null;				
			}
		}

		public override void Dispose()
		{
		}

		public override void RequestPrices(string[] ids, bool[] consumableTypes)
		{
			// The requested ids and consumable flags are ignored; prices are produced for every
			// product given to the constructor.
			Game.Instance.StartCoroutine(CoRequestPrices());
		}

		private IEnumerator CoRequestPrices()
		{
			yield return new WaitForSeconds((float)WaitingTimePrices.TotalSeconds);
			PricesReceived();
		}

		public override void CancelRequestPrices()
		{
		}

		public override bool CanMakePayments()
		{
			return true;
		}

		public override void RequestPayment(string productId)
		{
			Game.Instance.StartCoroutine(CoRequestPayment(productId));
		}

		public override void FinalizeSuccessfulPayment(string productId, string transactionId)
		{
		}

		private IEnumerator CoRequestPayment(string productId)
		{
			yield return new WaitForSeconds((float)WaitingTimePurchase.TotalSeconds);
			BeforeFakeItemPurchased();
			OnItemPurchased(productId);
		}

		public override bool CanRestorePurchases()
		{
			return true;
		}

		public override void RestorePurchases()
		{
			Game.Instance.StartCoroutine(CoRestorePurchases());
		}

		private IEnumerator CoRestorePurchases()
		{
			yield return new WaitForSeconds((float)WaitingTimePurchase.TotalSeconds);
			PurchasesRestored();
		}

		/// <summary>
		/// Starts with an empty handler so it can be invoked without a null check.
		/// </summary>
		public event Action BeforeFakeItemPurchased = () => { };

		private void PricesReceived()
		{
			foreach (InApp i in products)
			{
				// Each product gets a random price from 0.99 to 9.99; for example, Next(10)
				// returning 4 gives 4.99.
				RaiseProductInfoReceived(i.ShopProductId, InAppMyLocalInApp.GetPlaceholderISO4217(), staticRandom.Next(10) + 0.99d);
			}
		}

		private void PurchasesRestored()
		{
			// Next(1, Count) yields 1 to Count-1 attempts, or 1 when Count is 1. Indices are drawn
			// with replacement and consumables are skipped, so a product may be reported twice and
			// fewer events than attempts may fire.
			var restoreCount = staticRandom.Next(1, products.Count);
			for (var i = 0; i < restoreCount; i++)
			{
				var number = staticRandom.Next(products.Count);
				if (!products[number].IsConsumable)
				{
					var shopProductId = products[number].ShopProductId;
					RaiseItemPurchased(shopProductId, string.Empty);
				}
			}

			RaiseRestorePurchasesFinished();
		}

		private void OnItemPurchased(string shopProductId)
		{
			// The transaction id is a random non-negative int turned into a string, while restores
			// pass an empty id.
			RaiseItemPurchased(shopProductId, UnityEngine.Random.Range(0, int.MaxValue) + string.Empty);
		}

		private IEnumerator CoRetryFailedPurchase(string productId)
		{
			Debug.Log("StoreFake.CoRetryFailedPurchase, productId:" + productId);
			yield return null; //wait to let Game.Awake, .Init finish
			Debug.Log("StoreFake.CoRetryFailedPurchase, raising events");

			// Raises BeforeFakeItemPurchased before the purchase event, in the same order as
			// CoRequestPayment.
			this.BeforeFakeItemPurchased();
			OnItemPurchased(productId);
		}
	}
}
