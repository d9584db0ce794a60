using System;
using Amazon.Runtime;
using Newtonsoft.Json.Linq;
using Amazon.Util;
using Amazon.Runtime.Internal;
using Amazon.Runtime.Internal.Util;
using System.Threading;
using UnityEngine;
using Amazon.CognitoIdentity;
using Amazon;
using Newtonsoft.Json;
using System.Collections.Generic;
using Amazon.CognitoSync.SyncManager;

using UnityWebRequest = UnityEngine.Networking.UnityWebRequest;
using UploadHandlerRaw = UnityEngine.Networking.UploadHandlerRaw;
using DownloadHandlerBuffer = UnityEngine.Networking.DownloadHandlerBuffer;

namespace Amazon.CognitoIdentity
{
	public class DeveloperAuthenticatedCredentials : MyCognitoAWSCredentials
	{
		static readonly TimeSpan DeveloperTokenPreemptExpiryTime = TimeSpan.FromMinutes(1);
		string developerProviderName;
		string backendUrl;
		string gameCenterPlayerId = null;
		DateTime tokenExpiration; // note: this is UTC time.
		
		public DeveloperAuthenticatedCredentials (string identityPoolId, RegionEndpoint region, string developerProviderName, string backendUrl)
		: base (identityPoolId, region)
		{
			this.developerProviderName = developerProviderName;
			this.backendUrl = backendUrl;
			PreemptExpiryTime = TimeSpan.FromMinutes(1);
		}

		public string GameCenterPlayerId
		{
			get
			{
				return gameCenterPlayerId;
			}

			set
			{
				if (gameCenterPlayerId == value && ContainsProvider(developerProviderName))
				{
					return;
				}
				gameCenterPlayerId = value;
				tokenExpiration = DateTime.MinValue;
				if (string.IsNullOrEmpty (value)) {
					UnityEngine.Debug.Log ("removed Game Center provider");
					RemoveLogin(developerProviderName);
				} else {
					UnityEngine.Debug.Log ("added Game Center provider");
					AddLogin (developerProviderName, string.Empty);
				}
			}
		}

		public override void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
		{
			base.OnSave(saverLocal, saverServer);
			saverLocal.SaveItem("DevAuth.tokenExpiration", tokenExpiration);
			saverLocal.SaveItem("DevAuth.gameCenterPlayerId", gameCenterPlayerId);
		}
		public override void CleanupBeforeOnLoad()
		{
			base.CleanupBeforeOnLoad();
		}
		public override void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
		{
			base.OnLoad(loaderLocal, loaderServer);
			tokenExpiration = loaderLocal.LoadItem<DateTime>("DevAuth.tokenExpiration", DateTime.MinValue);
			gameCenterPlayerId = loaderLocal.LoadItem<string>("DevAuth.gameCenterPlayerId", string.Empty);
		}

		protected override CredentialsRefreshState GenerateNewCredentials()
		{
			return base.GenerateNewCredentials();
		}

		public override void ClearIdentityCache()
		{
			base.ClearIdentityCache();
		}
		
		protected override IdentityState RefreshIdentity()
		{
			Debug.Log("DeveloperAuthenticatedCredentials.RefreshIdentity...");
			
			if (UnityInitializer.IsMainThread())
			{
				throw new InvalidOperationException("RefreshIdentity must be called from a background thread");
			}

			bool hasGameCenter = ContainsProvider(developerProviderName);

			if (!hasGameCenter) {
				// the player is not login to Game Center.
				return base.RefreshIdentity();
			}
			
			bool doContactProvider = false;
			if (!IsIdentitySet)
			{
				doContactProvider = true;
				Debug.Log("RefreshIdentity, identity not set, refreshing developer token");
			}
			else if (string.IsNullOrEmpty(Logins[developerProviderName]))
			{
				doContactProvider = true;
				Debug.Log("RefreshIdentity, no cached developer token, refreshing");
			} else {
				TimeSpan diff = AWSSDKUtils.CorrectedUtcNow - tokenExpiration;
				if (diff >= TimeSpan.Zero) {
					doContactProvider = true;
					Debug.LogFormat ("RefreshIdentity, developer token expired {0} ago, refreshing", diff);
				} else {
					Debug.LogFormat ("RefreshIdentity, developer token is valid, will expire after {0}", diff.Negate());
				}
			}
			
			if(doContactProvider)
			{
				GameCenterPlayerVerificationData identityVerificationData = this.GetIdentityVerificationData();
				if (identityVerificationData == null) {
					throw new AmazonCognitoIdentityException("RefreshIdentity, getIdentityVerificationData failed");
				}

				IdentityState identityState = null;
				AutoResetEvent waitHandle = new AutoResetEvent(false);
				MainThreadQueue.Instance.BeginInvokeOnMainThread(() => {
					Logins[developerProviderName] = string.Empty;
					tokenExpiration = DateTime.MinValue;
					Game.Instance.StartCoroutine(CoContactProvider(identityVerificationData, (s, exp) => {
						if (s != null) {
							tokenExpiration = exp - DeveloperTokenPreemptExpiryTime;
						}
						identityState = s;
						waitHandle.Set();
					}));
				});
				waitHandle.WaitOne();
				if (identityState == null) {
					throw new AmazonCognitoIdentityException("ContactProvider failed");
				}

				Debug.Log("DeveloperAuthenticatedCredentials.RefreshIdentity ok");
				return identityState;
			}
			else
			{
				return new IdentityState(IdentityId, developerProviderName, Logins[developerProviderName], true);
			}
		}

