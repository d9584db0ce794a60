/*
 * Keeps a register of live units in three sets, one per team (left, right and neutral), and relays
 * each registered unit's events through its own events. RegisterUnit puts a unit in the set for
 * its team and raises that team's Added event. The constructor hooks OnUnitAdded to all three
 * Added events, so each newly added unit has its attack, death, freeze and animation events
 * forwarded. RegisterUnit also sets HumanUnitHired for some unit types. KillFightingUnits deals
 * lethal damage to every non-base unit that is still alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitRegister : IUnitRegister
{
    /// <summary>
    /// Sets give one entry per unit. Add and Remove return false on duplicates or missing units,
    /// and the Added/Removed events depend on that result.
    /// </summary>
    HashSet<ICommonBehaviour> leftUnits = new HashSet<ICommonBehaviour>();
    HashSet<ICommonBehaviour> rightUnits = new HashSet<ICommonBehaviour>();
    HashSet<ICommonBehaviour> neutralUnits = new HashSet<ICommonBehaviour>();
    HashSet<MedkitBehaviour> medkits = new HashSet<MedkitBehaviour>();

    public UnitRegister()
    {
        LeftUnitAdded += OnUnitAdded;
        RightUnitAdded += OnUnitAdded;
        NeutralUnitAdded += OnUnitAdded;
    }

    #region Events

    /// <summary>
    /// Each event starts with an empty delegate, so raising it needs no null check even when
    /// nothing is subscribed.
    /// </summary>
    public event Action<ICommonBehaviour> LeftUnitAdded = delegate { };

    public event Action<ICommonBehaviour> LeftUnitRemoved = delegate { };

    public event Action<ICommonBehaviour> RightUnitAdded = delegate { };

    public event Action<ICommonBehaviour> RightUnitRemoved = delegate { };

    public event Action<ICommonBehaviour> NeutralUnitAdded = delegate { };

    public event Action<ICommonBehaviour> NeutralUnitRemoved = delegate { };

    public event Action<ICommonBehaviour> UnitDied = delegate { };

    public event Action<ICommonBehaviour> UnitFreezeChanged = delegate { };

    public event Action<ICommonBehaviour> UnitRemoved = delegate { };

    public event CommonBehaviour.AnimationChangedDelegate AnimationChanged = delegate { };

    public event WasAttackedDelegate UnitWasAttacked = delegate { };

    #endregion

    /// <summary>
    /// Once set to true, nothing in this class sets it back to false.
    /// </summary>
    public bool HumanUnitHired { get; set; }

    public IEnumerable<ICommonBehaviour> LeftUnits
    {
        get { return leftUnits; }
    }

    public IEnumerable<ICommonBehaviour> RightUnits
    {
        get { return rightUnits; }
    }

    public IEnumerable<ICommonBehaviour> NeutralUnits
    {
        get { return neutralUnits; }
    }

    public HashSet<MedkitBehaviour> Medkits
    {
        get { return medkits; }
    }

    /// <summary>
    /// Lazily yields left, then right, then neutral units from the live sets, so the sets must not
    /// be changed while this is being enumerated.
    /// </summary>
    public IEnumerable<ICommonBehaviour> Units
    {
        get
        {
            foreach (ICommonBehaviour behaviour in leftUnits)
                yield return behaviour;
            foreach (ICommonBehaviour behaviour in rightUnits)
                yield return behaviour;
            foreach (ICommonBehaviour behaviour in neutralUnits)
                yield return behaviour;
        }
    }

    /// <summary>
    /// The non-base units are first copied into a list. This lets the set change while the kills
    /// run without breaking the enumeration. The cast throws InvalidCastException if an entry is
    /// not a CommonBehaviour.
    /// </summary>
    static void KillFightingUnits(HashSet<ICommonBehaviour> set)
    {
        var units = new List<CommonBehaviour>();
        foreach (ICommonBehaviour unit in set)
        {
            var common = (CommonBehaviour)unit;
            if (common.Type == UnitType.Base)
                continue;
            units.Add(common);
        }

        foreach (CommonBehaviour unit in units)
        {
            // Entries that compare equal to null at this point are skipped.
            if (unit == null)
                continue;
            if (!unit.IsDead)
                KillUnit(set, unit);
        }
    }

    /// <summary>
    /// Kills a unit by attacking it with int.MaxValue melee damage and no dealer. If the unit is no
    /// longer in the set, it only logs a warning.
    /// </summary>
    static void KillUnit(HashSet<ICommonBehaviour> set, ICommonBehaviour unit)
    {
        if (set.Contains(unit))
        {
            var asCommon = unit as CommonBehaviour;
            if (asCommon != null)
            {
                // Random.Range with int arguments excludes the upper bound, so it returns 0 or 1,
                // which gives a hit direction of -1 or 1.
                int direction = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
                AttackManager.DoAttack(null, asCommon, int.MaxValue, DamageType.Melee, direction, null);
            }
        }
        else
        {
            Debug.LogWarning("Unit not found " + unit);
        }
    }

    public void RegisterUnit(CommonBehaviour unit)
    {
        // Any team other than Left or Right, including Neutral, goes to the neutral set.
        if (unit.Team == UnitTeam.Left)
            RegisterLeftTeamUnit(unit);
        else if (unit.Team == UnitTeam.Right)
            RegisterRightTeamUnit(unit);
        else
            RegisterNeutralTeamUnit(unit);


        // The hire check runs even when the add above returned false for a unit that is already
        // registered. Barrels that are buff or mission objects, and units whose template has the
        // SilentKill ability, never set the flag.
        bool isBase = UnitsManager.IsBase(unit.CreatureType);
        if (!isBase &&
            UnitsManager.IsHumanPersonOrItem(unit.CreatureType))
        {
            var barrel = unit as BarrelBehaviour;
            if (barrel != null)
            {
                if (barrel.IsBuffObject || barrel.IsMissionObject)
                    return;
            }

            bool canIgnoreUnitsHiring =
                UnitAbilitiesManager.Instance.GetAbilitiesForUnit(unit.Creature.Template)
                    .Any(o => o.Id == UnitAbilitiesManager.AbilityId.SilentKill);

            if (!canIgnoreUnitsHiring)
                HumanUnitHired = true;
        }
    }

    public void UnregisterUnit(CommonBehaviour unit)
    {
        // The unit is looked up only in the set for its current Team. UnitRemoved is raised after
        // the team-specific Removed event, and only if a set actually held the unit.
        bool removed = false;

        if (unit.Team == UnitTeam.Left)
            removed = UnregisterLeftTeamUnit(unit);
        else if (unit.Team == UnitTeam.Right)
            removed = UnregisterRightTeamUnit(unit);
        else
            removed = UnregisterNeutralTeamUnit(unit);

        if (removed)
            UnitRemoved(unit);
    }

    void RegisterLeftTeamUnit(ICommonBehaviour unit)
    {
        if (RegisterUnit(leftUnits, unit))
            LeftUnitAdded(unit);
    }

    void RegisterRightTeamUnit(ICommonBehaviour unit)
    {
        if (RegisterUnit(rightUnits, unit))
            RightUnitAdded(unit);
    }

    void RegisterNeutralTeamUnit(ICommonBehaviour unit)
    {
        if (RegisterUnit(neutralUnits, unit))
            NeutralUnitAdded(unit);
    }

    /// <summary>
    /// Throws before adding when Type is None. Returns false for a duplicate, so the Added event
    /// and the OnUnitAdded subscriptions happen only once per unit.
    /// </summary>
    bool RegisterUnit(HashSet<ICommonBehaviour> set, ICommonBehaviour unit)
    {
        if (unit.Type == UnitType.None)
            throw new InvalidOperationException("UnitType not set");

        return set.Add(unit);
    }

    bool UnregisterLeftTeamUnit(ICommonBehaviour unit)
    {
        if (leftUnits.Remove(unit))
        {
            LeftUnitRemoved(unit);
            return true;
        }
        return false;
    }

    bool UnregisterRightTeamUnit(ICommonBehaviour unit)
    {
        if (rightUnits.Remove(unit))
        {
            RightUnitRemoved(unit);
            return true;
        }
        return false;
    }

    bool UnregisterNeutralTeamUnit(ICommonBehaviour unit)
    {
        if (neutralUnits.Remove(unit))
        {
            NeutralUnitRemoved(unit);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs for units added to any of the three teams. These handlers are not detached when a unit
    /// is unregistered.
    /// </summary>
    void OnUnitAdded(ICommonBehaviour unit)
    {
        unit.WasAttacked += OnUnitWasAttacked;
        unit.Died += OnUnitDied;
        unit.FreezeEffectChanged += OnUnitFreezeChanged;
        unit.AnimationChanged += OnAnimationChanged;
    }

    void OnAnimationChanged(ICommonBehaviour behaviour, int animationHash)
    {
        if (AnimationChanged != null)
            AnimationChanged(behaviour, animationHash);
    }

    void OnUnitFreezeChanged(ICommonBehaviour unit)
    {
        UnitFreezeChanged(unit);
    }

    void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
    {
        UnitWasAttacked(dealer, attacked, damage, dmgType, dmgDirX, options);
    }

    /// <summary>
    /// The disintegrated flag is dropped, and listeners receive only the unit.
    /// </summary>
    void OnUnitDied(ICommonBehaviour unit, bool disintegrated)
    {
        UnitDied(unit);
    }

    public void KillFightingUnits()
    {
        KillFightingUnits(leftUnits);
        KillFightingUnits(rightUnits);
        KillFightingUnits(neutralUnits);
    }

    /// <summary>
    /// Returns the live set itself rather than a copy. Any team value other than Left or Right
    /// returns the neutral set.
    /// </summary>
    public IEnumerable<ICommonBehaviour> GetUnits(UnitTeam team)
    {
        if (team == UnitTeam.Left)
            return leftUnits;
        if (team == UnitTeam.Right)
            return rightUnits;
        return neutralUnits;
    }

    /// <summary>
    /// Concat is lazy, so the sets are read when the result is enumerated. For example, Left yields
    /// the right units and then the neutral units. A team value outside the three throws
    /// UnityException.
    /// </summary>
    public IEnumerable<ICommonBehaviour> GetUnitsForOtherTeam(UnitTeam team)
    {
        if (team == UnitTeam.Left)
            return GetUnits(UnitTeam.Right).Concat(GetUnits(UnitTeam.Neutral));
        if (team == UnitTeam.Right)
            return GetUnits(UnitTeam.Left).Concat(GetUnits(UnitTeam.Neutral));
        if (team == UnitTeam.Neutral)
            return GetUnits(UnitTeam.Left).Concat(GetUnits(UnitTeam.Right));
        throw new UnityException();
    }
}
