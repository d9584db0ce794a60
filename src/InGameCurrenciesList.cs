/*
 * Holds a sorted map from currency to amount that resets to a zero entry for every currency.
 */
using System.Collections.Generic;

public class InGameCurrenciesList : SortedList<InGameCurrencies, int>
{
    public InGameCurrenciesList()
    {
        Clear();
    }

    public new void Clear()
    {
        base.Clear();
        foreach (var currency in MoneyManager.AllCurrencies)
            Add(currency, 0);
    }

}
