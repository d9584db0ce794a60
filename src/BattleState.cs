/// <summary>
/// Names of the state of a battle still being fought, compared with GameController.BattleState:
/// all are BattleStateEnum.InProgress.
/// </summary>
public static class BattleState
{
    public const GameController.BattleStateEnum InProgress = GameController.BattleStateEnum.InProgress;
    public const GameController.BattleStateEnum Battle = GameController.BattleStateEnum.InProgress;
    public const GameController.BattleStateEnum Live = GameController.BattleStateEnum.InProgress;
}

/// <summary>
/// The state of a battle that has started and not ended (GameController.BattleState).
/// </summary>
public static class GameBattleState
{
    public const GameController.BattleStateEnum BattleStart = GameController.BattleStateEnum.InProgress;
}
