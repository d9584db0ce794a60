/*
 * Keeps track of fuel app requests exchanged with Facebook friends: which friends the player has
 * already sent or asked fuel to on the current day, sending new requests through the SDK, and
 * downloading the incoming request inbox from the Graph API. A load runs DoLoadInbox, then
 * CoGetAppRequests (following paging), then OnGetAppRequestFinished, then
 * CoDeleteInvalidAppRequests (deleting bad items on the server one at a time), then
 * StoreIncomingAppRequests. That last step fills two sender-id-to-name lists, ends the load and
 * queues the fetched request ids for server deletion. The sent sets are reset whenever the
 * NTP-based day changes, and all four collections are saved and loaded through the ISaveable
 * callbacks. Listeners follow progress through InboxChanged and InboxLoadingStateChanged, and
 * OnLogout aborts web requests still in flight.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class FbRequests : FbComponent, SaveGame.ISaveable {
    public delegate void InboxChangedDelegate(bool hasInboxItems, bool hasNewItems);
    /// <summary>
    /// Both events start with an empty handler, so direct calls such as InboxChanged(...) need no
    /// null check even with no subscribers.
    /// </summary>
    public event InboxChangedDelegate InboxChanged = (a, b) => { };
    public event Action<bool> InboxLoadingStateChanged = a => { };

    /// <summary>
    /// SendRequest sends mode.ToString() as the request's data, so incoming "data" values come back
    /// as these names. Unknown (0) is the default, and IsRequestItemInvalid rejects any item that
    /// has it.
    /// </summary>
    [JsonConverter(typeof(TolerantEnumConverter))]
    public enum RequestMode {
        Unknown = 0,
        SendFuel = 1,
        AskFuel = 2
    };

    /// <summary>
    /// Shape of the apprequests response. "data" is required, so a page without it makes ToObject
    /// throw a JsonSerializationException, which the JsonException catch in CoGetAppRequests
    /// handles.
    /// </summary>
    private class IncomingAppRequests {
        [JsonProperty("data", Required = Required.Always)]
        public List<DataObject> Data { get; set; }
        [JsonProperty("paging")]
        public PagingObject Paging { get; set; }

        /// <summary>
        /// Merges a later page's items into the first page's object. Paging is left as it was,
        /// because the caller reads the next URL from the newly parsed page instead.
        /// </summary>
        public void Append(IncomingAppRequests other) {
            Data.AddRange(other.Data);
        }

        public class DataObject {
            [JsonProperty("data")]
            public RequestMode Data { get; set; }
            [JsonProperty("from")]
            public FromObject From { get; set; }
            [JsonProperty("id", Required = Required.Always)]
            public string Id { get; set; }

            public override string ToString() {
                return string.Format("data:'{0}' from:{1} id:{2} ", Data, From, Id);
            }

            public class FromObject {
                [JsonProperty("name", Required = Required.Always)]
                public string Name { get; set; }
                [JsonProperty("id", Required = Required.Always)]
                public string Id { get; set; }

                public override string ToString() {
                    return string.Format("[name:'{0}' id:{1}]", Name, Id);
                }
            }
        }

        public class PagingObject {
            /// <summary>
            /// Null or absent on the last page, which ends the paging recursion.
            /// </summary>
            [JsonProperty("next")]
            public string Next { get; set; }
        }
    }

    /// <summary>
    /// Minimum gap between non-forced inbox reloads; see the throttle check in DoLoadInbox.
    /// </summary>
    readonly TimeSpan inboxRefreshTimeInterval = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The day (date part only) that the two sent sets belong to. MinValue never equals a real
    /// date, so the first CheckTrackedDate resets the sets.
    /// </summary>
    DateTime trackedDate = DateTime.MinValue;

    /// <summary>
    /// Friend ids the player sent fuel to or asked fuel from on trackedDate. GetPermittedFriends
    /// excludes them, and they are emptied when the day changes.
    /// </summary>
    HashSet<string> sentFuelFriendIds;
    HashSet<string> askedFuelFriendIds;

    /// <summary>
    /// Requests currently in flight, so OnLogout can abort them. Each coroutine adds its request
    /// before sending and removes it in a finally block.
    /// </summary>
    List<UnityWebRequest> webRequests = new List<UnityWebRequest>();

    /// <summary>
    /// Maps sender friend id to sender name. A friend who sends several requests of one kind keeps
    /// a single entry, and items enumerate in id order.
    /// </summary>
    SortedList<string, string> inboxFriendsThatSentFuel;
    SortedList<string, string> inboxFriendsThatAskedFuel;
    
    /// <summary>
    /// Lists ask-fuel items first, then send-fuel items, and is empty while no friend list is
    /// loaded.
    /// </summary>
    public IEnumerable<InboxItem> Inbox {
        get {
            return FacebookManager.FbFriends.HasFriendList ? GetInboxItems(RequestMode.AskFuel).Concat(GetInboxItems(RequestMode.SendFuel)) : Enumerable.Empty<InboxItem>();
        }
    }

    public bool IsLoadingInbox { get; private set; }

    /// <summary>
    /// Set only by LoadInbox. Until it has been called, the forced reloads from friend-list and
    /// sync events do nothing.
    /// </summary>
    bool isPendingLoadInbox = false;
    /// <summary>
    /// Keeps the cleanup queue to one DELETE request at a time.
    /// </summary>
    bool isDeletingIncomingAppRequest = false;

    public FbRequests(FacebookManager fbManager) {
    }

    /// <summary>
    /// Both subscriptions lead to a forced DoLoadInbox, which retries a load that earlier stopped
    /// waiting for the friend list or the savegame sync.
    /// </summary>
    public override void Init() {
        FacebookManager.FbFriends.FriendListStateChanged += FbFriends_FriendListStateChanged;
        SyncManager.Instance.IsLoadingFbInboxPermittedChanged += OnIsLoadingFbInboxPermittedChanged;
    }

    /// <summary>
    /// Everything goes to the server saver. The keys must match those read in OnLoad.
    /// </summary>
    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer) {
        saverServer.SaveItem("FbRequests.trackedDate", trackedDate);
        saverServer.SaveItem("FbRequests.sentFuelFriendIds", JArray.FromObject(sentFuelFriendIds));
        saverServer.SaveItem("FbRequests.askedFuelFriendIds", JArray.FromObject(askedFuelFriendIds));
        saverServer.SaveItem("FbRequests.inboxFriendsThatSentFuel", JObject.FromObject(inboxFriendsThatSentFuel));
        saverServer.SaveItem("FbRequests.inboxFriendsThatAskedFuel", JObject.FromObject(inboxFriendsThatAskedFuel));
    }

    /// <summary>
    /// Must run before OnLoad, because OnLoad calls CheckTrackedDate, which clears the sent sets.
    /// When the saved date is not today, the sets stay as the empty ones created here.
    /// </summary>
    public void CleanupBeforeOnLoad() {
        sentFuelFriendIds = new HashSet<string>();
        askedFuelFriendIds = new HashSet<string>();
        inboxFriendsThatSentFuel = new SortedList<string, string>();
        inboxFriendsThatAskedFuel = new SortedList<string, string>();
    }

    /// <summary>
    /// Example: the saved trackedDate is yesterday and the NTP date is today. CheckTrackedDate then
    /// stores today, clears the sets and returns false, so yesterday's sent ids are not loaded. The
    /// inbox lists are restored regardless of date.
    /// </summary>
    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer) {
        trackedDate = loaderServer.LoadItem("FbRequests.trackedDate", DateTime.MinValue);
        if (CheckTrackedDate()) {
            sentFuelFriendIds = loaderServer.LoadItem("FbRequests.sentFuelFriendIds", new JArray()).ToObject<HashSet<string>>();
            askedFuelFriendIds = loaderServer.LoadItem("FbRequests.askedFuelFriendIds", new JArray()).ToObject<HashSet<string>>();
        }

        inboxFriendsThatSentFuel = loaderServer.LoadItem("FbRequests.inboxFriendsThatSentFuel", new JObject()).ToObject<SortedList<string, string>>();
        inboxFriendsThatAskedFuel = loaderServer.LoadItem("FbRequests.inboxFriendsThatAskedFuel", new JObject()).ToObject<SortedList<string, string>>();
    }
    
    /// <summary>
    /// Returns true when the stored day is still today. Otherwise it moves trackedDate to today and
    /// empties both sent sets, so every friend can be chosen again.
    /// </summary>
    private bool CheckTrackedDate() {
        DateTime ntpDate = ConfigAndDateLoader.Instance.NTPBasedDate.Date;
        if (trackedDate == ntpDate) {
            return true;
        }

        trackedDate = ntpDate;
        sentFuelFriendIds.Clear();
        askedFuelFriendIds.Clear();

        return false;
    }

    /// <summary>
    /// Reloads whatever the new value is; DoLoadInbox checks the permission itself.
    /// </summary>
    void OnIsLoadingFbInboxPermittedChanged(bool isPermitted) {
        DoLoadInbox(force: true);
    }

    void FbFriends_FriendListStateChanged(bool hasList) {
        if (hasList) {
            DoLoadInbox(force: true);
        } else {
            // Losing the friend list tells listeners the inbox is empty, matching what Inbox then
            // returns.
            InboxChanged(false, false);
        }
    }

    /// <summary>
    /// Builds one item per stored sender, looking the friend up by the stored id.
    /// </summary>
    private IEnumerable<InboxItem> GetInboxItems(RequestMode mode) {
        return from p in GetInbox(mode) select new InboxItem(mode, FacebookManager.FbFriends.GetFriendById(p.Key));
    }

    /// <summary>
    /// Local removal only: nothing is sent to the server, and listeners get hasNewItems false.
    /// </summary>
    public void RemoveInboxRequest(string friendId, RequestMode mode) {
        GetInbox(mode).Remove(friendId);
        InboxChanged(Inbox.Any(), false);
    }

    /// <summary>
    /// Calls CheckTrackedDate first so that a day change frees everyone. Example: friends A, B and
    /// C, with B asked today, gives A and C for AskFuel.
    /// </summary>
    public IEnumerable<FbFriend> GetPermittedFriends(RequestMode mode) {
        CheckTrackedDate();

        var sent = GetSentRequestsList(mode);
        var fbFriends = from i in sent select FacebookManager.FbFriends.GetFriendById(i);

        return FacebookManager.FbFriends.Friends.Except(fbFriends);
    }

    /// <summary>
    /// An empty selection returns without invoking callback. Any mode other than AskFuel uses the
    /// "send" title and message.
    /// </summary>
    public void SendRequest(RequestMode mode, IEnumerable<FbFriend> selectedFriends, Action<bool> callback) {
        if (!selectedFriends.Any()) {
            Debug.Log("FbRequests.SendRequest, empty");
            return;
        }
        Debug.Log("FbRequests.SendRequest, count: " + selectedFriends.Count());

        string title = LocalizationManager.Instance.Get(mode == RequestMode.AskFuel ? "fb.apprequest.ask.title" : "fb.apprequest.send.title");
        string message = LocalizationManager.Instance.Get(mode == RequestMode.AskFuel ? "fb.apprequest.ask.message" : "fb.apprequest.send.message");
        
        string data = mode.ToString();
        var recipients = selectedFriends.Select(f => f.Id).ToList();
        Facebook.Unity.FB.AppRequest(message, recipients, null, null, null, data, title, delegate (Facebook.Unity.IAppRequestResult r) {
            // Cancelled or failed results take the else branch, where success is judged from the
            // result's RequestID and To.
            if (!r.Cancelled && r.Error == null && Application.isEditor) {
                // This is a workaround because the Unity Editor returns an empty request ID and an empty list of recipients.
                OnSendingAppRequestFinished(mode, recipients[0], recipients, callback);
            } else {
                OnSendingAppRequestFinished(mode, r, callback);
            }
        });
    }

    void OnSendingAppRequestFinished(RequestMode mode, Facebook.Unity.IAppRequestResult result, Action<bool> callback) {
        var requestId = result.RequestID;
        var to = result.To;
        OnSendingAppRequestFinished(mode, requestId, to, callback);
    }

    /// <summary>
    /// Success needs a non-empty request id and at least one recipient. Recipients then join the
    /// day's sent set, where UnionWith ignores ids already present.
    /// </summary>
    void OnSendingAppRequestFinished(RequestMode mode, string requestId, IEnumerable<string> to, Action<bool> callback) {
        bool hasSucceeded = !string.IsNullOrEmpty(requestId) && to.Any();
        if (!hasSucceeded) {
            Debug.Log("fb app request failed");
            callback(false);
            return;
        }

        var sentRequestsList = GetSentRequestsList(mode);
        sentRequestsList.UnionWith(to);

        // user mode, #friends, #requestId
        var toJson = JArray.FromObject(to);
        string message = string.Format("FbRequests.OnSendingAppRequestFinished, mode: {0}, reqId: {1}, to: {2}", mode, requestId, toJson);
        Debug.Log(message);
        // Development builds also show the outcome in a native alert.
        if (Game.IsDevelopment) {
            NativeAlert.Instance.Show(message);
        }

        callback(true);
    }

    /// <summary>
    /// Throws for Unknown, the only mode outside the switch.
    /// </summary>
    HashSet<string> GetSentRequestsList(RequestMode mode) {
        switch (mode) {
            case RequestMode.AskFuel: return askedFuelFriendIds;
            case RequestMode.SendFuel: return sentFuelFriendIds;
        }

        throw new Exception(mode.ToString());
    }


    /// <summary>
    /// Public entry point. It is ignored while a load is running, and it enables the event-driven
    /// reloads through isPendingLoadInbox.
    /// </summary>
    public void LoadInbox(bool force = false) {
        if (IsLoadingInbox) {
            return;
        }
        isPendingLoadInbox = true;

        DoLoadInbox(force);
    }

    /// <summary>
    /// The checks run in order, and a load starts only when all pass; each early return leaves
    /// IsLoadingInbox false.
    /// </summary>
    void DoLoadInbox(bool force) {
        /* NOTE: FB app requests query is throttled by FB SDK.
         * After sending a specific request ~10 times, Facebook.Unity.FB.API() will lazily return 304 Not Modified.
         * This effect persists for a few minutes even if the app is restarted. 
         */
        if (!isPendingLoadInbox) {
            return;
        }

        if (IsLoadingInbox) {
            Debug.Log("DoLoadInbox, already loading");
            return;
        }

        if (force) {
            // StopLoadingInbox overwrites this time at the end of a load. The reset matters when a
            // forced call returns early below, so the next non-forced call is not throttled.
            lastInboxRefreshTime = DateTime.MinValue;
        }

        if (!FacebookManager.FbFriends.HasFriendList) {
            Debug.Log("DoLoadInbox, friend list not loaded");
            // The FriendListStateChanged(true) that follows calls back in with force.
            FacebookManager.FbFriends.LoadFriendList();
            return;
        }

        // A later IsLoadingFbInboxPermittedChanged event retries the load.
        if (!SyncManager.Instance.IsLoadingFbInboxPermitted) {
            if (Utils.Platform.IsAndroid) {
                Debug.Log("DoLoadInbox, waiting for savegame sync");
            } else {
                Debug.Log("DoLoadInbox, not synced after FB login");
            }
            return;
        }

        // Skip reloading if it's too soon
        if (!force) {
            DateTime utcNow = DateTime.UtcNow;
            // Example: a refresh 4 s ago leaves 6 s, so the load is throttled; one 12 s ago gives
            // -2 s and proceeds. If the last refresh time is later than now, the value exceeds the
            // interval and the load also proceeds.
            TimeSpan timeUntilReloadInbox = inboxRefreshTimeInterval - (utcNow - lastInboxRefreshTime);
            if (TimeSpan.Zero < timeUntilReloadInbox && timeUntilReloadInbox <= inboxRefreshTimeInterval) {
                Debug.LogFormat("FbRequests.DoLoadInbox throttled, {0} sec remaining", timeUntilReloadInbox.TotalSeconds);
                return;
            }
        }
        // Set before the coroutine starts, so overlapping LoadInbox or DoLoadInbox calls return
        // early.
        SetInboxLoadingState(true);

        // clean up invalid inbox items before downloading to avoid relying on a poison set
        DeleteInboxItemsFromInvalidFriends();

        Game.Instance.StartCoroutine(CoGetAppRequests());
    }
    
    /// <summary>
    /// Deletes entries from the given inbox dictionary which does not belong to the known friend ID
    /// </summary>
    private void DeleteInboxItemsFromInvalidFriends() {
        DeleteInboxItemsFromInvalidFriends(GetInbox(RequestMode.AskFuel));
        DeleteInboxItemsFromInvalidFriends(GetInbox(RequestMode.SendFuel));
    }
    
    /// <summary>
    /// Deletes entries from the given inbox dictionary which does not belong to the known friend ID
    /// </summary>
    /// <param name="inbox">Inbox.</param>
    private void DeleteInboxItemsFromInvalidFriends(SortedList<string, string> inbox) {
        // Ids are collected first because removing from the SortedList during the foreach would
        // invalidate its enumerator.
        List<string> idList = new List<string>();
        foreach (var pair in inbox) {
            if (FacebookManager.FbFriends.GetFriendById(pair.Key) == null) {
                idList.Add(pair.Key);
            }
        }
        foreach (var id in idList) {
            Debug.Log("FbRequests.DeleteUnknownInboxItems deleting request from friend ID " + id);
            inbox.Remove(id);
        }
    }
    
    /// <summary>
    /// Set at the end of every load, whether it succeeded or failed.
    /// </summary>
    private DateTime lastInboxRefreshTime = DateTime.MinValue;
    
    /// <summary>
    /// Every load path ends here, which re-enables loading and announces the current inbox.
    /// </summary>
    void StopLoadingInbox(bool hasNewItems) {
        lastInboxRefreshTime = DateTime.UtcNow;
        SetInboxLoadingState(false);
        InboxChanged(Inbox.Any(), hasNewItems);
    }

    /// <summary>
    /// The access token travels as a query parameter of the first page URL.
    /// </summary>
    IEnumerator CoGetAppRequests() {
        string url = "https://graph.facebook.com/v2.10/me/apprequests?access_token=" + FacebookManager.FbLogin.AccessToken;
        yield return CoGetAppRequests(url);
    }

    /// <summary>
    /// Recurses once per page, accumulating items into currentAppRequests. A network or HTTP error
    /// passes null, which discards the pages already fetched. A parse error passes what was
    /// gathered so far, which is null if the first page failed.
    /// </summary>
    IEnumerator CoGetAppRequests(string url, IncomingAppRequests currentAppRequests = null) {
        using (var webRequest = new UnityWebRequest(url)) {
            webRequests.Add(webRequest);

            // HTTP authorization is performed with FacebookManager.FbLogin.AccessToken within URL
            webRequest.downloadHandler = new DownloadHandlerBuffer();

            try {
                yield return webRequest.SendWebRequest();
            } finally {
                // Removing in finally keeps webRequests limited to requests still in flight.
                webRequests.Remove(webRequest);
            }

            if (webRequest.isNetworkError) {
                Debug.Log("OnGetAppRequestFinished, isNetworkError");
                Debug.LogError(webRequest.error);
                OnGetAppRequestFinished(null);
                yield break;
            } else if (webRequest.isHttpError) {
                Debug.Log("OnGetAppRequestFinished, isHttpError");
                Debug.LogError(webRequest.responseCode);
                OnGetAppRequestFinished(null);
                yield break;
            }

            string jsonStr = webRequest.downloadHandler.text;
            // JObject.Parse is inside the try, so malformed JSON finishes the load instead of
            // throwing out of the coroutine.
            JObject jsonObj = null;
            try {
                jsonObj = JObject.Parse(jsonStr);
                var appRequests = jsonObj.ToObject <IncomingAppRequests>();
                if (currentAppRequests == null) {
                    currentAppRequests = appRequests;
                } else {
                    currentAppRequests.Append(appRequests);
                }

                // Handle paging
                url = null;
                if (appRequests.Paging != null) {
                    url = appRequests.Paging.Next;
                }
            } catch (JsonException e) {
                Debug.LogException(e);
                DebugUtils.ReportToDevelopment("Failed to parse inbox JSON response\n" + e + "\njson object:\n" + jsonObj);

                OnGetAppRequestFinished(currentAppRequests);
                yield break;
            }
        }

        // The next page is fetched after the using block has disposed this request.
        if (url != null) {
            // Load the next paging
            yield return CoGetAppRequests(url, currentAppRequests);
        } else {
            // No further paging, response complete.
            OnGetAppRequestFinished(currentAppRequests);
        }
    }

    /// <summary>
    /// Null means failure and ends the load with no new items. Otherwise invalid items are cleaned
    /// up before storing.
    /// </summary>
    void OnGetAppRequestFinished(IncomingAppRequests appRequests) {
        if (appRequests == null) {
            Debug.Log("OnGetAppRequestFinished failed");
            StopLoadingInbox(hasNewItems: false);
            return;
        }
        
        Debug.Log("OnGetAppRequestFinished count: " + appRequests.Data.Count);
        for (int i = 0; i < appRequests.Data.Count; ++i) {
            Debug.Log("incoming app request " + appRequests.Data[i]);
        }

        DeleteInvalidAppRequests(appRequests);
    }

    /// <summary>
    /// Deletes app request items with invalid senders from the given app reqeusts.
    /// The invalid ones are removed from the given object.
    /// </summary>
    private void DeleteInvalidAppRequests(IncomingAppRequests appRequests) {
        Game.Instance.StartCoroutine(CoDeleteInvalidAppRequests(appRequests));
    }

    /// <summary>
    /// Depends on the current friend list. It drives server-side deletion and also filters items in
    /// StoreIncomingAppRequests.
    /// </summary>
    private bool IsRequestItemInvalid(IncomingAppRequests.DataObject dataObject) {
        if (dataObject.Data == RequestMode.Unknown) {
            // This item has an undefined data
            return true;
        }
        if (dataObject.From == null || string.IsNullOrEmpty(dataObject.From.Id)) {
            // This item has no sender
            return true;
        }
        if (FacebookManager.FbFriends.GetFriendById(dataObject.From.Id) == null) {
            // This item has a sender who is not a friend
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each pass deletes only the first invalid item, then a new coroutine searches again. Example:
    /// three items with two invalid make two DELETE calls, then one item is stored. On the first
    /// failure the remaining invalid items stay in Data and go on to storing.
    /// </summary>
    IEnumerator CoDeleteInvalidAppRequests(IncomingAppRequests appRequests) {
        var invalidItem = appRequests.Data.FirstOrDefault(IsRequestItemInvalid);
        if (invalidItem == null) {
            //No more invalid request found
            Debug.Log("no more invalid app requests");
            OnDeleteInvalidAppRequestsFinished(appRequests);
            yield break;
        }

        Debug.Log("Deleting invalid FB AppRequest " + invalidItem.Id + " ...");
        Game.Instance.StartCoroutine(CoDeleteIncomingAppRequest(invalidItem.Id, delegate (bool success) {
            if (!success) {
                OnDeleteInvalidAppRequestsFinished(appRequests);
            } else {
                Debug.Log("OnDeleteInvalidAppRequestsFinished success");
                appRequests.Data.Remove(invalidItem);
                DeleteInvalidAppRequests(appRequests);
            }
        }));
    }

    void OnDeleteInvalidAppRequestsFinished(IncomingAppRequests appRequests) {
        Debug.Log("OnDeleteInvalidAppRequestsFinished, data count: " + appRequests.Data.Count);
        StoreIncomingAppRequests(appRequests);
    }

    /// <summary>
    /// Request ids awaiting DELETE. Being a set, an id queued by two overlapping loads is deleted
    /// once.
    /// </summary>
    HashSet<string> incomingRequestIdsToDelete = new HashSet<string>();

    /// <summary>
    /// Each valid item writes box[senderId] = name, so a repeat sender only overwrites the name.
    /// hasNewItems is true when any item, valid or not, remains in Data.
    /// </summary>
    void StoreIncomingAppRequests(IncomingAppRequests appRequests) {
        if (!FacebookManager.FbFriends.HasFriendList) {
            StopLoadingInbox(hasNewItems: false);
            return;
        }

        foreach (var x in appRequests.Data) {
            if (IsRequestItemInvalid(x)) {
                continue;
            }
            var box = GetInbox(x.Data);
            box[x.From.Id] = x.From.Name;
        }

        {
            var result = appRequests.Data.Any();
            Debug.Log("FbRequests.InboxLoaded");
            // Listeners are updated before cleanup starts, so the server deletions run in the
            // background.
            StopLoadingInbox(hasNewItems: result);

            // Clean up requests
            DeleteIncomingAppRequestsFromServer(appRequests);
        }
    }
    
    /// <summary>
    /// Every fetched id, valid or not, is queued, so each request is consumed once and afterwards
    /// lives only in the saved inbox lists.
    /// </summary>
    void DeleteIncomingAppRequestsFromServer(IncomingAppRequests appRequests) {
        foreach (var x in appRequests.Data) {
            incomingRequestIdsToDelete.Add(x.Id);
        }
        if (incomingRequestIdsToDelete.Count > 0) {
            DeleteNextIncomingAppRequestFromServer();
        }
    }
        
    /// <summary>
    /// Deletes queued requests one at a time by calling itself from the completion callback. A
    /// failure empties the whole queue, so those requests stay on the server and come back with a
    /// later load.
    /// </summary>
    void DeleteNextIncomingAppRequestFromServer() {
        if (isDeletingIncomingAppRequest) {
            return;
        }

        if (incomingRequestIdsToDelete.Count == 0) {
            Debug.Log("DeleteNextIncomingAppRequestFromServer, no more items");
            return;
        }

        // HashSet order is unspecified, so requests are not deleted in arrival order.
        string appRequestId = incomingRequestIdsToDelete.First();
        incomingRequestIdsToDelete.Remove(appRequestId);

        isDeletingIncomingAppRequest = true;
        Debug.Log("Deleting FB AppRequest " + appRequestId + " ...");
        Game.Instance.StartCoroutine(CoDeleteIncomingAppRequest(appRequestId, delegate (bool success) {
            isDeletingIncomingAppRequest = false;

            if (!success) {
                // poison set due to error
                incomingRequestIdsToDelete.Clear();
            } else {
                DeleteNextIncomingAppRequestFromServer();
            }
        }));
    }

    /// <summary>
    /// Sends an HTTP DELETE for the request id. The callback gets true only when there was neither
    /// a network nor an HTTP error, and it runs before the request is disposed.
    /// </summary>
    IEnumerator CoDeleteIncomingAppRequest(string requestId, Action<bool> callback) {
        string url = string.Format("https://graph.facebook.com/v2.10/{0}?access_token={1}", requestId, FacebookManager.FbLogin.AccessToken);
        UnityWebRequest webRequest = new UnityWebRequest(url, "DELETE");
        using (webRequest) {
            webRequest.downloadHandler = new DownloadHandlerBuffer();

            webRequests.Add(webRequest);
            try {
                yield return webRequest.SendWebRequest();
            } finally {
                webRequests.Remove(webRequest);
            }

            if (webRequest.isNetworkError) {
                Debug.Log("OnDeleteAppRequestFinished, isNetworkError");
                Debug.LogError(webRequest.error);
                callback(false);
            } else if (webRequest.isHttpError) {
                Debug.Log("OnDeleteAppRequestFinished, isHttpError");
                Debug.LogError(webRequest.responseCode);
                callback(false);
            } else {
                callback(true);
            }
        }
    }

    /// <summary>
    /// Throws for Unknown. StoreIncomingAppRequests filters Unknown items through
    /// IsRequestItemInvalid before calling this.
    /// </summary>
    SortedList<string, string> GetInbox(RequestMode mode) {
        switch (mode) {
            case RequestMode.AskFuel: return inboxFriendsThatAskedFuel;
            case RequestMode.SendFuel: return inboxFriendsThatSentFuel;
        }

        throw new Exception("Invalid request mode" + mode);
    }
    
    /// <summary>
    /// The list is cleared after aborting, so a later Remove from a coroutine's finally block finds
    /// nothing.
    /// </summary>
    public override void OnLogout() {
        // Aborting all web requests on logout 
        foreach (var webRequest in webRequests) {
            webRequest.Abort();
        }
        webRequests.Clear();
    }

    /// <summary>
    /// Raises the event only when the state really changes, so repeated calls with the same value
    /// stay silent.
    /// </summary>
    void SetInboxLoadingState(bool isLoading) {
        if (IsLoadingInbox == isLoading) {
            return;
        }
        IsLoadingInbox = isLoading;
        InboxLoadingStateChanged(IsLoadingInbox);
    }

    /// <summary>
    /// Pairs a request kind with the friend resolved from the stored sender id at the time Inbox is
    /// enumerated.
    /// </summary>
    public struct InboxItem{
        public RequestMode Mode { get; private set; }
        public FbFriend FbFriend { get; private set; }

        public InboxItem(RequestMode mode, FbFriend fbFriend) {
            Mode = mode;
            FbFriend = fbFriend;
        }
    }
}
