using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Single values of the remote config, each under "param_" + its name. A value the config lacks
/// keeps its default (with a warning); durations are given in seconds unless the name says
/// otherwise.
/// </summary>
public class WebConfigParams : CommonReader
{
    private static WebConfigParams instance = new WebConfigParams();

    public static WebConfigParams Instance
    {
        get { return instance; }
    }

    private WebConfigParams()
        : base("param_")
    {
        ClearLoadedItems();
    }

    #region Stamina

    /// <summary>
    /// Stamina a main-campaign battle costs.
    /// </summary>
    public int StaminaSpendBattle { get; private set; }

    /// <summary>
    /// Stamina a side (additional) mission costs.
    /// </summary>
    public int StaminaSpendSideBattle { get; private set; }

    /// <summary>
    /// Stamina spent to open a map tile.
    /// </summary>
    public int StaminaSpendTile { get; private set; }

    /// <summary>
    /// Stamina one accepted Facebook gift gives; callers divide by it, so it is at least 1.
    /// </summary>
    public int StaminaPerFacebookRequest { get; private set; }

    /// <summary>
    /// Seller price of one stamina point.
    /// </summary>
    public int StaminaSellerPricePerOne { get; private set; }

    #endregion

    #region Features unlocked by stars or rank

    public int VideoUnlockStars { get; private set; }

    public int TimeBoxesUnlockStars { get; private set; }

    public int KTPlayUnlockStars { get; private set; }

    public int WeeklyEventsUnlockStars { get; private set; }

    /// <summary>
    /// Stars needed for the roulette (the name keeps the config key's spelling).
    /// </summary>
    public int RouletteUnlockStrars { get; private set; }

    public int BuffUnlockStars { get; private set; }

    public int RankToUnlockUnitReset { get; private set; }

    public int ValuePacksMinRank { get; private set; }

    #endregion

    #region Video ads

    /// <summary>
    /// Weight of Unity Ads when a provider is picked; 0 turns it off.
    /// </summary>
    public int AdWeightUnityAds { get; private set; }

    /// <summary>
    /// Least time between two victory ad breaks; the config gives it in minutes.
    /// </summary>
    public TimeSpan AdVictoryBreakCooldownMinutes { get; private set; }

    /// <summary>
    /// Stamina at or below which the stamina video is offered.
    /// </summary>
    public int VideoLowStamina { get; private set; }

    /// <summary>
    /// Rewards in QuestReward.Parse text form.
    /// </summary>
    public string VideoStaminaReward { get; private set; }

    public string VideoCoinsReward { get; private set; }

    public string VideoCoinsRewardBonus { get; private set; }

    public string VideoRewardFirstThreeStars { get; private set; }

    public string VideoRewardFirstVictory { get; private set; }

    public TimeSpan VideoCoinsCooldown { get; private set; }

    public int VideoCoinsMaxRewardsInARow { get; private set; }

    /// <summary>
    /// Time-box skip videos allowed before VideoBoxCooldown applies.
    /// </summary>
    public int VideoBoxCountView { get; private set; }

    public TimeSpan VideoBoxCooldown { get; private set; }

    #endregion

    #region Cross promotion

    public TimeSpan CrossPromoDA_Cooldown { get; private set; }

    public int CrossPromoDA_Stars { get; private set; }

    #endregion

    #region Weekly events

    /// <summary>
    /// How long before the end of an event phase the "soon completed" notification fires.
    /// </summary>
    public TimeSpan WeeklyEventSoonToBeCompleted { get; private set; }

    /// <summary>
    /// Least time between two unforced requests of the event top.
    /// </summary>
    public TimeSpan WeeklyEventsTopRequestCooldown { get; private set; }

    #endregion

    #region Other

    /// <summary>
    /// Coins for crafting from three common or three rare items.
    /// </summary>
    public int CraftCostCommonItem { get; private set; }

    public int CraftCostRareItem { get; private set; }

    /// <summary>
    /// Space-separated ids of the boss missions.
    /// </summary>
    public string BossMissions { get; private set; }

    /// <summary>
    /// Address of the downloadable localization; empty means none.
    /// </summary>
    public string L10nUrl { get; private set; }

    /// <summary>
    /// Sets shown as "coming soon" after the playable ones.
    /// </summary>
    public SetManager.ComingSoonSets ComingSoonSets { get; private set; }

    /// <summary>
    /// Percent chance that a first launch requests the AB-testing config; 0 turns AB testing off.
    /// </summary>
    public int WebConfigABTestChance { get; private set; }

    #endregion

