namespace Leaderboards
{
	/// <summary>
	/// Game Center sign-in, which can also sign the local player's identity for a server.
	/// </summary>
	public abstract class IGameCenter : ILeaderboard
	{
		public delegate void IdentityVerificationSignatureGeneratedCallbackIos(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp);

		/// <summary>
		/// Raised once per GenerateIdentityVerificationSignature call with its result.
		/// </summary>
		public event IdentityVerificationSignatureGeneratedCallbackIos IdentityVerificationSignatureGeneratedIos = delegate
		{
		};

		/// <summary>
		/// Whether Game Center has a sign-in screen it can still show (it offers one only until the
		/// player dismisses it).
		/// </summary>
		public abstract bool HasLoginView { get; }

		public abstract void GenerateIdentityVerificationSignature();

		protected void RaiseIdentityVerificationSignatureGenerated(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp)
		{
			this.IdentityVerificationSignatureGeneratedIos(success, publicKeyUrl, signatureBase64, saltBase64, timestamp);
		}
	}
}