		GameCenterPlayerVerificationData GetIdentityVerificationData() {
			Debug.Log ("AWSCognito.GetIdentityVerificationData");
			if (UnityInitializer.IsMainThread())
			{
				throw new InvalidOperationException("GetIdentityVerificationData must be called from a background thread");
			}

			ManualResetEvent waitHandle = new ManualResetEvent(false);
			GameCenterPlayerVerificationData data = null;
			UnityRequestQueue.Instance.ExecuteOnMainThread(() => {
				GetIdentityVerificationDataMainThread((d) => {
					data = d;
					waitHandle.Set();
				});
			});
			waitHandle.WaitOne();
			
			return data;
		}

		void GetIdentityVerificationDataMainThread(Action<GameCenterPlayerVerificationData> callback) {
			Debug.Log ("AWSCognito.GetIdentityVerificationDataMainThread");
			if (!Leaderboards.LeaderboardService.Instance.IsGameCenter) {
				throw new InvalidOperationException("not Game Center");
			}
			if (!Leaderboards.LeaderboardService.Instance.IsAuthenticated) {
				callback (null);
				return;
			}

			var logins = CloneLogins;
			bool removed = logins.Remove (developerProviderName);
			if (!removed) {
				throw new Exception ("developerProviderName not found in logins");
			}
			Leaderboards.IGameCenter gameCenter = (Leaderboards.IGameCenter) Leaderboards.LeaderboardService.Instance.Leaderboard;
			string currentLocalPlayerId = gameCenter.LocalPlayerId;
			if (gameCenterPlayerId != currentLocalPlayerId) {
				Debug.LogWarningFormat ("AWSCognito.GetIdentityVerificationDataMainThread, GC player ID is expected to be {0}, but current is {1}", gameCenterPlayerId, currentLocalPlayerId);
				callback (null);
				return;
			}
			Leaderboards.IGameCenter.IdentityVerificationSignatureGeneratedCallbackIos onSignatureGenerated = null;
			onSignatureGenerated =
				(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp) => {
					Debug.LogFormat ("AWSCognito.GetIdentityVerificationDataMainThread, onSignatureGenerated success={0}", success);
					gameCenter.IdentityVerificationSignatureGeneratedIos -= onSignatureGenerated;
					if (!success) {
						callback (null);
						return;
					}
					callback (new GameCenterPlayerVerificationData {
						PlayerId = gameCenterPlayerId,
						BundleId = "com.torralio.DeadAheadTactics",
						PublicKeyUrl = publicKeyUrl,
						Signature = signatureBase64,
						Salt = saltBase64,
						Timestamp = timestamp,
						Logins = logins
					});
				};
			gameCenter.IdentityVerificationSignatureGeneratedIos += onSignatureGenerated;
			gameCenter.GenerateIdentityVerificationSignature ();
		}

