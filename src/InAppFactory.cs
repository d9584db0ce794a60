/*
 * Builds the catalog of in-app products, pairing each game ProductId with its store product id and
 * with the InApp subclass that handles that kind of purchase. InApps returns the list that
 * GetInApps fills in a fixed order. A new list of new instances is made on each call, so callers
 * do not share product objects or the prices set on them between calls.
 */
using System.Collections.Generic;
using Billing;

internal static class InAppFactory
{
  public static List<InApp> InApps()
  {
    // Each call allocates fresh InApp objects, so price and currency set on one list are not seen
    // in another.
    var inApps = GetInApps();

    return inApps;
  }

  private static List<InApp> GetInApps()
  {
    // Entries are appended in order: supply packs, coin packs, shop bundles, legendary boxes,
    // further bundles, then value packs. A caller that walks the list sees them in that order.
    var inApps = new List<InApp>();
    // Each store id is the identifier the store uses for the product and must match the store
    // listing exactly, while the ProductId is the game-side key.
    inApps.Add(new InAppSupplyPacks(ProductId.SupplyPack1, "com.torralio.deadaheadtactics.smallmilitarypack"));
    inApps.Add(new InAppSupplyPacks(ProductId.SupplyPack2, "com.torralio.deadaheadtactics.mediummilitarypack"));
    inApps.Add(new InAppSupplyPacks(ProductId.SupplyPack3, "com.torralio.deadaheadtactics.largemilitarypack"));
    inApps.Add(new InAppSupplyPacks(ProductId.SupplyPack4, "com.torralio.deadaheadtactics.epicmilitarypack"));

    // Coin packs are granted through Shop.BuyCoinPackForIAP in their PurchaseSuccessful handler.
    inApps.Add(new InAppCoinPacks(ProductId.CoinPack1, "com.torralio.deadaheadtactics.coinpack1"));
    inApps.Add(new InAppCoinPacks(ProductId.CoinPack2, "com.torralio.deadaheadtactics.coinpack2"));
    inApps.Add(new InAppCoinPacks(ProductId.CoinPack3, "com.torralio.deadaheadtactics.coinpack3"));
    inApps.Add(new InAppCoinPacks(ProductId.CoinPack4, "com.torralio.deadaheadtactics.coinpack4"));

    //  Shop Bundles

    inApps.Add(new InAppShopBundle(ProductId.StarterPack, "com.torralio.deadaheadtactics.starterpack"));

    // Each shop bundle gets its own ProductId even though they all share one handler type, so the
    // ProductId is what tells them apart.
    inApps.Add(new InAppShopBundle(ProductId.SwatShopBundle, "com.torralio.deadaheadtactics.swatpack"));

    inApps.Add(new InAppShopBundle(ProductId.CircusShopBundle, "com.torralio.deadaheadtactics.circusbundle"));

    // Coin and premium bundles use separate ProductIds from the plain coin packs above, so their
    // purchases are keyed apart.
    inApps.Add(new InAppShopBundle(ProductId.CoinsShopBundle1, "com.torralio.deadaheadtactics.coinpack4sale50"));
    inApps.Add(new InAppShopBundle(ProductId.CoinsShopBundle2, "com.torralio.deadaheadtactics.coinpack3sale90"));
    inApps.Add(new InAppShopBundle(ProductId.CoinsShopBundle3, "com.torralio.deadaheadtactics.coinpack3sale50"));
    inApps.Add(new InAppShopBundle(ProductId.CoinsShopBundle4, "com.torralio.deadaheadtactics.coinpack3sale75"));
    inApps.Add(new InAppShopBundle(ProductId.CoinsShopBundle5, "com.torralio.deadaheadtactics.coinpack2sale70"));

    inApps.Add(new InAppShopBundle(ProductId.PremShopBundle1, "com.torralio.deadaheadtactics.prempack4sale50"));
    inApps.Add(new InAppShopBundle(ProductId.PremShopBundle2, "com.torralio.deadaheadtactics.prempack3sale90"));
    inApps.Add(new InAppShopBundle(ProductId.PremShopBundle3, "com.torralio.deadaheadtactics.prempack3sale50"));
    inApps.Add(new InAppShopBundle(ProductId.PremShopBundle4, "com.torralio.deadaheadtactics.prempack3sale75"));
    inApps.Add(new InAppShopBundle(ProductId.PremShopBundle5, "com.torralio.deadaheadtactics.prempack2sale70"));

    // Legendary box packs are granted through Shop.BuyLegendaryBoxesForIAP in their handler.
    inApps.Add(new InAppLegendaryBoxes(ProductId.LegendaryBoxes1, "com.torralio.deadaheadtactics.legboxes1"));
    inApps.Add(new InAppLegendaryBoxes(ProductId.LegendaryBoxes2, "com.torralio.deadaheadtactics.legboxes2"));
    inApps.Add(new InAppLegendaryBoxes(ProductId.LegendaryBoxes3, "com.torralio.deadaheadtactics.legboxes3"));
    inApps.Add(new InAppLegendaryBoxes(ProductId.LegendaryBoxes4, "com.torralio.deadaheadtactics.legboxes4"));

    inApps.Add(new InAppShopBundle(ProductId.SpecopsShopBundle, "com.torralio.deadaheadtactics.specopspack"));
    inApps.Add(new InAppShopBundle(ProductId.HeistShopBundle, "com.torralio.deadaheadtactics.heistpack"));

    // The value packs are added after the bundles, and the last two entries are shop bundles
    // again.
    inApps.Add(new InAppValuePacks(ProductId.ValuePack1, "com.torralio.deadaheadtactics.valpack1sale75"));
    inApps.Add(new InAppValuePacks(ProductId.ValuePack2, "com.torralio.deadaheadtactics.valpack2sale75"));
    inApps.Add(new InAppValuePacks(ProductId.ValuePack3, "com.torralio.deadaheadtactics.valpack3sale50"));
    inApps.Add(new InAppValuePacks(ProductId.ValuePack4, "com.torralio.deadaheadtactics.valpack4sale50"));
    inApps.Add(new InAppShopBundle(ProductId.StarterPackSale, "com.torralio.deadaheadtactics.starterpacksale50"));
    inApps.Add(new InAppShopBundle(ProductId.Agent, "com.torralio.deadaheadtactics.agentpack"));

    return inApps;
  }
}
