/*
 * A singleton that keeps bestiary state: which units are unlocked, how often each was killed,
 * which unlocked units were not yet viewed, the open page and the total real time played. Events
 * hooked in Init feed battlefield appearances and kills into this state. The save service calls
 * CleanupBeforeOnLoad and then OnLoad, after which LoadedMultiple may unlock units from past
 * mission waves. GetAllPages rebuilds the page list on each call. The paging methods treat
 * lastPage as the left page of a two-page spread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Utilities;
using SaveGame;
using UnityEngine;

public class ZombiepediaManager : ISaveable, IComparer<CreatureTemplate.CreatureType>
{
    private const string ManagerPrefix = "ZombiepediaManager.";
    private const string UnitsInBookKey = "ZombiepediaManager.UnitsInBookJson";
    private const string LastPageKey = "ZombiepediaManager.LastPage";
    private const string KilledUnitsKey = "ZombiepediaManager.KilledUnitsJson";
    private const string TimeSurvivedKey = "ZombiepediaManager.TimeSurvived";
    private const string NotVisitedUnitsKey = "ZombiepediaManager.NotVisitedUnitsJson";

    private static ZombiepediaManager instance = new ZombiepediaManager();
    public static ZombiepediaManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Every bestiary unit is a key here, true once unlocked. The manager's own Compare sorts the
    /// keys, by presentation order and then by enum value, and that order is the page order.
    /// </summary>
    private SortedList<CreatureTemplate.CreatureType, bool> foundUnits;
    /// <summary>
    /// Kill counts per unit. After OnLoad this list uses the default enum ordering, because
    /// ConvertJObjectToSortedList builds it without the custom comparer.
    /// </summary>
    private SortedList<CreatureTemplate.CreatureType, int> killedUnits;
    /// <summary>
    /// Unlocked units the player has not yet viewed. Each change to this set raises
    /// NotVisitedUnitsChanged.
    /// </summary>
    private HashSet<CreatureTemplate.CreatureType> notVisitedUnits;
    private Dictionary<CreatureTemplate.CreatureType, ZombiepediaPageContent.ContentType> specialContents;

    private int lastPage;
    /// <summary>
    /// The realtimeSinceStartup value at which time was last added to timeSurvived.
    /// </summary>
    private float lastRealTimeSinceStartup;
    private TimeSpan timeSurvived;

    public event Action NotVisitedUnitsChanged = delegate {};

    public bool Available
    {
        get { return foundUnits.Count > 0; }
    }

    public int UnitsUnlockedCount
    {
        get { return foundUnits.Count(x => x.Value); }
    }

    public int UnitsTotalCount
    {
        get { return foundUnits.Count; }
    }

    public int UnitsKilled
    {
        get { return killedUnits.Sum(x => x.Value); }
    }

    public HashSet<CreatureTemplate.CreatureType> NotVisitedUnits
    {
        get { return notVisitedUnits; }
    }

    public bool HaveNotVisitedUnits
    {
        get { return NotVisitedUnits.Count > 0; }
    }

    public int LastPage
    {
        get { return lastPage; }
    }

    /// <summary>
    /// Reading this property adds the real time passed since the last read or reset, so each read
    /// also moves the reference point forward.
    /// </summary>
    public TimeSpan TimeSurvived
    {
        get
        {
            UpdateTimeSurvived();
            return timeSurvived;
        }
        private set
        {
            timeSurvived = value;
        }
    }

    /// <summary>
    /// Built on first access and cached after that: each boss among all unit ids maps to BossPage.
    /// Units that are not bosses get no entry.
    /// </summary>
    public Dictionary<CreatureTemplate.CreatureType, ZombiepediaPageContent.ContentType> SpecialContents
    {
        get
        {
            if (specialContents == null)
            {
                specialContents = new Dictionary<CreatureTemplate.CreatureType, ZombiepediaPageContent.ContentType>();
                foreach (var creature in CreatureTemplate.AllUnitIds)
                {
                    if (UnitsManager.IsBoss(creature))
                    {
                        specialContents.Add(creature,
                            ZombiepediaPageContent.ContentType.BossPage);
                    }
                }
            }
            return specialContents;
        }
    }

    /// <summary>
    /// A unit whose loaded creature data has PresentationOrderId 0 is excluded before the zombie
    /// and bandit checks. When UnitsManager or its creatures are not available, only the zombie and
    /// bandit checks decide.
    /// </summary>
    public static bool IsZombiepediaUnit(CreatureTemplate.CreatureType unitId)
    {
        if (UnitsManager.Instance != null
            && UnitsManager.Instance.Creatures != null)
        {
            var unit = UnitsManager.Instance.GetCreature(unitId);
            if (unit != null
                && unit.PresentationOrderId == 0)
            {
                return false;
            }
        }
        if (UnitsManager.IsZombie(unitId)
            && unitId != CreatureTemplate.CreatureType.z_base)
        {
            return true;
        }
        if (UnitsManager.IsBandit(unitId))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Subscribes once to appearance, kill, resume and save-loaded events. Calling it twice would
    /// register every handler twice.
    /// </summary>
    public void Init()
    {
        Events.Instance.AppearedOnBattlefield += OnAppearedOnBattleField;
        Events.Instance.UnitKilled += OnUnitKilled;
        Game.Instance.ApplicationResumed += ResetSurviveTimer;
        SaveGameService.Instance.LoadedMultiple += OnSaveLoaded;
    }

    /// <summary>
    /// Must run before OnLoad, because OnLoad adds each unit to foundUnits with Add, and Add throws
    /// on a key that is already present.
    /// </summary>
    public void CleanupBeforeOnLoad()
    {
        foundUnits = new SortedList<CreatureTemplate.CreatureType, bool>(this);
        killedUnits = new SortedList<CreatureTemplate.CreatureType, int>(this);
        notVisitedUnits = new HashSet<CreatureTemplate.CreatureType>();
    }

    /// <summary>
    /// Only unlocked unit names go into UnitsInBook, since locked units are rebuilt from the full
    /// unit list on load. Time survived goes only to local storage.
    /// </summary>
    public void OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem(UnitsInBookKey, JArray.FromObject(foundUnits.Where(c => c.Value).Select(c => c.Key.ToString())));
        saverServer.SaveItem(LastPageKey, lastPage);
        saverServer.SaveItem(KilledUnitsKey, JObject.FromObject(killedUnits));
        // Reads the property, so the time since the last update is added before it is saved.
        saverLocal.SaveItem(TimeSurvivedKey, TimeSurvived);
        saverServer.SaveItem(NotVisitedUnitsKey, JArray.FromObject(notVisitedUnits.Select(c => c.ToString())));
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        //  needed for proper working of JArray.ToObject on iOS
        AotHelper.EnsureList<CreatureTemplate.CreatureType>();

        // Unit names that fail to parse are dropped by ConvertJArrayToHashSet.
        var unitsInBook = loaderServer.LoadItem(UnitsInBookKey, new JArray());
        var unlockedUnits = ConvertJArrayToHashSet(unitsInBook);

        var allUnits = CreatureTemplate.AllUnitIds;
        foreach (var unit in allUnits)
        {
            if (IsZombiepediaUnit(unit))
            {
                // Every current bestiary unit gets an entry, locked unless it was saved as
                // unlocked. Saved names that are no longer bestiary units are ignored.
                foundUnits.Add(unit, unlockedUnits.Contains(unit));
            }
        }

        var notVisitedUnitsSaved = loaderServer.LoadItem(NotVisitedUnitsKey, new JArray());
        notVisitedUnits = ConvertJArrayToHashSet(notVisitedUnitsSaved);
        // Removes saved not-visited units that no longer count as bestiary units.
        notVisitedUnits = new HashSet<CreatureTemplate.CreatureType>(notVisitedUnits.Where(IsZombiepediaUnit));

        lastPage = loaderServer.LoadItem(LastPageKey, 0);

        var unitsKilled = loaderServer.LoadItem(KilledUnitsKey, new JObject());
        killedUnits = ConvertJObjectToSortedList(unitsKilled);

        TimeSpan value;

        // Prefers the locally saved time. The server key is only a fallback, and OnSave never
        // writes it.
        if (loaderLocal.LoadItem(TimeSurvivedKey, out value, TimeSpan.Zero))
        {
            TimeSurvived = value;
        }
        else
        {
            TimeSurvived = loaderServer.LoadItem(TimeSurvivedKey, TimeSpan.Zero);
        }
        // Starts the timer from now, so the time before loading is not counted.
        ResetSurviveTimer();
    }

    private static HashSet<CreatureTemplate.CreatureType> ConvertJArrayToHashSet(JArray array)
    {
        HashSet<CreatureTemplate.CreatureType> ret = new HashSet<CreatureTemplate.CreatureType>();
        foreach (JToken token in array)
        {
            CreatureTemplate.CreatureType creature;
            if (CreatureTemplate.ParseUnit((string) token, out creature, true))
            {
                ret.Add(creature);
            }
        }
        return ret;
    }

    private static SortedList<CreatureTemplate.CreatureType, int> ConvertJObjectToSortedList(JObject obj)
    {
        SortedList<CreatureTemplate.CreatureType, int> list = new SortedList<CreatureTemplate.CreatureType, int>();
        foreach (var pair in obj)
        {
            var key = pair.Key;
            int val = (int) pair.Value;

            CreatureTemplate.CreatureType unit;
            if (CreatureTemplate.ParseUnit(key, out unit, true))
            {
                list.Add(unit, val);
            }
        }
        return list;
    }

    private void OnSaveLoaded()
    {
        CheckForPlayingBeforeZombiepediaFeatureAdded();
    }

    /// <summary>
    /// Leaves units alone when any unit is already unlocked or no star was earned. Otherwise it
    /// unlocks every creature in the start, main and final waves of each mission attempted at least
    /// once.
    /// </summary>
    private void CheckForPlayingBeforeZombiepediaFeatureAdded()
    {
        if (foundUnits.Any(c => c.Value))
        {
            return;
        }
        var stars = MissionsStorage.Instance.GetTotalEarnedStars();
        if (stars < 1)
        {
            return;
        }

        foreach (var pair in MissionsStorage.Instance.Missions)
        {
            var missionId = pair.Key;
            var missionInfo = pair.Value;
            var missionData = MissionsStorage.Instance.GetMissionData(missionId, true);
            if (missionData.Attempts < 1)
            {
                continue;
            }

            var deck1 = Spawner.ParseDeckFromString(missionInfo.ZombieStartWave);
            var deck2 = Spawner.ParseDeckFromString(missionInfo.ZombieMainWave);
            var deck3 = Spawner.ParseDeckFromString(missionInfo.ZombieFinalWave);

            var decks = deck1.ToList().Concat(deck2).ToList().Concat(deck3).ToList();

            foreach (var item in decks)
            {
                if (item.Type != DeckItem.ItemType.Creature)
                {
                    continue;
                }
                TryRegisterUnit(item.CreatureType);
            }
        }
    }

    /// <summary>
    /// Example: a last reference of 100.0 and a current time of 103.5 add 3.5 seconds, and 103.5
    /// becomes the new reference.
    /// </summary>
    private void UpdateTimeSurvived()
    {
        float currentRealTimeSinceStartup = Time.realtimeSinceStartup;
        float passedTime = currentRealTimeSinceStartup - lastRealTimeSinceStartup;
        TimeSpan delta = TimeSpan.FromSeconds(passedTime);
        timeSurvived += delta;

        lastRealTimeSinceStartup = currentRealTimeSinceStartup;
    }

    /// <summary>
    /// Called on resume, so time between the last update and the resume is not added.
    /// </summary>
    private void ResetSurviveTimer()
    {
        lastRealTimeSinceStartup = Time.realtimeSinceStartup;
    }

    public void UnlockAllZombies()
    {
        foreach (CreatureTemplate.CreatureType unit in Enum.GetValues(typeof(CreatureTemplate.CreatureType)))
        {
            TryRegisterUnit(unit);
        }
    }

    /// <summary>
    /// Non-bestiary units are ignored, and an already unlocked unit changes nothing. A newly found
    /// unit is marked not visited and announced before its flag is set, so event handlers still see
    /// it as locked.
    /// </summary>
    private void TryRegisterUnit(CreatureTemplate.CreatureType unitId)
    {
        if (!IsZombiepediaUnit(unitId))
        {
            return;
        }

        // Reached when OnLoad has not filled foundUnits with this unit.
        if (!foundUnits.ContainsKey(unitId))
        {
            throw new InvalidOperationException(
                "Zombiepedia: all units should be already at dictionary, unit: " + unitId);
        }

        if (foundUnits[unitId])
        {
            return;
        }

        notVisitedUnits.Add(unitId);
        NotVisitedUnitsChanged();

        BattleNotification(unitId);
        foundUnits[unitId] = true;
    }

    private void BattleNotification(CreatureTemplate.CreatureType unitId)
    {
        if (GameController.Instance == null)
        {
            return;
        }

        GameController.Instance.NewUnitBattleButton.AddUnitToPresent(unitId);
    }

    private void OnAppearedOnBattleField(CommonBehaviour behaviour)
    {
        TryRegisterUnit(behaviour.CreatureType);
    }

    /// <summary>
    /// Returns -1 for a non-bestiary unit and 0 for a bestiary unit never killed, because
    /// TryGetValue leaves kills at 0.
    /// </summary>
    public int GetKills(CreatureTemplate.CreatureType type)
    {
        if (!IsZombiepediaUnit(type))
        {
            return -1; //  so we can notice possible mistakes
        }
        int kills;
        killedUnits.TryGetValue(type, out kills);
        return kills;
    }

    /// <summary>
    /// A missing entry counts as 0, so the first kill stores 1.
    /// </summary>
    private void OnUnitKilled(CommonUnitBehaviour unit)
    {
        if (unit != null
            && IsZombiepediaUnit(unit.CreatureType))
        {
            int kills;
            killedUnits.TryGetValue(unit.CreatureType, out kills);

            killedUnits[unit.CreatureType] = kills + 1;
        }
    }

    public bool FirstPageReached()
    {
        return lastPage <= 0;
    }

    /// <summary>
    /// Looks only at pages after the current spread. It returns false while any of those pages is a
    /// unit, boss, LastPage or other page that is neither Unknown nor Common. So paging forward
    /// stops once only locked units and blank pages lie ahead.
    /// </summary>
    public bool LastPageReached()
    {
        var infos = GetAllPages();
        for (var i = lastPage + 2; i < infos.Count; i++)
        {
            var info = infos[i];
            bool notUnknown = info.ContentType != ZombiepediaPageContent.ContentType.Unknown;
            bool notCommon = info.ContentType != ZombiepediaPageContent.ContentType.Common;
            if (notUnknown 
                && notCommon)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Moves one spread of two pages at a time and marks both newly shown pages as visited.
    /// </summary>
    public void ChangePage(bool forward)
    {
        if (forward && LastPageReached())
        {
            return;
        }
        if (!forward && FirstPageReached())
        {
            return;
        }

        if (forward)
        {
            lastPage += 2;
        }
        else
        {
            lastPage -= 2;
        }

        MarkCurrentPagesAsVisited();
    }

    public void MarkUnitAsVisited(CreatureTemplate.CreatureType creature)
    {
        if (notVisitedUnits.Contains(creature))
        {
            notVisitedUnits.Remove(creature);
            NotVisitedUnitsChanged();
        }
    }

    /// <summary>
    /// Out-of-range page indexes are ignored. A page whose unit is not in the not-visited set
    /// raises no event.
    /// </summary>
    private void MarkPageAsVisited(int page)
    {
        var infos = GetAllPages();
        if (page < 0
            || page >= infos.Count)
        {
            return;
        }
        var info = infos[page];
        if (notVisitedUnits.Contains(info.UnitType))
        {
            notVisitedUnits.Remove(info.UnitType);
            NotVisitedUnitsChanged();
        }
    }

    /// <summary>
    /// Index 0 is FirstPage, then one page per unit in foundUnits order: Unknown if locked, else a
    /// special or Unit page. A LastPage marker and a blank Common page go right after the last
    /// unlocked unit. Example: units A, B, C with A and B unlocked give [First, A, B, LastPage,
    /// Common, C(Unknown)]. Unit PageNumber values are not shifted by the insert.
    /// </summary>
    public List<ZombiepediaInitInfo> GetAllPages()
    {
        var infos = new List<ZombiepediaInitInfo>();
        infos.Add(new ZombiepediaInitInfo { ContentType = ZombiepediaPageContent.ContentType.FirstPage, PageNumber = 0 });
        var num = 1;
        var lastUnitPage = 0;
        foreach (var unitAndFound in foundUnits)
        {
            var info = new ZombiepediaInitInfo { UnitType = unitAndFound.Key, ContentType = ZombiepediaPageContent.ContentType.Common };

            if (unitAndFound.Value)
            {
                if (SpecialContents.ContainsKey(info.UnitType))
                {
                    info.ContentType = SpecialContents[info.UnitType];
                }
                else
                {
                    info.ContentType = ZombiepediaPageContent.ContentType.Unit;
                }
                lastUnitPage = num;
            }
            else
            {
                info.ContentType = ZombiepediaPageContent.ContentType.Unknown;
            }

            info.PageNumber = num;
            infos.Add(info);
            num++;
        }
        //  we count from "left page" number, so adding 1 will result as last unit page
        lastUnitPage++;
        var lastPageInfo = new ZombiepediaInitInfo { ContentType = ZombiepediaPageContent.ContentType.LastPage };
        var currentPosPage = new ZombiepediaInitInfo { ContentType = ZombiepediaPageContent.ContentType.Common, PageNumber = (lastUnitPage + 1) };
        // When the last bestiary unit is unlocked, the insert position equals the count, so both
        // pages are appended. With no unit unlocked, they go right after FirstPage at index 1.
        if (lastUnitPage >= infos.Count)
        {
            infos.Add(lastPageInfo);
            infos.Add(currentPosPage);
        }
        else
        {
            infos.Insert(lastUnitPage, lastPageInfo);
            infos.Insert(lastUnitPage + 1, currentPosPage);
        }
        return infos;
    }

    public void MarkCurrentPagesAsVisited()
    {
        MarkPageAsVisited(lastPage);
        MarkPageAsVisited(lastPage + 1);
    }

    /// <summary>
    /// Returns the left page of the spread that holds the first not-visited unit, or -1. Example: a
    /// unit at index 5 gives spread 4.
    /// </summary>
    public int GetNewUnitPage()
    {
        if (notVisitedUnits.Count < 1)
        {
            return -1;
        }
        var infos = GetAllPages();
        for (var i = 0; i < infos.Count; i++)
        {
            var info = infos[i];

            if (notVisitedUnits.Contains(info.UnitType))
            {
                var targetPage = i;
                if (targetPage % 2 != 0)
                {
                    targetPage -= 1;
                }
                return targetPage;
            }
        }
        return -1;
    }

    public void NavigateToNewUnit()
    {
        var page = GetNewUnitPage();
        if (page >= 0)
        {
            lastPage = page;
        }
    }

    /// <summary>
    /// Sets the page without range or parity checks. CreaturesAtPages resets any index past the end
    /// to 0.
    /// </summary>
    public void NavigateToPage(int page)
    {
        lastPage = page;
    }

    /// <summary>
    /// Returns six pages: the previous spread, the current spread and the next spread. Indexes
    /// before 0 or past the end become blank Common pages, and sides alternate Left, Right from the
    /// first slot.
    /// </summary>
    public ZombiepediaInitInfo[] CreaturesAtPages()
    {
        var infos = GetAllPages();
        if (lastPage >= infos.Count)
        {
            //  old bug case, even though LastPageReached() returns true
            Debug.LogErrorFormat("Detected that last page {0} >= infos.count {1}", lastPage, infos.Count);
            lastPage = 0;
        }
        var side = ZombiepediaMenu.PageSideType.Left;
        var ret = new ZombiepediaInitInfo[6];
        for (var i = 0; i < ret.Length; i++)
        {
            // Example: with lastPage 4 the slots read indexes 2 through 7.
            var cycleIndex = lastPage - 2 + i;
            //  if extra pages
            if (cycleIndex < 0 || cycleIndex >= infos.Count)
            {
                ret[i] = new ZombiepediaInitInfo { ContentType = ZombiepediaPageContent.ContentType.Common };
            }
            else
            {
                ret[i] = infos[cycleIndex];
            }
            ret[i].PageSide = side;
            side = side == ZombiepediaMenu.PageSideType.Left
                ? ZombiepediaMenu.PageSideType.Right
                : ZombiepediaMenu.PageSideType.Left;
        }

        return ret;
    }

    /// <summary>
    /// Sorts by PresentationOrderId. It needs UnitsManager to return creature data for both units,
    /// or the property read throws.
    /// </summary>
    public int Compare(CreatureTemplate.CreatureType x, CreatureTemplate.CreatureType y)
    {
        var xOrderId = UnitsManager.Instance.GetCreature(x).PresentationOrderId;
        var yOrderId = UnitsManager.Instance.GetCreature(y).PresentationOrderId;

        if (xOrderId != yOrderId)
        {
            return xOrderId.CompareTo(yOrderId);
        }

        // Equal presentation orders fall back to enum order, so distinct units never compare equal
        // and SortedList keys stay unique.
        return x.CompareTo(y);
    }
}
