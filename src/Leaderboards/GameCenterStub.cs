using System;
using UnityEngine;

namespace Leaderboards
{
	/// <summary>
	/// Game Center where there is none (Windows, the editor). No Game Center account can sign in,
	/// so the player stays signed out, there is no sign-in screen and no identity signature.
	/// StubPlayerIndex records which test player the debug menu picked.
	/// </summary>
	internal class GameCenterStub : IGameCenter
	{
		public int StubPlayerIndex { get; set; }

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

		public override bool HasLoginView
		{
			get { return false; }
		}

		public override void Dispose()
		{
		}

		public override void AuthenticateWithUI(Action onCompleted)
		{
			Debug.Log("GameCenterStub.AuthenticateWithUI, player index " + StubPlayerIndex + ": no Game Center, not signed in");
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

		public override void GenerateIdentityVerificationSignature()
		{
			RaiseIdentityVerificationSignatureGenerated(false, null, null, null, 0ul);
		}
	}
}
