using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Morale of the battle's units. Every unit has its own morale (MoraleInitial) and an aura
/// (MoraleAura) that reaches MoraleAuraLeft to its left and MoraleAuraRight to its right along x.
/// A unit's morale is its own minus the auras of the enemies that reach it, and minus the auras of
/// the teammates that reach it when those are teammate debuffers (saw, berserker, queen). Below
/// zero the unit gets the morale debuff (less agility and aggression); back at zero or above it
/// loses it. The morale is worked out every UpdateEveryTicks fixed updates (a plain value).
/// </summary>
public class MoraleV2Manager
{
    public const int UpdateEveryTicks = 10;

    public interface IMoraleEntity
    {
        int MoralePosition { get; }
        int MoraleInitial { get; }
        int MoraleAura { get; }
        int MoraleAuraLeft { get; }
        int MoraleAuraRight { get; }
        bool IsTeammatesDebuffer { get; }
        void ApplyMoraleDebuff(bool applyDebuff);
    }

    private readonly UnitRegister unitRegister;
    private readonly List<IMoraleEntity> entities = new List<IMoraleEntity>();
    private readonly HashSet<IMoraleEntity> debuffed = new HashSet<IMoraleEntity>();

    public MoraleV2Manager(UnitRegister unitRegister)
    {
        this.unitRegister = unitRegister;
        unitRegister.LeftUnitAdded += OnUnitAdded;
        unitRegister.RightUnitAdded += OnUnitAdded;
        unitRegister.NeutralUnitAdded += OnUnitAdded;
        unitRegister.UnitRemoved += OnUnitRemoved;
        unitRegister.UnitDied += OnUnitRemoved;
        foreach (var unit in unitRegister.Units)
        {
            OnUnitAdded(unit);
        }
    }

    /// <summary>
    /// The morale the unit has now, or its own morale when it is not tracked.
    /// </summary>
    public int GetMorale(IMoraleEntity entity)
    {
        var unit = entity as ICommonBehaviour;
        int morale = entity.MoraleInitial;
        if (unit == null)
        {
            return morale;
        }

        foreach (var other in entities)
        {
            if (ReferenceEquals(other, entity))
            {
                continue;
            }

            var otherUnit = other as ICommonBehaviour;
            if (otherUnit == null || otherUnit.IsDead)
            {
                continue;
            }

            bool sameTeam = otherUnit.Team == unit.Team;
            if (sameTeam && !other.IsTeammatesDebuffer)
            {
                continue;
            }

            int distance = entity.MoralePosition - other.MoralePosition;
            bool reached = distance < 0
                ? -distance <= other.MoraleAuraLeft
                : distance <= other.MoraleAuraRight;
            if (reached)
            {
                morale -= other.MoraleAura;
            }
        }

        return morale;
    }

    public void Update(int tick)
    {
        if (tick % UpdateEveryTicks != 0)
        {
            return;
        }

        foreach (var entity in entities)
        {
            var unit = entity as ICommonBehaviour;
            if (unit == null || unit.IsDead)
            {
                continue;
            }

            bool needDebuff = GetMorale(entity) < 0;
            bool hasDebuff = debuffed.Contains(entity);
            if (needDebuff == hasDebuff)
            {
                continue;
            }

            if (needDebuff)
            {
                debuffed.Add(entity);
            }
            else
            {
                debuffed.Remove(entity);
            }
            entity.ApplyMoraleDebuff(needDebuff);
        }
    }

    public void Dispose()
    {
        unitRegister.LeftUnitAdded -= OnUnitAdded;
        unitRegister.RightUnitAdded -= OnUnitAdded;
        unitRegister.NeutralUnitAdded -= OnUnitAdded;
        unitRegister.UnitRemoved -= OnUnitRemoved;
        unitRegister.UnitDied -= OnUnitRemoved;
        entities.Clear();
        debuffed.Clear();
    }

    private void OnUnitAdded(ICommonBehaviour unit)
    {
        var entity = unit as IMoraleEntity;
        if (entity != null && !entities.Contains(entity))
        {
            entities.Add(entity);
        }
    }

    private void OnUnitRemoved(ICommonBehaviour unit)
    {
        var entity = unit as IMoraleEntity;
        if (entity != null)
        {
            entities.Remove(entity);
            debuffed.Remove(entity);
        }
    }
}
