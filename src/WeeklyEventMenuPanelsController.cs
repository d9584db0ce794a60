using System.Linq;
using Leaderboards;
using UnityEngine;

/// <summary>
/// Leaderboard list of 201 rank rows with reward headers inserted before the first rank of each
/// reward range, plus a pinned copy of the player's row that shows only while their row in the list
/// is scrolled below it.
/// </summary>
public class WeeklyEventMenuPanelsController : WeeklyEventMenuPanelsControllerBase
{
    [SerializeField] private WeeklyEventPanel prefabPanel;
    [SerializeField] private WeeklyEventRewardPanel prefabRewardPanel;
    [SerializeField] private UnityEngine.UI.VerticalLayoutGroup panelsGroup;
    [SerializeField] private WeeklyEventPanel panelMe;

    // панель в топе бывает нужна для того, чтобы можно было сравнивать её позицию с панелью игрока. на случай если игрока и его панель ранга нет в топе в таблице, её надо запрашивать на сервере
    private WeeklyEventPanel panelMeInTop;
    private bool isInited = false;
    private readonly System.Collections.Generic.List<WeeklyEventRewardPanel> rewardPanels = new System.Collections.Generic.List<WeeklyEventRewardPanel>();
    private Vector3[] panelMeCorners = new Vector3[4];
    private Vector3[] panelMeInTopCorners = new Vector3[4];

