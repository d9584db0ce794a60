/// <summary>
/// States of the animated enemies (the truck's bandit), as their controllers compare them.
/// </summary>
public static class AnimatedEnemyBehaviour
{
    public static class UnitState
    {
        /// <summary>
        /// Back in its state machine with no action running: for the bandit, hidden.
        /// </summary>
        public const ZaltaTor.Battle.BanditBillBehaviour.LocationState Fsm = ZaltaTor.Battle.BanditBillBehaviour.LocationState.Hidden;
    }
}
