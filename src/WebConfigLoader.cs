/*
 * Loads game configuration into a fixed set of readers and reports progress and the final outcome
 * through a callback. ApplyConfig starts a coroutine that tries each source in turn: an online
 * config (primary, A/B test, or primary followed by A/B test), then a backup file saved from an
 * earlier download, then the bundled default. Each candidate is parsed by a retriever and then
 * passed to ApplyRetrievedConfig, which clears and refills every reader. A successful download is
 * saved as a backup. For the plain JSON source, an encrypted, compressed copy is also written.
 */
using Crypt;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class WebConfigLoader
{
	/// <summary>
	/// Tracks the overall apply state. ApplyConfig ignores calls while the state is InProgress or
	/// Success, so only None or Failed lets a new attempt start.
	/// </summary>
	public enum LoadOperation
	{
		None,
		InProgress,
		Success,
		Failed
	}

	public delegate void ConfigApplyingFinishedDelegate(bool isSuccess);

	/// <summary>
	/// throwOnInvalidBytes makes malformed text raise an exception instead of being silently
	/// replaced, and no byte-order mark is written at the start of saved files.
	/// </summary>
	public static readonly UTF8Encoding UTF8NoBOM = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

	/// <summary>
	/// Download timeout for the plain JSON source; the encrypted and A/B sources use 10 seconds.
	/// </summary>
	private static readonly TimeSpan ConfigTimeoutUncrypted = TimeSpan.FromSeconds(40.0);

	private static readonly TimeSpan ConfigTimeoutCrypted = TimeSpan.FromSeconds(10.0);

	public const string ConfigUrlUncrypted = "http://test-config.example:8080/dat";

	/// <summary>
	/// The placeholder is filled with Game.ApplicationVersionShort in CreatePrimaryWebRetriever.
	/// </summary>
	private const string ConfigUrlCrypted = "http://config.example/DAZW/Android/{0}.cfg";

	/// <summary>
	/// EncryptAndSaveConfigForProduction passes the same numeric value to CryptStream.
	/// </summary>
	public const uint XorKey = 60689136u;

	private CommonReader[] readers;

	/// <summary>
	/// Set only while CoRetrieveOnlineConfig waits on a download, so that GetProgress can read its
	/// Progress value.
	/// </summary>
	private WebConfig.ConfigRetriever activeRetrieverWithProgress;

	/// <summary>
	/// Never reset, so the failure alert appears at most once for the lifetime of this loader.
	/// </summary>
	private bool didShowAlert;

	private float maxProgress;

	private LoadOperation configApplyStatus = LoadOperation.None;

	/// <summary>
	/// Created eagerly, so the constructor, and with it every reader's singleton getter, runs on
	/// first access to this class.
	/// </summary>
	private static WebConfigLoader instance = new WebConfigLoader();

	public static WebConfigLoader Instance => instance;

	/// <summary>
	/// All backup names include the short app version, so a backup saved by another version is
	/// reported as NotFound rather than applied.
	/// </summary>
	private string BackupConfigFileUncrypted => $"primarydata.{Game.ApplicationVersionShort}.json";

	private string BackupConfigFileCrypted => $"primarydata.{Game.ApplicationVersionShort}.cfg";

	private string BackupConfigFileABTesting => $"primarydata.{Game.ApplicationVersionShort}({WebConfigABTest.Instance.ConfigName}).cfg";

	private WebConfigLoader()
	{
		// The order here is the order in which LoadItems and later PostLoadItems run in
		// ApplyRetrievedConfig.
		readers = new CommonReader[26]
		{
			MissionsStorage.Instance,
			UnitsManager.Instance,
			BattleParams.Instance,
			WebConfigParams.Instance,
			ItemStorage.Instance,
			RankStorage.Instance,
			UnitUpgradeManager.Instance,
			BattleItemUpgradeManager.Instance,
			Shop.Instance,
			TipsManager.Instance,
			CarPartsManager.Instance,
			SellerManager.Instance,
			SetManager.Instance,
			XRayManager.Instance,
			BuffManager.Instance,
			BusCharacteristicsStorage.Instance,
			SellerLimits.Instance,
			TimeBoxes.Instance,
			TilesStorage.Instance,
			WeeklyEventManager.Config,
			DiscountsManager.Instance as CommonReader,
			RouletteManager.Instance,
			WeeklyEventRewardsDataReader.Instance,
			KTPlayManager.Instance,
			PVPRewards.Instance,
			DailyQuestManager.Instance
		};
	}

	private bool IsUsingCryptedConfig()
	{
		// Production builds always use the encrypted source; other builds use it only when the
		// local setting asks for it.
		return Game.IsProduction || Settings.Instance.LocalSave.UseProductionConfig;
	}

	public void ApplyConfig(ConfigApplyingFinishedDelegate onConfigApplyingFinished)
	{
		if (configApplyStatus != LoadOperation.InProgress && configApplyStatus != LoadOperation.Success)
		{
			configApplyStatus = LoadOperation.InProgress;
			// Resets progress so a retry after Failed starts from zero.
			maxProgress = 0f;
			Game.Instance.StartCoroutine(CoMain(onConfigApplyingFinished));
		}
	}

	private IEnumerator CoMain(ConfigApplyingFinishedDelegate onConfigApplyingFinished)
	{
		bool didApply = false;
		// For plain-JSON builds, the bundled default is applied first as a check, ignoring A/B
		// testing. Any config applied below then clears and replaces it.
		if (!IsUsingCryptedConfig() && !ReadAndApplyDefaultConfig(true))
		{
			Debug.LogWarning("Default config check failed. Ensure that 'Assets/Resources/primarydata.json' file is up to date!");
		}
		// On WSA no download is attempted, so control goes straight to the backup and default
		// steps.
		if (!Utils.Platform.IsWSA)
		{
			if (WebConfigABTest.Instance.IsABTestingActive)
			{
				yield return CoRetrieveAndApplyABConfig(delegate(bool b)
				{
					didApply = b;
				});
			}
			else
			{
				yield return CoRetrieveAndApplyPrimaryOnlineConfig(delegate(bool b)
				{
					didApply = b;
				});
				// The A/B URL is requested only after the primary config has applied. If A/B
				// testing then becomes active, a failed A/B attempt leaves didApply false, and the
				// backup step looks for the A/B backup file.
				if (didApply && WebConfigABTest.Instance.NeedRequestABConfigUrl)
				{
					yield return WebConfigABTest.Instance.CoRequestABTestingConfigUrl();
					if (WebConfigABTest.Instance.IsABTestingActive)
					{
						didApply = false;
						yield return CoRetrieveAndApplyABConfig(delegate(bool b)
						{
							didApply = b;
						});
					}
				}
			}
		}
		if (!didApply && ReadAndApplyBackupConfig(WebConfigABTest.Instance.IsABTestingActive))
		{
			// The A/B backup is chosen only when IsABTestingActive is still true.
			Debug.LogFormat("Applied BACKUP {0}config", (!WebConfigABTest.Instance.IsABTestingActive) ? string.Empty : "AB testing ");
			didApply = true;
		}
		// Passing false means the default is refused while A/B testing is active. It is also
		// refused whenever the encrypted source is in use.
		if (!didApply && ReadAndApplyDefaultConfig(false))
		{
			Debug.Log("Applied DEFAULT config");
			didApply = true;
		}
		// Waits one frame before publishing the status and invoking the callback.
		yield return null;
		configApplyStatus = ((!didApply) ? LoadOperation.Failed : LoadOperation.Success);
		onConfigApplyingFinished(didApply);
	}

	private IEnumerator CoRetrieveAndApplyPrimaryOnlineConfig(Action<bool> onComplete)
	{
		bool isOnlineConfigRetrieved = false;
		WebConfig.ConfigRetriever onlineRetriever = null;
		yield return CoRetrieveOnlineConfig(isABTesting: false, delegate(bool b, WebConfig.ConfigRetriever r)
		{
			isOnlineConfigRetrieved = b;
			onlineRetriever = r;
		});
		if (!isOnlineConfigRetrieved)
		{
			Debug.LogWarning("Failed to retrieve online config");
			onComplete(obj: false);
		}
		else if (ApplyRetrievedConfig(onlineRetriever))
		{
			Debug.Log("Applied ONLINE config");
			// The backup is saved only after a successful apply, so a config that fails to load is
			// never kept.
			MakeBackup(onlineRetriever, isABTestingRetriever: false);
			onComplete(obj: true);
		}
		else
		{
			Debug.Log("Failed to apply online config");
			onComplete(obj: false);
		}
	}

	private IEnumerator CoRetrieveAndApplyABConfig(Action<bool> onComplete)
	{
		bool isABConfigRetrieved = false;
		WebConfig.ConfigRetriever retriever = null;
		yield return CoRetrieveOnlineConfig(isABTesting: true, delegate(bool b, WebConfig.ConfigRetriever r)
		{
			isABConfigRetrieved = b;
			retriever = r;
		});
		if (!isABConfigRetrieved)
		{
			Debug.LogWarning("Failed to retrieve AB testing config");
			onComplete(obj: false);
		}
		else if (ApplyRetrievedConfig(retriever))
		{
			Debug.Log("Applied AB testing config");
			MakeBackup(retriever, isABTestingRetriever: true);
			onComplete(obj: true);
		}
		else
		{
			Debug.Log("Failed to apply AB testing config");
			onComplete(obj: false);
		}
	}

	private IEnumerator CoRetrieveOnlineConfig(bool isABTesting, Action<bool, WebConfig.ConfigRetriever> onComplete)
	{
		WebConfig.ConfigRetriever retriever;
		// With the debug skip flag set, this reports failure immediately and no retriever is
		// created.
		if (DebugDefines.SkipWebConfigDownload)
		{
			onComplete(arg1: false, null);
		}
		else
		{
			retriever = (isABTesting ? CreateABTestingWebRetriever() : CreatePrimaryWebRetriever());
			activeRetrieverWithProgress = retriever;
			// Progress is zeroed for each download, so GetProgress can fall back when an A/B
			// download follows the primary one.
			maxProgress = 0f;
			bool isCompleted = false;
			WebConfig.ConfigRetriever.RetrieveResult retrieveResult = WebConfig.ConfigRetriever.RetrieveResult.Failed;
			retriever.Retrieve(delegate(WebConfig.ConfigRetriever.RetrieveResult r)
			{
				isCompleted = true;
				retrieveResult = r;
			});
			while (!isCompleted)
			{
				yield return null;
			}
			// The alert is skipped on App Store builds. Otherwise the coroutine stays paused until
			// a button is pressed, which holds back the backup and default fallbacks.
			if (retrieveResult == WebConfig.ConfigRetriever.RetrieveResult.Failed && !Game.IsAppStore && !didShowAlert)
			{
				bool clicked = false;
				didShowAlert = true;
				NativeAlert.Instance.Show("#Failed to retrieve online config", delegate(NativeAlertButton b)
				{
					clicked = true;
				}, null, null, false);
				while (!clicked)
				{
					yield return null;
				}
			}
			activeRetrieverWithProgress = null;
			// The retriever is passed even on failure, but callers read it only when the first
			// argument is true.
			onComplete(retrieveResult == WebConfig.ConfigRetriever.RetrieveResult.Success, retriever);
		}
	}

	private WebConfig.ConfigRetriever CreatePrimaryWebRetriever()
	{
		string url;
		TimeSpan timeout;
		bool isCrypted;
		if (IsUsingCryptedConfig())
		{
			url = string.Format(ConfigUrlCrypted, Game.ApplicationVersionShort);
			timeout = ConfigTimeoutCrypted;
			isCrypted = true;
		}
		else
		{
			url = ConfigUrlUncrypted;
			timeout = ConfigTimeoutUncrypted;
			isCrypted = false;
		}
		return WebConfig.ConfigRetriever.Create(WebConfig.Options.FromWebUrl(url, timeout, isCrypted));
	}

	private WebConfig.ConfigRetriever CreateABTestingWebRetriever()
	{
		string url = WebConfigABTest.Instance.Url;
		// A/B configs are always treated as encrypted and use the same 10-second timeout as the
		// encrypted primary source.
		TimeSpan timeout = TimeSpan.FromSeconds(10.0);
		return WebConfig.ConfigRetriever.Create(WebConfig.Options.FromWebUrl(url, timeout, isCrypted: true));
	}

	public float GetProgress()
	{
		if (configApplyStatus == LoadOperation.Success)
		{
			return 1f;
		}
		if (activeRetrieverWithProgress != null)
		{
			// Stores the highest value seen, so the reported progress never moves backwards within
			// a single download.
			return maxProgress = Math.Max(activeRetrieverWithProgress.Progress, maxProgress);
		}
		return maxProgress;
	}

	private bool ReadAndApplyBackupConfig(bool isABTestingActive)
	{
		bool flag;
		string path;
		if (isABTestingActive)
		{
			flag = true;
			path = BackupConfigFileABTesting;
		}
		else
		{
			flag = IsUsingCryptedConfig();
			path = ((!flag) ? BackupConfigFileUncrypted : BackupConfigFileCrypted);
		}
		// On WSA the backup is read from the bundled streaming assets, while MakeBackup always
		// writes to persistentDataPath.
		string text = (Utils.Platform.IsWSA ? Application.streamingAssetsPath : Application.persistentDataPath);
		string filePath = Path.Combine(text, path);
		WebConfig.ConfigRetriever configRetriever = WebConfig.ConfigRetriever.Create(WebConfig.Options.FromFilePath(filePath, flag));
		WebConfig.ConfigRetriever.RetrieveResult retrieveResult = WebConfig.ConfigRetriever.RetrieveResult.Failed;
		// The result is read right after Retrieve returns, so this relies on the file retriever
		// calling back before returning; otherwise the initial Failed value is kept.
		configRetriever.Retrieve(delegate(WebConfig.ConfigRetriever.RetrieveResult r)
		{
			retrieveResult = r;
		});
		if (retrieveResult == WebConfig.ConfigRetriever.RetrieveResult.NotFound)
		{
			Debug.Log("Backup config has not been downloaded yet for app version " + Game.ApplicationVersionShort);
			return false;
		}
		if (retrieveResult != WebConfig.ConfigRetriever.RetrieveResult.Success)
		{
			Debug.LogWarning("Failed to retrieve backup config.");
			return false;
		}
		if (ApplyRetrievedConfig(configRetriever))
		{
			return true;
		}
		Debug.LogWarning("Failed to apply backup config.");
		return false;
	}

	private bool ReadAndApplyDefaultConfig(bool ignoreABTesting)
	{
		if (IsUsingCryptedConfig())
		{
			Debug.Log("There is no default crypted config.");
			return false;
		}
		if (!ignoreABTesting && WebConfigABTest.Instance.IsABTestingActive)
		{
			Debug.Log("Not using default config when AB testing.");
			return false;
		}
		WebConfig.ConfigRetriever configRetriever = WebConfig.ConfigRetriever.Create(WebConfig.Options.FromAssetPath("primarydata"));
		WebConfig.ConfigRetriever.RetrieveResult retrieveResult = WebConfig.ConfigRetriever.RetrieveResult.Failed;
		// As with the backup, this relies on Retrieve reporting its result before it returns.
		configRetriever.Retrieve(delegate(WebConfig.ConfigRetriever.RetrieveResult r)
		{
			retrieveResult = r;
		});
		if (retrieveResult != WebConfig.ConfigRetriever.RetrieveResult.Success)
		{
			Debug.LogWarning("Failed to retrieve default config.");
			return false;
		}
		if (ApplyRetrievedConfig(configRetriever))
		{
			return true;
		}
		Debug.LogWarning("Failed to apply default config.");
		return false;
	}

	private bool ApplyRetrievedConfig(WebConfig.ConfigRetriever retriever)
	{
		// A null dictionary is treated as a parse failure, and no reader is cleared in that case.
		Dictionary<string, object> dictionary = retriever.Dictionary;
		if (dictionary == null)
		{
			return false;
		}
		for (int i = 0; i < readers.Length; i++)
		{
			// Every reader is cleared before loading. A failure later in this method returns false
			// with no rollback, so readers may be left empty or partly filled.
			readers[i].ClearLoadedItems();
		}
		List<CommonReader> list = new List<CommonReader>();
		List<CommonReader> list2 = new List<CommonReader>();
		CommonReader[] array = readers;
		foreach (CommonReader commonReader in array)
		{
			try
			{
				// A reader whose LoadItems returns false is not an error; it is moved to the
				// second pass, which feeds it key by key.
				if (!commonReader.LoadItems(dictionary))
				{
					list2.Add(commonReader);
				}
				else
				{
					list.Add(commonReader);
				}
			}
			catch (Exception ex)
			{
				Debug.LogWarning("ParseConfigFromJson, reader.LoadItems exception: " + ex);
				return false;
			}
		}
		foreach (KeyValuePair<string, object> item in dictionary)
		{
			// The prefix runs up to and including the first underscore: "unit_tank" gives "unit_".
			// A key without an underscore gives an empty prefix.
			string prefix = item.Key.Substring(0, item.Key.IndexOf('_') + 1);
			// The prefix is compared with each reader's ItemPrefix, ignoring case. Keys that match
			// no second-pass reader are skipped without error.
			CommonReader commonReader2 = list2.Find((CommonReader r) => string.Equals(r.ItemPrefix, prefix, StringComparison.OrdinalIgnoreCase));
			if (commonReader2 != null)
			{
				bool result = false;
				try
				{
					result = commonReader2.LoadItem(item.Key, item.Value);
				}
				catch (Exception ex2)
				{
					Debug.LogWarning("ParseConfigFromJson, reader.LoadItem exception: " + ex2);
					return false;
				}
				if (!result)
				{
					Debug.LogWarning("did not load " + item.Key);
					return false;
				}
			}
		}
		// PostLoadItems runs only for readers that loaded in the first pass; readers fed key by
		// key never receive it.
		foreach (CommonReader item2 in list)
		{
			try
			{
				item2.PostLoadItems();
			}
			catch (Exception ex3)
			{
				Debug.LogWarningFormat("PostLoadItems exception in {0}: {1}", item2, ex3);
				return false;
			}
		}
		return true;
	}

	private void MakeBackup(WebConfig.ConfigRetriever retriever, bool isABTestingRetriever)
	{
		// The cast holds because MakeBackup is called only with retrievers built by the two web
		// factory methods.
		WebConfig.ConfigRetrieverWeb configRetrieverWeb = (WebConfig.ConfigRetrieverWeb)(object)retriever;
		if (isABTestingRetriever)
		{
			MakeCryptedBackup(configRetrieverWeb.WWWBytes, isABTesting: true);
		}
		else if (!retriever.CurrentOptions.IsCrypted)
		{
			MakeUncryptedBackup(retriever.Json);
			EncryptAndSaveConfigForProduction(configRetrieverWeb);
		}
		else
		{
			MakeCryptedBackup(configRetrieverWeb.WWWBytes, isABTesting: false);
		}
	}

	private void MakeUncryptedBackup(JObject json)
	{
		try
		{
			using Stream baseStream = File.Open(Path.Combine(Application.persistentDataPath, BackupConfigFileUncrypted), FileMode.Create);
			using TextWriter textWriter = new StreamWriter(baseStream, UTF8NoBOM);
			using JsonTextWriter jsonTextWriter = new JsonTextWriter(textWriter);
			jsonTextWriter.Formatting = Formatting.Indented;
			json.WriteTo(jsonTextWriter);
			jsonTextWriter.Flush();
		}
		catch (Exception ex)
		{
			Debug.LogError("MakeUncryptedBackup failed: " + ex.Message);
		}
	}

	private void MakeCryptedBackup(byte[] cryptedBytes, bool isABTesting)
	{
		try
		{
			using MemoryStream memoryStream = new MemoryStream(cryptedBytes);
			using Stream destination = File.Open(Path.Combine(Application.persistentDataPath, (!isABTesting) ? BackupConfigFileCrypted : BackupConfigFileABTesting), FileMode.Create);
			memoryStream.WriteTo(destination);
		}
		catch (Exception ex)
		{
			Debug.LogError("MakeCryptedBackup failed: " + ex.Message);
		}
	}

	private void EncryptAndSaveConfigForProduction(WebConfig.ConfigRetrieverWeb retriever)
	{
		if (retriever.CurrentOptions.IsCrypted)
		{
			// The check sits outside the try, so this exception reaches the caller; MakeBackup
			// only calls this method for plain-JSON retrievers.
			throw new InvalidOperationException("retriever.CurrentOptions.IsCrypted");
		}
		try
		{
			string text = $"{Game.ApplicationVersionShort}.cfg";
			using (Stream stream = File.Open(Path.Combine(Application.persistentDataPath, text), FileMode.Create))
			{
				// Data flows JSON writer → UTF-8 text → GZip → CryptStream → file, so the file
				// holds compressed bytes that are then encrypted.
				using (Stream baseOutputStream = new CryptStream(stream, CryptMode.Crypt, 60689136uL))
				using (GZipOutputStream gZipOutputStream = new GZipOutputStream(baseOutputStream))
				using (TextWriter textWriter = new StreamWriter(gZipOutputStream, UTF8NoBOM))
				using (JsonTextWriter jsonTextWriter = new JsonTextWriter(textWriter))
				{
					jsonTextWriter.Formatting = Formatting.None;
					// Stops GZip from closing the CryptStream beneath it, leaving CryptStream to
					// its own using block.
					gZipOutputStream.IsStreamOwner = false;
					gZipOutputStream.SetLevel(9);
					retriever.Json.WriteTo(jsonTextWriter);
				}
				// The inner using block has already disposed the writer chain, so the logged
				// length reflects everything flushed to the file.
				Debug.Log(string.Format("EncryptAndSaveConfigForProduction, written file {0} ({1} bytes)", text, stream.Length));
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("EncryptAndSaveConfigForProduction failed: " + ex.Message);
		}
	}
}
