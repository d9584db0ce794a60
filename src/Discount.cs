/*
 * Container for the discount system's contracts. Elements say what is discounted, sequence items
 * group elements with a duration and cooldown, sequences choose the next item, and each service
 * runs one ServiceTypes slot under a manager. The class also holds the shared enums, a log helper
 * that is silent in production, and the factory that builds an element from its ElementType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;

public class Discount
{
    public Discount()
    {
    }

    public static void Log(string message)
    {
        // Messages are dropped in production builds and prefixed with "Discount: " otherwise.
        if (Game.IsProduction)
            return;
        var logMessage = "Discount: " + message;
        UnityEngine.Debug.Log(logMessage);
    }

    public static IElement CreateElementByType(ElementType elementType)
    {
        // Only ValuePack and ShopBundle have element classes; None or any other value throws.
        switch (elementType)
        {
            case ElementType.ValuePack:
                return new DiscountElementValuePack();
            case ElementType.ShopBundle:
                return new DiscountElementShopBundle();
        }
        throw new Exception("Invalid Discount.ElementType: " + elementType);
    }

    public delegate void DelegateISericeChanged(IService service);

    public enum ElementType
    {
        None = 0,
        ShopBundle = 1,
        ValuePack = 3
    }

    public interface IConfigLoader
    {
        /// <summary>
        /// Builds a sequence of the requested Sequence kind from a config dictionary.
        /// </summary>
        ISequence Load(Dictionary<string, object> dict, Sequence sequenceType);
    }

    /// <summary>
    /// One discounted thing. Serialize and Load form a round trip, and Load receives the discount
    /// value as a separate argument; DiscountElementShopBundle does not put that value in its
    /// serialized string.
    /// </summary>
    public interface IElement
    {
        ElementType DiscountType { get; }

        Shop.ShopBundleType Bundle { get; }

        int Weight { get; }

        int DiscountValue { get; }

        int Tier { get; }

        bool IsAvailable { get; }

        void Resolve();

        bool ParseFromConfig(Dictionary<string, object> dict, int essenceId, int elementId);

        void Load(string content, int visualDiscount);

        string Serialize();
    }

    public interface IManager : SaveGame.ISaveable
    {
        Dictionary<ServiceTypes, IService> Services { get; }

        DateTime Now { get; }

        void Init();

        void ProcessDiscounts(ProcessReasons reason);

        /// <summary>
        /// Starts the discounts that what the map has just unlocked (rank, stars) made available.
        /// </summary>
        void ConsumeUnlockables();

        int GetDiscountPercent(ServiceTypes serviceType);

        string GetDiscountPercentText(ServiceTypes serviceType);

        TimeSpan GetTimeLeft(ServiceTypes serviceType, Shop.ShopBundleType checkBundleType = Shop.ShopBundleType.None);

        void SetupShopBundleDiscountForce(Shop.ShopBundleType bundle);
    }

    /// <summary>
    /// A running discount in its persisted form: its element, planned end, cooldown after
    /// completion and whether the player has watched it, written to and read from a JObject.
    /// </summary>
    public interface ISavingDiscount
    {
        Discount.IElement Element { get; set; }

        DateTime ExpectedEnd { get; set; }

        TimeSpan OnCompleteCooldown { get; set; }

        bool IsWatched { get; set; }

        JObject CreateJObject();

        void Load(JObject obj);
    }

    /// <summary>
    /// Init receives the items. GetAvailableForSelect filters them for a service, and SelectNext
    /// picks one from that filtered set, told why selection is happening.
    /// </summary>
    public interface ISequence
    {
        void Init(List<ISequenceItem> discounts);

        IEnumerable<ISequenceItem> GetAvailableForSelect(IService service);

        ISequenceItem SelectNext(IService service, IEnumerable<ISequenceItem> available, SelectNextReasons reason);
    }

    public interface ISequenceItem
    {
        int ID { get; }

        int Weight { get; }

        TimeSpan Duration { get; }

        TimeSpan OnCompleteCooldown { get; }

        bool IsAvailable { get; }

        int Tier { get; }

        int LoadingIndex { get; }

        List<IElement> Elements { get; }

        /// <summary>
        /// Creates the persisted form of this item, timed from now.
        /// </summary>
        ISavingDiscount CreateSavingDiscount(DateTime now);
    }

    public interface IService : SaveGame.ISaveable
    {
        event DelegateISericeChanged Changed;

        ServiceTypes ServiceType { get; }

        ISavingDiscount Current { get; }

        HashSet<int> ShowedDiscountsIds_CurrentIteration { get; }

        int CurrentTier { get; }

        // banner related
        bool RequireAgressiveBanner { get; set; }

        void ConfigClear();

        bool ConfigLoad(Dictionary<string, object> dict, IConfigLoader configLoader);

        void Process(ProcessReasons reason, DateTime now);
    }

    public enum ProcessReasons
    {
        None = 0,
        MapLoader = 1,
        ShopBundleBought = 2
    }

    public enum SelectNextReasons
    {
        None = 0,
        Default = 1,
        Purchase = 2,
        CooldownComplete = 3
    }

    public enum Sequence
    {
        None = 0,
        ValuePack = 3,
        ShopBundleTiers = 4,
        ShopBundleConvertion = 5
    }

    public enum ServiceTypes
    {
        None = 0,
        ValuePack = 1,
        ShopBundle = 2
    }
}
