using System;
using System.Collections.Generic;
using Amazon.CognitoIdentity.Model;
using Amazon.Runtime;
using Newtonsoft.Json.Linq;
using SaveGame;

namespace Amazon.CognitoIdentity
{
	/// <summary>
	/// The game's Cognito credentials: the identity id and the logins live in the local save (ISaveable)
	/// instead of the SDK's own cache, and listeners hear about an identity change both before and after
	/// it happens. GetIdentityId blocks on the identity service, so callers use it off the main thread or
	/// through GetIdentityIdAsync.
	/// </summary>
	public class MyCognitoAWSCredentials : RefreshingAWSCredentials, ISaveable
	{
		public class IdentityState
		{
			public IdentityState(string identityId, string loginProvider, string loginToken, bool fromCache)
			{
				IdentityId = identityId;
				LoginProvider = loginProvider;
				LoginToken = loginToken;
				FromCache = fromCache;
			}

			public IdentityState(string identityId, bool fromCache) : this(identityId, null, null, fromCache)
			{
			}

			public string IdentityId { get; private set; }
			public string LoginProvider { get; private set; }
			public string LoginToken { get; private set; }
			public bool FromCache { get; private set; }

			public bool LoginSpecified
			{
				get { return !string.IsNullOrEmpty(LoginProvider) && !string.IsNullOrEmpty(LoginToken); }
			}
		}

		public class IdentityChangedArgs : EventArgs
		{
			public IdentityChangedArgs(string oldIdentityId, string newIdentityId)
			{
				OldIdentityId = oldIdentityId;
				NewIdentityId = newIdentityId;
			}

			public string OldIdentityId { get; private set; }
			public string NewIdentityId { get; private set; }
		}

		public class IdentityChangingArgs : EventArgs
		{
			public IdentityChangingArgs(string oldIdentityId, string newIdentityId)
			{
				OldIdentityId = oldIdentityId;
				NewIdentityId = newIdentityId;
			}

			public string OldIdentityId { get; private set; }
			public string NewIdentityId { get; private set; }
		}

		private const string IdentityIdSaveKey = "Cognito.IdentityId";
		private const string LoginsSaveKey = "Cognito.Logins";

		/// <summary>Raised before the identity id changes, on the thread that changes it.</summary>
		public event EventHandler<IdentityChangingArgs> IdentityChangingEvent;

		/// <summary>Raised after the identity id changed, on the thread that changed it.</summary>
		public event EventHandler<IdentityChangedArgs> IdentityChangedEvent;

		private readonly object identityLock = new object();
		private readonly AmazonCognitoIdentityClient identityClient;
		private readonly Dictionary<string, string> logins = new Dictionary<string, string>();
		private string identityId;
		private string cachedIdentityId;

		public MyCognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
		{
			if (string.IsNullOrEmpty(identityPoolId))
			{
				throw new ArgumentNullException("identityPoolId");
			}

			IdentityPoolId = identityPoolId;
			Region = region;
			identityClient = new AmazonCognitoIdentityClient(region);
		}

		public string IdentityPoolId { get; private set; }

		public RegionEndpoint Region { get; private set; }

		/// <summary>The current identity id; null until one is known.</summary>
		public string IdentityId
		{
			get { return identityId; }
		}

		protected bool IsIdentitySet
		{
			get { return !string.IsNullOrEmpty(identityId); }
		}

		/// <summary>Provider name to token. Changing it does not drop the credentials; AddLogin/RemoveLogin do.</summary>
		protected Dictionary<string, string> Logins
		{
			get { return logins; }
		}

		/// <summary>A copy of the logins, safe to change.</summary>
		public Dictionary<string, string> CloneLogins
		{
			get
			{
				lock (identityLock)
				{
					return new Dictionary<string, string>(logins);
				}
			}
		}

		public bool ContainsProvider(string providerName)
		{
			lock (identityLock)
			{
				return logins.ContainsKey(providerName);
			}
		}

		public void AddLogin(string providerName, string token)
		{
			lock (identityLock)
			{
				logins[providerName] = token;
			}
			ClearCredentials();
		}

		public void RemoveLogin(string providerName)
		{
			lock (identityLock)
			{
				logins.Remove(providerName);
			}
			ClearCredentials();
		}