    protected override void Awake()
    {
        base.Awake();
        var reward = WeeklyEventManager.EventRewards.Rewards.GetEnumerator();// ранги задаются списком наград, в котором начала диапазонов бывают не задействованы, но должны отображаться
        for (int i = 0; i < 201; i++)
        {// 201 работает только потому, что >200 в CanShowRewardPanelAtPosition возвращает false, потому что начал диапазонов там заканчиваются
            WeeklyEventRewardPanel rewardPanel = null;
            // A reward header is created only when some range starts right after rank i and
            // rewards remain; headers are consumed in enumeration order, so the rewards must be
            // listed in the same order as their range starts.
            if (CanShowRewardPanelAtPosition(i) && reward.MoveNext())
            {
                rewardPanel = Instantiate(prefabRewardPanel, panelsGroup.transform);
                rewardPanel.Init(reward.Current);
                rewardPanels.Add(rewardPanel);
            }
            WeeklyEventPanel panel = Instantiate(prefabPanel, panelsGroup.transform);
            AddPanel(panel);
        }
        ((RectTransform)panelMe.transform).GetWorldCorners(panelMeCorners);
        WeeklyEventManager.Instance.TopUpdated += Instance_TopUpdated;
    }
    void OnDestroy()
    {
        WeeklyEventManager.Instance.TopUpdated -= Instance_TopUpdated;
    }
    private void OnEnable()
    {
        if (isInited == false)// первый кадр при открытии панели элементы не видны, инициализация отложена
        {
            Instance_TopUpdated();
        }
    }
    /// <summary>
    /// Refills every rank row from the loaded top; rows past the top's length are hidden. Returns
    /// without changes while the table has not arrived yet.
    /// </summary>
    private void Instance_TopUpdated()
    {
        int topLength = 0;
        if (WeeklyEventManager.Instance.Top != null)// обработчик TopUpdated может быть вызван до того, как будет загружена таблица
        {
            topLength = WeeklyEventManager.Instance.Top.Length;
            isInited = true;
        }
        else
        {
            return;
        }
        string userGcid = LeaderboardService.Instance.PlayerId;
        var rewardPanelsEnumerator = rewardPanels.GetEnumerator();
        panelMeInTop = null;
        // Only the first 200 rows are filled from the table; row 200 is left for the out-of-top
        // player.
        for (int i = 0; i < 200; i++)
        {
            WeeklyEventPanel panel = Panels[i];
            if (i >= topLength)
            {
                panel.gameObject.SetActive(false);
                // Past the end of the table, one header is hidden per row, so every remaining
                // header ends up hidden before the loop finishes.
                if (rewardPanelsEnumerator.MoveNext())
                {
                    rewardPanelsEnumerator.Current.gameObject.SetActive(false);
                }
            }
            else
            {
                if (CanShowRewardPanelAtPosition(i))
                {
                    if (rewardPanelsEnumerator.MoveNext())
                    {
                        rewardPanelsEnumerator.Current.gameObject.SetActive(true);
                    }
                }
                WeeklyEventManager.TopListPlayer playerTopData = WeeklyEventManager.Instance.Top[i];
                if (playerTopData == null)
                {
                    Debug.LogErrorFormat("player \"{0}\" in top is null. gcid: {1}", i.ToString(), userGcid);
                    continue;
                }
                string level = "???";
                if (playerTopData.Deck == null || playerTopData.Deck.Length < 1)
                {
                    Debug.LogErrorFormat("player's deck is broken. player index: {0}, userGcid: {1}", i.ToString(), userGcid);
                }
                else
                {
                    level = playerTopData.Deck[0].ToString();// в deck приходит первым памятник
                }
                string name = playerTopData.Nick;
                if (string.IsNullOrEmpty(name))
                {
                    Debug.LogErrorFormat("player's nick is broken. player index: {0}, userGcid: {1}", i.ToString(), userGcid);
                    name = "???";
                }
                string best = playerTopData.Best.ToString();
                string total = playerTopData.Score.ToString();
                panel.gameObject.SetActive(true);
                panel.Init(i, level, name, best, total);
                // CurrentPlayerTopPosition is one-based while i is zero-based, so rank 1 matches i
                // == 0.
                bool isMe = i + 1 == WeeklyEventManager.Instance.CurrentPlayerTopPosition;
                if (isMe)
                {
                    panelMe.Init(i, level, name, best, total);
                    panelMe.MarkAsMe();
                    panelMeInTop = panel;
                    panelMeInTop.MarkAsMe();
                }
            }
        }
        // Players who have never attempted the event get no row at all, and the pinned row stays
        // hidden.
        if (panelMeInTop == null && WeeklyEventManager.Instance.Me != null && WeeklyEventManager.Instance.Me.Attempt > 0)
        {
            // игрока нет в таблице. обе выключены, но панель внизу + панель в топе нужны, чтобы корректно работала логика обновления видимости панели игрока. иначе изначально мигали бы
            panelMe.Init(-1, RankStorage.Instance.PlayerLevel.ToString(), LeaderboardService.Instance.PlayerAlias, WeeklyEventManager.Instance.Me.Best.ToString(), WeeklyEventManager.Instance.Me.Total.ToString());
            panelMe.MarkAsMe();
            panelMeInTop = Panels[200];
            panelMeInTop.Init(-1, RankStorage.Instance.PlayerLevel.ToString(), LeaderboardService.Instance.PlayerAlias, WeeklyEventManager.Instance.Me.Best.ToString(), WeeklyEventManager.Instance.Me.Total.ToString());
            panelMeInTop.MarkAsMe();
            panelMeInTop.gameObject.SetActive(true);
        }
    }
    private void Update()
    {
        if (isActiveAndEnabled == false || panelMeInTop == null)// внизу панель видна только когда внутри панели, но не видна одна из верхних панелей
        {
            return;
        }
        ((RectTransform)panelMeInTop.transform).GetWorldCorners(panelMeInTopCorners);
        // Corner 3 is bottom-right and corner 0 is bottom-left, so this compares bottom edges: the
        // pinned row shows while the player's list row sits lower on screen than it.
        bool shouldBeVisible = panelMeCorners[3].y > panelMeInTopCorners[0].y;
        // SetActive is called only when the state changes, not on every frame.
        if (panelMe.gameObject.activeInHierarchy ^ shouldBeVisible)
        {
            panelMe.gameObject.SetActive(shouldBeVisible);
        }
    }
    /// <summary>
    /// Reward ranges are one-based, so a range starting at rank 1 places its header before row
    /// index 0.
    /// </summary>
    private bool CanShowRewardPanelAtPosition(int position)
    {
        return WeeklyEventManager.EventRewards.Rewards.Any(x => x.PositionsForReward.MinValue - 1 == position);
    }
    // выключается не через CommonMenu.hideAnimationCoroutine, иначе первый кадр (три верхних панели) видны, пока запускается Update
    private void OnDisable()
    {
        panelMe.gameObject.SetActive(false);
    }
}
