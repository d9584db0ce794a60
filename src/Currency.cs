/// <summary>
/// Currency names used by unit prices (CreatureTemplate.UnitBuyCondition.Currency).
/// </summary>
public static class Currency
{
    public const InGameCurrencies Coin = InGameCurrencies.Coins;
}
