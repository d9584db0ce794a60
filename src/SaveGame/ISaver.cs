using System;
using Newtonsoft.Json.Linq;

namespace SaveGame
{
    /// <summary>
    /// Writes named items. Each item becomes one property of a flat JSON object; the names are
    /// "Owner.field" by convention and their suffix (_acc, _lst, _sel, _min) tells the cloud
    /// conflict resolver how to merge them.
    /// </summary>
    public interface ISaver
    {
        /// <summary>
        /// Version of the save format this saver writes.
        /// </summary>
        int SaverVersion { get; }

        void SaveItem(string itemName, int value);
        void SaveItem(string itemName, long value);
        void SaveItem(string itemName, ulong value);
        void SaveItem(string itemName, float value);
        void SaveItem(string itemName, double value);
        void SaveItem(string itemName, bool value);
        void SaveItem(string itemName, string value);
        /// <summary>Stored as its ticks, so the larger value is the later date.</summary>
        void SaveItem(string itemName, DateTime value);
        /// <summary>Stored as its ticks.</summary>
        void SaveItem(string itemName, TimeSpan value);
        void SaveItem(string itemName, JToken value);
    }
}
