/// <summary>
/// Access to the KTPlay manager's deeplink and to an open already under way, which a screen
/// that loads meanwhile follows until it ends.
/// </summary>
public partial class KTPlayDeeplink
{
    public static KTPlayDeeplink Instance
    {
        get { return KTPlayManager.Instance.Deeplink; }
    }

    /// <summary>
    /// True while an open is being processed or the player is inside KTPlay.
    /// </summary>
    public bool HasOpeningProcess
    {
        get
        {
            return currentProcess.Status == OpeningStatus.Processing
                || currentProcess.Status == OpeningStatus.InsideKTPlay;
        }
    }

    /// <summary>
    /// The open under way, for the caller to follow through its status.
    /// </summary>
    public OpeningProcess BeginOpeningProcess()
    {
        if (!HasOpeningProcess)
        {
            throw new System.InvalidOperationException("No deeplink opening process: " + currentProcess);
        }

        return currentProcess;
    }
}
