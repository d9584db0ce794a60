/// <summary>
/// Kinds of reward that fly to their bar or icon when a reward is shown being given.
/// </summary>
public enum RewardType
{
    Coins,
    Prem,
    Experience,
    Stamina,
    ShopBox1,
    LegBox,
    Items,
    Buffs,
    Paints,
    Units,
}
