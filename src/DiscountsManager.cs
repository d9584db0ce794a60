/*
 * Holds the discount services and passes every config, save and processing call on to each of
 * them. Init must run first, because it creates the services and the config loader that the other
 * methods use. The time comes from Now, and the query methods read the chosen service's current
 * discount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Discount;
using SaveGame;
using static Shop;

public sealed class DiscountsManager : CommonReader, IManager, ISaveable
{
    public System.Collections.Generic.Dictionary<Discount.ServiceTypes, Discount.IService> Services { get; private set; }

    /// <summary>
    /// Outside production, with discount debugging on in the local settings, a debug time replaces
    /// the NTP-based date so discounts can be tested at any moment.
    /// </summary>
    public System.DateTime Now
    {
        get
        {
            if (!Game.IsProduction && Settings.Instance.LocalSave.IsDebugDiscounts)
                return Settings.Instance.LocalSave.DebugDiscountsTime;

            return ConfigAndDateLoader.Instance.NTPBasedDate;
        }
    }

    /// <summary>
    /// Created once, when the class is first used; callers reach it through Instance.
    /// </summary>
    private static IManager instance = new DiscountsManager();
    private IConfigLoader ConfigLoader { get; set; }

    private DiscountsManager() : base("discount_")
    {

    }

    public static IManager Instance
    {
        get
        {
            return instance;
        }
    }

    public void Init()
    {
        Services = new Dictionary<ServiceTypes, IService>();
        Services[ServiceTypes.ValuePack] = new DiscountValuePackService();
        Services[ServiceTypes.ShopBundle] = new DiscountShopBundleService();
        ConfigLoader = new DiscountsConfigLoader();
    }

    public override void ClearLoadedItems()
    {
        foreach (var service in Services.Values)
            service.ConfigClear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // All stops at the first service whose load returns false, so the services after it are
        // not loaded in that call.
        return Services.Values.All(service => service.ConfigLoad(dict, ConfigLoader));
    }

    public void CleanupBeforeOnLoad()
    {
        foreach (var service in Services.Values)
            service.CleanupBeforeOnLoad();
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        foreach (var service in Services.Values)
            service.OnLoad(loaderLocal, loaderServer);
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        foreach (var service in Services.Values)
            service.OnSave(saverLocal, saverServer);
    }

    public int GetDiscountPercent(ServiceTypes serviceType)
    {
        var service = Services[serviceType];
        // Callers must check that a discount is running first; this throws rather than returning
        // zero.
        if (service.Current == null)
            throw new Exception("GetDiscountPercent requested when current discount is null. ServiceType: " + service.ServiceType);

        return service.Current.Element.DiscountValue;
    }

    public string GetDiscountPercentText(ServiceTypes serviceType)
    {
        // A discount value of 25 gives "-25%".
        return string.Format("-{0}%", GetDiscountPercent(serviceType));
    }

    /// <summary>
    /// Returns zero when there is no discount, when the running discount is for a bundle other than
    /// checkBundleType (None skips that check), or when the discount has ended. Otherwise it
    /// returns ExpectedEnd minus Now: ExpectedEnd 18:00 and Now 17:15 give 45 minutes.
    /// </summary>
    public TimeSpan GetTimeLeft(ServiceTypes serviceType, ShopBundleType checkBundleType = ShopBundleType.None)
    {
        var service = Services[serviceType];

        if (service.Current == null)
            return TimeSpan.Zero;

        if (checkBundleType != ShopBundleType.None)
        {
            if (service.Current.Element.Bundle != checkBundleType)
                return TimeSpan.Zero;
        }

        var endDate = service.Current.ExpectedEnd;
        if (Now > endDate)
            return TimeSpan.Zero;

        return endDate - Now;
    }

    public void ProcessDiscounts(ProcessReasons reason)
    {
        // Now is read again for each service, so each one gets its own current time.
        foreach (var service in Services.Values)
            service.Process(reason, Now);
    }

    /// <summary>
    /// Runs the services once more as on map load, so a discount that has just been unlocked
    /// starts now rather than on the next map load.
    /// </summary>
    public void ConsumeUnlockables()
    {
        ProcessDiscounts(ProcessReasons.MapLoader);
    }

    public void SetupShopBundleDiscountForce(ShopBundleType bundle)
    {
        var service = Services[ServiceTypes.ShopBundle] as DiscountShopBundleService;
        service.SetupShopBundleDiscountForce(bundle, Now);
    }
}
