/// <summary>
/// None (0) means "not set yet": CommonBehaviour.Team throws while it is 0. The spawn rules name
/// the side a converted unit joins (LeftUnit, RightUnit, RightBandits); they are the same values
/// as Left and Right, so GameController.GetTeam finds their team.
/// </summary>
public enum UnitTeam
{
    None = 0,
    Left = 1,
    Right = 2,
    Neutral = 3,

    LeftUnit = Left,
    RightUnit = Right,
    RightBandits = Right,
}
