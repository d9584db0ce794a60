using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The battle's tuning values, read from the config keys "battleparam_&lt;name&gt;" (the prefix the
/// dead-conversion table also uses). A key missing from the config keeps the default written here.
/// Where a caller's comment gives a value, that value is the default; the others are plain values
/// chosen so a battle runs, and say so.
/// </summary>
public class BattleParams : CommonReader
{
    private static BattleParams instance = new BattleParams();

    public static BattleParams Instance
    {
        get { return instance; }
    }

    private BattleParams()
        : base("battleparam_")
    {
        SetDefaults();
    }

    /// <summary>
    /// A coroutine wait of the given number of seconds.
    /// </summary>
    public static YieldInstruction FromSeconds(float seconds)
    {
        return new WaitForSeconds(seconds);
    }

    #region Resources

    /// <summary>Water at the battle start, of WaterManager.MaxWater (100); plain value.</summary>
    public int StartingManaResource { get; private set; }
    /// <summary>Rage at the battle start, of WaterManager.MaxRage (100); plain value.</summary>
    public int StartingRageResource { get; private set; }
    /// <summary>GameController: "A gain of 50 per 10 s becomes 5".</summary>
    public float WaterGainSpeedPer10Seconds { get; private set; }
    /// <summary>Water given by each drop of the ImprovedGenerator buff; plain value.</summary>
    public int WaterBuffDropAmount { get; private set; }
    /// <summary>Seconds a dropped water pickup stays before it hides itself; plain value.</summary>
    public float TimeToAutoHideWater { get; private set; }
    /// <summary>Seconds the unit cooldowns start already elapsed; plain value.</summary>
    public float StartingCooldownSkipSeconds { get; private set; }

    #endregion

    #region Randomisation

    public bool RandomAgility { get; private set; }
    public bool RandomAggression { get; private set; }
    public bool RandomMoveSpeed { get; private set; }
    public bool RandomCritChance { get; private set; }
    /// <summary>Half-width of the random offset added once to a push resist; plain value.</summary>
    public float RandomPushResist { get; private set; }
    /// <summary>Percent chance (0..100) that a human unit spawns elite; plain value.</summary>
    public int EliteHumanChance { get; private set; }
    /// <summary>Percent chance (0..100) that an evil unit gets the rage bonus; plain value.</summary>
    public int BonusZombieRageChance { get; private set; }
    /// <summary>Rage added on the death of a unit with the rage bonus; plain value.</summary>
    public int BonusZombieRage { get; private set; }

    #endregion

    #region Zombie spawning

    /// <summary>"type chance xPercent zPercent" entries split by ';'; empty spawns none.</summary>
    public string RandomSpawnZombies { get; private set; }
    /// <summary>When set, replaces the mission's waves; empty keeps the mission's.</summary>
    public string ZombieStartGroup { get; private set; }
    /// <summary>When set, replaces the mission's density pairs; empty keeps the mission's.</summary>
    public string ZombieSpawnDensity { get; private set; }

    #endregion

    #region Rules

    /// <summary>Bullets may hit allies (Bullet.cs: "friendly fire is switched on in the settings").</summary>
    public bool FriendlyFireOn { get; private set; }
    public float ImmortalTimeAfterResurrectSeconds { get; private set; }
    /// <summary>CommonUnitBehaviour: "a debuff time of 2".</summary>
    public float UnitFreezeDebuffTime { get; private set; }
    /// <summary>Shield pool of units without the Shield ability (filled only by RestoreFullShield).</summary>
    public int ShieldSize { get; private set; }
    /// <summary>ShielderBehaviour: "shielded when ShieldRadius is 40".</summary>
    public int ShieldRadius { get; private set; }
    public OnDeadConversion DeadConversion { get; private set; }
    public float PVPReplicsCooldown { get; private set; }
    /// <summary>UnitTargeter: "a tap radius of 10 accepts squared distances up to 100"; plain value.</summary>
    public int BillManualShootTapRadius { get; private set; }
    /// <summary>"maxLootCount minAmountPerDrop maxAmountPerDrop chance" for h_austin; plain value.</summary>
    public string AustinBattleLoot { get; private set; }
    public int BanditTruckMissionId { get; private set; }
    /// <summary>BanditTruckBehaviour: "with a cooldown of 5".</summary>
    public int BanditTruckAttackCooldown { get; private set; }

    #endregion

    #region Units

