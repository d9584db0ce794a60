/// <summary>
/// Local notifications the game schedules; a notification carries its type by name, so a
/// launch from a notification can tell which one it was.
/// </summary>
public enum NotificationType
{
    None,
    StaminaFull,
    ClaimTimeBox,
    Roulette,
    EventStarted,
    EventFinished,
    NoOneEventTry,
    ShopBundleEnd,
    ValuePackEnd,
    PVPLeagueEnded,
    PVPLeagueEndedSoon,
}
