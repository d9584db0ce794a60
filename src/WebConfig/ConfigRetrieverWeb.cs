/*
 * Downloads a configuration over HTTP from the options' address inside a coroutine and reports the
 * outcome through a callback. Retrieve starts CoRetrieve, which stores the raw response in
 * WWWBytes, converts it with the base class's GetJsonFromBytes and calls onComplete once. Progress
 * can be polled meanwhile, and SortJson is a standalone helper that returns a key-sorted copy of a
 * JSON object.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace WebConfig
{
    public class ConfigRetrieverWeb : ConfigRetriever
    {
        private UnityWebRequest request;
        private bool done;

        public ConfigRetrieverWeb(Options options) : base(options)
        {
        }

        public override float Progress
        {
            // Reads 0 before a request exists, the download fraction while it runs, and 1 once it
            // has finished, whether it succeeded or failed.
            get { return done ? 1f : request != null ? request.downloadProgress : 0f; }
        }

        public byte[] WWWBytes { get; private set; }

        /// <summary>
        /// Builds a new object with keys in sorted order and recurses into nested objects but not
        /// into arrays; for example {"b":1,"a":{"d":2,"c":3}} becomes {"a":{"c":3,"d":2},"b":1}.
        /// </summary>
        public static JObject SortJson(JObject json)
        {
            var dict = (System.Collections.Generic.IDictionary<string, JToken>) json;
            var keys = new System.Collections.Generic.List<string>(dict.Keys);
            keys.Sort();
            json = new JObject();
            foreach (var key in keys)
            {
                var value = dict[key];
                if (value.Type == JTokenType.Object)
                    value = SortJson((JObject) value);
                json.Add(key, value);
            }
            return json;
        }

        public override void Retrieve(Action<RetrieveResult> onComplete)
        {
            if (request != null) throw new InvalidOperationException("www != null");
            Game.Instance.StartCoroutine(CoRetrieve(onComplete));
        }

        private IEnumerator CoRetrieve(Action<RetrieveResult> onComplete)
        {
            using (request = UnityWebRequest.Get(CurrentOptions.Address))
            {
                // The seconds are truncated to an int, so 2.9 s becomes 2, and a zero value leaves
                // the request without a timeout.
                request.timeout = (int) CurrentOptions.DownloadTimeout.TotalSeconds;
                yield return request.SendWebRequest();
                done = true;
                if (request.isNetworkError || request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning("ConfigRetrieverWeb: nework error or result != success");
                    onComplete(RetrieveResult.Failed);
                    yield break;
                }
                WWWBytes = request.downloadHandler.data;
                Json = GetJsonFromBytes(WWWBytes, CurrentOptions.IsCrypted);
                onComplete(Json != null ? RetrieveResult.Success : RetrieveResult.Failed);
            }
        }
    }
}