		System.Collections.IEnumerator CoContactProvider(GameCenterPlayerVerificationData identityVerificationData, Action<IdentityState, DateTime> callback) {
			const string contentType = "application/x-amz-json-1.1";
			var jsonTarget = string.Empty;
			var requestString = JsonConvert.SerializeObject (identityVerificationData);
			var requestBytes = System.Text.Encoding.UTF8.GetBytes (requestString);
			using (var request = new UnityWebRequest (backendUrl + "/GenericToken", UnityWebRequest.kHttpVerbPOST)) {
				request.uploadHandler = new UploadHandlerRaw (requestBytes);
				request.uploadHandler.contentType = contentType;
				request.downloadHandler = new DownloadHandlerBuffer ();
				request.SetRequestHeader ("X-Amz-JSON-target", jsonTarget);
				yield return request.SendWebRequest ();
				#if UNITY_2020_2_OR_NEWER
				bool success = request.result == UnityEngine.Networking.UnityWebRequest.Result.Success;
				#else
				bool success = !request.isHttpError && !request.isNetworkError;
				#endif
				JObject json = null;
				if (success) {
					try {
						string responseContentType = null; 
						if (request.GetResponseHeaders ().TryGetValue ("Content-Type", out responseContentType) &&
							responseContentType.Equals (contentType, StringComparison.Ordinal)) {
							string sjson = request.downloadHandler.text;
							json = JObject.Parse (sjson);
						}
					}
					catch (Exception e) {
						UnityEngine.Debug.LogWarning (e.ToString());
					}
				}
				MyCognitoAWSCredentials.IdentityState state = null;
				DateTime tokenExpiration = DateTime.MinValue;
				success = json != null && ParseJson (json, out state, out tokenExpiration);
				if (!success) {
					if (json == null) {
						Debug.LogWarningFormat (
							"CoContactProvider failed, error='{0}', data={1}, contentType={2}, backendUrl={3}",
							request.error,
							request.downloadHandler == null ? null : request.downloadHandler.text,
							request.GetResponseHeader ("Content-Type"),
							backendUrl);
					}
					else {
						Debug.LogWarningFormat (
							"CoContactProvider failed, error='{0}', backendUrl={1}",
							request.error,
							backendUrl);
					}
					callback (null, DateTime.MinValue);
					yield break;
				}
				callback (state, tokenExpiration);
			}
		}
		bool ParseJson(JObject json, out MyCognitoAWSCredentials.IdentityState state, out DateTime expiration) {
			state = null;
			expiration = default(DateTime);
			string identityId, token;
			bool ignoredProvidersExists = false;
			JToken tk;
			if (json.TryGetValue("IdentityId", out tk) && tk.Type == JTokenType.String) {
				identityId = tk.ToString ();
			}
			else {
				Debug.LogWarning("CoContactProvider, failed to parse json, IdentityId");
				return false;
			}
			if (json.TryGetValue("Token", out tk) && tk.Type == JTokenType.String) {
				token = tk.ToString ();
			}
			else {
				Debug.LogWarning("CoContactProvider, failed to parse json, Token");
				return false;
			}
			if (json.TryGetValue("Expiration", out tk) && tk.Type == JTokenType.Integer) {
				expiration = TimeUtils.ConvertToDateTime ((int)tk);
			} else {
				Debug.LogWarning ("CoContactProvider, failed to parse json, Expiration");
				return false;
			}
			if (json.TryGetValue("IgnoredProviders", out tk)) {
				ignoredProvidersExists = true;
			}
			TimeSpan diff = expiration - AWSSDKUtils.CorrectedUtcNow;
			Debug.LogFormat ("CoContactProvider ok, IdentityId={0}{1}, token will expire after {2}", identityId,
				ignoredProvidersExists ? ", Facebook is ignored" : string.Empty,
				diff);
			state = new MyCognitoAWSCredentials.IdentityState(identityId, developerProviderName, token, false);
			return true;
		}
	}
	public class GameCenterPlayerVerificationData {
		public GameCenterPlayerVerificationData () {
		}
		[JsonProperty("playerId", Required = Required.Always)]
		public string PlayerId {
			get;
			set;
		}
		[JsonProperty("bundleId", Required = Required.Always)]
		public string BundleId {
			get;
			set;
		}
		[JsonProperty("publicKeyUrl", Required = Required.Always)]
		public string PublicKeyUrl {
			get;
			set;
		}
		[JsonProperty("signature", Required = Required.Always)]
		public string Signature {
			get;
			set;
		}
		[JsonProperty("salt", Required = Required.Always)]
		public string Salt {
			get;
			set;
		}
		[JsonProperty("timestamp", Required = Required.Always)]
		public ulong Timestamp {
			get;
			set;
		}
		[JsonProperty("logins", Required = Required.Always)]
		public Dictionary<string, string> Logins {
			get;
			set;
		}
		[JsonProperty("tokenDuration")]
		public int TokenDuration {
			get;
			set;
		}
		public bool ShouldSerializeTokenDuration() {
			return TokenDuration != 0;
		}
	}
}

namespace Amazon.CognitoIdentity
{
	class MyCognitoIdentityAsyncExecutor
	{

        private static Amazon.Runtime.Internal.Util.Logger Logger = Amazon.Runtime.Internal.Util.Logger.GetLogger(typeof(MyCognitoIdentityAsyncExecutor));

		public static void ExecuteAsync<T>(Func<T> function, AsyncOptions options, AmazonCognitoIdentityCallback<T> callback)
		{
			ThreadPool.QueueUserWorkItem(delegate(object state)
				{
					T result = default(T);
					Exception exception = null;
					try
					{
						result = function();
					}
					catch (Exception e)
					{
						exception = e;
					}

					if (callback != null)
					{
						if (options.ExecuteCallbackOnMainThread)
						{
							UnityRequestQueue.Instance.ExecuteOnMainThread(() => callback(new AmazonCognitoIdentityResult<T>(result, exception, options.State)));
						}
						else
						{
							try
							{
								callback(new AmazonCognitoIdentityResult<T>(result, exception, options.State));
							}
							catch (Exception e)
							{
								Logger.Error(e, "An unhandled exception was thrown from the callback method {0}.", callback.Method.Name);
							}
						}
					}
				});
		}
	}
}
