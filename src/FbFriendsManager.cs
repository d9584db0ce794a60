/*
 * Loads the logged-in user's friend list from the Graph API into a dictionary keyed by friend id,
 * and reports the outcome through two events. LoadFriendList starts a coroutine only when the user
 * is logged in and there is neither a request in flight nor a loaded list. When logged out, it
 * instead records a pending load, which the next OnLogin starts. The coroutine sends one GET
 * request, parses the JSON and stores each entry, then clears the request and raises the state
 * changes. OnLogout aborts any request and clears both the friends and the pending flag. FbFriend
 * compares and hashes by id alone.
 */
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class FbFriend
{
    /// <summary>
    /// Profile picture in the shape the Graph API gives it: its address and pixel size.
    /// </summary>
    public class Picture
    {
        public class Asset
        {
            public string url;
            public int width;
            public int height;
        }

        public Asset asset;
    }

    /// <summary>
    /// Width and height default to 0 when they are not given, and the picture url may be null.
    /// </summary>
    public FbFriend(string name, string id, string pictureUrl, int pictureWidth = 0, int pictureHeight = 0)
    {
        Name = name;
        Id = id;
        PictureUrl = pictureUrl;
        picture = new Picture { asset = new Picture.Asset { url = pictureUrl, width = pictureWidth, height = pictureHeight } };
    }

    public string Name { get; private set; }
    public string Id { get; private set; }
    public string PictureUrl { get; private set; }
    public Picture picture { get; private set; }

    /// <summary>
    /// Hashing and equality use Id only, so two friends with the same id but different names count
    /// as equal. A null Id would throw here.
    /// </summary>
    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        var friend = obj as FbFriend;
        if (friend == null)
        {
            return false;
        }
        return Id.Equals(friend.Id, StringComparison.Ordinal);
    }
}

public class FbFriends : FbComponent
{
    /// <summary>
    /// Keyed by friend id, so an id that appears twice in the response overwrites its earlier
    /// entry.
    /// </summary>
    Dictionary<string, FbFriend> friends = new Dictionary<string, FbFriend>();

    /// <summary>
    /// Set when a load is requested while logged out, so that OnLogin can start it later.
    /// </summary>
    bool pendingLoadingFriendList;
    public event Action<bool> FriendListStateChanged = delegate { };
    public event Action<bool> FriendListLoadingStateChanged = delegate { };

    /// <summary>
    /// Set when the coroutine begins its request and cleared when it succeeds, fails or is aborted
    /// on logout. LoadFriendList uses it to refuse a second load.
    /// </summary>
    private UnityWebRequest request;

    public bool HasFriendList { get; private set; }
    public bool IsLoadingFriendList { get; private set; }

    public IEnumerable<FbFriend> Friends { get { return friends.Values; } }

    public FbFriends()
    {
    }

    public override void Init()
    {
    }

    public override void OnLogin()
    {
        if (pendingLoadingFriendList)
        {
            LoadFriendList();
        }
    }

    public override void OnLogout()
    {
        friends.Clear();

        if (request != null)
        {
            request.Abort();
            // Clearing the request lets LoadFriendList start again after a later login.
            request = null;
        }

        SetFriendListState(false);

        pendingLoadingFriendList = false;
    }

    /// <summary>
    /// Raises FriendListStateChanged only on a real change, so repeated calls with the same value
    /// raise nothing.
    /// </summary>
    void SetFriendListState(bool hasList)
    {
        if (HasFriendList != hasList)
        {
            HasFriendList = hasList;
            FriendListStateChanged(hasList);
        }
    }

    void SetFriendListLoadingState(bool isLoading)
    {
        if (IsLoadingFriendList != isLoading)
        {
            IsLoadingFriendList = isLoading;
            FriendListLoadingStateChanged(isLoading);
        }
    }

    public void LoadFriendList()
    {
        if (request != null)
        {
            //already loading
            return;
        }
        if (HasFriendList)
        {
            //already have it
            return;
        }

        if (FacebookManager.FbLogin.State == FbLogin.LoginState.LoggedIn)
        {
            Game.Instance.StartCoroutine(CoLoadFriendList());
        }
        else
        {
            pendingLoadingFriendList = true;
        }
    }

    IEnumerator CoLoadFriendList()
    {
        // Asks for name, id and a large picture for up to 2000 friends in a single page.
        var url = FacebookManager.GraphUrlBase + FacebookManager.FbLogin.UserId + "/friends?fields=name,id,picture.type(large)&limit=2000";

        using (var webRequest = UnityWebRequest.Get(url))
        {
            request = webRequest;
            // The access token is sent in the Authorization header, not in the url.
            webRequest.SetRequestHeader("Authorization", "OAuth " + FacebookManager.FbLogin.AccessToken);
            yield return webRequest.SendWebRequest();

            if (!string.IsNullOrEmpty(webRequest.error))
            {
                UnityEngine.Debug.LogErrorFormat("Failed to load friends: {0}", webRequest.error);
                RaiseFriendListLoadingFailed();
                yield break;
            }

            var responseJson = webRequest.downloadHandler.text;
            JObject obj;
            try
            {
                obj = JObject.Parse(responseJson);
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                UnityEngine.Debug.LogErrorFormat("Failed to parse friends: {0}", e);
                RaiseFriendListLoadingFailed();
                yield break;
            }
            var items = obj["data"];

            foreach (var item in items)
            {
                var name = item["name"].ToString();
                var id = item["id"].ToString();
                var pictureData = item["picture"]["data"];
                // A silhouette entry leaves the picture url null.
                var isSilhouette = pictureData["is_silhouette"].ToObject<bool>();
                string pictureUrl = null;
                if (!isSilhouette)
                {
                    pictureUrl = pictureData["url"].ToString();
                }
                // A missing width or height field becomes 0 instead of throwing.
                int pictureWidth = pictureData["width"] != null ? pictureData["width"].ToObject<int>() : 0;
                int pictureHeight = pictureData["height"] != null ? pictureData["height"].ToObject<int>() : 0;

                var friend = new FbFriend(name, id, pictureUrl, pictureWidth, pictureHeight);

                friends[id] = friend;
            }

            // A paging.next property means more friends exist, but it is only logged. The stored
            // list therefore holds just the first page.
            var paginationUrl = obj["paging"] as JObject;
            if (paginationUrl != null)
            {
                var nextUrl = paginationUrl.Property("next") as JProperty;
                if (nextUrl != null)
                {
                    Debug.Log("Paginated friendlist not supported");
                }
            }

            RaiseFriendListLoadingSucceeded();
        }
    }

    void RaiseFriendListLoadingFailed()
    {
        request = null;
        SetFriendListLoadingState(false);
    }

    void RaiseFriendListLoadingSucceeded()
    {
        // The request is cleared before the state events fire, so their handlers see no load in
        // flight.
        request = null;
        UnityEngine.Debug.LogFormat("FbFriends, loaded {0} friends", friends.Count);
        SetFriendListLoadingState(false);
        SetFriendListState(true);
    }

    public FbFriend GetFriend(string fbId)
    {
        return GetFriendById(fbId);
    }

    /// <summary>
    /// Returns null for an unknown id, because TryGetValue leaves the out value at its default.
    /// </summary>
    public FbFriend GetFriendById(string fbId)
    {
        FbFriend friend;
        friends.TryGetValue(fbId, out friend);
        return friend;
    }
}
