/*
 * Runs one daily quest at a time. Quest definitions are read from config into dailyQuestsConfig,
 * and a quest unlocks when the player's total stars fall inside its star window. A coroutine
 * checks every second and replaces the current quest once its expiry time passes. While a quest is
 * active, the manager subscribes to the one game event its type tracks, adds progress to
 * doneTarget, and raises DailyQuestChanged on first progress and on completion. The player
 * collects the reward with ClaimReward, and progress, done quests and expiry are stored through
 * the server saver.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using SaveGame;

internal class DailyQuestManager : CommonReader, ISaveable
{
    public enum DailyQuestType
    {
        None = 0,
        BarrelKill = 1,
        Win3 = 2,
        WoFarmer = 3,
        Generator = 4,
        Use = 5,
        FindItem = 6,
        Kill = 7,
        TakeStars = 8,
        WinMissions = 9,
        SpendFuel = 10
    }

    /// <summary>
    /// Per-quest config as filled by LoadData: Target is the progress needed, and the quest is
    /// offered while total stars are at least UnlockStars and below LockStars.
    /// </summary>
    public struct DailyQuestData
    {
        public DailyQuestType Type { get; set; }

        public int Target { get; set; }

        public string Param { get; set; }

        public QuestReward Reward { get; set; }

        public string Description { get; set; }

        public int UnlockStars { get; set; }

        public int LockStars { get; set; }
    }

    /// <summary>
    /// LoadItems numbers quests from 1, so 0 marks "no current quest".
    /// </summary>
    private const int InvalidQuestId = 0;
    private static DailyQuestManager instance = new DailyQuestManager();

    private Dictionary<int, DailyQuestData> dailyQuestsConfig;
    private List<int> unlockedQuests;
    private List<int> doneQuests;
    private int currentQuest;
    private int doneTarget;
    private string param;
    private DateTime expireCurrentQuestDateTime;
    private int duration;
    /// <summary>
    /// Each progress handler sets this to whether progress was still 0, so CheckQuestState notifies
    /// on the first step only, not on every increment.
    /// </summary>
    private bool doUpdate;
    /// <summary>
    /// Set by the coroutine after its first frame; from then on StartTimer starts no second
    /// coroutine.
    /// </summary>
    private bool isTimerStarted;
    private bool isSubscribed;

    public event Action<DailyQuestData, bool, bool> DailyQuestChanged;

    public static DailyQuestManager Instance { get { return instance; } }

    private DailyQuestData CurrentQuestConfig
    {
        // Returns an empty struct (Type None, Target 0) when there is no valid quest, so callers
        // read defaults instead of hitting a missing dictionary key.
        get { return HasQuest ? dailyQuestsConfig[currentQuest] : new DailyQuestData(); }
    }

    /// <summary>
    /// Also requires the id to exist in config, so a saved id that the current config lacks counts
    /// as no quest.
    /// </summary>
    public bool HasQuest { get { return currentQuest != InvalidQuestId && dailyQuestsConfig.ContainsKey(currentQuest); } }

    public bool IsUpdated { get; private set; }
    public bool IsComplete { get { return HasQuest && doneTarget >= CurrentQuestConfig.Target; } }

    public QuestReward Reward { get { return HasQuest ? CurrentQuestConfig.Reward : new QuestReward(); } }

    /// <summary>
    /// Example: doneTarget 1 of Target 3 gives about 0.33; progress past the target clamps to 1.
    /// </summary>
    public float Progress { get { return HasQuest ? Mathf.Clamp01((float)doneTarget / CurrentQuestConfig.Target) : 0f; } }

    public string ProgressText { get { return HasQuest ? string.Format("{0}/{1}", doneTarget, CurrentQuestConfig.Target) : string.Empty; } }

    public string Description
    {
        get
        {
            if (!HasQuest)
                return string.Empty;

            string description;
            // The opening line depends on the stage (not started, complete, in progress); the
            // quest's own localized text follows after a blank line.
            if (doneTarget == 0)
                description = LocalizationManager.Instance.Get("gui.menu.dailyquest.begin");
            else if (IsComplete)
                description = LocalizationManager.Instance.Get("gui.menu.dailyquest.complete");
            else
                description = LocalizationManager.Instance.Get("gui.menu.dailyquest.agitation");

            description = description + "\n\n" + LocalizationManager.Instance.Get(CurrentQuestConfig.Description);

            return description;
        }
    }

    private DailyQuestManager()
        : base("quests_")
    {
        dailyQuestsConfig = new Dictionary<int, DailyQuestData>();
        unlockedQuests = new List<int>();
        doneQuests = new List<int>();
        // An empty handler lets the event be raised without a null check.
        DailyQuestChanged = (quest, isUpdated, isComplete) => { };

        SaveGameService.Instance.LoadedMultiple += OnSaveLoaded;
    }

    /// <summary>
    /// Unlocks are rebuilt from scratch from the loaded star total; the timer then starts only if
    /// some quest is unlocked.
    /// </summary>
    private void OnSaveLoaded()
    {
        unlockedQuests.Clear();
        CheckQuestUnlock(0, MissionsStorage.Instance.GetTotalEarnedStars());
        StartTimer();
    }

    private void StartTimer()
    {
        if (unlockedQuests.Count > 0 && !isTimerStarted)
            Game.Instance.StartCoroutine(CoCheckTimer());
    }

    /// <summary>
    /// Never ends. Every second it expires the current quest once the expiry time has passed,
    /// unless that quest is complete and waiting to be claimed. After ClaimReward clears the quest,
    /// IsComplete is false, so the next quest is chosen only when the expiry time passes.
    /// </summary>
    private IEnumerator CoCheckTimer()
    {
        yield return new WaitForEndOfFrame();
        isTimerStarted = true;
        while (true)
        {
            if (expireCurrentQuestDateTime < ConfigAndDateLoader.Instance.NTPBasedDate && !IsComplete)
                ExpireQuest();
            yield return new WaitForSeconds(1f);
        }
    }

    private void ExpireQuest()
    {
        // The old id is marked done so it is not picked again this cycle. UnSubscribe must run
        // while currentQuest still names the old quest, because it reads that quest's type.
        if (currentQuest != InvalidQuestId)
            doneQuests.Add(currentQuest);
        UnSubscribe();
        SelectNewQuest();
    }

    private void SelectNewQuest()
    {
        var availableQuests = new List<int>(unlockedQuests);
        foreach (var doneQuest in doneQuests)
            availableQuests.Remove(doneQuest);

        // When every unlocked quest is done, the done list is cleared and selection runs once more
        // over all unlocked quests. With nothing unlocked, doneQuests ends empty and no quest is
        // selected.
        if (availableQuests.Count == 0)
        {
            if (doneQuests.Count != 0)
            {
                doneQuests.Clear();
                SelectNewQuest();
            }
            return;
        }

        // Moves the expiry forward by whole durations until it lies in the future. Example: expiry
        // at midnight of day D, duration 86400, now 10:00 on D+1; one step gives midnight D+1,
        // still past, and a second gives midnight D+2.
        while (expireCurrentQuestDateTime < ConfigAndDateLoader.Instance.NTPBasedDate)
            expireCurrentQuestDateTime = expireCurrentQuestDateTime.AddSeconds(duration);

        currentQuest = availableQuests[UnityEngine.Random.Range(0, availableQuests.Count)];
        doneTarget = 0;
        param = CurrentQuestConfig.Param;
        SetupDailyQuest(true);
    }

    private void SetupDailyQuest(bool isUpdated)
    {
        IsUpdated = isUpdated;
        DailyQuestChanged(CurrentQuestConfig, IsUpdated, IsComplete);
        Subscribe();
    }

    private void OnUnitKilled(CommonUnitBehaviour unit)
    {
        doUpdate = doneTarget == 0;
        if (unit.Type == UnitType.Zombie)
            doneTarget++;
        // The two checks are independent, so a zombie whose creature type is also in the IceLord
        // to Executor range adds 2.
        if (unit.CreatureType >= CreatureTemplate.CreatureType.IceLord &&
            unit.CreatureType <= CreatureTemplate.CreatureType.Executor)
            doneTarget++;
        CheckQuestState();
    }

    private void OnMissionWin(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
    {
        doUpdate = doneTarget == 0;
        doneTarget++;
        CheckQuestState();
    }

    private void OnStarsEarned(int oldValue, int newValue)
    {
        doUpdate = doneTarget == 0;
        // Adds the change in total stars, so a drop in stars lowers progress.
        doneTarget += newValue - oldValue;
        CheckQuestState();
    }

    private void OnStaminaChanged(int oldValue, int newValue)
    {
        // Only spending counts: stamina going from 10 to 7 adds 3, while gains are ignored.
        if ((oldValue - newValue) > 0)
        {
            doUpdate = doneTarget == 0;
            doneTarget += oldValue - newValue;
            CheckQuestState();
        }
    }

    private void CheckQuestState()
    {
        // Completion always notifies, through FinishQuest; otherwise a change is raised only when
        // doUpdate marks the first progress.
        if (IsComplete)
            FinishQuest();
        else if (doUpdate)
        {
            IsUpdated = true;
            DailyQuestChanged(CurrentQuestConfig, IsUpdated, IsComplete);
        }
    }

    private void FinishQuest()
    {
        // Stops counting once complete; StartTimer keeps the expiry check running.
        UnSubscribe();
        IsUpdated = true;
        DailyQuestChanged(CurrentQuestConfig, IsUpdated, IsComplete);
        StartTimer();
    }

    /// <summary>
    /// Only Kill, TakeStars, WinMissions and SpendFuel quests have a progress source; any other
    /// type throws here, whether reached from SelectNewQuest or OnLoad.
    /// </summary>
    private void Subscribe()
    {
        var questData = CurrentQuestConfig;
        switch (questData.Type)
        {
            case DailyQuestType.Kill: Events.Instance.UnitKilled += OnUnitKilled; break;
            case DailyQuestType.TakeStars: MissionsStorage.Instance.TotalEarnedStarsChanged += OnStarsEarned; break;
            case DailyQuestType.WinMissions: MissionsStorage.Instance.MissionWon += OnMissionWin; break;
            case DailyQuestType.SpendFuel: StaminaManager.Instance.StaminaChanged += OnStaminaChanged; break;
            default: throw new NotSupportedException("Invalid daily quest type");
        }

        isSubscribed = true;
    }

    private void UnSubscribe()
    {
        // Returns early when not subscribed, so a second call does nothing.
        if (!isSubscribed || currentQuest == InvalidQuestId)
            return;

        var questData = CurrentQuestConfig;
        switch (questData.Type)
        {
            case DailyQuestType.Kill: Events.Instance.UnitKilled -= OnUnitKilled; break;
            case DailyQuestType.TakeStars: MissionsStorage.Instance.TotalEarnedStarsChanged -= OnStarsEarned; break;
            case DailyQuestType.WinMissions: MissionsStorage.Instance.MissionWon -= OnMissionWin; break;
            case DailyQuestType.SpendFuel: StaminaManager.Instance.StaminaChanged -= OnStaminaChanged; break;
        }

        isSubscribed = false;
    }

    public void SetViewed()
    {
        if (currentQuest == InvalidQuestId && !IsComplete)
            return;

        IsUpdated = false;
        DailyQuestChanged(CurrentQuestConfig, IsUpdated, IsComplete);
    }

    /// <summary>
    /// Returns null unless a configured quest is complete. The reward is cloned before Give, then
    /// the quest is marked done and cleared, and listeners receive an empty quest. When completion
    /// came from an event, FinishQuest has already unsubscribed.
    /// </summary>
    public QuestReward ClaimReward()
    {
        if (currentQuest == InvalidQuestId || !IsComplete)
            return null;

        if (!dailyQuestsConfig.ContainsKey(currentQuest))
            return null;

        var reward = CurrentQuestConfig.Reward.Clone();
        reward.Give(true, true, DropManager.RandomSeed.Common);

        doneQuests.Add(currentQuest);
        currentQuest = InvalidQuestId;
        DailyQuestChanged(new DailyQuestData(), false, false);

        return reward;
    }

    /// <summary>
    /// Unsubscribes using the quest still held in memory, since once currentQuest changes its old
    /// type can no longer be read. The done list and expiry get defaults that remain when the save
    /// lacks those keys.
    /// </summary>
    public void CleanupBeforeOnLoad()
    {
        UnSubscribe();
        doneQuests.Clear();
        expireCurrentQuestDateTime = ConfigAndDateLoader.Instance.NTPBasedDate.Date;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        // OnSave writes currentQuest as a string, and Convert.ToInt32 parses it back.
        currentQuest = Convert.ToInt32(loaderServer.LoadItem("DailyQuest.currentQuest", 0));

        expireCurrentQuestDateTime = loaderServer.LoadItem("DailyQuest.expireQuest", ConfigAndDateLoader.Instance.NTPBasedDate.Date);

        var doneQuestsArray = loaderServer.LoadItem("DailyQuest.doneQuests", (Newtonsoft.Json.Linq.JArray)null);
        // When the key is absent, doneQuests keeps its contents; otherwise a new list is built
        // from the JSON array.
        if (doneQuestsArray != null)
            doneQuests = (List<int>)doneQuestsArray.ToObject(typeof(List<int>));

        doneTarget = loaderServer.LoadItem("DailyQuest.doneTarget", 0);
        param = loaderServer.LoadItem("DailyQuest.param", string.Empty);
        IsUpdated = loaderServer.LoadItem("DailyQuest.isUpdated", false);

        // An unfinished saved quest resubscribes with its saved IsUpdated flag. A complete one is
        // announced as updated without subscribing, so it stays claimable.
        if (!HasQuest)
            return;

        if (!IsComplete)
            SetupDailyQuest(IsUpdated);
        else if (currentQuest != InvalidQuestId)
        {
            IsUpdated = true;
            DailyQuestChanged(CurrentQuestConfig, IsUpdated, IsComplete);
        }
    }

    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem("DailyQuest.currentQuest", currentQuest.ToString());
        saverServer.SaveItem("DailyQuest.expireQuest", expireCurrentQuestDateTime);
        saverServer.SaveItem("DailyQuest.doneQuests", Newtonsoft.Json.Linq.JArray.FromObject(doneQuests));
        saverServer.SaveItem("DailyQuest.doneTarget", doneTarget);
        saverServer.SaveItem("DailyQuest.param", param);
        saverServer.SaveItem("DailyQuest.isUpdated", IsUpdated);
    }

    public override void ClearLoadedItems()
    {
        // Removes the unlock handler that LoadItems adds, so reloading config does not attach it
        // twice.
        MissionsStorage.Instance.TotalEarnedStarsChanged -= CheckQuestUnlock;
        dailyQuestsConfig.Clear();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        MissionsStorage.Instance.TotalEarnedStarsChanged += CheckQuestUnlock;

        // Reads quest_1, quest_2 and so on until a key is missing or its type is None. Add throws
        // on an id already present, so the config must be emptied with ClearLoadedItems before
        // loading again.
        int i = 1;
        while (true)
        {
            DailyQuestData data = LoadData(dict, i);

            if (data.Type == DailyQuestType.None)
                return true;

            dailyQuestsConfig.Add(i, data);
            i++;
        }
    }

    private void CheckQuestUnlock(int oldStars, int newStars)
    {
        // A quest unlocks when UnlockStars <= stars < LockStars; for example, unlock 10 and lock
        // 30 with 15 stars unlocks it. Quests are only added here, never removed, and OnSaveLoaded
        // clears the list before rechecking. Both defaults are 999, so a quest with neither key
        // never fits the window.
        foreach (var quest in dailyQuestsConfig)
        {
            var data = quest.Value;
            if (data.UnlockStars <= newStars &&
                quest.Value.LockStars > newStars &&
                !unlockedQuests.Contains(quest.Key))
                unlockedQuests.Add(quest.Key);
        }
        if (unlockedQuests.Count >= 1)
            StartTimer();
    }

    private DailyQuestData LoadData(Dictionary<string, object> dict, int id)
    {
        // Re-read with the same key for each quest and defaults to 86400 seconds (24 hours). These
        // lookups use GetValue, so the reader's "quests_" prefix is not applied.
        duration = Convert.ToInt32(GetValue(dict, "param_DailyBonusDuration", 24 * 60 * 60, false));
        Dictionary<string, object> values = GetValues(dict, "quest_" + id, false);

        DailyQuestData result = new DailyQuestData();
        if (values != null)
        {
            // A type string that is not a DailyQuestType name makes Enum.Parse throw; a missing
            // type gives None, which ends LoadItems.
            result.Type = (DailyQuestType)Enum.Parse(typeof(DailyQuestType), (string)GetValue(values, "type", "None"));
            result.Target = Convert.ToInt32(GetValue(values, "target", 1));
            result.Param = Convert.ToString(GetValue(values, "param", string.Empty, false));
            result.Reward = QuestReward.Parse((string)GetValue(values, "reward", string.Empty), null);
            result.Description = (string)GetValue(values, "description", string.Empty);
            result.UnlockStars = Convert.ToInt32(GetValue(values, "unlockStars", 999));
            result.LockStars = Convert.ToInt32(GetValue(values, "lockStars", 999, false));
        }

        return result;
    }
}
