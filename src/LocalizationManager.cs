/*
 * Holds the current language's key-to-text table and fills it either from the bundled
 * "localization" text asset or from a gzipped JSON file downloaded into persistentDataPath/L10n.
 * Both sources use one JSON shape: each top-level key maps to an object of language codes to
 * strings, and only the current language's strings are kept. The chosen language and the name of
 * the cached download are persisted through the local saver in LocalSaveData, which is created on
 * first access. Lookups see an empty table until Init or a language change loads one; each load
 * also switches the font library.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;
using UnityEngine.Networking;
using ICSharpCode.SharpZipLib.GZip;

public class LocalizationManager : ISaveable
{
	/// <summary>
	/// Created on first use of LocalSave; its constructor reads both values from SaveGameService's
	/// local loader straight away.
	/// </summary>
	private class LocalSaveData
	{
		public LanguageCode CurrentLanguage
		{
			get;
			set;
		}

		public string SavedShortUrl
		{
			get;
			set;
		}

		public LocalSaveData()
		{
			OnLoad(SaveGameService.Instance.LocalLoader);
		}

		private void OnLoad(ILoader loaderLocal)
		{
			string item;
			if (loaderLocal.LoadItem("LocalizationManager.CurrentLanguage", out item, null))
			{
				// An unrecognised stored name makes Enum.Parse throw rather than fall back to the
				// default.
				CurrentLanguage = (LanguageCode)Enum.Parse(typeof(LanguageCode), item);
			}
			else
			{
				CurrentLanguage = GetDefaultLanguage();
			}
			SavedShortUrl = loaderLocal.LoadItem("LocalizationManager.SavedShortUrl", string.Empty);
		}

		public void OnSave(ISaver saverLocal)
		{
			saverLocal.SaveItem("LocalizationManager.CurrentLanguage", CurrentLanguage.ToString());
			saverLocal.SaveItem("LocalizationManager.SavedShortUrl", SavedShortUrl);
		}
	}

	/// <summary>
	/// Language and LanguageCode share numeric values, and the code casts freely between them, so
	/// both enums must keep the same order.
	/// </summary>
	public enum Language
	{
		None = -1,
		English = 0,
		French = 1,
		German = 2,
		Italian = 3,
		Portuguese = 4,
		Russian = 5,
		Chinese = 6,
		Spanish = 7,
		Count = 8
	}

	public enum LanguageCode
	{
		en = 0,
		fr = 1,
		de = 2,
		it = 3,
		br = 4,
		ru = 5,
		zh = 6,
		es = 7,
		Count = 8
	}

	private enum AssetLocation
	{
		Resources = 0,
		PreferCache = 1
	}

	public const string EnglishByDefaultKey = "PRILEVIO/English by default";

	private const string DirName = "L10n";

	/// <summary>
	/// Indexed by LanguageCode value in GetLanguageText, so the order follows LanguageCode.
	/// </summary>
	private static readonly string[] LanguageNames = new string[8]
	{
		"English",
		"Français",
		"Deutsch",
		"Italiano",
		"Português",
		"Русский",
		"中国",
		"Español"
	};

	/// <summary>
	/// System languages missing from this map fall back to zh in GetDefaultLanguage; Init checks
	/// that it has eight entries.
	/// </summary>
	private static readonly Dictionary<SystemLanguage, LanguageCode> SystemLanguageToCode = new Dictionary<SystemLanguage, LanguageCode>
	{
		{
			SystemLanguage.English,
			LanguageCode.en
		},
		{
			SystemLanguage.French,
			LanguageCode.fr
		},
		{
			SystemLanguage.German,
			LanguageCode.de
		},
		{
			SystemLanguage.Italian,
			LanguageCode.it
		},
		{
			SystemLanguage.Portuguese,
			LanguageCode.br
		},
		{
			SystemLanguage.Russian,
			LanguageCode.ru
		},
		{
			SystemLanguage.Chinese,
			LanguageCode.zh
		},
		{
			SystemLanguage.Spanish,
			LanguageCode.es
		}
	};

	private static LocalizationManager instance = new LocalizationManager();

	private LocalSaveData localSave;

	private Dictionary<string, string> currentDict = new Dictionary<string, string>();

	/// <summary>
	/// Non-null while a request is running; DownloadAndApplyNewL10n uses it to refuse a second
	/// concurrent download.
	/// </summary>
	private UnityWebRequest webRequestDownloadNewL10n;

	public static LocalizationManager Instance
	{
		get
		{
			return instance;
		}
	}

	private LocalSaveData LocalSave
	{
		get
		{
			return LoadLocalSave();
		}
	}

	public float DownloadProgress
	{
		get;
		private set;
	}

	public LanguageCode CurrentLanguageCode
	{
		get
		{
			return (LanguageCode)CurrentLanguage;
		}
	}

	public Language CurrentLanguage
	{
		get
		{
			return (Language)LocalSave.CurrentLanguage;
		}
		set
		{
			LanguageCode languageCode = (LanguageCode)value;
			// Only a real change reloads. The code is stored before LoadLanguage so
			// ApplyGzippedL10n and the font update, which read CurrentLanguage, see the new value.
			if (LocalSave.CurrentLanguage != languageCode)
			{
				LocalSave.CurrentLanguage = languageCode;
				LoadLanguage(value, AssetLocation.PreferCache);
			}
		}
	}

	private static bool EnglishByDefault
	{
		get
		{
			return false;
		}
	}

	private LocalizationManager()
	{
	}

	private static LanguageCode GetDefaultLanguage()
	{
		SystemLanguage systemLanguage = Application.systemLanguage;
		LanguageCode value;
		if (!SystemLanguageToCode.TryGetValue(systemLanguage, out value))
		{
			value = LanguageCode.zh;
		}
		return value;
	}

	/// <summary>
	/// Clears the target first, then keeps only entries whose value is an object holding a string
	/// under the language code; others are logged and skipped. Example:
	/// {"menu.play":{"en":"Play","fr":"Jouer"}} loaded for French gives targetDict["menu.play"] =
	/// "Jouer".
	/// </summary>
	private static void LoadLanguageFromJObject(Language language, JObject jobject, Dictionary<string, string> targetDict)
	{
		targetDict.Clear();
		string text = ((LanguageCode)language).ToString();
		foreach (KeyValuePair<string, JToken> item in jobject)
		{
			string key = item.Key;
			JToken value = item.Value;
			if (value.Type != JTokenType.Object)
			{
				Debug.LogError("Localization parse error, object expected");
			}
			else
			{
				JObject val = (JObject)value;
				JToken value2;
				val.TryGetValue(text, out value2);
				if (value2 == null || value2.Type != JTokenType.String)
				{
					Debug.LogError("Localization parse error, string expected");
				}
				else
				{
					targetDict[key] = (string)((JValue)value2).Value;
				}
			}
		}
	}

	/// <summary>
	/// A parse failure is logged and returns before LoadLanguageFromJObject, so the target keeps
	/// its previous entries.
	/// </summary>
	private static void LoadLanguageFromText(Language language, string text, Dictionary<string, string> targetDict)
	{
		JObject obj;
		try
		{
			obj = JObject.Parse(text);
		}
		catch (Exception ex)
		{
			Debug.LogError("Cannot open localization: " + ex);
			return;
		}
		LoadLanguageFromJObject(language, obj, targetDict);
	}

	/// <summary>
	/// Returns the text after the last '/', cut before any '?', or null when there is no '/'.
	/// Example: "host/l10n/v5.gz" has its last '/' at index 9 and no '?', so it returns "v5.gz".
	/// </summary>
	private static string GetShortUrlFromFullUrl(string url)
	{
		int num = url.LastIndexOf('/');
		if (num == -1)
		{
			return null;
		}
		int num2 = url.IndexOf('?');
		int num3 = num + 1;
		if (num2 == -1)
		{
			return url.Substring(num3);
		}
		return url.Substring(num3, num2 - num3 - 1);
	}

	/// <summary>
	/// Decompresses the gzip stream and reads one JSON value; the cast throws if the top level is
	/// not an object.
	/// </summary>
	private static JObject GetJsonFromGzipStream(Stream gzipStream)
	{
		JObject result;
		using (GZipInputStream stream = new GZipInputStream(gzipStream))
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				using (JsonTextReader reader2 = new JsonTextReader(reader))
				{
					result = (JObject)JToken.ReadFrom(reader2);
				}
			}
		}
		return result;
	}

	public void Init()
	{
		int num = 8;
		int count = 8;
		if (num != count)
		{
			throw new Exception("Language.Count != LanguageCode.Count");
		}
		if (SystemLanguageToCode.Count != 8)
		{
			throw new Exception("SystemLanguageToCode.Count != Language.Count");
		}
		// Always reads the bundled asset here, never the cached download.
		LoadLanguage(CurrentLanguage, AssetLocation.Resources);
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		LoadLocalSave();
	}

	private LocalSaveData LoadLocalSave()
	{
		// Creates LocalSaveData once, which loads from storage in its constructor; every LocalSave
		// access goes through here.
		return localSave ?? (localSave = new LocalSaveData());
	}

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		LocalSave.OnSave(saverLocal);
	}

	public string GetLanguageText(LanguageCode code)
	{
		return LanguageNames[(int)code];
	}

	public string Get(string key)
	{
		string value;
		if (currentDict.TryGetValue(key, out value))
		{
			return value;
		}
		Debug.LogError("translation not found for key: " + key);
		// Missing keys are logged and the key itself is returned, so callers always get a string.
		return key;
	}

	public string Get(string format, params object[] args)
	{
		// Formats before the lookup, so the arguments build the key; for example Get("tip.{0}", 3)
		// looks up "tip.3".
		return Get(string.Format(format, args));
	}

	public string[] GetSplit(string key)
	{
		// Splits on "###" and drops empty pieces, so "A######B" gives two items.
		return Get(key).Split(new string[1]
		{
			"###"
		}, StringSplitOptions.RemoveEmptyEntries);
	}

	public bool Contains(string key)
	{
		return currentDict.ContainsKey(key);
	}

	public List<string> GetLoadingTips()
	{
		List<string> list = new List<string>();
		foreach (KeyValuePair<string, string> item in currentDict)
		{
			// Collects values whose key starts with this prefix, in dictionary enumeration order.
			if (item.Key.StartsWith("tip.loading."))
			{
				list.Add(item.Value);
			}
		}
		return list;
	}

	public int GetGroupCount(string group)
	{
		int num = 0;
		foreach (KeyValuePair<string, string> item in currentDict)
		{
			if (item.Key.StartsWith(group))
			{
				num++;
			}
		}
		return num;
	}

	public string[] GetGroupKeys(string group)
	{
		List<string> list = new List<string>();
		foreach (KeyValuePair<string, string> item in currentDict)
		{
			if (item.Key.StartsWith(group))
			{
				list.Add(item.Key);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// PreferCache applies the downloaded file only when IsLatestLocalizationCached finds it;
	/// otherwise, or for Resources, it parses the bundled asset, which must exist or this throws.
	/// The font library then follows CurrentLanguageCode, not the parameter.
	/// </summary>
	private void LoadLanguage(Language language, AssetLocation assetLocation)
	{
		bool flag = false;
		string shortUrl;
		string filepath;
		if (assetLocation == AssetLocation.PreferCache && IsLatestLocalizationCached(out shortUrl, out filepath))
		{
			ApplyGzippedL10n(filepath);
			flag = true;
		}
		if (!flag)
		{
			TextAsset textAsset = Resources.Load("localization") as TextAsset;
			if (textAsset == null)
			{
				throw new Exception("Cannot open localization from Resources");
			}
			LoadLanguageFromText(language, textAsset.text, currentDict);
			Resources.UnloadAsset(textAsset);
		}
		Game.Instance.FontsController.CurrentLibrary = FontsController.GetLibraryByCode(CurrentLanguageCode);
	}

	/// <summary>
	/// True only when some short name has been saved and a file named after the configured URL's
	/// short name exists under L10n; GetFilePathForShortUrl throws if that URL has no '/'.
	/// </summary>
	private bool IsLatestLocalizationCached(out string shortUrl, out string filepath)
	{
		string l10nUrl = WebConfigParams.Instance.L10nUrl;
		string savedShortUrl = LocalSave.SavedShortUrl;
		if (!string.IsNullOrEmpty(savedShortUrl))
		{
			shortUrl = GetShortUrlFromFullUrl(l10nUrl);
			filepath = GetFilePathForShortUrl(shortUrl);
			if (File.Exists(filepath))
			{
				return true;
			}
		}
		shortUrl = null;
		filepath = null;
		return false;
	}

	/// <summary>
	/// The callback gets a success flag plus a message; a call while a request is outstanding is
	/// rejected at once instead of queued.
	/// </summary>
	public void DownloadAndApplyNewL10n(bool force, Action<bool, string> callback)
	{
		if (webRequestDownloadNewL10n != null)
		{
			callback(false, "Another download is in progress");
		}
		else
		{
			Game.Instance.StartCoroutine(CoDownloadAndApplyNewL10n(force, callback));
		}
	}

	/// <summary>
	/// Runs on Game's coroutine runner. A cached file is applied without downloading unless force
	/// is set; otherwise it polls the request each frame, publishing DownloadProgress, then applies
	/// the bytes and only after that writes them to disk, so a parse failure leaves the previous
	/// cache and saved name untouched.
	/// </summary>
	private IEnumerator CoDownloadAndApplyNewL10n(bool force, Action<bool, string> callback)
	{
		string l10nUrl = WebConfigParams.Instance.L10nUrl;
		Debug.LogFormat("CoDownloadAndApplyNewL10n {0}", l10nUrl);
		if (string.IsNullOrEmpty(l10nUrl))
		{
			callback(false, "empty L10nUrl");
			yield break;
		}
		string shortUrl;
		string filepath;
		if (IsLatestLocalizationCached(out shortUrl, out filepath))
		{
			if (!force)
			{
				Debug.LogFormat("Localization is up to date ({0}), not downloading, applying", shortUrl);
				DownloadProgress = 1f;
				ApplyGzippedL10n(filepath);
				callback(true, "Applied from previously downloaded l10n file");
				yield break;
			}
			Debug.LogFormat("Localization is up to date ({0}), but force flag is true, downloading...", shortUrl);
		}
		webRequestDownloadNewL10n = UnityWebRequest.Get(l10nUrl);
		UnityWebRequest www = webRequestDownloadNewL10n;
		www.SendWebRequest();
		while (!www.isDone)
		{
			DownloadProgress = www.downloadProgress;
			yield return null;
		}
		DownloadProgress = 1f;
		// Cleared as soon as the request finishes, whether or not it then succeeds.
		webRequestDownloadNewL10n = null;
		if (www.isNetworkError || www.isHttpError || www.responseCode != 200)
		{
			Debug.LogWarningFormat("CoDownloadAndApplyNewL10n failed, code {0}, response: {1}, error: {2}", www.responseCode, www.downloadHandler.text, www.error);
			callback(false, "Error: " + www.downloadHandler.text);
			yield break;
		}
		byte[] bytes = www.downloadHandler.data;
		try
		{
			ApplyGzippedL10n(bytes);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			callback(false, "Parse error");
			yield break;
		}
		if (!SaveL10nToFile(l10nUrl, bytes))
		{
			callback(false, "File error");
			yield break;
		}
		callback(true, "Downloaded and applied");
	}

	private string GetFilePathForShortUrl(string shortUrl)
	{
		if (shortUrl == null)
		{
			throw new Exception("shortUrl is null");
		}
		return Path.Combine(Path.Combine(Application.persistentDataPath, "L10n"), shortUrl);
	}

	/// <summary>
	/// Clears the saved name and wipes the L10n directory before writing, so only one cached file
	/// is kept and a failed write leaves no saved name pointing at it; the name is stored only
	/// after the write succeeds.
	/// </summary>
	private bool SaveL10nToFile(string originUrl, byte[] bytes)
	{
		LocalSave.SavedShortUrl = string.Empty;
		string text = Path.Combine(Application.persistentDataPath, "L10n");
		FileUtils.DeleteDirForSure(text, true);
		Directory.CreateDirectory(text);
		string shortUrlFromFullUrl = GetShortUrlFromFullUrl(originUrl);
		if (shortUrlFromFullUrl == null)
		{
			throw new Exception("Invalid url: " + originUrl);
		}
		string text2 = Path.Combine(Path.Combine(Application.persistentDataPath, "L10n"), shortUrlFromFullUrl);
		try
		{
			Debug.LogFormat("Writing file {0}...", text2);
			File.WriteAllBytes(text2, bytes);
		}
		catch (Exception ex)
		{
			FileUtils.DeleteDirForSure(text, true);
			Debug.LogException(ex);
			return false;
		}
		LocalSave.SavedShortUrl = shortUrlFromFullUrl;
		return true;
	}

	/// <summary>
	/// Both overloads parse into currentDict for CurrentLanguage, not for any language passed to
	/// LoadLanguage.
	/// </summary>
	private void ApplyGzippedL10n(string filepath)
	{
		JObject jsonFromGzipStream;
		using (FileStream gzipStream = File.Open(filepath, FileMode.Open, FileAccess.Read))
		{
			jsonFromGzipStream = GetJsonFromGzipStream(gzipStream);
		}
		LoadLanguageFromJObject(CurrentLanguage, jsonFromGzipStream, currentDict);
		Debug.LogFormat("ApplyGzippedL10n done, lang:{0} filepath:'{1}'", CurrentLanguage, filepath);
	}

	private void ApplyGzippedL10n(byte[] bytes)
	{
		JObject jsonFromGzipStream;
		using (MemoryStream gzipStream = new MemoryStream(bytes))
		{
			jsonFromGzipStream = GetJsonFromGzipStream(gzipStream);
		}
		LoadLanguageFromJObject(CurrentLanguage, jsonFromGzipStream, currentDict);
		Debug.LogFormat("ApplyGzippedL10n done, lang:{0}, from bytes", CurrentLanguage);
	}
}
