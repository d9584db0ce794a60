/*
 * Gathers shop helpers: a currency spend check and shop catalogs that each expose an entry count,
 * a pack kind, and a reward and a discount per index. Packs bought with in-game currency take
 * their cost and reward from ShopConfig lists. Store-purchase packs map a run of consecutive
 * ProductId values onto indexes 0 to ElementCount - 1. The supply and coin store catalogs sit in
 * static fields, built once by the static initializers, and are reached through SupplyPacksInfo
 * and CoinPacksInfo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Billing
{
    public static class ShopUtils
    {
        public enum ShopPack
        {
            None,
            Coins,
            Supply,
            CoinsForCurrency,
            BoxesForCurrency,
            LegendaryBoxes,
        }

        public static SupplyPacksForIAP SupplyPacksInfo { get { return supplyPacks; } }
        public static CoinPacksForIAP CoinPacksInfo { get { return coinPacks; } }

        private static SupplyPacksForIAP supplyPacks = new SupplyPacksForIAP();
        private static CoinPacksForIAP coinPacks = new CoinPacksForIAP();

        /// <summary>
        /// Only the reward's CurrencyType and CurrencyAmount are read. Returns false when the
        /// balance is short and true when it is enough, removing the amount only if allowSpend is
        /// set, so allowSpend false makes this an affordability check. Example: a balance of 30
        /// against a cost of 50 returns false and, by default, presents CurrenciesMenu initialized
        /// with the requested reward.
        /// </summary>
        public static bool TrySpendCurrency(QuestReward currency,
                                            bool allowShowCurrencyMenu = true,
                                            bool allowSpend = true)
        {
            if (MoneyManager.Instance.CurrencyAmount(currency.CurrencyType) < currency.CurrencyAmount)
            {
                if (allowShowCurrencyMenu)
                {
                    MenuManager.Instance.Present<CurrenciesMenu>(m => m.Init(currency), MenuManager.PresentMenuOptions.None);
                }

                return false;
            }

            if (allowSpend)
            {
                MoneyManager.Instance.RemoveCurrency(currency.CurrencyType, currency.CurrencyAmount);
            }

            return true;
        }


        /// <summary>
        /// Common shape of a shop catalog: entries are addressed by a zero-based index below
        /// ElementCount, and each index has one reward and one discount value.
        /// </summary>
        public abstract class ShopPacks
        {
            public abstract int ElementCount { get; }
            public abstract ShopPack PackType { get; }

            public abstract QuestReward GetRewardByIndex(int index);
            public abstract int GetDiscountByIndex(int index);
        }

        /// <summary>
        /// Store-purchase catalog whose entries match consecutive ProductId values starting at
        /// FirstProductId, so ids and indexes convert by plain enum arithmetic.
        /// </summary>
        public abstract class IAPPacks : ShopPacks
        {
            public abstract ProductId FirstProductId { get; }

            /// <summary>
            /// Example: with FirstProductId CoinPack1, index 2 gives CoinPack1 + 2, and GetIndex
            /// turns that id back into 2. Neither direction checks the range, which is what
            /// IsValidProductId is for.
            /// </summary>
            public ProductId GetProductId(int index)
            {
                return FirstProductId + index;
            }

            public int GetIndex(ProductId productId)
            {
                return productId - FirstProductId;
            }

            /// <summary>
            /// Converts the id to an index and returns Clone() of that entry's reward, while
            /// SupplyPacksForIAP's GetRewardByIndex hands out its stored list entries directly.
            /// </summary>
            public QuestReward GetRewardByProductID(ProductId id)
            {
                return GetRewardByIndex(GetIndex(id)).Clone();
            }

            public int GetDiscount(ProductId id)
            {
                return GetDiscountByIndex(GetIndex(id));
            }

            /// <summary>
            /// Accepts the half-open range from FirstProductId up to FirstProductId + ElementCount,
            /// so with four entries offsets 0 through 3 pass and offset 4 fails.
            /// </summary>
            public bool IsValidProductId(ProductId productId)
            {
                return productId >= FirstProductId && productId < FirstProductId + ElementCount;
            }
        }

        /// <summary>
        /// Catalog of packs bought with in-game currency, backed by a ShopConfig list. ElementCount
        /// follows that list's length, and an index outside it makes the List indexer throw.
        /// </summary>
        public abstract class PacksForCurrency : ShopPacks
        {
            private List<ShopConfig.PackForCurrency> config;

            public PacksForCurrency(List<ShopConfig.PackForCurrency> config)
            {
                this.config = config;
            }

            public override int ElementCount
            {
                get { return config.Count; }
            }

            /// <summary>
            /// Currency packs carry no discount, so every index reports 0.
            /// </summary>
            public override int GetDiscountByIndex(int index)
            {
                return 0;
            }

            public QuestReward GetCostByIndex(int index)
            {
                return config[index].Cost;
            }

            public override QuestReward GetRewardByIndex(int index)
            {
                return config[index].Reward;
            }
        }

        public class CoinPacksForCurrency : PacksForCurrency
        {
            public CoinPacksForCurrency(List<ShopConfig.PackForCurrency> config) :
                base(config)
            {}

            public override ShopPack PackType { get { return ShopPack.CoinsForCurrency; } }
        }

        public class BoxPacksForCurrency : PacksForCurrency
        {
            public BoxPacksForCurrency(List<ShopConfig.PackForCurrency> config) :
                base(config)
            { }

            public override ShopPack PackType { get { return ShopPack.BoxesForCurrency; } }
        }

        /// <summary>
        /// Four supply bundles of Shop_Box1 boxes, paired by index with a discount: index 2 gives
        /// 10 boxes and a discount of -33.
        /// </summary>
        public class SupplyPacksForIAP : IAPPacks
        {
            private static readonly List<QuestReward> Rewards = new List<QuestReward>();
            private static readonly int[] BundleDiscountArray = new[] { 0, 25, 33, 40 };

            public SupplyPacksForIAP()
            {
                int[] supplyPacksCount = new[] { 1, 4, 10, 25 };

                foreach (int packCount in supplyPacksCount)
                {
                    QuestReward supplyPack = new QuestReward();
                    supplyPack.Packs[Shop.Box.Shop_Box1] = packCount;
                    Rewards.Add(supplyPack);
                }
            }

            public override int ElementCount { get { return 4; } }

            public override ProductId FirstProductId { get { return ProductId.SupplyPack1; } }

            public override ShopPack PackType { get { return ShopPack.Supply; } }

            /// <summary>
            /// The table holds positive percentages that are negated on return: 0, -25, -33 and -40
            /// for indexes 0 to 3.
            /// </summary>
            public override int GetDiscountByIndex(int index)
            {
                return -BundleDiscountArray[index];
            }

            public override QuestReward GetRewardByIndex(int index)
            {
                return Rewards[index];
            }
        }

        public class LegendaryBoxesForIAP : IAPPacks
        {
            private List<ShopConfig.IapLegendaryBoxes> config;

            public LegendaryBoxesForIAP(List<ShopConfig.IapLegendaryBoxes> config) 
            {
                // The config must hold exactly ElementCount (4) entries, one per product id from
                // LegendaryBoxes1 on. Any other count throws before the list is stored.
                if (config.Count != ElementCount)
                {
                    throw new Exception();
                }
                this.config = config;
            }

            public override int ElementCount { get { return 4; } }

            public override ProductId FirstProductId { get { return ProductId.LegendaryBoxes1; } }

            public override ShopPack PackType { get { return ShopPack.LegendaryBoxes; } }

            /// <summary>
            /// Returns the configured value as is, without the negation the supply and coin
            /// catalogs apply.
            /// </summary>
            public override int GetDiscountByIndex(int index)
            {
                return config[index].Discount;
            }

            public override QuestReward GetRewardByIndex(int index)
            {
                QuestReward reward = new QuestReward();
                reward.Packs[Shop.Box.LegBox] = config[index].BoxCount;
                return reward;
            }
        }

        /// <summary>
        /// Four coin bundles. The coin amounts come from Shop for each index rather than being
        /// stored here, and the discounts use the same negated 0, 25, 33, 40 table.
        /// </summary>
        public class CoinPacksForIAP : IAPPacks
        {
            private static readonly int[] BundleDiscountArray = new[] { 0, 25, 33, 40 };

            public CoinPacksForIAP()
            {}

            public override int ElementCount { get { return 4; } }

            public override ProductId FirstProductId { get { return ProductId.CoinPack1; } }

            public override ShopPack PackType { get { return ShopPack.Coins; } }

            public override int GetDiscountByIndex(int index)
            {
                return -BundleDiscountArray[index];
            }

            /// <summary>
            /// Each call builds a new QuestReward holding only the coin amount that
            /// Shop.Instance.GetCoinPackAmount gives for this index, so the result depends on
            /// Shop.Instance at read time.
            /// </summary>
            public override QuestReward GetRewardByIndex(int index)
            {
                QuestReward reward = new QuestReward();
                reward.Currencies[InGameCurrencies.Coins] = Shop.Instance.GetCoinPackAmount(index);
                return reward; 
            }
        }
    }
}
