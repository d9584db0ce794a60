/// <summary>
/// Platform achievements. AchievementService keeps them in a list indexed by this value and saves
/// their progress in this order, so the values must stay 0..11 in this order.
/// </summary>
public enum Achievement
{
    Win3Stars = 0,
    BarrelKill = 1,
    FirstUpgrade = 2,
    Kill100Zombies = 3,
    UseXRay = 4,
    OpenMilitaryPack = 5,
    BuyFromSeller = 6,
    KillUndeadMolotov = 7,
    Find20Items = 8,
    MeetRobber = 9,
    Freeze3Zombies = 10,
    Rank12 = 11,
}
