using System;
using System.Collections;
using SaveGame;
using UnityEngine;

/// <summary>
/// Follows the time of the running PvP league. PVPManager gives it the league end from the
/// server's answer; when the server clock (ConfigAndDateLoader.NTPBasedDate) passes it, the league
/// has ended: LeagueEnded is raised, the "league ended" reminder is wanted (NeedShowNotification,
/// until the PvP menu is opened), and the state of the next league is asked for.
/// </summary>
public class PVPScheduler : ISaveable
{
    private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(1);

    private static readonly PVPScheduler instance = new PVPScheduler();

    private bool needShowNotification;
    private bool leagueEndReported;
    private Coroutine coWatchLeagueEnd;

    private PVPScheduler()
    {
        LeagueEndsAt = DateTime.MinValue;
    }

    public static PVPScheduler Instance
    {
        get { return instance; }
    }

    public event Action LeagueEnded = () => { };

    public event Action NeedShowNotificationChanged = () => { };

    /// <summary>
    /// End of the current league by the server clock; DateTime.MinValue when none is known.
    /// </summary>
    public DateTime LeagueEndsAt { get; private set; }

    public bool NeedShowNotification
    {
        get { return needShowNotification; }
        private set
        {
            if (needShowNotification == value)
                return;
            needShowNotification = value;
            NeedShowNotificationChanged();
        }
    }

    /// <summary>
    /// Asks for the PvP state once the config and the server date are loaded and whenever the
    /// leaderboard sign-in changes, and starts watching for the league end.
    /// </summary>
    public void Init()
    {
        ConfigAndDateLoader.Instance.Loaded += OnConfigAndDateLoaded;
        Leaderboards.LeaderboardService.Instance.AuthenticationChanged += OnAuthenticationChanged;
        if (ConfigAndDateLoader.Instance.AllLoadStatus == ConfigAndDateLoader.LoadOperation.Success)
            OnConfigAndDateLoaded();

        if (coWatchLeagueEnd == null)
            coWatchLeagueEnd = Game.Instance.StartCoroutine(CoWatchLeagueEnd());
    }

    private void OnConfigAndDateLoaded()
    {
        PVPManager.Instance.RequestState();
    }

    private void OnAuthenticationChanged()
    {
        PVPManager.Instance.RequestState();
    }

    /// <summary>
    /// A later end than the known one is a new league, whose end is reported again.
    /// </summary>
    public void SetLeagueEnd(DateTime endsAt)
    {
        if (endsAt > LeagueEndsAt)
            leagueEndReported = false;
        LeagueEndsAt = endsAt;
    }

    /// <summary>
    /// The player opened the PvP menu and so has seen the league result.
    /// </summary>
    public void NotificationShown()
    {
        NeedShowNotification = false;
    }

    private IEnumerator CoWatchLeagueEnd()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime((float)CheckInterval.TotalSeconds);

            if (leagueEndReported || LeagueEndsAt == DateTime.MinValue || !ConfigAndDateLoader.Instance.IsDateLoadedOnce)
                continue;
            if (ConfigAndDateLoader.Instance.NTPBasedDate < LeagueEndsAt)
                continue;

            leagueEndReported = true;
            Debug.Log("PVPScheduler: league ended at " + LeagueEndsAt);
            NeedShowNotification = true;
            LeagueEnded();
            PVPManager.Instance.RequestState();
        }
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverLocal.SaveItem("PVPScheduler.leagueEndsAt", LeagueEndsAt);
        saverLocal.SaveItem("PVPScheduler.leagueEndReported", leagueEndReported);
        saverLocal.SaveItem("PVPScheduler.needShowNotification", needShowNotification);
    }

    public void CleanupBeforeOnLoad()
    {
        LeagueEndsAt = DateTime.MinValue;
        leagueEndReported = false;
        needShowNotification = false;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        LeagueEndsAt = loaderLocal.LoadItem("PVPScheduler.leagueEndsAt", DateTime.MinValue);
        leagueEndReported = loaderLocal.LoadItem("PVPScheduler.leagueEndReported", false);
        NeedShowNotification = loaderLocal.LoadItem("PVPScheduler.needShowNotification", false);
    }
}
