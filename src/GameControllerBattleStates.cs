public partial class GameController {
    // The battle's files name the running battle in several ways; each is the state of a battle
    // still being fought (BattleStateEnum.InProgress), which BattleState holds until a team wins.

    public static class State {
        public const BattleStateEnum Started = BattleStateEnum.InProgress;
        public const BattleStateEnum STARTED = BattleStateEnum.InProgress;
        public const BattleStateEnum Battle = BattleStateEnum.InProgress;
    }

    public static class BattleStates {
        public const BattleStateEnum Playing = BattleStateEnum.InProgress;
        public const BattleStateEnum Running = BattleStateEnum.InProgress;
    }

    public static class BFState {
        public const BattleStateEnum MAIN_WAVE = BattleStateEnum.InProgress;
    }

    public static class BattleStateType {
        public const BattleStateEnum Battle = BattleStateEnum.InProgress;
    }
}
