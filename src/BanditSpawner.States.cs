public partial class BanditSpawner
{
    /// <summary>
    /// The spawner's states as the truck's controller names them.
    /// </summary>
    public static class UnitState
    {
        /// <summary>
        /// Running its spawn loop with no spawn being started: active.
        /// </summary>
        public const SpawnerState Fsm = SpawnerState.Active;
    }
}
