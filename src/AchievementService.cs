/*
 * Tracks progress for twelve achievements locally, mirrors it to a platform achievement backend,
 * and persists it in the server save. Init registers the achievements in enum order, picks the
 * backend and subscribes to game events. Post adds steps and pushes the change. A transition into
 * the logged-in-and-synced state triggers Load, whose callback merges remote progress into local
 * steps and pushes back whatever is locally ahead. Backends report either percents or steps, so
 * posting and merging each branch on IsAchievementsInPercents, and DoPost drops pushes until a
 * remote load has been merged, except for PostAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Leaderboards;
using UnityEngine;
using SaveGame;
using Newtonsoft.Json.Linq;
using Utils;

public class AchievementService : ISaveable
{
    /// <summary>
    /// Per-achievement record holding the platform ID chosen at registration and a step counter
    /// kept within 0..TargetSteps by the constructor, AddSteps and SetSteps.
    /// </summary>
    private class AchInfo
    {
        public AchInfo(Achievement type, string id, int targetSteps)
        {
            Type = type;
            ID = id;
            CurrentSteps = 0;
            TargetSteps = targetSteps;
        }

        public Achievement Type { get; private set; }
        public string ID { get; private set; }
        public int CurrentSteps { get; private set; }
        public int TargetSteps { get; private set; }
        /// <summary>
        /// For example 37 of 100 steps gives 37, and a single-step achievement is always either 0
        /// or 100.
        /// </summary>
        public float Percent { get { return CurrentSteps / (float)TargetSteps * 100f; } }
        public bool IsComplete { get { return CurrentSteps == TargetSteps; } }
        /// <summary>
        /// Non-incremental achievements (target 1) are sent to step backends with -1 instead of a
        /// step count.
        /// </summary>
        public bool IsIncremental { get { return TargetSteps >= 2; } }

        public bool AddSteps(int steps)
        {
            if (steps < 0)
                throw new Exception("steps < 0");

            // Only the room left below the target is added, so with 98 of 100 steps a request for
            // 5 adds 2; the result is false when nothing changed, which lets callers skip posting.
            int addedSteps = Math.Min(steps, TargetSteps - CurrentSteps);
            CurrentSteps = CurrentSteps + addedSteps;
            return addedSteps > 0;
        }

        public void SetSteps(int steps)
        {
            if (steps < 0)
                throw new Exception("steps < 0");

            // Values above the target are clamped rather than rejected, so loaded or forced
            // progress never exceeds the target.
            if (steps > TargetSteps)
                CurrentSteps = TargetSteps;
            else
                CurrentSteps = steps;
        }

        public void Complete()
        {
            CurrentSteps = TargetSteps;
        }
    }

    /// <summary>
    /// Init must run before Post or any lookup, since achs stays empty until then.
    /// </summary>
    private static AchievementService instance = new AchievementService();

    /// <summary>
    /// Indexed directly by the Achievement enum value, which Init verifies entry by entry.
    /// </summary>
    private List<AchInfo> achs = new List<AchInfo>();
    private INativeAchievements nativeAchs;
    /// <summary>
    /// Set once a remote load has been merged and cleared when login or sync is lost; DoPost uses
    /// it as a gate.
    /// </summary>
    private bool didLoadAchs = false;
    /// <summary>
    /// Holds the most recent load callback; older callbacks compare themselves against it and
    /// discard their results once replaced or cleared.
    /// </summary>
    private NativeAchievementsLoadedAsPercents nativeAchsLoadedAsPercentsCallback;
    private NativeAchievementsLoadedAsSteps nativeAchsLoadedAsStepsCallback;
    /// <summary>
    /// Makes CheckIfNeedLoadAchievements start Load only on the transition into the
    /// logged-in-and-synced state.
    /// </summary>
    private bool isInSync;

    public AchievementService()
    {
    }

    public static AchievementService Instance
    {
        get
        {
            return instance;
        }
    }

    public bool IsFeatureEnabled
    {
        get
        {
            return Platform.IsIOS || LeaderboardService.Instance.IsGooglePlayGames;
        }
    }

    public void Init()
    {
        // The order of these calls must match Achievement values 0 through 11 because achs is
        // indexed by the enum; the checks below throw otherwise. Targets default to 1 except for
        // the two counted achievements.
        AddAch(Achievement.Win3Stars, "win_3stars", "GOOGLE_ACHIEVEMENT_ID_01");
        AddAch(Achievement.BarrelKill, "barrel_kill", "GOOGLE_ACHIEVEMENT_ID_02");
        AddAch(Achievement.FirstUpgrade, "first_upgrade", "GOOGLE_ACHIEVEMENT_ID_03");
        AddAch(Achievement.Kill100Zombies, "100_zombies_kill", "GOOGLE_ACHIEVEMENT_ID_04", 100);
        AddAch(Achievement.UseXRay, "use_x_ray", "GOOGLE_ACHIEVEMENT_ID_05");
        AddAch(Achievement.OpenMilitaryPack, "open_miltary_kit", "GOOGLE_ACHIEVEMENT_ID_06");
        AddAch(Achievement.BuyFromSeller, "buy_from_seller", "GOOGLE_ACHIEVEMENT_ID_07");
        AddAch(Achievement.KillUndeadMolotov, "kill_undead_with_molotov", "GOOGLE_ACHIEVEMENT_ID_08");
        AddAch(Achievement.Find20Items, "find_20_items", "GOOGLE_ACHIEVEMENT_ID_09", 20);
        AddAch(Achievement.MeetRobber, "meet_b_cap", "GOOGLE_ACHIEVEMENT_ID_10");
        AddAch(Achievement.Freeze3Zombies, "freeze_3_zombies", "GOOGLE_ACHIEVEMENT_ID_11");
        AddAch(Achievement.Rank12, "achievement_12_rank", "GOOGLE_ACHIEVEMENT_ID_12");

        if (achs.Count != 12)
            throw new Exception("invalid achievement count");
        for (Achievement i = (Achievement)0; (int)i < 12; ++i)
        {
            if (achs[(int)i].Type != i)
                throw new Exception("invalid achs order");
        }

        // On Google Play Games the leaderboard object also serves as the achievement backend;
        // otherwise the stub is used.
        if (LeaderboardService.Instance.IsGooglePlayGames)
            nativeAchs = (GooglePlayGames)LeaderboardService.Instance.Leaderboard;

        if (nativeAchs == null)
            nativeAchs = new AchievementsStub();

        SyncManager.Instance.IsLoggedInAndSyncedChanged += OnIsLoggedInAndSyncedChanged;

        Events.Instance.ZombieKilledByBarrel += OnZombieKilledByBarrel;
        Events.Instance.UnitKilled += OnUnitKilled;
        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
    }

    private void OnSaveGameLoaded()
    {
        // Only saves from versions below 21000 get the retroactive pass, which completes
        // achievements already earned according to stored mission data.
        if (SyncManager.Instance.LoadedSaveGameVersion < 21000)
        {
            RetroactivelyCompleteAchievements();
        }
    }

    private void OnUnitKilled(CommonUnitBehaviour unit)
    {
        // Only zombies on the right team during campaign mode count toward the 100-kill
        // achievement.
        if (GameController.Settings.Mode == GameController.Mode.Campaign && unit.Team == UnitTeam.Right && UnitsManager.IsZombie(unit.CreatureType))
        {
            Post(Achievement.Kill100Zombies);
        }
    }

    private void AddAch(Achievement type, string gameCenterId, string googleId, int targetSteps = 1)
    {
        // Android uses the Google ID, every other platform the Game Center ID.
        string id = Platform.IsAndroid ? googleId : gameCenterId;
        achs.Add(new AchInfo(type, id, targetSteps));
    }

    public void Post(Achievement achievement, int steps = 1)
    {
        if (!IsFeatureEnabled)
            return;
        
        AchInfo ach = achs[(int)achievement];
        if (ach.AddSteps(steps))
        {
            Debug.LogFormat("AchievementService.Post {0} steps:{1}", achievement, steps);
            string id = GetAchId(achievement);
            // Percent backends receive the new percentage; step backends receive the current step
            // count, or -1 for single-step achievements. For example the 37th zombie kill posts
            // 37.0 percent or 37 steps.
            if (nativeAchs.IsAchievementsInPercents())
            {
                var publicAchsProgress = new Dictionary<string, float> {{id, ach.Percent}};
                DoPost(publicAchsProgress);
            }
            else
            {
                int numberOfSteps = ach.IsIncremental ? ach.CurrentSteps : -1;
                var publicAchsProgress = new Dictionary<string, int> {{id, numberOfSteps}};
                DoPost(publicAchsProgress);
            }
        }
    }

    /// <summary>
    /// Local progress is cleared even when signed out; the remote reset only happens with an
    /// authenticated session.
    /// </summary>
    public void ResetAll()
    {
        foreach (AchInfo ach in achs)
            ach.SetSteps(0);

        if (IsSignedIn())
            nativeAchs.ResetAll();
    }

    /// <summary>
    /// Requires sign-in, then forces every achievement to complete and pushes all of them at once,
    /// passing true so DoPost skips its loaded-state gate.
    /// </summary>
    public void PostAll()
    {
        if (!IsSignedIn())
        {
            WarningMessageManager.Instance.ShowMessage("Not signed in");
            return;
        }
        
        foreach (AchInfo ach in achs)
            ach.SetSteps(ach.TargetSteps);

        if (nativeAchs.IsAchievementsInPercents())
        {
            var allAchs = new Dictionary<string, float>();
            foreach (AchInfo ach in achs)
            {
                allAchs.Add(ach.ID, ach.Percent);
            }
            DoPost(allAchs, true);
        }
        else
        {
            var allAchs = new Dictionary<string, int>();
            foreach (AchInfo ach in achs)
            {
                int steps;
                if (ach.IsIncremental)
                    steps = ach.TargetSteps;
                else
                    steps = -1;
                allAchs.Add(ach.ID, steps);
            }
            DoPost(allAchs, true);
        }
    }

    public bool Show()
    {
        Debug.Log("AchievementService.Show");

        if (IsSignedIn())
        {
            nativeAchs.Show();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Progress goes only to the server saver, as an array of step counts in achs order; the local
    /// saver is not used.
    /// </summary>
    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        var progress = new JArray();
        foreach (AchInfo a in achs)
            progress.Add(a.CurrentSteps);
        saverServer.SaveItem("achs.progress", progress);
    }

    /// <summary>
    /// Zeroes progress so that, when no saved array exists, OnLoad leaves every achievement at
    /// zero.
    /// </summary>
    public void CleanupBeforeOnLoad()
    {
        foreach (AchInfo ach in achs)
            ach.SetSteps(0);
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // Entries are applied by position, so the array order has to match the Init registration
        // order.
        var loadedAchProgress = loaderServer.LoadItem<JArray>("achs.progress");
        if (loadedAchProgress != null)
        {
            for (int i = 0; i < loadedAchProgress.Count; ++i)
            {
                int loadedSteps = (int)loadedAchProgress[i];
                achs[i].SetSteps(loadedSteps);
            }
        }
    }

    private void OnIsLoggedInAndSyncedChanged(bool value)
    {
        CheckIfNeedLoadAchievements();
    }

    /// <summary>
    /// Loading starts only when enabled-and-synced goes from false to true; losing that state drops
    /// pending callbacks and the loaded flag so the next transition reloads.
    /// </summary>
    public void CheckIfNeedLoadAchievements()
    {
        if (IsFeatureEnabled && SyncManager.Instance.IsLoggedInAndSynced)
        {
            if (!isInSync)
            {
                isInSync = true;
                Load();
            }
        }
        else
        {
            if (isInSync)
            {
                isInSync = false;
                nativeAchsLoadedAsPercentsCallback = null;
                nativeAchsLoadedAsStepsCallback = null;
                didLoadAchs = false;
            }
        }
    }

    public void Load()
    {
        if (!SyncManager.Instance.IsLoggedInAndSynced)
            return;

        Debug.Log("nativeAchs.LoadAll");
        if (nativeAchs.IsAchievementsInPercents())
        {
            // The closure captures its own variable so it can compare itself with the stored
            // field; a callback from an earlier Load, or one arriving after the state was cleared,
            // finds a different value and is ignored.
            NativeAchievementsLoadedAsPercents callback = null;
            callback = delegate(Dictionary<string, float> list)
            {
                if (callback == nativeAchsLoadedAsPercentsCallback)
                    OnAchievementsLoaded(list);
            };
            nativeAchsLoadedAsPercentsCallback = callback;
            nativeAchs.LoadAllAsPercents(callback);
        }
        else
        {
            NativeAchievementsLoadedAsSteps callback = null;
            callback = delegate(Dictionary<string, int> list)
            {
                if (callback == nativeAchsLoadedAsStepsCallback)
                    OnAchievementsLoaded(list);
            };
            nativeAchsLoadedAsStepsCallback = callback;
            nativeAchs.LoadAllAsSteps(callback);
        }
    }

    /// <summary>
    /// Merges per achievement in both directions: if local is ahead it is queued for posting, if
    /// remote is ahead local steps are raised to match. IDs missing from remoteList read as 0 via
    /// TryGetValue, and only one of the two dictionaries can fill because T fixes the branch.
    /// </summary>
    private void OnAchievementsLoaded<T>(Dictionary<string, T> remoteList) where T : struct
    {
        if (!IsFeatureEnabled)
            return;

        if (!IsSignedIn())
            return;

        LogLoadedAchs(remoteList);

        didLoadAchs = true;

        Dictionary<string, float> publicAchsToPostAsPercent = null;
        Dictionary<string, int> publicAchsToPostAsSteps = null;
        foreach (AchInfo ach in achs)
        {
            string achId = ach.ID;
            int localSteps = ach.CurrentSteps;
            T remoteProgress;
            remoteList.TryGetValue(achId, out remoteProgress);
            if (typeof(T) == typeof(float))
            {
                float remotePercent = Convert.ToSingle(remoteProgress);
                // Local must lead by at least 0.1 percent to count as ahead, unless it is exactly
                // 100 and remote is lower: 50.05 against 50 is not ahead, while 100 against 99.95
                // is.
                if (IsPercentProgressBetter(ach.Percent, remotePercent))
                {
                    if (publicAchsToPostAsPercent == null)
                        publicAchsToPostAsPercent = new Dictionary<string, float>();

                    publicAchsToPostAsPercent.Add(achId, ach.Percent);
                }
                else if (remotePercent > ach.Percent)
                {
                    // Converts the remote percent back to steps with halves rounded away from
                    // zero; for example 45 percent of a 20-step target gives 9 steps.
                    int remoteSteps = (int)Math.Round(ach.TargetSteps * (remotePercent * 0.01f), MidpointRounding.AwayFromZero);
                    if (remoteSteps > localSteps)
                        ach.AddSteps(remoteSteps - localSteps);
                }
            }
            else
            {
                int remoteSteps = Convert.ToInt32(remoteProgress);
                if (IsStepsProgressBetter(localSteps, remoteSteps))
                {
                    if (publicAchsToPostAsSteps == null)
                        publicAchsToPostAsSteps = new Dictionary<string, int>();

                    int achSteps = ach.IsIncremental ? localSteps : -1;
                    publicAchsToPostAsSteps.Add(achId, achSteps);
                }
                else if (remoteSteps > localSteps)
                    ach.AddSteps(remoteSteps - localSteps);
            }
        }

        // didLoadAchs is already set at this point, so DoPost's loaded-state gate lets these
        // pushes through.
        if (publicAchsToPostAsPercent != null)
            DoPost(publicAchsToPostAsPercent);
        else if (publicAchsToPostAsSteps != null)
            DoPost(publicAchsToPostAsSteps);
    }

    private void LogLoadedAchs<T>(Dictionary<string, T> remoteList)
    {
        string[] loadedAchs = new string[remoteList.Count];
        int index = 0;
        foreach (var pair in remoteList)
        {
            string ach = pair.Key + ":" + pair.Value.ToString();
            loadedAchs[index] = ach;
            index++;
        }

        Debug.Log("LogLoadedAchs: " + string.Join(";", loadedAchs));
    }

    /// <summary>
    /// Drops the push when signed out, when the dictionary is empty, or before the first remote
    /// merge unless forced. The log maps IDs back to enum names with a case-insensitive lookup, and
    /// the runtime type test picks the backend call while Cast re-types the pairs to match it.
    /// </summary>
    private void DoPost<T>(Dictionary<string, T> achsToPost, bool postEvenIfAchsNotLoaded = false) where T : struct
    {
        if (!IsSignedIn())
            return;

        if (achsToPost.Count == 0)
            return;

        if (!didLoadAchs && !postEvenIfAchsNotLoaded)
            return;

        List<string> achsToPostLog = new List<string>();
        foreach (KeyValuePair<string, T> pair in achsToPost)
        {
            Achievement achType = GetInfoByAchId(pair.Key).Type;
            achsToPostLog.Add(achType + ":" + pair.Value);
        }

        Debug.Log("Posting achs: " + string.Join(";", achsToPostLog.ToArray()));
        if (typeof(T) == typeof(float))
            nativeAchs.PostAsPercents(achsToPost.Cast<KeyValuePair<string, float>>().ToDictionary(p => p.Key, p => p.Value));
        else
            nativeAchs.PostAsSteps(achsToPost.Cast<KeyValuePair<string, int>>().ToDictionary(p => p.Key, p => p.Value));
    }

    private bool IsPercentProgressBetter(float first, float second)
    {
        return first >= second + 0.1f || first > second && first == 100f;
    }

    private bool IsStepsProgressBetter(int first, int second)
    {
        return first > second;
    }

    private string GetAchId(Achievement type)
    {
        return achs[(int)type].ID;
    }

    private AchInfo GetInfoByAchId(string id)
    {
        return achs.First(a => a.ID.Equals(id, StringComparison.OrdinalIgnoreCase));
    }

    private bool IsSignedIn()
    {
        return LeaderboardService.Instance.IsAuthenticated;
    }

    private void OnZombieKilledByBarrel()
    {
        Post(Achievement.BarrelKill);
    }

    /// <summary>
    /// Skips achievements that are already complete, so checkFunc only runs when it could change
    /// something; completion here is local only, and a later merge in OnAchievementsLoaded pushes
    /// it if local is ahead.
    /// </summary>
    private void RetroactivelyCompleteAchievement(Achievement achType, Func<bool> checkFunc)
    {
        var ach = achs[(int)achType];
        if (ach.IsComplete)
            return;

        if (checkFunc())
            ach.Complete();
    }

    private void RetroactivelyCompleteAchievements()
    {
        int meetRobberAchIndex = (int)Achievement.MeetRobber;
        // MeetRobber counts as earned if mission 301 has any recorded attempt; Win3Stars counts if
        // any mission has three stars.
        RetroactivelyCompleteAchievement((Achievement)meetRobberAchIndex, () =>
        {
            var morgue = MissionsStorage.Instance.GetMissionData(301, false);
            return morgue != null && morgue.Attempts > 0;
        });

        int win3StarsAchIndex = (int)Achievement.Win3Stars;
        RetroactivelyCompleteAchievement((Achievement)win3StarsAchIndex, () =>
        {
            return MissionsStorage.Instance.AllMissionsData.Any(d => d.Stars == 3);
        });
    }
}
