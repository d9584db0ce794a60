/*
 * Describes an in-app product: its game id, its store id, its price and currency, and what to
 * grant once a purchase succeeds. GetPriceString formats a given amount in a culture picked from
 * the currency code, or returns fallback text when price data is missing. Each subclass grants its
 * purchase by calling a different Shop method. The local test product sets a price and currency on
 * its own.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Billing
{
  public abstract class InApp : IDisposable
  {
    public ProductId ProductId { get; set; }
    public string ShopProductId { get; set; }
    public string CurrencyISO4217 { get; set; }
    public double Price { get; set; }
    /// <summary>
    /// Defaults to true in the constructor. Only subclasses can change it.
    /// </summary>
    public bool IsConsumable { get; protected set; }

    public InApp(ProductId id, string shopProductId)
    {
      this.ProductId = id;
      this.ShopProductId = shopProductId;
      this.IsConsumable = true;
    }

    public override string ToString()
    {
      return "InApp " + this.ProductId + " " + this.ShopProductId;
    }

    public string GetPriceString(double price, string placeholder = default(string), string format = "C")
    {
      // The fallback depends on this product's own Price and currency, but the amount formatted
      // below is the price argument.
      if (string.IsNullOrEmpty(this.CurrencyISO4217) || this.Price == 0)
      {
        UnityEngine.Debug.LogWarningFormat("Failed to get price for {0}; Price {1}", this.ProductId, this.Price);
        // Leaving out placeholder gives null, which shows the localized "iap.buy" text. An empty
        // string is returned as it is.
        if (placeholder == null)
        {
          return LocalizationManager.Instance.Get("iap.buy");
        }

        return placeholder;
      }

      var culture = InAppPriceFormatter.GetGeneratedCultureByISO4217(this.CurrencyISO4217);
      if (culture == null)
      {
        UnityEngine.Debug.LogWarningFormat("Failed to get culture for currency {0}; Product: {1}", this.CurrencyISO4217, this.ProductId);
        // Without a culture the amount is shown as plain number and code, for example "4.99 USD".
        return string.Format("{0} {1}", price, this.CurrencyISO4217);
      }
      // With the default "C" format, the culture supplies the currency symbol, its position and
      // the separators.
      return price.ToString(format, culture);
    }

    public abstract void PurchaseSuccessful();

    public virtual void Dispose()
    {
    }
  }

  public class InAppCoinPacks : InApp
  {
    public InAppCoinPacks(ProductId id, string shopProductId) : base(id, shopProductId)
    { }

    public override void PurchaseSuccessful()
    {
      Shop.Instance.BuyCoinPackForIAP(this.ProductId);
    }
  }

  public class InAppLegendaryBoxes : InApp
  {
    public InAppLegendaryBoxes(ProductId id, string shopProductId) : base(id, shopProductId)
    { }

    public override void PurchaseSuccessful()
    {
      Shop.Instance.BuyLegendaryBoxesForIAP(this.ProductId);
    }
  }

  public class InAppMyLocalInApp : InApp
  {
    public InAppMyLocalInApp(ProductId id, string shopProductId) : base(id, shopProductId)
    {
      // A nonzero price and a currency code mean GetPriceString takes its normal formatting path
      // for this product.
      this.Price = 100500;
      this.CurrencyISO4217 = GetPlaceholderISO4217();
    }

    public static string GetPlaceholderISO4217()
    {
      if (RegionInfo.CurrentRegion == null)
      {
        // When there is no current region, the currency comes from a fixed culture identifier
        // instead.
        var ci = CultureInfo.GetCultureInfo(1033);
        var ri = new RegionInfo(ci.LCID);
        return ri.ISOCurrencySymbol;
      }
      return RegionInfo.CurrentRegion.ISOCurrencySymbol;
    }

    public override void PurchaseSuccessful()
    {
    }
  }
}
