using System;

namespace Leaderboards
{
	/// <summary>
	/// A platform's player sign-in (Game Center, Play Games). AuthenticationChanged is raised
	/// whenever the signed-in state or player changes.
	/// </summary>
	public abstract class ILeaderboard : IDisposable
	{
		public event Action AuthenticationChanged = delegate
		{
		};

		public abstract bool IsAuthenticated { get; }

		public abstract string LocalPlayerId { get; }

		public abstract string LocalPlayerAlias { get; }

		/// <summary>
		/// True while the platform's sign-in screen is on top of the game.
		/// </summary>
		public abstract bool LoginIsBeingPresented { get; }

		public abstract void Dispose();

		/// <summary>
		/// Signs in, showing the platform's sign-in screen if needed; onCompleted runs when the
		/// attempt ends, whatever its outcome.
		/// </summary>
		public abstract void AuthenticateWithUI(Action onCompleted);

		public abstract void AuthenticateWithoutUI();

		public abstract void Logout();

		protected void RaiseAuthenticationChanged()
		{
			this.AuthenticationChanged();
		}
	}
}
