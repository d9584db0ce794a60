/*
 * Decides whether a fresh install should join an A/B test of the web configuration, asks a backend
 * which config URL and name to use, and keeps that answer per app version in local save data. A
 * single shared instance implements ISaveable, and its state lives in a lazily created
 * LocalSaveData that reads storage when it is constructed and writes it on OnSave. Callers check
 * NeedRequestABConfigUrl, run CoRequestABTestingConfigUrl as a coroutine, and then read Url,
 * ConfigName and IsABTestingActive. A backend answer stays in memory until the next save.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Text;
using UnityEngine;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine.Networking;

public class WebConfigABTest : ISaveable
{
    private const string BackendUrlDev = "https://ab-config.example/dev/ab-config";
    private const string BackendUrlProduction = "https://ab-config.example/prod/ab-config";

    /// <summary>
    /// Reads its values as soon as it is constructed, so SaveGameService's local loader must be
    /// available before first use.
    /// </summary>
    private class LocalSaveData
    {
        public LocalSaveData()
        {
            OnLoad(SaveGameService.Instance.LocalLoader);
        }

        public string LastCheckedAppVersion { get; set; }
        public string Url { get; set; }
        public string ConfigName { get; set; }

        private void OnLoad(ILoader loaderLocal)
        {
            this.LastCheckedAppVersion = loaderLocal.LoadItem("WebConfigABTest.LastCheckedAppVersion", string.Empty);
            // A stored URL and name count only for the app version that fetched them; after an
            // update both are cleared, and the old version string is kept, so IsABTestingActive
            // stays false until a new check.
            if (string.Equals(this.LastCheckedAppVersion, Game.ApplicationVersionShort))
            {
                this.Url = loaderLocal.LoadItem("WebConfigABTest.Url", string.Empty);
                this.ConfigName = loaderLocal.LoadItem("WebConfigABTest.ConfigName", string.Empty);
            }
            else
            {
                this.Url = string.Empty;
                this.ConfigName = string.Empty;
            }
        }

        public void OnSave(ISaver saverLocal)
        {
            saverLocal.SaveItem("WebConfigABTest.LastCheckedAppVersion", LastCheckedAppVersion); // always save last check app version
            // Empty values are not written, which leaves whatever was stored earlier under those
            // keys.
            if (!string.IsNullOrEmpty(Url))
                saverLocal.SaveItem("WebConfigABTest.Url", Url);
            if (!string.IsNullOrEmpty(ConfigName))
                saverLocal.SaveItem("WebConfigABTest.ConfigName", ConfigName);
        }
    }

    public class WWWRequestData
    {
        public WWWRequestData()
        {
        }

        [JsonProperty("appVersion", Required = Required.Always)]
        public string AppVersion { get; set; }
    }

    public static readonly WebConfigABTest Instance = new WebConfigABTest();

    private WebConfigABTest()
    {
    }

    /// <summary>
    /// Goes through the cache, so storage is read only on the first access.
    /// </summary>
    private LocalSaveData LocalSave => LoadLocalSave();
    private string BackendUrl => Game.IsAppStore ? BackendUrlProduction : BackendUrlDev;

    public string Url
    {
        get { return LocalSave.Url; }
    }

    public string ConfigName
    {
        get { return LocalSave.ConfigName; }
    }

    public bool IsABTestingActive
    {
        get
        {
            var url  = Url;
            return   !string.IsNullOrEmpty(url) 
                && string.Equals(LocalSave.LastCheckedAppVersion, Game.ApplicationVersionShort);
        }
    }

    public bool NeedRequestABConfigUrl
    {
        get
        {
            if (!Game.IsAppStore) return false; // We don't need AB Testing for test version
            if (WebConfigParams.Instance.WebConfigABTestChance == 0) return false;
            if (!SaveGameService.Instance.IsFirstLaunch)
            {
                Debug.Log("NeedRequestABConfigUrl, not first launch");
                return false; // not first launch
            }
            var chance = WebConfigParams.Instance.WebConfigABTestChance;
            // Chance is a percentage rolled again on every read: with 25, a roll of 10.3 returns
            // true and a roll of 60.0 returns false, so repeated reads can disagree.
            var needSocialPopup = chance > UnityEngine.Random.Range(0.0f, 100f);
            Debug.LogFormat("NeedRequestABConfigUrl, chance is {0}%, {1}", chance, needSocialPopup ? "need request" : "no need to request");
            return needSocialPopup;
        }
    }

    void ISaveable.CleanupBeforeOnLoad()
    {
    }

    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // Ignores both loaders; because the data is cached, later calls do not re-read storage.
        LoadLocalSave();
    }

    private LocalSaveData localSave;
    private LocalSaveData LoadLocalSave()
    {
        return localSave ?? (localSave = new LocalSaveData());
    }

    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        LocalSave.OnSave(saverLocal);
    }

    public IEnumerator CoRequestABTestingConfigUrl()
    {
        var wwwRequestData = new WWWRequestData { AppVersion = Game.ApplicationVersionShort };
        // The body is a JSON object of the form {"appVersion": <short app version>}, sent as UTF-8
        // with a JSON content type.
        var request = JsonConvert.SerializeObject(wwwRequestData);
        var requestBytes = Encoding.UTF8.GetBytes(request);
        using (var www = new UnityWebRequest(BackendUrl, UnityWebRequest.kHttpVerbPOST))
        {
            www.uploadHandler = new UploadHandlerRaw(requestBytes);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();
            // A failed request, or a body that is not valid JSON or not an object, ends the
            // coroutine silently and leaves the saved result unchanged.
            if (www.result != UnityWebRequest.Result.Success)
                yield break;
            var returnedData = www.downloadHandler.data;
            JObject json;
            try
            {
                json = JObject.Parse(Encoding.UTF8.GetString(returnedData));
            }
            catch (JsonException)
            {
                json = null;
            }
            if (json == null)
                yield break;
            string url, configName;
            if (ParseJson(json, out url, out configName)) SaveCheckResult(url, configName);
        }
    }

    /// <summary>
    /// Both "url" and "name" must be present as JSON strings; the first one that is missing or not
    /// a string logs a warning and returns false, and nothing is saved.
    /// </summary>
    private bool ParseJson(JObject json, out string url, out string configName)
    {
        url = null;
        configName = null;
        JToken token;
        if (json.TryGetValue("url", out token) && token.Type == JTokenType.String)
        {
            url = token.ToString();
        }
        else
        {
            Debug.LogWarning("CoRequestABTestingConfigUrl, failed to parse json, url");
            return false;
        }
        if (json.TryGetValue("name", out token) && token.Type == JTokenType.String)
        {
            configName = token.ToString();
        }
        else
        {
            Debug.LogWarning("CoRequestABTestingConfigUrl, failed to parse json, name");
            return false;
        }
        Debug.LogFormat("CoRequestABTestingConfigUrl ok, url={0}, name={1}", url, configName);
        return true;
    }

    private void SaveCheckResult(string url, string configName = null)
    {
        // Changes only the in-memory data, which reaches storage on the next OnSave; stamping the
        // current version makes IsABTestingActive true when the URL is non-empty.
        LocalSave.Url = url;
        LocalSave.ConfigName = configName;
        LocalSave.LastCheckedAppVersion = Game.ApplicationVersionShort;
    }
}
