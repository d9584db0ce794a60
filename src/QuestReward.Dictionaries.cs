using System.Collections.Generic;

/// <summary>
/// Counted parts of a reward (currencies, items, car parts, packs, buffs) are dictionaries of
/// counts; these helpers build new dictionaries of the same kind and never change their inputs.
/// </summary>
public partial class QuestReward
{
    private static InGameCurrenciesList MergeDictionaries(InGameCurrenciesList d1, InGameCurrenciesList d2)
    {
        var result = new InGameCurrenciesList();
        AddCounts(result, d1);
        AddCounts(result, d2);
        return result;
    }

    private static Dictionary<TKey, int> MergeDictionaries<TKey>(Dictionary<TKey, int> d1, Dictionary<TKey, int> d2)
    {
        var result = new Dictionary<TKey, int>();
        AddCounts(result, d1);
        AddCounts(result, d2);
        return result;
    }

    private static SortedDictionary<TKey, int> MergeDictionaries<TKey>(SortedDictionary<TKey, int> d1, SortedDictionary<TKey, int> d2)
    {
        var result = new SortedDictionary<TKey, int>();
        AddCounts(result, d1);
        AddCounts(result, d2);
        return result;
    }

    private static InGameCurrenciesList MultiplyDictionary(InGameCurrenciesList d, int multiplier)
    {
        var result = new InGameCurrenciesList();
        MultiplyCounts(result, d, multiplier);
        return result;
    }

    private static Dictionary<TKey, int> MultiplyDictionary<TKey>(Dictionary<TKey, int> d, int multiplier)
    {
        var result = new Dictionary<TKey, int>();
        MultiplyCounts(result, d, multiplier);
        return result;
    }

    private static SortedDictionary<TKey, int> MultiplyDictionary<TKey>(SortedDictionary<TKey, int> d, int multiplier)
    {
        var result = new SortedDictionary<TKey, int>();
        MultiplyCounts(result, d, multiplier);
        return result;
    }

    /// <summary>
    /// Adds each count of source to target; a key in both gets the sum.
    /// </summary>
    private static void AddCounts<TKey>(IDictionary<TKey, int> target, IEnumerable<KeyValuePair<TKey, int>> source)
    {
        foreach (var pair in source)
        {
            int count;
            target.TryGetValue(pair.Key, out count);
            target[pair.Key] = count + pair.Value;
        }
    }

    private static void MultiplyCounts<TKey>(IDictionary<TKey, int> target, IEnumerable<KeyValuePair<TKey, int>> source, int multiplier)
    {
        foreach (var pair in source)
        {
            target[pair.Key] = pair.Value * multiplier;
        }
    }
}