    public int SwatFireChance { get; private set; }
    public int SwatFireDamage { get; private set; }
    /// <summary>TurretBehaviour: "rechargeTime 4 gives fade out 1".</summary>
    public float TurretRechargeTime { get; private set; }
    public int TurretOnReloadDamage { get; private set; }
    public int DemonBonusDmg { get; private set; }
    /// <summary>HumanChopperBehaviour: "a percent value of 0.4" (a fraction of max health).</summary>
    public float ChopperPercentForHeal { get; private set; }
    public float ChopperHealCooldown { get; private set; }
    /// <summary>PsyBehaviour: "dist 100, force 0.5 gives 50".</summary>
    public float PsyMaxPushDistance { get; private set; }
    public float PsyPushForce { get; private set; }
    public float PsyPushSpeed { get; private set; }
    public float GrenaderGrenadeCooldownSeconds { get; private set; }
    public float QueenGrenadeCooldownSeconds { get; private set; }
    public int BuilderRunSpecialSpeed { get; private set; }
    public int BuilderRunSelfDamage { get; private set; }
    public int GeneratorOnSpawnDamage { get; private set; }
    public int AlienCopRestoreHP { get; private set; }
    public float EggChargeCooldown { get; private set; }
    public float MedkitHealCount { get; private set; }
    public float MedkitHealDelaySec { get; private set; }
    public float CarolJumpRangeSqrMagnitude { get; private set; }
    public int InsectJumpDamage { get; private set; }
    public Vector3 InsectJumpColliderSize { get; private set; }
    public float CephalopodaFinalStrikeCooldown { get; private set; }
    public float CephalopodaSimpleAttackCooldown { get; private set; }
    public int CephalopodaSimpleAttackDamage { get; private set; }
    public int CephalopodaFireRepeatDamage { get; private set; }
    public int CephalopodaUltDamage { get; private set; }

    #endregion

    /// <summary>
    /// Values given by the callers' comments are marked; every other one is a plain value.
    /// </summary>
    private void SetDefaults()
    {
        StartingManaResource = 0;
        StartingRageResource = 0;
        WaterGainSpeedPer10Seconds = 50f; // comment value
        WaterBuffDropAmount = 10;
        TimeToAutoHideWater = 5f;
        StartingCooldownSkipSeconds = 0f;

        RandomAgility = true;
        RandomAggression = true;
        RandomMoveSpeed = true;
        RandomCritChance = true;
        RandomPushResist = 0.1f;
        EliteHumanChance = 5;
        BonusZombieRageChance = 5;
        BonusZombieRage = 5;

        RandomSpawnZombies = string.Empty;
        ZombieStartGroup = string.Empty;
        ZombieSpawnDensity = string.Empty;

        FriendlyFireOn = false;
        ImmortalTimeAfterResurrectSeconds = 1f;
        UnitFreezeDebuffTime = 2f; // comment value
        ShieldSize = 0;
        ShieldRadius = 40; // comment value
        DeadConversion = new OnDeadConversion();
        PVPReplicsCooldown = 3f; // the non-PvP interval FxBalloon uses
        BillManualShootTapRadius = 10; // comment value
        AustinBattleLoot = string.Empty;
        BanditTruckMissionId = -1; // no mission has this id
        BanditTruckAttackCooldown = 5; // comment value

        SwatFireChance = 10;
        SwatFireDamage = 1;
        TurretRechargeTime = 4f; // comment value
        TurretOnReloadDamage = 1;
        DemonBonusDmg = 1;
        ChopperPercentForHeal = 0.4f; // comment value
        ChopperHealCooldown = 10f;
        PsyMaxPushDistance = 100f; // comment value
        PsyPushForce = 0.5f; // comment value
        PsyPushSpeed = 100f;
        GrenaderGrenadeCooldownSeconds = 5f;
        QueenGrenadeCooldownSeconds = 5f;
        BuilderRunSpecialSpeed = 20;
        BuilderRunSelfDamage = 1;
        GeneratorOnSpawnDamage = 1;
        AlienCopRestoreHP = 10;
        EggChargeCooldown = 5f;
        MedkitHealCount = 3f;
        MedkitHealDelaySec = 1f;
        CarolJumpRangeSqrMagnitude = 2500f;
        InsectJumpDamage = 10;
        InsectJumpColliderSize = new Vector3(30f, 30f, 30f);
        CephalopodaFinalStrikeCooldown = 60f;
        CephalopodaSimpleAttackCooldown = 5f;
        CephalopodaSimpleAttackDamage = 10;
        CephalopodaFireRepeatDamage = 1;
        CephalopodaUltDamage = 50;
    }