		/// <summary>The identity id kept for the save; it survives ClearCredentials but not ClearIdentityCache.</summary>
		public string GetCachedIdentityId()
		{
			return cachedIdentityId;
		}

		public virtual void ClearIdentityCache()
		{
			cachedIdentityId = null;
		}

		/// <summary>Forgets the logins, the identity and the credentials; listeners hear of the identity becoming null.</summary>
		public void Clear()
		{
			lock (identityLock)
			{
				logins.Clear();
			}
			ClearIdentityCache();
			ClearCredentials();
			UpdateIdentity(null);
		}

		/// <summary>Asks the identity service when no identity is set yet; blocks while it does.</summary>
		public string GetIdentityId()
		{
			if (!IsIdentitySet)
			{
				IdentityState state = RefreshIdentity();
				if (state.LoginSpecified)
				{
					lock (identityLock)
					{
						logins[state.LoginProvider] = state.LoginToken;
					}
				}
				UpdateIdentity(state.IdentityId);
			}
			return identityId;
		}

		/// <summary>Runs GetIdentityId on a worker thread; the callback gets the id or the exception.</summary>
		public void GetIdentityIdAsync(AmazonCognitoIdentityCallback<string> callback, AsyncOptions options = null)
		{
			MyCognitoIdentityAsyncExecutor.ExecuteAsync<string>(GetIdentityId, options ?? new AsyncOptions(), callback);
		}

		/// <summary>The set identity, or a new one from the identity service for the current logins.</summary>
		protected virtual IdentityState RefreshIdentity()
		{
			if (IsIdentitySet)
			{
				return new IdentityState(identityId, true);
			}

			GetIdResponse response = identityClient.GetId(new GetIdRequest { IdentityPoolId = IdentityPoolId, Logins = CloneLogins });
			return new IdentityState(response.IdentityId, false);
		}

		protected override CredentialsRefreshState GenerateNewCredentials()
		{
			string id = GetIdentityId();
			GetCredentialsForIdentityResponse response = identityClient.GetCredentialsForIdentity(new GetCredentialsForIdentityRequest { IdentityId = id, Logins = CloneLogins });
			return new CredentialsRefreshState(response.Credentials, response.Expiration);
		}

		/// <summary>Switches to newIdentityId (null clears it) and drops the credentials of the old one.</summary>
		protected void UpdateIdentity(string newIdentityId)
		{
			string oldIdentityId = identityId;
			if (string.Equals(oldIdentityId, newIdentityId, StringComparison.Ordinal))
			{
				return;
			}

			EventHandler<IdentityChangingArgs> changing = IdentityChangingEvent;
			if (changing != null)
			{
				changing(this, new IdentityChangingArgs(oldIdentityId, newIdentityId));
			}

			identityId = newIdentityId;
			if (!string.IsNullOrEmpty(newIdentityId))
			{
				cachedIdentityId = newIdentityId;
			}
			ClearCredentials();

			EventHandler<IdentityChangedArgs> changed = IdentityChangedEvent;
			if (changed != null)
			{
				changed(this, new IdentityChangedArgs(oldIdentityId, newIdentityId));
			}
		}

		public virtual void OnSave(ISaver saverLocal, ISaver saverServer)
		{
			saverLocal.SaveItem(IdentityIdSaveKey, cachedIdentityId ?? string.Empty);
			saverLocal.SaveItem(LoginsSaveKey, JObject.FromObject(CloneLogins));
		}

		public virtual void CleanupBeforeOnLoad()
		{
			lock (identityLock)
			{
				logins.Clear();
			}
			identityId = null;
			cachedIdentityId = null;
			ClearCredentials();
		}

		/// <summary>Restores the saved identity and logins without raising the identity events.</summary>
		public virtual void OnLoad(ILoader loaderLocal, ILoader loaderServer)
		{
			string savedId = loaderLocal.LoadItem<string>(IdentityIdSaveKey, string.Empty);
			cachedIdentityId = string.IsNullOrEmpty(savedId) ? null : savedId;
			identityId = cachedIdentityId;

			JObject savedLogins = loaderLocal.LoadItem<JObject>(LoginsSaveKey, null);
			if (savedLogins != null)
			{
				lock (identityLock)
				{
					foreach (JProperty p in savedLogins.Properties())
					{
						logins[p.Name] = p.Value.Type == JTokenType.Null ? null : p.Value.ToString();
					}
				}
			}
		}
	}
}
