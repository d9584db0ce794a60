/*
 * Holds the buff catalogue and the player's buff stock. A config reader fills per-buff tables
 * whose values depend on rank, and getters read them at the bus's current or a given level. Counts
 * of owned buffs are stored per type, saved to and loaded from the server saver only, and each
 * change raises BuffStorageChanged unless the event is suspended. Whether the feature is unlocked
 * is worked out from total earned stars when a save loads or the star total changes. Init must be
 * called to subscribe to those two events.
 */
using SaveGame;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
public class BuffManager : CommonReader, ISaveable
{
    public enum Type
    {
        None = -1,

        EnhancedTeam,
        ImprovedGenerator,
        EnergyDrink,

        Count // Use only as Count, not as value.
    }

    public enum RankDependentType
    {
        Value,
        InGameDuration,

        Count // Use only as Count, not as value.
    }

    /// <summary>
    /// Single shared instance, built when the class is first used. The private constructor passes
    /// "buff_" as the item prefix that LoadItems prepends to each type name.
    /// </summary>
    private static BuffManager instance = new BuffManager();

    /// <summary>
    /// Stays null until ClearLoadedItems runs, so ClearLoadedItems must be called before LoadItems,
    /// whose Add would otherwise fail.
    /// </summary>
    private Dictionary<Type, BuffInfo> buffInfos = null;

    private Dictionary<Type, int> buffStorage = new Dictionary<Type, int>();
    public event Action BuffStorageChanged = () => { };
    /// <summary>
    /// While true, AddBuffToStorage only records that an event is pending; ResumeEventItemAdded
    /// then raises a single event for any number of adds made in between.
    /// </summary>
    private bool eventItemAddedIsSuspended = false;
    private bool eventItemAddedWillRaiseOnResume = false;


    private BuffManager() : base("buff_") { }

    public static BuffManager Instance
    {
        get { return instance; }
    }

    public int TotalBuffCount
    {
        get
        {
            // Sum of the counts over every type with an entry; zero when the storage is empty.
            return buffStorage.Sum(pair => pair.Value);
        }
    }

    public Dictionary<Type, int> BuffStorage { get { return buffStorage; } }

    public int Level { get { return BusManager.Instance.Level; } }
    public int MaxLevel { get { return BusManager.Instance.MaxLevel; } }
    public bool IsFeatureAvailable { get; private set; }

    public static Sprite GetBuffLight(Type type, SpriteHolder lightsHolder)
    {
        switch (type)
        {
            case Type.EnhancedTeam:
                return lightsHolder.GetSprite("Red");
            case Type.ImprovedGenerator:
                return lightsHolder.GetSprite("LightBlue");
            case Type.EnergyDrink:
                return lightsHolder.GetSprite("Magenta");
        }
        return null;
    }

    public static bool IsRageEventBuff(Type buffType)
    {
        return buffType == Type.EnergyDrink;
    }

    // 'type' is set to BuffManager.Type.None if parsing fails.
    public static bool ParseBuff(string s, out Type type, bool logWarning = false)
    {
        try
        {
            // Enum.Parse is case-sensitive here and also accepts the names None and Count, which
            // callers may need to reject.
            type = (Type)Enum.Parse(typeof(Type), s);
        }
        catch (ArgumentException)
        {
            if (logWarning)
            {
                Debug.LogWarning("Can't parse buff: " + s);
            }
            type = Type.None;
            return false;
        }
        return true;
    }

    public override void ClearLoadedItems()
    {
        buffInfos = new Dictionary<Type, BuffInfo>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // Every real type from 0 up to but not including Count must have a config block, or
        // loading throws.
        for (int buffTypeIndex = 0; buffTypeIndex < (int)Type.Count; ++buffTypeIndex)
        {
            Dictionary<string, object> values = GetValues(dict, ItemPrefix + (Type)buffTypeIndex, false);
            if (values == null)
            {
                throw new Exception(string.Format("BuffManager, missing buff {0}", buffTypeIndex));
            }

            BuffInfo buffInfo = new BuffInfo((Type)buffTypeIndex);
            for (int rankDependentTypeIndex = 0; rankDependentTypeIndex < (int)RankDependentType.Count; ++rankDependentTypeIndex)
            {
                RankDependentType rankDependentType = (RankDependentType)rankDependentTypeIndex;

                object value;
                if (!values.TryGetValue(rankDependentType.ToString(), out value))
                {
                    throw new Exception(string.Format("BuffManager.LoadItems missing value {0} {1}", (Type)buffTypeIndex, rankDependentType));
                }

                string dataStr = value.ToString();
                // Empty entries are dropped, so "1,,2" gives two values and an empty string gives
                // an empty list.
                var dataArr = dataStr.Split(new []{ ',' }, StringSplitOptions.RemoveEmptyEntries);
                var dataList = dataArr.Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList();

                int maxRank = MaxLevel;
                // A non-empty list needs one value per rank from 0 to MaxLevel; with MaxLevel 10
                // it must hold 11 values. An empty list is accepted and passed on as is.
                if (dataList.Count != maxRank + 1 && dataList.Count > 0)
                {
                    throw new Exception(string.Format("BuffManager.LoadItems {0} {1}, list size is {2} but expected {3}",
                        (Type)buffTypeIndex, rankDependentType, dataList.Count, maxRank + 1));
                }

                buffInfo.SetRankDependentValues(rankDependentType, dataList);
            }

            buffInfos.Add((Type)buffTypeIndex, buffInfo);
        }

        return true;
    }