    public override void ClearLoadedItems()
    {
        SetDefaults();
    }

    /// <summary>
    /// Every value is optional: a missing key keeps its default without a warning.
    /// </summary>
    public override bool LoadItems(Dictionary<string, object> dict)
    {
        StartingManaResource = ReadInt(dict, "startingManaResource", StartingManaResource);
        StartingRageResource = ReadInt(dict, "startingRageResource", StartingRageResource);
        WaterGainSpeedPer10Seconds = ReadFloat(dict, "waterGainSpeedPer10Seconds", WaterGainSpeedPer10Seconds);
        WaterBuffDropAmount = ReadInt(dict, "waterBuffDropAmount", WaterBuffDropAmount);
        TimeToAutoHideWater = ReadFloat(dict, "timeToAutoHideWater", TimeToAutoHideWater);
        StartingCooldownSkipSeconds = ReadFloat(dict, "startingCooldownSkipSeconds", StartingCooldownSkipSeconds);

        RandomAgility = ReadBool(dict, "randomAgility", RandomAgility);
        RandomAggression = ReadBool(dict, "randomAggression", RandomAggression);
        RandomMoveSpeed = ReadBool(dict, "randomMoveSpeed", RandomMoveSpeed);
        RandomCritChance = ReadBool(dict, "randomCritChance", RandomCritChance);
        RandomPushResist = ReadFloat(dict, "randomPushResist", RandomPushResist);
        EliteHumanChance = ReadInt(dict, "eliteHumanChance", EliteHumanChance);
        BonusZombieRageChance = ReadInt(dict, "bonusZombieRageChance", BonusZombieRageChance);
        BonusZombieRage = ReadInt(dict, "bonusZombieRage", BonusZombieRage);

        RandomSpawnZombies = ReadString(dict, "randomSpawnZombies", RandomSpawnZombies);
        ZombieStartGroup = ReadString(dict, "zombieStartGroup", ZombieStartGroup);
        ZombieSpawnDensity = ReadString(dict, "zombieSpawnDensity", ZombieSpawnDensity);

        FriendlyFireOn = ReadBool(dict, "friendlyFireOn", FriendlyFireOn);
        ImmortalTimeAfterResurrectSeconds = ReadFloat(dict, "immortalTimeAfterResurrectSeconds", ImmortalTimeAfterResurrectSeconds);
        UnitFreezeDebuffTime = ReadFloat(dict, "unitFreezeDebuffTime", UnitFreezeDebuffTime);
        ShieldSize = ReadInt(dict, "shieldSize", ShieldSize);
        ShieldRadius = ReadInt(dict, "shieldRadius", ShieldRadius);
        DeadConversion = new OnDeadConversion().Load(dict);
        PVPReplicsCooldown = ReadFloat(dict, "pvpReplicsCooldown", PVPReplicsCooldown);
        BillManualShootTapRadius = ReadInt(dict, "billManualShootTapRadius", BillManualShootTapRadius);
        AustinBattleLoot = ReadString(dict, "austinBattleLoot", AustinBattleLoot);
        BanditTruckMissionId = ReadInt(dict, "banditTruckMissionId", BanditTruckMissionId);
        BanditTruckAttackCooldown = ReadInt(dict, "banditTruckAttackCooldown", BanditTruckAttackCooldown);

        SwatFireChance = ReadInt(dict, "swatFireChance", SwatFireChance);
        SwatFireDamage = ReadInt(dict, "swatFireDamage", SwatFireDamage);
        TurretRechargeTime = ReadFloat(dict, "turretRechargeTime", TurretRechargeTime);
        TurretOnReloadDamage = ReadInt(dict, "turretOnReloadDamage", TurretOnReloadDamage);
        DemonBonusDmg = ReadInt(dict, "demonBonusDmg", DemonBonusDmg);
        ChopperPercentForHeal = ReadFloat(dict, "chopperPercentForHeal", ChopperPercentForHeal);
        ChopperHealCooldown = ReadFloat(dict, "chopperHealCooldown", ChopperHealCooldown);
        PsyMaxPushDistance = ReadFloat(dict, "psyMaxPushDistance", PsyMaxPushDistance);
        PsyPushForce = ReadFloat(dict, "psyPushForce", PsyPushForce);
        PsyPushSpeed = ReadFloat(dict, "psyPushSpeed", PsyPushSpeed);
        GrenaderGrenadeCooldownSeconds = ReadFloat(dict, "grenaderGrenadeCooldownSeconds", GrenaderGrenadeCooldownSeconds);
        QueenGrenadeCooldownSeconds = ReadFloat(dict, "queenGrenadeCooldownSeconds", QueenGrenadeCooldownSeconds);
        BuilderRunSpecialSpeed = ReadInt(dict, "builderRunSpecialSpeed", BuilderRunSpecialSpeed);
        BuilderRunSelfDamage = ReadInt(dict, "builderRunSelfDamage", BuilderRunSelfDamage);
        GeneratorOnSpawnDamage = ReadInt(dict, "generatorOnSpawnDamage", GeneratorOnSpawnDamage);
        AlienCopRestoreHP = ReadInt(dict, "alienCopRestoreHP", AlienCopRestoreHP);
        EggChargeCooldown = ReadFloat(dict, "eggChargeCooldown", EggChargeCooldown);
        MedkitHealCount = ReadFloat(dict, "medkitHealCount", MedkitHealCount);
        MedkitHealDelaySec = ReadFloat(dict, "medkitHealDelaySec", MedkitHealDelaySec);
        CarolJumpRangeSqrMagnitude = ReadFloat(dict, "carolJumpRangeSqrMagnitude", CarolJumpRangeSqrMagnitude);
        InsectJumpDamage = ReadInt(dict, "insectJumpDamage", InsectJumpDamage);
        InsectJumpColliderSize = ReadVector3(dict, "insectJumpColliderSize", InsectJumpColliderSize);
        CephalopodaFinalStrikeCooldown = ReadFloat(dict, "cephalopodaFinalStrikeCooldown", CephalopodaFinalStrikeCooldown);
        CephalopodaSimpleAttackCooldown = ReadFloat(dict, "cephalopodaSimpleAttackCooldown", CephalopodaSimpleAttackCooldown);
        CephalopodaSimpleAttackDamage = ReadInt(dict, "cephalopodaSimpleAttackDamage", CephalopodaSimpleAttackDamage);
        CephalopodaFireRepeatDamage = ReadInt(dict, "cephalopodaFireRepeatDamage", CephalopodaFireRepeatDamage);
        CephalopodaUltDamage = ReadInt(dict, "cephalopodaUltDamage", CephalopodaUltDamage);
        return true;
    }

