using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;

/// <summary>
/// Represents save data, which is used to recreate game state.
/// </summary>
public class SaveData
{
    /// <summary>
    /// Constructs a new SaveData instance from a JSON object.
    /// </summary>
    /// <param name="jobject">The JSON object containing save data.</param>
    public SaveData(JObject jobject)
    {
        this.LoadFromJson(jobject);
    }

    /// <summary>
    /// Gets the amount of coins.
    /// </summary>
    public int Coins { get; private set; }

    /// <summary>
    /// Percent of rank completion, e.g., how much current rank XP fills out its limit.
    /// </summary>
    private float rankPercent;
    public float RankPercent
    {
        get { return this.rankPercent; }
        set { this.rankPercent = value; }
    }

    /// <summary>
    /// Gets or sets the player's level.
    /// </summary>
    private int playerLevel;
    public int PlayerLevel
    {
        get { return this.playerLevel; }
        set { this.playerLevel = value; }
    }

    /// <summary>
    /// Gets the total number of stars obtained.
    /// </summary>
    public int Stars { get; private set; }

    /// <summary>
    /// Gets the number of missions completed.
    /// </summary>
    public int Missions { get; private set; }

    /// <summary>
    /// Gets the number of units owned.
    /// </summary>
    public int Units { get; private set; }

    /// <summary>
    /// Loads save data from a JSON object.
    /// </summary>
    /// <param name="jobject">The JSON object containing save data.</param>
    private void LoadFromJson(JObject jobject)
    {
        SaveGame.SaveGameJsonLoader loader = SaveGame.SaveGameJsonLoader.FromJsonObject(jobject);

        // Missing keys default to 0 coins, stars and xp.
        this.Coins = loader.LoadItem("MoneyManager.coins_acc", 0);

        // Each "Missions.Stars." key counts as one mission and adds its stars; e.g. keys with 3
        // and 1 give Missions 2, Stars 4.
        IEnumerable<string> missions = jobject.Properties()
            .Where(p => p.Name.StartsWith("Missions.Stars.", StringComparison.Ordinal))
            .Select(p => p.Name);

        foreach (string key in missions)
        {
            int stars = loader.LoadItem(key, 0);
            this.Stars += stars;
            this.Missions += 1;
        }

        // The claimed-units key must be present; units are space-separated ids, and repeated
        // spaces are skipped, so "A  B" counts 2.
        JToken units = jobject["UnitsManager.ClaimedUnits"];
        IEnumerable<string> unitsList = units.Value<string>().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        this.Units = unitsList.Count();

        int xp = loader.LoadItem("RankStorage.xp", 0);
        // Level and fill percent are derived from raw xp by RankStorage and written straight into
        // the backing fields.
        RankStorage.Instance.GetPlayerXpInfo(xp, out this.rankPercent, out this.playerLevel);
    }
}
