/// <summary>
/// Where a rewarded video is shown from; the number goes to the ad service with the request
/// (YAdsController.ShowVideo). 1 is the timed video YAdsController shows by itself.
/// </summary>
public static class CurrentAdPosition
{
    /// <summary>
    /// The shop's "get coins for a video" button, offered when the player lacks coins.
    /// </summary>
    public const int GoldForGold = 2;
}
