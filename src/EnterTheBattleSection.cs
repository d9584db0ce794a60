/// <summary>
/// The sections of the battle-start menu's section selector, by index.
/// </summary>
public enum EnterTheBattleSection
{
    Battle = 0,
    LockedByStars = 1
}
