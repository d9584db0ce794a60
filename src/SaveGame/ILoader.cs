namespace SaveGame
{
    /// <summary>
    /// Reads named items written by an <see cref="ISaver"/>. ILoaderExtensions adds forms that return
    /// the value instead of using an out parameter.
    /// </summary>
    public interface ILoader
    {
        /// <summary>
        /// Version of the save that was loaded (0 when there was none).
        /// </summary>
        int LoadedVersion { get; }

        /// <summary>
        /// Gives the stored item in value and returns true; when the item is missing or can not be
        /// read as T, gives defaultValue and returns false.
        /// </summary>
        bool LoadItem<T>(string itemName, out T value, T defaultValue = default(T));
    }
}
