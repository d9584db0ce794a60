using Newtonsoft.Json.Linq;

namespace SaveGame
{
    /// <summary>
    /// Loads through another loader and records, for every item asked for, the default the saveable
    /// named. The cloud conflict resolver uses these defaults as the starting value of accumulative
    /// ("_acc") items that were never synced.
    /// </summary>
    public class SaveGameDefaultsCollector : ILoader
    {
        private readonly ILoader loader;

        public SaveGameDefaultsCollector(ILoader loader)
        {
            this.loader = loader ?? new SaveGameDefaultLoader();
            Defaults = new JObject();
        }

        /// <summary>
        /// Item name -> default value, in the same layout the savers write.
        /// </summary>
        public JObject Defaults { get; private set; }

        public int LoadedVersion
        {
            get { return loader.LoadedVersion; }
        }

        public bool LoadItem<T>(string itemName, out T value, T defaultValue = default(T))
        {
            Defaults[itemName] = SaveGameJson.ToToken(defaultValue);
            return loader.LoadItem(itemName, out value, defaultValue);
        }
    }
}
