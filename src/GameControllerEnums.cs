public partial class GameController {
    /// <summary>
    /// Awake starts each battle InProgress; end handlers then set a win once.
    /// </summary>
    public enum BattleStateEnum{
        InProgress = 0,
        LeftTeamWon = 1,
        RightTeamWon = 2,
    }

    public enum Mode{
        None,
        Campaign,
        PvP,
        CornFarm,
        WallMart,
        Halloween,
        Xmas,
        Rage
    }
}
