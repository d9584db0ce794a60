/*
 * Loads the config from a Resources TextAsset at Options.Address and always parses it as plain
 * JSON, ignoring IsCrypted. It finishes synchronously, so onComplete runs before Retrieve returns
 * and Progress stays 0.
 */
using System;
using UnityEngine;

namespace WebConfig
{
    public class ConfigRetrieverAsset : ConfigRetriever
    {
        public override float Progress
        {
            get { return 0f; }
        }

        public ConfigRetrieverAsset(Options options) : base(options)
        {
        }

        public override void Retrieve(Action<RetrieveResult> onComplete)
        {
            var textAsset = Resources.Load(CurrentOptions.Address) as TextAsset;
            // A missing asset reports Failed, not NotFound.
            if (textAsset == null)
            {
                Debug.LogWarning("Missing TextAsset 'primarydata'");
                onComplete(RetrieveResult.Failed);
                return;
            }

            try
            {
                Json = GetJsonFromBytes(textAsset.bytes, false);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("ConfigRetrieverAsset.Retrieve exception: " + e.Message);
            }

            // GetJsonFromBytes returns null instead of throwing on bad content, so this check is
            // what turns a parse error into Failed.
            onComplete(Json != null ? RetrieveResult.Success : RetrieveResult.Failed);
        }
    }
}
