using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SaveGame
{
    /// <summary>
    /// Reads items from a flat JSON object: either a local save file ("&lt;version&gt;.sav" under
    /// Application.persistentDataPath) or an object already at hand (the server profile).
    /// </summary>
    public class SaveGameJsonLoader : ILoader
    {
        /// <summary>
        /// Item that holds the save format version in a server profile.
        /// </summary>
        private const string VersionItemName = "saver.version";

        private readonly string fileName;
        private JObject jsonObject;

        public SaveGameJsonLoader(int version, string fileName)
        {
            LoadedVersion = version;
            this.fileName = fileName;
        }

        public int LoadedVersion { get; private set; }

        /// <summary>
        /// A loader over jobject; its version is the "saver.version" item when there is one.
        /// </summary>
        public static SaveGameJsonLoader FromJsonObject(JObject jobject)
        {
            var loader = new SaveGameJsonLoader(0, null);
            loader.jsonObject = jobject ?? new JObject();
            int version;
            if (SaveGameJson.TryFromToken(VersionItemName, loader.jsonObject[VersionItemName], out version))
                loader.LoadedVersion = version;
            return loader;
        }

        /// <summary>
        /// Reads the file. Returns false when it is missing or does not hold a JSON object.
        /// </summary>
        public bool LoadFromStorage()
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            string path = Path.Combine(Application.persistentDataPath, fileName);
            if (!File.Exists(path))
                return false;

            try
            {
                using (var textReader = new StreamReader(path))
                using (var reader = new JsonTextReader(textReader))
                {
                    // Strings stay strings even where they look like dates.
                    reader.DateParseHandling = DateParseHandling.None;
                    jsonObject = JObject.Load(reader);
                }
                Debug.LogFormat("SaveGameJsonLoader, loaded {0}", path);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("SaveGameJsonLoader, can not load {0}: {1}", path, e.Message);
                jsonObject = null;
                return false;
            }
        }

        public bool LoadItem<T>(string itemName, out T value, T defaultValue = default(T))
        {
            JToken token = jsonObject == null ? null : jsonObject[itemName];
            if (SaveGameJson.TryFromToken(itemName, token, out value))
                return true;
            value = defaultValue;
            return false;
        }
    }
}
