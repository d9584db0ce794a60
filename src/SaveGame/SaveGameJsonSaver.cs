using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SaveGame
{
    /// <summary>
    /// Collects the saved items into one flat JSON object (item name -> value). The local saver writes
    /// it to "&lt;version&gt;.sav" under Application.persistentDataPath; the server saver's object is
    /// handed to the cloud sync.
    /// </summary>
    public class SaveGameJsonSaver : ISaver
    {
        /// <summary>
        /// Save format written by this build; also the name of the local save file.
        /// </summary>
        public const int CurrentVersion = 26100;

        public SaveGameJsonSaver()
        {
            JsonObject = new JObject();
        }

        public JObject JsonObject { get; private set; }

        public int SaverVersion
        {
            get { return CurrentVersion; }
        }

        /// <summary>
        /// Full path of the local save file of the current version.
        /// </summary>
        public static string LocalFilePath
        {
            get { return Path.Combine(Application.persistentDataPath, CurrentVersion + ".sav"); }
        }

        public void SaveItem(string itemName, int value) { Set(itemName, new JValue(value)); }
        public void SaveItem(string itemName, long value) { Set(itemName, new JValue(value)); }
        public void SaveItem(string itemName, ulong value) { Set(itemName, new JValue(value)); }
        public void SaveItem(string itemName, float value) { Set(itemName, new JValue(value)); }
        public void SaveItem(string itemName, double value) { Set(itemName, new JValue(value)); }
        public void SaveItem(string itemName, bool value) { Set(itemName, new JValue(value)); }
        public void SaveItem(string itemName, string value) { Set(itemName, SaveGameJson.ToToken(value)); }
        public void SaveItem(string itemName, DateTime value) { Set(itemName, SaveGameJson.ToToken(value)); }
        public void SaveItem(string itemName, TimeSpan value) { Set(itemName, SaveGameJson.ToToken(value)); }
        public void SaveItem(string itemName, JToken value) { Set(itemName, SaveGameJson.ToToken(value)); }

        private void Set(string itemName, JToken token)
        {
            if (string.IsNullOrEmpty(itemName))
                throw new ArgumentException("empty item name");
            JsonObject[itemName] = token;
        }

        /// <summary>
        /// Writes the collected items to the local save file and starts the next save from an empty
        /// object, so the file holds exactly what the last save wrote. The file is written beside
        /// and then moved over the old one, so a failed write leaves the previous save intact.
        /// </summary>
        public void SaveToStorage()
        {
            string path = LocalFilePath;
            string tempPath = path + ".tmp";
            string json = JsonObject.ToString(Formatting.None);

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(tempPath, json, new UTF8Encoding(false));
            if (File.Exists(path))
                File.Delete(path);
            File.Move(tempPath, path);

            JsonObject.RemoveAll();
        }
    }
}
