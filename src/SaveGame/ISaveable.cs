namespace SaveGame
{
    /// <summary>
    /// A part of the game whose state is saved. Every saveable writes to and reads from two places:
    /// the local save file of this device, and the server profile that is synchronized between
    /// devices.
    /// </summary>
    public interface ISaveable
    {
        /// <summary>
        /// Writes the state: device-only items to saverLocal, progress to saverServer.
        /// </summary>
        void OnSave(ISaver saverLocal, ISaver saverServer);

        /// <summary>
        /// Called before every OnLoad, so a load starts from a clean state.
        /// </summary>
        void CleanupBeforeOnLoad();

        /// <summary>
        /// Reads the state back; each LoadItem names the default to use when the item is missing.
        /// </summary>
        void OnLoad(ILoader loaderLocal, ILoader loaderServer);
    }
}
