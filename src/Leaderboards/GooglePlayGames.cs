using System;
using System.Collections.Generic;
using UnityEngine;

namespace Leaderboards
{
	/// <summary>
	/// Google Play Games sign-in and achievements. The Play Games services are not available
	/// here, so the player is never signed in: there is no player id, Sub or id token, and the
	/// achievements hold no progress.
	/// </summary>
	public class GooglePlayGames : ILeaderboard, INativeAchievements
	{
		private Action<Action> invokeOnMainThread;

		private readonly Func<DateTime> getNow;

		public GooglePlayGames(Action<Action> invokeOnMainThread, Func<DateTime> getNow)
		{
			this.invokeOnMainThread = invokeOnMainThread;
			this.getNow = getNow;
		}

		public override bool IsAuthenticated
		{
			get { return false; }
		}

		public override string LocalPlayerId
		{
			get { return string.Empty; }
		}

		public override string LocalPlayerAlias
		{
			get { return string.Empty; }
		}

		public override bool LoginIsBeingPresented
		{
			get { return false; }
		}

		/// <summary>
		/// The Google account's subject id of the signed-in player.
		/// </summary>
		public string Sub
		{
			get { return null; }
		}

		/// <summary>
		/// The id token last received, also when it may have expired.
		/// </summary>
		public string IdToken
		{
			get { return null; }
		}

		/// <summary>
		/// The id token while it is still valid; empty when a new one must be requested.
		/// </summary>
		public string CachedLocalPlayerIdToken
		{
			get { return string.Empty; }
		}

		public override void Dispose()
		{
			invokeOnMainThread = null;
		}

		public override void AuthenticateWithUI(Action onCompleted)
		{
			Debug.Log("GooglePlayGames.AuthenticateWithUI: Play Games services unavailable, not signed in");
			if (onCompleted != null)
			{
				onCompleted();
			}
		}

		public override void AuthenticateWithoutUI()
		{
		}

		public override void Logout()
		{
		}

		/// <summary>
		/// Requests a fresh id token; onReceived gets null or empty when there is none.
		/// </summary>
		public void GetIdToken(Action<string> onReceived)
		{
			onReceived(null);
		}

		public bool IsAchievementsInPercents()
		{
			return false;
		}

		public void LoadAllAsPercents(NativeAchievementsLoadedAsPercents callback)
		{
			callback(new Dictionary<string, float>());
		}

		public void LoadAllAsSteps(NativeAchievementsLoadedAsSteps callback)
		{
			callback(new Dictionary<string, int>());
		}

		public void PostAsPercents(Dictionary<string, float> achievements)
		{
			Debug.Log("GooglePlayGames.PostAsPercents: not signed in, " + achievements.Count + " achievements not posted");
		}

		public void PostAsSteps(Dictionary<string, int> achievements)
		{
			Debug.Log("GooglePlayGames.PostAsSteps: not signed in, " + achievements.Count + " achievements not posted");
		}

		public void ResetAll()
		{
		}

		public void Show()
		{
			Debug.Log("GooglePlayGames.Show: not signed in");
		}
	}
}