    public void Init()
    {
        SaveGameService.Instance.LoadedMultiple += OnSaveGameLoaded;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
    }

    private void OnSaveGameLoaded()
    {
        UpdateIsFeatureAvailable(false);
    }

    private void OnTotalEarnedStarsChanged(int oldTotalStars, int newTotalStars)
    {
        UpdateIsFeatureAvailable(true);
    }

    private void UpdateIsFeatureAvailable(bool raiseEvent)
    {
        // Only re-checked while locked, so once unlocked the feature stays available for the rest
        // of the session.
        if (!IsFeatureAvailable)
        {
            int currentStars = MissionsStorage.Instance.GetTotalEarnedStars();
            int unlockStars = WebConfigParams.Instance.BuffUnlockStars;
            IsFeatureAvailable = currentStars >= unlockStars;
        }
    }

    public BuffInfo GetBuffInfo(Type type)
    {
        return buffInfos[type];
    }

    public float GetBuffCoeff(Type type)
    {
        return buffInfos[type].Coeff;
    }

    public float GetBuffRankDependentValue(Type type, RankDependentType dependentType, int level = -1)
    {
        // -1 means the bus's current level.
        if (level == -1)
            level = Level;
        return buffInfos[type].GetRankDependentValue(dependentType, level);
    }

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("BuffManager.JBuffCounts", JObject.FromObject(buffStorage));
    }

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        // With no saved item the default empty object gives an empty storage.
        JObject jBuffStorage = loaderServer.LoadItem("BuffManager.JBuffCounts", new JObject());
        buffStorage = jBuffStorage.ToObject<Dictionary<Type, int>>();
    }

    public void CleanupBeforeOnLoad()
    {
        buffStorage.Clear();
    }

    public void AddBuffToStorage(Type type, int count = 1)
    {
        // None and Count are not real buffs and cannot be stored.
        if (type == Type.Count || type == Type.None) throw new Exception("Invalid type of buff to add to storage: " + type);

        int oldCount;
        // A type with no entry reads as 0.
        buffStorage.TryGetValue(type, out oldCount);
        // Negative counts remove buffs, but the total may not go below zero: with 2 stored, adding
        // -3 throws and the storage is left unchanged.
        if (oldCount + count < 0) throw new InvalidOperationException("AddBuffToStorage: " + oldCount + " + " + count);
        oldCount += count;
        buffStorage[type] = oldCount;

        if (eventItemAddedIsSuspended)
        {
            eventItemAddedWillRaiseOnResume = true;
        }
        else
        {
            BuffStorageChanged();
        }
    }

    public void SuspendEventItemAdded()
    {
        eventItemAddedIsSuspended = true;
    }

    public void ResumeEventItemAdded()
    {
        // Suspends are not counted, so a single resume ends the suspension however many times it
        // was suspended.
        if (!eventItemAddedIsSuspended) return;
        eventItemAddedIsSuspended = false;
        if (eventItemAddedWillRaiseOnResume)
        {
            eventItemAddedWillRaiseOnResume = false;
            BuffStorageChanged();
        }
    }

    public int GetBuffCount(Type type)
    {
        int result;
        // Types never added give 0 rather than throwing.
        buffStorage.TryGetValue(type, out result);
        return result;
    }

    public Type GetRandomBuffType(DropManager.RandomSeed seed = DropManager.RandomSeed.Common)
    {
        // Draws an index from DropManager with the given seed and casts it to a buff type.
        return (Type)DropManager.Instance.RandomInt(0, (int)Type.Count, seed);
    }
}
