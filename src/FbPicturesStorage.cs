/*
 * Downloads friends' profile pictures one at a time and caches them as sprites keyed by Facebook
 * id. LoadPicture queues ids that are not already cached or queued. It starts the loader only when
 * no request is active and FbFriends has a friend list; otherwise the FriendListStateChanged
 * handler registered in Init starts it once a list arrives. CoLoadPictures takes the head of
 * loadQueue, downloads its URL, builds a sprite, removes the head and starts a fresh coroutine for
 * the next id. The request field doubles as the busy flag, and Clear, run on logout, aborts it and
 * destroys the cached textures and sprites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class FbPicturesStorage : FbComponent
{
    public delegate void PictureLoadedDelegate(string fbid);
    public event PictureLoadedDelegate PictureLoaded = fbid => {};

    /// <summary>
    /// The cache owns its sprites and their textures; Clear destroys both.
    /// </summary>
    private readonly Dictionary<string, Sprite> friendsPictures = new Dictionary<string, Sprite>();
    private readonly List<string> loadQueue = new List<string>();

    /// <summary>
    /// Non-null while a download chain is running; LoadPicture and the friend-list handler start no
    /// new chain while it is set.
    /// </summary>
    private UnityEngine.Networking.UnityWebRequest request;
    private string currentlyLoadingPicture;

    public override void Init()
    {
        FacebookManager.FbFriends.FriendListStateChanged += FbFriends_FriendListStateChanged;
        FbFriends_FriendListStateChanged(FacebookManager.FbFriends.HasFriendList);
    }

    public override void OnLogout()
    {
        Clear();
    }

    /// <summary>
    /// Events arriving during a download are ignored, and a list becoming unavailable does not stop
    /// a running chain.
    /// </summary>
    private void FbFriends_FriendListStateChanged(bool hasList)
    {
        if (request == null)
        {
            if (hasList) DoLoadPictures();
        }
    }

    public Sprite GetPicture(string facebookId)
    {
        // Unknown ids also return null, because TryGetValue leaves pic unset on a miss.
        if (string.IsNullOrEmpty(facebookId)) return null;
        
        Sprite pic;
        friendsPictures.TryGetValue(facebookId, out pic);
        return pic;
    }

    public void LoadPictures(IEnumerable<string> friendIds)
    {
        foreach (string fbid in friendIds)
        {
            LoadPicture(fbid);
        }
    }

    public void LoadPicture(string friendId)
    {
        FacebookManager.FbFriends.LoadFriendList();
        
        if (friendId.Equals(currentlyLoadingPicture, StringComparison.Ordinal)) return;
        // An id already queued or cached is not queued again.
        if (!loadQueue.Contains(friendId) && !friendsPictures.ContainsKey(friendId))
        {
            loadQueue.Add(friendId);

            if (request == null && FacebookManager.FbFriends.HasFriendList)
                DoLoadPictures();
        }
    }

    private void DoLoadPictures()
    {
        Game.Instance.StartCoroutine(CoLoadPictures());
    }

    private IEnumerator CoLoadPictures()
    {
        // An empty queue marks the loader idle again. StartCoroutine runs the new coroutine up to
        // its first yield immediately, so this reset happens before the previous using block
        // disposes its request.
        if (loadQueue.Count <= 0)
        {
            request = null;
            currentlyLoadingPicture = null;
            yield break;
        }

        FbFriend friend = FacebookManager.FbFriends.GetFriend(loadQueue[0]);

        // An id with no matching friend is dropped with a warning, and the chain moves on to the
        // next id.
        if (friend == null)
        {
            UnityEngine.Debug.LogWarning("FB not found id: " + loadQueue[0] + ". ignoring!");
            loadQueue.RemoveAt(0);
            DoLoadPictures();
            yield break;
        }
        
        currentlyLoadingPicture = loadQueue[0];

        string url = friend.picture.asset.url;
        using (request = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(url))
        {
            var ownRequest = request;
            request.timeout = 15;
            yield return request.SendWebRequest();
            // A logout during the download replaces or clears the field, so this chain ends here.
            if (request != ownRequest) yield break;
            
            if (!request.isNetworkError && !request.isHttpError)
            {
                Texture2D texture = UnityEngine.Networking.DownloadHandlerTexture.GetContent(request);
                
                var width = friend.picture.asset.width;
                var height = friend.picture.asset.height;
                
                // The copy target is sized from the friend's reported asset width and height with
                // no mipmaps. CopyTexture copies the whole source, so those numbers need to match
                // the downloaded image.
                Texture2D noAlphaTexture = new Texture2D((int)width, (int)height, texture.format, false);
                UnityEngine.Graphics.CopyTexture(texture, noAlphaTexture);
                noAlphaTexture.Apply();
                GameObject.Destroy(texture);
                // The sprite spans the whole texture, with a centre pivot and 100 pixels per unit.
                var sprite = Sprite.Create(noAlphaTexture, new Rect(0, 0, noAlphaTexture.width, noAlphaTexture.height), new Vector2(0.5f, 0.5f), 100f);
                
                friendsPictures[loadQueue[0]] = sprite;
                PictureLoaded(loadQueue[0]);
            }
            else
            {
                UnityEngine.Debug.LogWarning(request.error);
            }

            // The head is removed after success or failure alike, so a failed id can be requested
            // again later.
            loadQueue.RemoveAt(0);

            DoLoadPictures();
        }
    }

    private void Clear()
    {
        // The queue is emptied before the abort, so no further ids are picked up once the aborted
        // download resumes and stops.
        loadQueue.Clear();

        if (request != null)
        {
            request.Abort();
            request = null;
            currentlyLoadingPicture = null;
        }

        foreach (var pair in friendsPictures)
        {
            // Entries with a null sprite are skipped. For the others, the texture is destroyed
            // before the sprite that references it.
            if (pair.Value == null) continue;
            GameObject.Destroy(pair.Value.texture);
            GameObject.Destroy(pair.Value);
        }

        friendsPictures.Clear();
    }
}
