namespace SaveGame
{
    /// <summary>
    /// The loader when there is no save: every item is missing, so each saveable gets its defaults.
    /// </summary>
    public class SaveGameDefaultLoader : ILoader
    {
        public int LoadedVersion
        {
            get { return 0; }
        }

        public bool LoadItem<T>(string itemName, out T value, T defaultValue = default(T))
        {
            value = defaultValue;
            return false;
        }
    }
}
