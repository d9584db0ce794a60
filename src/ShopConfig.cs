/*
 * Builds shop settings from a parsed config dictionary: two lists of currency-priced packs and one
 * list of legendary-box store entries, each read from numbered keys until the first key that
 * yields null.
 */
using System;
using System.Collections.Generic;

public class ShopConfig
{
    public class PackForCurrency
    {
        public QuestReward Cost { get; private set; }
        public QuestReward Reward { get; private set; }

        /// <summary>
        /// Both fields are cast to string and handed to QuestReward.Parse. A missing key makes the
        /// Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public static PackForCurrency Parse(Dictionary<string, object> dict)
        {
            QuestReward cost = QuestReward.Parse((string)dict["cost"], null);
            QuestReward reward = QuestReward.Parse((string)dict["reward"], null);

            PackForCurrency pack = new PackForCurrency();
            pack.Cost = cost;
            pack.Reward = reward;
            return pack;
        }
    }

    public class IapLegendaryBoxes
    {
        public int BoxCount { get; private set; }
        public int Discount { get; private set; }

        public static IapLegendaryBoxes Parse(Dictionary<string, object> dict)
        {
            // Convert.ToInt32 accepts a boxed number or a numeric string, so either form works for
            // these fields.
            int boxCount = Convert.ToInt32(dict["BoxCount"]);
            int discount = Convert.ToInt32(dict["Discount"]);

            IapLegendaryBoxes pack = new IapLegendaryBoxes();
            pack.BoxCount = boxCount;
            pack.Discount = discount;
            return pack;
        }
    }

    public ShopConfig(Dictionary<string, object> config)
    {
        CoinPacks = LoadPacks(config, "coinpack");
        BoxPacks = LoadPacks(config, "boxpack");
        LegendaryBoxesIaps = LoadLegendaryBoxesIaps(config);
    }

    public List<PackForCurrency> CoinPacks { get; set; }
    public List<PackForCurrency> BoxPacks { get; set; }
    public List<IapLegendaryBoxes> LegendaryBoxesIaps { get; set; }

    /// <summary>
    /// Reads shop_&lt;key&gt;1, shop_&lt;key&gt;2 and so on, passing true only for index 1, and
    /// stops at the first index for which CommonReader returns null. A gap in the numbering
    /// therefore drops every later pack: if shop_coinpack2 yields null, shop_coinpack3 is never
    /// read.
    /// </summary>
    private List<PackForCurrency> LoadPacks(Dictionary<string, object> dict, string key)
    {
        List<PackForCurrency> l = new List<PackForCurrency>();
        for (int i = 1; true; i++)
        {
            Dictionary<string, object> packDict = CommonReader.GetValues(dict, "shop_" + key + i, i == 1);
            if (packDict == null)
                break;

            l.Add(PackForCurrency.Parse(packDict));
        }
        return l;
    }

    /// <summary>
    /// Same numbered scan over iap_legboxes1, iap_legboxes2 and so on. LegendaryBoxesForIAP later
    /// requires exactly four of these entries.
    /// </summary>
    private List<IapLegendaryBoxes> LoadLegendaryBoxesIaps(Dictionary<string, object> dict)
    {
        List<IapLegendaryBoxes> l = new List<IapLegendaryBoxes>();
        for (int i = 1; true; i++)
        {
            Dictionary<string, object> packDict = CommonReader.GetValues(dict, "iap_legboxes" + i, i == 1);
            if (packDict == null)
                break;
            l.Add(IapLegendaryBoxes.Parse(packDict));
        }
        return l;
    }
}
