/*
 * This singleton picks one ILeaderboard backend for the current platform, forwards authentication
 * calls and player data to it, and relays its authentication changes to subscribers and analytics.
 * Call Init before any member that reads leaderboard, since most of them use it without a null
 * check. Dispose runs on application quit and clears it again. The player identity getters return
 * empty strings, or null for GoogleSub, unless the backend is Game Center or Google Play Games.
 */
using System;
using System.Collections;
using SaveGame;
using UnityEngine;
using Utils;

namespace Leaderboards
{
	internal class LeaderboardService
	{
		private static LeaderboardService instance = new LeaderboardService();

		private ILeaderboard leaderboard;

		private bool gcLoginCooldownEnable;

		public static LeaderboardService Instance => instance;

		public event Action AuthenticationChanged = delegate
		{
		};

		private bool IOSAndNotEditor
		{
			get
			{
				return false;
			}
		}

		public ILeaderboard Leaderboard => leaderboard;

		public bool IsGameCenter => leaderboard is IGameCenter;

		public bool IsGooglePlayGames => leaderboard is GooglePlayGames;

		public bool IsAuthenticated => leaderboard.IsAuthenticated;

		public bool LoginIsBeingPresented => leaderboard.LoginIsBeingPresented;

		public string PlayerId
		{
			get
			{
				if (IsGameCenter || IsGooglePlayGames)
				{
					return leaderboard.LocalPlayerId;
				}
				return string.Empty;
			}
		}

		public string PlayerAlias
		{
			get
			{
				if (IsGameCenter || IsGooglePlayGames)
				{
					return leaderboard.LocalPlayerAlias;
				}
				return string.Empty;
			}
		}

		public bool GameCenterHasLoginView
		{
			get
			{
				bool result = false;
				if (IsGameCenter)
				{
					result = (leaderboard as IGameCenter).HasLoginView;
				}
				return result;
			}
		}

		public string GoogleSub
		{
			get
			{
				return IsGooglePlayGames ? (leaderboard as GooglePlayGames).Sub : null;
			}
		}

		public void Init()
		{
			// Repeat calls do nothing while a backend is already set.
			if (!(leaderboard != null))
			{
				if (IOSAndNotEditor)
				{
				}
				else if (Platform.IsAndroid)
				{
					if (!Application.isEditor)
					{
						leaderboard = new GooglePlayGames(MainThreadQueue.Instance.BeginInvokeOnMainThread, () => ConfigAndDateLoader.Instance.NTPBasedDateNotPausable);
					}
					else
					{
						leaderboard = new GameCenterStub();
					}
				}
				else if (Platform.IsWSA)
				{
					leaderboard = new StubLeaderboard();
				}
				else if (Platform.IsWindows)
				{
					leaderboard = new GameCenterStub();
				}
				// A platform that matched no branch gets the stub, so leaderboard is non-null
				// after Init.
				if (leaderboard == null)
				{
					leaderboard = new StubLeaderboard();
				}
				// The checker is set up only after leaderboard is assigned, because its Init reads
				// IsAuthenticated straight away.
				AuthenticationChecker.Init();
				leaderboard.AuthenticationChanged += OnAuthenticationChanged;
				AuthenticateWithoutUI();
				Game.Instance.ApplicationQuitting += Dispose;
				ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
			}
		}

		private void Dispose()
		{
			if (leaderboard != null)
			{
				leaderboard.AuthenticationChanged -= OnAuthenticationChanged;
				leaderboard.Dispose();
				leaderboard = null;
			}
		}

		private void OnConfigLoaded()
		{
			LogAuthEvent();
		}

		public void AuthenticateWithoutUI()
		{
			leaderboard.AuthenticateWithoutUI();
		}

		public void AuthenticateWithUI(Action onCompleted)
		{
			leaderboard.AuthenticateWithUI(onCompleted);
		}

		public void Logout()
		{
			leaderboard.Logout();
		}

		private void OnAuthenticationChanged()
		{
			// Analytics is logged here only once the save game has loaded, and OnConfigLoaded logs
			// again when config loads. Subscribers, including AuthenticationChecker, are notified
			// in either case.
			if (SaveGameService.Instance.IsLoaded)
			{
				LogAuthEvent();
			}
			this.AuthenticationChanged();
		}

		private void LogAuthEvent()
		{
			if (IsAuthenticated)
			{
				// Google Play Games users are identified by Sub rather than LocalPlayerId.
				string userId = (IsGooglePlayGames ? GoogleSub : PlayerId);
				Analytics.Instance.LogEventAuth(userId, PlayerAlias);
			}
			else
			{
				Analytics.Instance.LogEventAuth(string.Empty, string.Empty);
			}
		}

		public void AuthenticateAndExecuteActionOrShowWarning(Action action)
		{
			// A one-second cooldown drops repeat calls entirely. For example, the first tap sets
			// the flag and GCLoginCooldown clears it after 1s, so a second tap at 0.3s neither
			// runs the action nor shows a warning.
			if (!gcLoginCooldownEnable)
			{
				gcLoginCooldownEnable = true;
				Game.Instance.StartCoroutine(GCLoginCooldown());
				if (IsAuthenticated)
				{
					action();
				}
				else if (GameCenterHasLoginView)
				{
					AuthenticateWithUI(action);
				}
				else
				{
					string key = (Platform.IsIOS ? "gui.gameCenter.noLoginView" : "gui.playGames.noLoginView");
					WarningMessageManager.Instance.ShowMessage(LocalizationManager.Instance.Get(key));
				}
			}
		}

		private IEnumerator GCLoginCooldown()
		{
			yield return new WaitForSeconds(1f);
			gcLoginCooldownEnable = false;
		}
	}
}