    private int ReadInt(Dictionary<string, object> dict, string key, int defaultValue)
    {
        return Convert.ToInt32(GetPrefixedValue(dict, key, defaultValue, false), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Accepts a number or its text with either decimal separator, as the other readers do.
    /// </summary>
    private float ReadFloat(Dictionary<string, object> dict, string key, float defaultValue)
    {
        var value = GetPrefixedValue(dict, key, defaultValue, false);
        return Convert.ToSingle(value.ToString().Replace(",", "."), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Accepts true/false or a number (non-zero is true).
    /// </summary>
    private bool ReadBool(Dictionary<string, object> dict, string key, bool defaultValue)
    {
        var value = GetPrefixedValue(dict, key, defaultValue, false);
        if (value is bool)
        {
            return (bool)value;
        }

        bool result;
        if (bool.TryParse(value.ToString(), out result))
        {
            return result;
        }

        return Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0;
    }

    private string ReadString(Dictionary<string, object> dict, string key, string defaultValue)
    {
        var value = GetPrefixedValue(dict, key, defaultValue, false);
        return value == null ? string.Empty : value.ToString();
    }

    /// <summary>
    /// "x y z" separated by spaces; anything else keeps the default.
    /// </summary>
    private Vector3 ReadVector3(Dictionary<string, object> dict, string key, Vector3 defaultValue)
    {
        object value;
        if (!TryGetDictionaryValue(dict, ItemPrefix + key, out value) || value == null)
        {
            return defaultValue;
        }

        var tokens = value.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length != 3)
        {
            Debug.LogWarning("Config. Expected 3 numbers at " + ItemPrefix + key);
            return defaultValue;
        }

        return new Vector3(
            Convert.ToSingle(tokens[0].Replace(",", "."), CultureInfo.InvariantCulture),
            Convert.ToSingle(tokens[1].Replace(",", "."), CultureInfo.InvariantCulture),
            Convert.ToSingle(tokens[2].Replace(",", "."), CultureInfo.InvariantCulture));
    }
}
