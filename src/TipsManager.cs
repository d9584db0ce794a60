/*
 * Holds weighted tips loaded from "tip_" config entries and picks one at random for a given
 * context. It also cycles through link hints by category, remembering the last hint shown across
 * saves. The constructor runs once for the static instance and subscribes it to mission-won and
 * battle-start events. Those events switch victory hints on after a three-star win over an
 * existing three-star record, and off again when a battle starts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Fentedor;

public class TipsManager : CommonReader, SaveGame.ISaveable
{
    public class TipInfo
    {
        public TipInfo()
        {
        }

        public int Id { get; set; }

        public int Level { get; set; }

        public int Weight { get; set; }

        public string Context { get; set; }
    }

    private static TipsManager inst = new TipsManager();

    private List<TipInfo> allTips;

    /// <summary>
    /// The "tip_" prefix goes to the base reader, which calls ClearLoadedItems and LoadItem for
    /// matching entries.
    /// </summary>
    private TipsManager() : base("tip_")
    {
        this.allTips = new List<TipInfo>();
        MissionsStorage.Instance.MissionWon += this.OnMissionWon;
        Events.Instance.BattleStart += this.OnBattleStarted;
    }

    public static TipsManager Instance { get { return inst; } }

    private LinkHint.HintType LastDefeatLinkHint { get; set; }

    private bool VictoryLinkHintAvailable { get; set; }

    private bool IsLinkHintsAvailable { get { return Settings.Instance.LocalSave.IsTipsEnabled; } }

    /// <summary>
    /// Returns null when tips are disabled or when no tip has this context. Otherwise
    /// DropManager.GenerateDrop picks among the matching tips by weight, given the count, an id
    /// selector and a weight selector, and the chosen id is prefixed with "tip.".
    /// </summary>
    public string GetTipId(string context)
    {
        if (!Settings.Instance.LocalSave.IsTipsEnabled)
            return null;

        TipInfo[] tips = this.allTips.Where(tip => tip.Context == context).ToArray();
        if (tips.Length == 0)
            return null;

        List<Pair<int, TipInfo>> tipPairs = new List<Pair<int, TipInfo>>();
        foreach (TipInfo tip in tips)
        {
            tipPairs.Add(new Pair<int, TipInfo>(tip.Weight, tip));
        }
        return "tip." + DropManager.GenerateDrop(tipPairs.Count, i => tipPairs[i].Elem2.Id, i => tipPairs[i].Elem1);
    }

    public override void ClearLoadedItems()
    {
        this.allTips.Clear();
    }

    /// <summary>
    /// The id is the text after the first underscore, so "tip_42" gives 42. A non-numeric id throws
    /// instead of returning false.
    /// </summary>
    public override bool LoadItem(string unparsedKey, object value)
    {
        Dictionary<string, object> dict = ((Dictionary<string, object>)value);
        string[] keyAndId = unparsedKey.Split('_');

        TipInfo newTip = new TipInfo();
        newTip.Id = System.Convert.ToInt32(keyAndId[1]);
        if (ParseJson2Tip(newTip, dict))
        {
            this.allTips.Add(newTip);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only a missing key is caught and turns into false. A value that fails Convert.ToInt32 still
    /// throws.
    /// </summary>
    private bool ParseJson2Tip(TipInfo info, Dictionary<string, object> dict)
    {
        try
        {
            info.Level = System.Convert.ToInt32(dict["level"]);
            info.Weight = System.Convert.ToInt32(dict["probability"]);
            info.Context = dict["context"].ToString();
        }
        catch (KeyNotFoundException)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Round-robin search over all hint types, starting just after the last one shown. Example:
    /// four hints with the last at index 2 are checked at 3, 0, 1, 2. If the last hint is not
    /// found, as with none on a fresh save, the search starts at index 1. The loop stops after one
    /// full lap and returns null if nothing matches the category and is available to show.
    /// </summary>
    public LinkHint.HintTypeData GetNextLinkHint(LinkHint.HintCategory category)
    {
        if (!this.IsLinkHintsAvailable)
            return null;

        List<LinkHint.HintTypeData> hintsData = LinkHint.HintTypesData;

        if (hintsData.Count == 0)
            return null;

        if (category == LinkHint.HintCategory.victory && !this.VictoryLinkHintAvailable)
            return null;

        int currentIndex = hintsData.FindIndex((c) => c.HintDataType == this.LastDefeatLinkHint);
        if (currentIndex == -1)
        {
            Debug.LogWarning("Hint not found: " + this.LastDefeatLinkHint);
            currentIndex = 0;
        }
        
        ++currentIndex;
        if (currentIndex >= hintsData.Count)
            currentIndex = 0;

        int iStart = currentIndex;

        bool needContinue = true;
        while (needContinue)
        {
            if (hintsData[currentIndex].HintDataCategory == category && hintsData[currentIndex].IsAvailableToShow())
            {
                this.LastDefeatLinkHint = hintsData[currentIndex].HintDataType;
                return hintsData[currentIndex];
            }
            ++currentIndex;
            if (currentIndex >= hintsData.Count)
                currentIndex = 0;

            if (currentIndex == iStart)
                needContinue = false;
        }

        return null;
    }

    /// <summary>
    /// Nothing is written for none. CleanupBeforeOnLoad resets the value, so a save without this
    /// key loads as none.
    /// </summary>
    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        if (this.LastDefeatLinkHint != LinkHint.HintType.none)
            saverServer.SaveItem("TipsManager.LastDefeatLinkHint", this.LastDefeatLinkHint.ToString());
    }

    public void CleanupBeforeOnLoad()
    {
        LastDefeatLinkHint = LinkHint.HintType.none;
    }

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        string parsedValue;
        if (loaderServer.LoadItem("TipsManager.LastDefeatLinkHint", out parsedValue, string.Empty))
        {
            // Text that does not parse falls back to the none value passed in here.
            LinkHint.HintType linkHints = EnumUtils.TryParse<LinkHint.HintType>(parsedValue, LinkHint.HintType.none, true);
            this.LastDefeatLinkHint = linkHints;
        }
    }

    private void OnBattleStarted(int missionId)
    {
        this.VictoryLinkHintAvailable = false;
    }

    /// <summary>
    /// Both conditions must hold: the mission already had a three-star record and was won with
    /// three stars again.
    /// </summary>
    private void OnMissionWon(int missionId, int stars, int oldStarsRecord, int newStarsRecord)
    {
        bool wonBySuperpower = oldStarsRecord == 3;
        bool wonBy3Starts = stars == 3;
        this.VictoryLinkHintAvailable = wonBySuperpower && wonBy3Starts;
    }
}
