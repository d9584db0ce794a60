/*
 * Abstract base for loading a JSON config. Create picks the Web, File or Asset subclass from
 * Options.Location. Each subclass implements Retrieve, sets Json, and then calls the completion
 * callback. Shared helpers turn bytes or a stream into a JObject, optionally decrypting and then
 * gunzipping first. Parse failures are logged and give null rather than throwing. Dictionary
 * lazily flattens Json one level deep on first access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WebConfig
{
    public abstract class ConfigRetriever
    {
        /// <summary>
        /// Cache for Dictionary. It is not reset when Json changes, so read it only after Retrieve
        /// has completed. While Json is null, the getter returns null and tries again on the next
        /// access.
        /// </summary>
        private Dictionary<string, object> dictionary;

        public abstract float Progress { get; }

        public Options CurrentOptions { get; private set; }

        public JObject Json { get; protected set; }

        public Dictionary<string, object> Dictionary
        {
            get { return dictionary ?? (dictionary = GetDictionary(Json)); }
        }


        protected ConfigRetriever(Options options)
        {
            CurrentOptions = options;
        }

        /// <summary>
        /// Any Location outside the three handled values throws, with the value as the message.
        /// </summary>
        public static ConfigRetriever Create(Options options)
        {
            switch (options.Location)
            {
                case Options.LocationEnum.Web:
                    return new ConfigRetrieverWeb(options);

                case Options.LocationEnum.File:
                    return new ConfigRetrieverFile(options);

                case Options.LocationEnum.Asset:
                    return new ConfigRetrieverAsset(options);

                default:
                    throw new InvalidOperationException(options.Location.ToString());
            }
        }

        /// <summary>
        /// Any failure, including in stream creation, is logged and returns null.
        /// </summary>
        protected JObject GetJsonFromBytes(byte[] bytes, bool isCrypted)
        {
            try
            {
                JObject result = null;
                using (var ms = new MemoryStream(bytes))
                {
                    result = GetJsonFromStream(ms, isCrypted);
                }
                return result;
            }
            catch (Exception e)
            {
                Debug.LogWarning("GetJsonFromBytes error: " + e.Message);
                return null;
            }
        }

        protected JObject GetJsonFromStream(Stream stream, bool isCrypted)
        {
            if (isCrypted)
            {
                return GetJsonFromCryptedStream(stream);
            }

            return GetJsonFromUncryptedStream(stream);
        }

        private JObject GetJsonFromCryptedStream(Stream cryptedStream)
        {
            JObject result = null;
            try
            {
                // Order matters: decrypt first, then gunzip, then parse JSON.
                using (var decryptedStream = new Crypt.CryptStream(cryptedStream, Crypt.CryptMode.Decrypt, 60689136ul))
                using (var decompressedStream = new GZipInputStream(decryptedStream))
                {
                    // Stops the gzip stream from disposing the decrypt stream; the outer using
                    // block disposes it instead.
                    decompressedStream.IsStreamOwner = false;

                    result = GetJsonFromUncryptedStream(decompressedStream);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("GetJsonFromCryptedStream error: " + e.Message);
            }
            return result;
        }

        private JObject GetJsonFromUncryptedStream(Stream uncryptedStream)
        {
            JObject result = null;
            try
            {
                using (var streamReader = new StreamReader(uncryptedStream, Encoding.UTF8))
                using (JsonReader reader = new JsonTextReader(streamReader))
                {
                    // A top-level JSON array or value fails the JObject cast; the failure is
                    // caught and gives null.
                    result = (JObject)JToken.ReadFrom(reader);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("GetJsonFromUncryptedStream error: " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Keeps top-level values as deserialized and turns each nested object into its own
        /// Dictionary. Anything nested deeper stays as Json.NET tokens. Any single failure discards
        /// the whole result and returns null.
        /// </summary>
        private Dictionary<string, object> GetDictionary(JObject json)
        {
            if (json == null)
            {
                return null;
            }

            var valueOnlyResult = json.ToObject<Dictionary<string, object>>();
            var result = new Dictionary<string, object>();

            foreach (var kvp in valueOnlyResult)
            {
                try
                {
                    if (!(kvp.Value is JObject))
                    {
                        result.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        var subDict = ((JObject)kvp.Value).ToObject<Dictionary<string, object>>();
                        result.Add(kvp.Key, subDict);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("GetDictionary " + e);
                    return null;
                }
            }

            return result;
        }


        /// <summary>
        /// NotFound is used by the file retriever when the file does not exist.
        /// </summary>
        public enum RetrieveResult
        {
            Success,
            Failed,
            NotFound
        }


        /// <summary>
        /// Implementations set Json before calling onComplete and call it once with the outcome.
        /// </summary>
        public abstract void Retrieve(Action<RetrieveResult> onComplete);
    }
}