    public override void ClearLoadedItems()
    {
        // Plain defaults for a config that lacks a value.
        StaminaSpendBattle = 5;
        StaminaSpendSideBattle = 3;
        StaminaSpendTile = 1;
        StaminaPerFacebookRequest = 1;
        StaminaSellerPricePerOne = 1;

        VideoUnlockStars = 0;
        TimeBoxesUnlockStars = 0;
        KTPlayUnlockStars = 0;
        WeeklyEventsUnlockStars = 0;
        RouletteUnlockStrars = 0;
        BuffUnlockStars = 0;
        RankToUnlockUnitReset = 0;
        ValuePacksMinRank = 0;

        AdWeightUnityAds = 0;
        AdVictoryBreakCooldownMinutes = TimeSpan.Zero;
        VideoLowStamina = 0;
        VideoStaminaReward = string.Empty;
        VideoCoinsReward = string.Empty;
        VideoCoinsRewardBonus = string.Empty;
        VideoRewardFirstThreeStars = string.Empty;
        VideoRewardFirstVictory = string.Empty;
        VideoCoinsCooldown = TimeSpan.Zero;
        VideoCoinsMaxRewardsInARow = 1;
        VideoBoxCountView = 1;
        VideoBoxCooldown = TimeSpan.Zero;

        CrossPromoDA_Cooldown = TimeSpan.Zero;
        CrossPromoDA_Stars = 0;

        WeeklyEventSoonToBeCompleted = TimeSpan.Zero;
        WeeklyEventsTopRequestCooldown = TimeSpan.Zero;

        CraftCostCommonItem = 0;
        CraftCostRareItem = 0;
        BossMissions = string.Empty;
        L10nUrl = string.Empty;
        ComingSoonSets = SetManager.ComingSoonSets.Load(null);
        WebConfigABTestChance = 0;
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        StaminaSpendBattle = GetInt(dict, "StaminaSpendBattle", StaminaSpendBattle);
        StaminaSpendSideBattle = GetInt(dict, "StaminaSpendSideBattle", StaminaSpendSideBattle);
        StaminaSpendTile = GetInt(dict, "StaminaSpendTile", StaminaSpendTile);
        StaminaPerFacebookRequest = Math.Max(1, GetInt(dict, "StaminaPerFacebookRequest", StaminaPerFacebookRequest));
        StaminaSellerPricePerOne = GetInt(dict, "StaminaSellerPricePerOne", StaminaSellerPricePerOne);

        VideoUnlockStars = GetInt(dict, "VideoUnlockStars", VideoUnlockStars);
        TimeBoxesUnlockStars = GetInt(dict, "TimeBoxesUnlockStars", TimeBoxesUnlockStars);
        KTPlayUnlockStars = GetInt(dict, "KTPlayUnlockStars", KTPlayUnlockStars);
        WeeklyEventsUnlockStars = GetInt(dict, "WeeklyEventsUnlockStars", WeeklyEventsUnlockStars);
        RouletteUnlockStrars = GetInt(dict, "RouletteUnlockStrars", RouletteUnlockStrars);
        BuffUnlockStars = GetInt(dict, "BuffUnlockStars", BuffUnlockStars);
        RankToUnlockUnitReset = GetInt(dict, "RankToUnlockUnitReset", RankToUnlockUnitReset);
        ValuePacksMinRank = GetInt(dict, "ValuePacksMinRank", ValuePacksMinRank);

        AdWeightUnityAds = GetInt(dict, "AdWeightUnityAds", AdWeightUnityAds);
        AdVictoryBreakCooldownMinutes = TimeSpan.FromMinutes(GetDouble(dict, "AdVictoryBreakCooldownMinutes", AdVictoryBreakCooldownMinutes.TotalMinutes));
        VideoLowStamina = GetInt(dict, "VideoLowStamina", VideoLowStamina);
        VideoStaminaReward = GetString(dict, "VideoStaminaReward", VideoStaminaReward);
        VideoCoinsReward = GetString(dict, "VideoCoinsReward", VideoCoinsReward);
        VideoCoinsRewardBonus = GetString(dict, "VideoCoinsRewardBonus", VideoCoinsRewardBonus);
        VideoRewardFirstThreeStars = GetString(dict, "VideoRewardFirstThreeStars", VideoRewardFirstThreeStars);
        VideoRewardFirstVictory = GetString(dict, "VideoRewardFirstVictory", VideoRewardFirstVictory);
        VideoCoinsCooldown = GetSeconds(dict, "VideoCoinsCooldown", VideoCoinsCooldown);
        VideoCoinsMaxRewardsInARow = GetInt(dict, "VideoCoinsMaxRewardsInARow", VideoCoinsMaxRewardsInARow);
        VideoBoxCountView = GetInt(dict, "VideoBoxCountView", VideoBoxCountView);
        VideoBoxCooldown = GetSeconds(dict, "VideoBoxCooldown", VideoBoxCooldown);

        CrossPromoDA_Cooldown = GetSeconds(dict, "CrossPromoDA_Cooldown", CrossPromoDA_Cooldown);
        CrossPromoDA_Stars = GetInt(dict, "CrossPromoDA_Stars", CrossPromoDA_Stars);

        WeeklyEventSoonToBeCompleted = GetSeconds(dict, "WeeklyEventSoonToBeCompleted", WeeklyEventSoonToBeCompleted);
        WeeklyEventsTopRequestCooldown = GetSeconds(dict, "WeeklyEventsTopRequestCooldown", WeeklyEventsTopRequestCooldown);

        CraftCostCommonItem = GetInt(dict, "CraftCostCommonItem", CraftCostCommonItem);
        CraftCostRareItem = GetInt(dict, "CraftCostRareItem", CraftCostRareItem);
        BossMissions = GetString(dict, "BossMissions", BossMissions);
        L10nUrl = GetString(dict, "L10nUrl", L10nUrl);
        ComingSoonSets = SetManager.ComingSoonSets.Load(GetPrefixedValue(dict, "ComingSoonSets", null));
        WebConfigABTestChance = GetInt(dict, "WebConfigABTestChance", WebConfigABTestChance);

        return true;
    }

    private int GetInt(Dictionary<string, object> dict, string key, int defaultValue)
    {
        return Convert.ToInt32(GetPrefixedValue(dict, key, defaultValue), CultureInfo.InvariantCulture);
    }

    private double GetDouble(Dictionary<string, object> dict, string key, double defaultValue)
    {
        return Convert.ToDouble(GetPrefixedValue(dict, key, defaultValue), CultureInfo.InvariantCulture);
    }

    private string GetString(Dictionary<string, object> dict, string key, string defaultValue)
    {
        object value = GetPrefixedValue(dict, key, defaultValue);
        return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private TimeSpan GetSeconds(Dictionary<string, object> dict, string key, TimeSpan defaultValue)
    {
        return TimeSpan.FromSeconds(GetDouble(dict, key, defaultValue.TotalSeconds));
    }
}
