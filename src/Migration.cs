/*
 * Decides once per run whether a player with a pre-1.10 save is owed refunded packs, then carries
 * that decision through the save system until it is claimed. ReadData must run before OnSave or
 * OnLoad, which throw otherwise. It checks for the newer Cognito database; only when that file is
 * absent does it read the old user id and look it up in an encrypted, gzipped resource list.
 * OnSave writes a pending refund to the server save, OnLoad reads it back when the newer database
 * exists, and ClaimPacks turns it into unopened packs and zeroes it.
 */
using System;
using System.IO;
using Amazon.CognitoSync.SyncManager.Internal;
using Crypt;
using ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json.Linq;
using UnityEngine;


public class Migration : SaveGame.ISaveable
{
	private const string CognitoFilenamePre110 = "aws_cognito_cache.db";
	private const string CognitoFilenameSince110 = "aws_cognito_sync.db";
	public const uint PacksFileXorKey = 593255668;

	public enum ClaimMode
	{
		PayingUser,
		NonPayingUser
	}

	/// <summary>
	/// Created eagerly, and the constructor is private, so Instance is the only object of this
	/// type.
	/// </summary>
	private static Migration instance = new Migration();

	private bool didReadData;

	private Migration() { }

	public static Migration Instance {
		get {
			return instance;
		}
	}

	public bool IsCognitoSave110Exists { get; private set; }
	public string UserIdPre110 { get; private set; }
	public int PacksToRefund { get; private set; }
	public bool IsPayingUser { get; private set; }

	void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		// A refund is pending only after ReadData has run, so saving earlier would store wrong
		// values.
		if (!didReadData) throw new InvalidOperationException();

		if (PacksToRefund != 0)
		{
			saverServer.SaveItem("Migration.PacksToRefund", PacksToRefund);
			saverServer.SaveItem("Migration.IsPayingUser", IsPayingUser);
		}
	}

	void SaveGame.ISaveable.CleanupBeforeOnLoad() { }

	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		if (!didReadData) throw new InvalidOperationException();

		// Without the newer database the values set by ReadData stay. With it, they come from the
		// server save, and no stored refund means no refund.
		if (IsCognitoSave110Exists)
		{
			PacksToRefund = loaderServer.LoadItem("Migration.PacksToRefund", 0);
			if (PacksToRefund != 0)
			{
				IsPayingUser = loaderServer.LoadItem("Migration.IsPayingUser", false);
			}
			else
			{
				IsPayingUser = false;
			}
		}
	}

	public void ReadData()
	{
		// Later calls return at once, so the databases and the resource list are read at most once
		// per run.
		if (didReadData) return;
		didReadData = true;

		IsCognitoSave110Exists = CheckCognitoSave110Exists();
		if (IsCognitoSave110Exists) return;	// new save from 1.10, nothing to do anymore
		
		UserIdPre110 = GetUserIdPre110();
		if (!string.IsNullOrEmpty(UserIdPre110))
		{
			// A user id missing from the list still gets one pack, as a non-paying user. Example:
			// a listed count of 3 gives IsPayingUser true and 3 packs, and a count of 0 gives
			// false and 1 pack.
			int countOfPacksToRefund = GetPacksCountToRefund(UserIdPre110);
			IsPayingUser = countOfPacksToRefund != 0;
			PacksToRefund = countOfPacksToRefund == 0 ? 1 : countOfPacksToRefund;

			Debug.LogFormat("UserId {0}, will refund {1} packs", UserIdPre110, PacksToRefund);
		}
	}

	public void ClaimPacks()
	{
		// After a claim PacksToRefund is 0, so a second call throws.
		if (PacksToRefund == 0)
		{
			throw new InvalidOperationException();
		}

		Shop.Instance.AddUnopenedPack(Shop.Box.Shop_Box1, PacksToRefund);
		PacksToRefund = 0;
	}

	private bool CheckCognitoSave110Exists()
	{
		var filePath = Path.Combine(Application.persistentDataPath, CognitoFilenameSince110);
		return File.Exists(filePath);
	}

	private string GetUserIdPre110()
	{
		using (var db110 = new SQLiteLocalStorageReader(CognitoFilenamePre110))
		{
			if (!db110.DatabaseExists)
			{
				Debug.Log("database not found");
				return null;
			}

			var cachedSyncManagerState = db110.GetRecord("unknown", "prilevio", "json");
			if (cachedSyncManagerState == null)
			{
				return null;
			}

			JObject json;
			try {
				json = JObject.Parse(cachedSyncManagerState.Value);
			} catch (Exception ex) {
				Debug.LogWarning(ex.ToString());
				return null;
			}

			JToken syncManagerUserIdToken;
			// A missing key or a non-string value counts the same as no old user.
			if (!json.TryGetValue("SyncManager.userId", out syncManagerUserIdToken) || syncManagerUserIdToken.Type != JTokenType.String)
			{
				Debug.LogWarning("failed to get token");
				return null;
			}

			var syncManagerUserId = syncManagerUserIdToken.ToString();
			return syncManagerUserId;
		}
	}
	
	/// <summary>
	/// Returns the count from the last matching line read, comparing the first field ordinally, or
	/// 0 if none matches. Reading stops at the first empty line, at a line without exactly two
	/// comma-separated fields, or at a matching line whose count is not an int, where TryParse
	/// leaves 0. Example: line "abc,4" with user "abc" gives 4. Read errors are logged, and the
	/// value found so far is returned.
	/// </summary>
	private int GetPacksCountToRefund(string userIdToFind)
	{
		var textAsset = Resources.Load<TextAsset>("Migration/packs");
		int packsCount = 0;
		try
		{
			using (var textStream = new MemoryStream(textAsset.bytes))
			using (Stream cs = new CryptStream(textStream, CryptMode.Decrypt, PacksFileXorKey))
			using (Stream gzipStream = new GZipInputStream(cs) { IsStreamOwner = false })
			using (TextReader reader = new StreamReader(gzipStream))
			{
				while (true)
				{
					var line = reader.ReadLine();
					if (string.IsNullOrEmpty(line)) break;
					var words = line.Split(',');
					if (words.Length != 2) break;
					var userId = words[0];
					if (!userIdToFind.Equals(userId, StringComparison.Ordinal))
					{
						continue;
					}

					if (!int.TryParse(words[1], out packsCount))
					{
						break;
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning(string.Format("FAILED to read file {0}\n{1}", "Migration/packs", e));
		}
		// Unloads the asset whether or not reading succeeded, since the catch swallows the error.
		Resources.UnloadAsset(textAsset);

		return packsCount;
	}

	public void ClearUserIdPre110()
	{
		UserIdPre110 = null;
	}
}
