using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One campaign mission as read from the config by MissionsStorage.ParseJson2Mission: the
/// battle's waves, base, backgrounds, weather, rewards and the objects placed on its road.
/// </summary>
public class MissionInfo
{
    public enum WeatherTypes
    {
        None = 0,
        Rain = 1,
        Sandstorm = 2
    }

    /// <summary>
    /// An object placed on the battle road: a prefab name and its x/z position.
    /// </summary>
    public class MissionObject
    {
        public string Name { get; set; }
        public int X { get; set; }
        public int Z { get; set; }

        /// <summary>
        /// Reads the config's "missionObjects": null gives an empty list; a string holds entries
        /// "Name x z" separated by ';'; a list holds either such strings or dictionaries with
        /// "name", "x" and "z".
        /// </summary>
        public static List<MissionObject> Parse(object value)
        {
            var result = new List<MissionObject>();
            if (value == null)
            {
                return result;
            }

            var text = value as string;
            if (text != null)
            {
                foreach (var entry in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parsed = ParseEntry(entry);
                    if (parsed != null)
                    {
                        result.Add(parsed);
                    }
                }
                return result;
            }

            var list = value as IEnumerable;
            if (list == null)
            {
                throw new FormatException("missionObjects: unexpected value " + value);
            }
            foreach (var item in list)
            {
                var dict = item as IDictionary<string, object>;
                MissionObject parsed;
                if (dict != null)
                {
                    parsed = new MissionObject
                    {
                        Name = dict["name"].ToString(),
                        X = Convert.ToInt32(dict["x"]),
                        Z = Convert.ToInt32(dict["z"]),
                    };
                }
                else
                {
                    parsed = ParseEntry(Convert.ToString(item));
                }
                if (parsed != null)
                {
                    result.Add(parsed);
                }
            }
            return result;
        }

        private static MissionObject ParseEntry(string entry)
        {
            var parts = entry.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }
            if (parts.Length != 3)
            {
                throw new FormatException("missionObjects: expected \"Name x z\", found \"" + entry + "\"");
            }
            return new MissionObject
            {
                Name = parts[0],
                X = Convert.ToInt32(parts[1]),
                Z = Convert.ToInt32(parts[2]),
            };
        }
    }

    /// <summary>
    /// The optional extra car of a mission; a zero position means the mission has none.
    /// </summary>
    public class ExtraCar
    {
        public string Name { get; set; }
        public Vector3 Position { get; set; }
        public string ExtraWave { get; set; }
        public string ExtraReward { get; set; }
    }

    public MissionInfo()
    {
        ExtraCarInfo = new ExtraCar { Name = string.Empty, Position = Vector3.zero, ExtraWave = string.Empty, ExtraReward = string.Empty };
        MissionObjects = new List<MissionObject>();
        RewardItems = string.Empty;
        Weather = string.Empty;
    }

    public int Id { get; set; }
    public int SetId { get; set; }
    public bool IsAdditional { get; set; }
    public string BackgroundName { get; set; }
    public string ForegroundName { get; set; }

    /// <summary>
    /// Health of the zombies' base.
    /// </summary>
    public uint HP { get; set; }

    public string InBattleReward { get; set; }
    public int MissionComplexity { get; set; }
    public int UnlockStars { get; set; }

    public int WaterDropInterval { get; set; }
    public int WaterPerDrop { get; set; }

    public int FirstCoins { get; set; }
    public int NextCoins { get; set; }
    public int FirstXP { get; set; }
    public int NextXP { get; set; }

    /// <summary>
    /// "itemId chance;itemId chance;..." (see MissionsStorage.PossibleMissionReward).
    /// </summary>
    public string RewardItems { get; set; }

    public string ZombieStartWave { get; set; }
    public string SpawnUnderTheRoad { get; set; }
    public string ZombieMainWave { get; set; }
    public string ZombieFinalWave { get; set; }
    public string ZombieSpawnDensity { get; set; }
    public int MissionTimeSeconds { get; set; }
    public int NoiseLevel { get; set; }
    public string NoiseDeck { get; set; }

    /// <summary>
    /// The raw "weather" value; its first word names WeatherType, the rest tunes the effect.
    /// </summary>
    public string Weather { get; set; }
    public WeatherTypes WeatherType { get; set; }

    public Color? CameraOverlayColor { get; set; }

    public ExtraCar ExtraCarInfo { get; set; }

    public List<MissionObject> MissionObjects { get; set; }

    public bool MainWaveHasBandits { get; private set; }

    /// <summary>
    /// Looks for bandits in the main wave; call after ZombieMainWave changes.
    /// </summary>
    public void UpdateMainWaveHasBandits()
    {
        var deck = Spawner.ParseDeckFromString(ZombieMainWave);
        MainWaveHasBandits = deck != null &&
            deck.Any(item => item.Type == DeckItem.ItemType.Creature && UnitsManager.IsBandit(item.CreatureType));
    }

    /// <summary>
    /// The fixed reward of a win: the first win pays FirstCoins/FirstXP, later wins NextCoins/NextXP.
    /// </summary>
    public QuestReward GetReward(bool isFirstWin)
    {
        var reward = new QuestReward();
        reward.Currencies[InGameCurrencies.Coins] = isFirstWin ? FirstCoins : NextCoins;
        reward.XP = isFirstWin ? FirstXP : NextXP;
        return reward;
    }
}
