/*
 * Reads per-rank seller limits from a config dictionary and serves the limit for the player's
 * current level. LoadItems walks the keys SellerLimit_rank_1, SellerLimit_rank_2 and so on,
 * parsing three integers per rank into a LimitData stored under that rank. GetCurrentRankLimit
 * then looks up RankStorage's PlayerLevel. Both rely on ClearLoadedItems having created the
 * dictionary first.
 */
using System.Collections.Generic;
using UnityEngine;

public class SellerLimits : CommonReader
{
    public class LimitData
    {
        private int countItemsForBuy;
        private int countItemsForSell;
        private int coinsForBuy;

        public int CountItemsForBuy
        {
            get { return countItemsForBuy; }
        }

        public int CountItemsForSell
        {
            get { return countItemsForSell; }
        }

        public int CoinsForBuy
        {
            get { return coinsForBuy; }
        }

        /// <summary>
        /// Parses the three strings in order and stops at the first failure. The failing field is
        /// set to 0 by int.TryParse, and later fields keep their old values.
        /// </summary>
        public bool TryParse(string strCountItemsForBuy,
                             string strCountItemsForSell,
                             string strCoinsForBuy)
        {
            if (!int.TryParse(strCountItemsForBuy, out countItemsForBuy))
                return false;

            if (!int.TryParse(strCountItemsForSell, out countItemsForSell))
                return false;

            if (!int.TryParse(strCoinsForBuy, out coinsForBuy))
                return false;

            return true;
        }
    }

    private const string KeyCountItemsForBuy = "CountItemsForBuy";
    private const string KeyCountItemsForSell = "CountItemsForSell";
    private const string KeyCoinsForBuy = "CoinsForBuy";

    private static SellerLimits instance = new SellerLimits();

    private Dictionary<int, LimitData> limitStorage;

    public static SellerLimits Instance { get { return instance; } }

    public SellerLimits() : base(string.Empty)
    {
    }

    public override void ClearLoadedItems()
    {
        this.limitStorage = new Dictionary<int, LimitData>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // Ranks start at 1 and must be contiguous. A missing rank ends the scan, so ranks after a
        // gap are never loaded.
        int rank = 1;

        while (true)
        {
            // The third argument is true only for rank 1. A null result for any rank ends the
            // loop.
            var subDict = GetValues(dict, "SellerLimit_rank_" + rank, rank == 1);
            if (subDict == null)
                break;

            string strCountItemsForBuy = GetValue(subDict, KeyCountItemsForBuy, string.Empty, true).ToString();
            string strCountItemsForSell = GetValue(subDict, KeyCountItemsForSell, string.Empty, true).ToString();
            string strCoinsForBuy = GetValue(subDict, KeyCoinsForBuy, string.Empty, true).ToString();

            var rankLimitData = new LimitData();
            if (!rankLimitData.TryParse(strCountItemsForBuy, strCountItemsForSell, strCoinsForBuy))
            {
                string msg = string.Format("Failed to parse SellerLimit, rank {0}. Data invalid: {1}; {2}; {3}",
                                            rank,
                                            strCountItemsForBuy,
                                            strCountItemsForSell,
                                            strCoinsForBuy);
                Debug.LogError(msg);
                // Stops at the first invalid rank, but ranks already stored stay in limitStorage.
                return false;
            }

            // Indexer assignment overwrites an existing entry, so loading again without clearing
            // replaces ranks rather than failing on duplicates.
            this.limitStorage[rank] = rankLimitData;
            rank += 1;
        }

        return true;
    }

    public LimitData GetCurrentRankLimit()
    {
        var rank = RankStorage.Instance.PlayerLevel;
        // Throws instead of returning null when the level has no entry, for example level 0 or a
        // level above the highest contiguous rank loaded.
        if (!this.limitStorage.ContainsKey(rank))
        {
            string msg = string.Format("Not found seller limit. Requested rank: {0}", rank);
            throw new System.InvalidOperationException(msg);
        }

        return this.limitStorage[rank];
    }
}
