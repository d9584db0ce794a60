/// <summary>
/// The game's currencies. Coins to Count is the range MoneyManager.AllCurrencies walks and the
/// debug menu cycles the first three; None and Gold lie outside it.
/// </summary>
public enum InGameCurrencies
{
    None = -1,
    Coins = 0,
    Prem = 1,
    Spins = 2,
    Count = 3,
    /// <summary>
    /// Gold prices are paid in coins (see UnitsManager.IGCToUBM).
    /// </summary>
    Gold = 4
}
