using System;
using Newtonsoft.Json.Linq;

namespace SaveGame
{
    /// <summary>
    /// Shared savers.
    /// </summary>
    public static class SaveGameSavers
    {
        /// <summary>
        /// Drops everything written to it: handed to saveables for the side a save skips, so OnSave
        /// can write to both sides without null checks.
        /// </summary>
        public static readonly ISaver Default = new DiscardingSaver();

        private class DiscardingSaver : ISaver
        {
            public int SaverVersion
            {
                get { return SaveGameJsonSaver.CurrentVersion; }
            }

            public void SaveItem(string itemName, int value) { }
            public void SaveItem(string itemName, long value) { }
            public void SaveItem(string itemName, ulong value) { }
            public void SaveItem(string itemName, float value) { }
            public void SaveItem(string itemName, double value) { }
            public void SaveItem(string itemName, bool value) { }
            public void SaveItem(string itemName, string value) { }
            public void SaveItem(string itemName, DateTime value) { }
            public void SaveItem(string itemName, TimeSpan value) { }
            public void SaveItem(string itemName, JToken value) { }
        }
    }
}
