/*
 * This ILeaderboard does nothing and is used where no real service exists. It never reports
 * authentication, returns empty player data, and ignores login and logout.
 */
using System;

namespace Leaderboards
{
	internal class StubLeaderboard : ILeaderboard
	{
		public override bool IsAuthenticated
		{
			get
			{
				return false;
			}
		}

		public override string LocalPlayerId
		{
			get
			{
				return string.Empty;
			}
		}

		public override string LocalPlayerAlias
		{
			get
			{
				return string.Empty;
			}
		}

		public override bool LoginIsBeingPresented
		{
			get
			{
				return false;
			}
		}

		public override void Dispose()
		{
		}

		public override void AuthenticateWithUI(Action onCompleted)
		{
			// The callback runs immediately, so callers waiting for a login still continue.
			onCompleted();
		}

		public override void AuthenticateWithoutUI()
		{
		}

		public override void Logout()
		{
		}
	}
}
