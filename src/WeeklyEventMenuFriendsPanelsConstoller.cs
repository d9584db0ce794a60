/*
 * Shows Facebook friends' weekly event results as a list of panels created once in Awake, plus a
 * pinned copy of the player's own row. The list is rebuilt when the manager reports a top update,
 * or on enable if it was never filled or a Facebook session change cleared isInited. Update shows
 * the pinned row only while the player's row in the list sits lower on screen than the pinned one.
 */
using System;
using Leaderboards;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventMenuFriendsPanelsConstoller : WeeklyEventMenuPanelsControllerBase
{
    [SerializeField]
    private WeeklyEventPanel prefabPanel;
    [SerializeField]
    private VerticalLayoutGroup panelsGroup;
    [SerializeField]
    private WeeklyEventPanel panelMe;

    private const int TopLimit = 200;
    [NonSerialized]
    private WeeklyEventPanel panelMeInTop = null;

    /// <summary>
    /// False until a rebuild finds at least one friend result. A login change resets it so the next
    /// enable rebuilds the list.
    /// </summary>
    private bool isInited = false;
    private Vector3[] panelMeCorners = new Vector3[4];
    private Vector3[] panelMeInTopCorners = new Vector3[4];

    protected override void Awake()
    {
        base.Awake();
        // The loop runs from 0 through TopLimit, so it creates 201 panels; the rebuild fills
        // indices 0..199.
        for (int i = 0; i <= TopLimit; i++)
        {
            var panel = Instantiate(prefabPanel, panelsGroup.transform);
            this.AddPanel(panel);
        }

        ((RectTransform)panelMe.transform).GetWorldCorners(panelMeCorners);

        WeeklyEventManager.Instance.TopUpdated += this.Instance_TopUpdated;
        FacebookManager.FbLogin.SessionStateChanged += this.FbLogin_SessionStateChanged;
    }

    private void FbLogin_SessionStateChanged(FbLogin.LoginState obj)
    {
        isInited = false;
    }

    private void OnDestroy()
    {
        WeeklyEventManager.Instance.TopUpdated -= this.Instance_TopUpdated;
    }

    private void OnEnable()
    {
        if (!isInited)
        {
            Instance_TopUpdated();
        }
    }

    /// <summary>
    /// Returns without touching the panels when there are no friend results, so isInited stays
    /// false and the next enable tries again.
    /// </summary>
    private void Instance_TopUpdated()
    {
        int topLength;
        if (WeeklyEventManager.Instance.FbFriendsResults != null && WeeklyEventManager.Instance.FbFriendsResults.Count > 0)
        {
            topLength = WeeklyEventManager.Instance.FbFriendsResults.Count;
            isInited = true;
        }
        else
        {
            return;
        }

        string userGcid = LeaderboardService.Instance.PlayerId;
        panelMeInTop = null;
        
        var topEnumerator = WeeklyEventManager.Instance.FbFriendsResults.GetEnumerator();
        // Shows at most TopLimit rows and hides panels past the number of results. A row whose
        // enumerator runs out is logged and left as it was.
        for (int i = 0; i < TopLimit; i++)
        {
            var panel = Panels[i];
            if (i >= topLength)
            {
                panel.gameObject.SetActive(false);
                continue;
            }

            if (!topEnumerator.MoveNext())
            {
                Debug.LogErrorFormat("player \"{0}\" in fbTop is null. gcid: {1}", i, userGcid);
                continue;
            }

            var player = topEnumerator.Current;
            var isMe = player.Key.Id == FacebookManager.FbLogin.UserId;

            // Other players show their first deck entry, or "???" when the deck is empty. The
            // player's own row shows RankStorage's player level instead, so its empty deck is not
            // logged.
            var playerTournamentDeck = "???";
            if (player.Value.Deck == null || player.Value.Deck.Length < 1)
            {
                if (!isMe)
                {
                    Debug.LogErrorFormat("player's deck is broken. player index: {0}, userGcid: {1}", i, userGcid);
                }
            }
            else
            {
                playerTournamentDeck = player.Value.Deck[0].ToString();
            }
            
            var playerName = player.Key.Name;
            if (string.IsNullOrEmpty(playerName))
            {
                Debug.LogErrorFormat("player's nick is broken. player index: {0}, userGcid: {1}", i, userGcid);
                playerName = "???";
            }
            
            var playerBest = player.Value.Best.ToString();
            var playerScore = player.Value.Score.ToString();

            panel.gameObject.SetActive(true);

            panel.Init(i, !isMe ? playerTournamentDeck : RankStorage.Instance.PlayerLevel.ToString(), playerName, playerBest, playerScore, topEnumerator.Current.Key.Id);

            // The player's row fills both the list panel and the pinned panel. It is remembered in
            // panelMeInTop so Update can track it.
            if (isMe)
            {
                panelMe.Init(i, !isMe ? playerTournamentDeck : RankStorage.Instance.PlayerLevel.ToString(), playerName, playerBest, playerScore, topEnumerator.Current.Key.Id);
                panelMe.MarkAsMe();
                panel.MarkAsMe();
                panelMeInTop = panel;
            }
        }
    }

    /// <summary>
    /// GetWorldCorners returns bottom-left, top-left, top-right, bottom-right. The pinned panel
    /// shows when its bottom edge is higher than the list row's bottom. For example, a pinned
    /// bottom at y 100 and a row bottom at y 40 shows it, while a row bottom at y 150 hides it.
    /// </summary>
    private void Update()
    {
        if (!isActiveAndEnabled || panelMeInTop == null)
        {
            return;
        }
        ((RectTransform)panelMeInTop.transform).GetWorldCorners(panelMeInTopCorners);

        var newPanelMeActive = panelMeCorners[3].y > panelMeInTopCorners[0].y;
        if (panelMe.gameObject.activeSelf != newPanelMeActive)
        {
            panelMe.gameObject.SetActive(newPanelMeActive);
        }
    }

    private void OnDisable()
    {
        // Hides the pinned row while the list is hidden. Update decides its visibility again once
        // the list is enabled.
        panelMe.gameObject.SetActive(false);
    }
}
