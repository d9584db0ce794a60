/*
 * Reads the config file at Options.Address synchronously, honoring IsCrypted. Progress stays 0,
 * and the callback runs before Retrieve returns.
 */
using System;
using System.IO;

namespace WebConfig
{
    public class ConfigRetrieverFile : ConfigRetriever
    {
        public override float Progress
        {
            get { return 0f; }
        }

        public ConfigRetrieverFile(Options options) : base(options)
        {
        }

        public override void Retrieve(Action<RetrieveResult> onComplete)
        {
            try
            {
                using (var stream = File.OpenRead(CurrentOptions.Address))
                {
                    Json = GetJsonFromStream(stream, CurrentOptions.IsCrypted);
                }
            }
            catch (FileNotFoundException)
            {
                onComplete(RetrieveResult.NotFound);
                return;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogWarning("ConfigRetrieverFile.Retrieve exception: " + e);
                onComplete(RetrieveResult.Failed);
                return;
            }

            // Parse errors are logged inside the helpers and leave Json null, which is reported
            // here as Failed.
            onComplete(Json != null ? RetrieveResult.Success : RetrieveResult.Failed);
        }
    }
}
