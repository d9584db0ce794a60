/*
 * Outside production builds, this checks that the leaderboard service's authentication flag and
 * its AuthenticationChanged event stay in step, and throws as soon as they disagree. Init caches
 * the flag and subscribes. A per-frame coroutine and the event handler then each compare the live
 * flag against that cache.
 */
using System;
using System.Collections;
using Leaderboards;

public class AuthenticationChecker
{
	private static AuthenticationChecker instance;

	private bool isAuthenticated;

	public static void Init()
	{
		if (!(instance != null) && !Game.IsProduction)
		{
			instance = new AuthenticationChecker();
			instance.isAuthenticated = LeaderboardService.Instance.IsAuthenticated;
			LeaderboardService.Instance.AuthenticationChanged += instance.OnAuthenticationChanged;
			Game.Instance.StartCoroutine(instance.CoCheck());
		}
	}

	private IEnumerator CoCheck()
	{
		while (true)
		{
			bool authenticated = LeaderboardService.Instance.IsAuthenticated;
			if (authenticated != isAuthenticated)
			{
				Fail();
			}
			yield return null;
		}
	}

	private void OnAuthenticationChanged()
	{
		bool isAuthenticated = LeaderboardService.Instance.IsAuthenticated;
		// An event that arrives without a real change in the flag counts as a failure. The cache
		// is updated after the check so the coroutine compares against the new value.
		if (isAuthenticated == this.isAuthenticated)
		{
			Fail();
		}
		this.isAuthenticated = isAuthenticated;
	}

	private void Fail()
	{
		throw new Exception("AuthenticationChecker failed");
	}
}
