/// <summary>
/// Holds the identity values sent with a sync request. Because the setters are private, values can
/// only be set through the two factory methods: the iOS one fills the Game Center and Facebook
/// values, the Android one fills the Google values. The other platform's properties stay null.
/// </summary>
public class SyncRequestInfo
{
    public string GameCenterPlayerId { get; private set; }
    public string FacebookUserId { get; private set; }
    public string FacebookAccessToken { get; private set; }

    public string GooglePlayerId { get; private set; }
    public string GoogleIdToken { get; private set; }

    public static SyncRequestInfo CreateForIOS( string gameCenterPlayerId, string facebookUserId, string facebookAccessToken )
    {
        SyncRequestInfo info = new SyncRequestInfo();
        info.GameCenterPlayerId = gameCenterPlayerId;
        info.FacebookUserId = facebookUserId;
        info.FacebookAccessToken = facebookAccessToken;
        return info;
    }
    public static SyncRequestInfo CreateForAndroid(string googlePlayerId, string googleIdToken)
    {
        SyncRequestInfo info = new SyncRequestInfo();
        info.GooglePlayerId = googlePlayerId;
        info.GoogleIdToken = googleIdToken;
        return info;
    }
}
