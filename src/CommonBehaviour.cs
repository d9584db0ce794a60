/*
 * Abstract Unity component that gives every battle unit one shared surface: its position read from
 * the transform, bounds centred on that position, a team set by Init, damage resistances looked up
 * on the creature's template, a frozen state, and events for attacks, death, freeze changes and
 * animation clip changes. Subclasses supply Scale and Creature and override the virtual hooks.
 * Moving a unit through XZ and calling Init both re-run the clickable-zone check on
 * PositionChecker.
 */
using System;
using Pangolin.Unit;
using UnityEngine;
using Assets.Scripts;
using Assets.Scripts.Battle;

public interface ICommonBehaviour : IBounds {
    event WasAttackedDelegate WasAttacked;
    event Action<ICommonBehaviour, bool> Died;
    event Action<ICommonBehaviour> FreezeEffectChanged;
    event CommonBehaviour.AnimationChangedDelegate AnimationChanged;

    Vector3 XYZ { get; set; }
    Vector2 XZ { get; set; }
    /// <summary>
    /// Width and Depth are full extents; CommonBehaviour centres them on the position to derive
    /// Left, Right, Front and Back.
    /// </summary>
    float Width { get; }
    float Depth { get; }
    bool CanBurn { get; }

    Vector3 Scale { get; set; }

    CreatureInstance Creature { get; }
    CreatureTemplate.CreatureType CreatureType { get; }
    UnitType Type { get; set; }

    bool IsDead { get; }
    bool IsFrozen { get; }

    UnitTeam Team { get; }

    float GetResist(DamageType dmgType);
    float GetAntiResist(DamageType dmgType);

    int GetAttackFreeze(DamageType damageType);
    void SetFreezeEffect(bool isFreezeActive);

    void Destroy();
    /// <summary>
    /// The base implementation only raises WasAttacked and returns false.
    /// </summary>
    bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options);
    void Heal(int healValue);
    void RaiseDied();
}

public abstract class CommonBehaviour : MonoBehaviour, ICommonBehaviour {
    /// <summary>
    /// Zero means unset, and the Team getter throws until Init stores a nonzero value.
    /// </summary>
    private UnitTeam team;
    private UnitType type = UnitType.None;

    public delegate void AnimationChangedDelegate(ICommonBehaviour behaviour, int animationHash);

    /// <summary>
    /// Events start with empty handlers so raising them never needs a null check.
    /// </summary>
    public event WasAttackedDelegate WasAttacked = delegate { };
    public event Action<ICommonBehaviour, bool> Died = (a, b) => { };
    public event Action<ICommonBehaviour> FreezeEffectChanged = a => { };
    public event AnimationChangedDelegate AnimationChanged = delegate { };

    public Vector3 XYZ {
        get { return transform.position; }
        set { transform.position = value; }
    }

    /// <summary>
    /// Maps the ground plane, so Vector2.y carries world z. With position (3, 5, 7) the getter
    /// gives (3, 7), and setting (1, 2) moves the unit to (1, 5, 2) while keeping its height.
    /// </summary>
    public Vector2 XZ {
        get {
            var v3 = transform.position;
            return new Vector2(v3.x, v3.z);
        }
        set {
            var v3 = transform.position;
            v3.x = value.x;
            v3.z = value.y;

            transform.position = v3;

            // Only XZ assignments re-run the clickable-zone check; assigning XYZ moves the
            // transform without it.
            PositionChecker.CheckBehaviourInClicableZoneLocating(this);
        }
    }

    public abstract Vector3 Scale { get; set; }

    public UnitType Type {
        get {
            return type;
        }
        set {
            type = value;
        }
    }

    public abstract CreatureInstance Creature { get; protected set; }

    public virtual bool IsDead {
        get {
            throw new NotImplementedException();
        }
    }

    public virtual CreatureTemplate.CreatureType CreatureType {
        get {
            throw new NotImplementedException();
        }
    }

    public UnitTeam Team {
        get {
            // Reading Team before Init fails loudly rather than returning the unset value.
            if (team == 0) {
                throw new UnityException("Team not set for unit " + this);
            }

            return team;
        }
    }

    public float Width { get; protected set; }
    public float Depth { get; protected set; }

    /// <summary>
    /// The bounds are centred on the transform: with x = 10 and Width = 4, Left is 8 and Right is
    /// 12. Front is the smaller z edge.
    /// </summary>
    public float Left { get { return XYZ.x - Width / 2f; } }
    public float Right { get { return XYZ.x + Width / 2f; } }
    public float Front { get { return XYZ.z - Depth / 2f; } }
    public float Back { get { return XYZ.z + Depth / 2f; } }
    public bool Disintegrated { get; private set; }
    public bool InClickableZone { get; set; }
    public bool IsFrozen { get; private set; }
    public virtual bool CanBurn { get { return true; } }

    public virtual int GetAttackFreeze(DamageType damageType) {
        throw new NotImplementedException();
    }

    /// <summary>
    /// IsFrozen is set first so that ApplyFreezeEffect overrides and FreezeEffectChanged handlers
    /// see the new state. Freezing scales speed by 0.15, and unfreezing restores 1. Creature must
    /// be non-null here.
    /// </summary>
    public virtual void SetFreezeEffect(bool isFreezeActive) {
        IsFrozen = isFreezeActive;
        Creature.Speed.SetFreezeMult(isFreezeActive ? 0.15f : 1);
        ApplyFreezeEffect();
        FreezeEffectChanged(this);
    }

    protected virtual void ApplyFreezeEffect() {
    }

    /// <summary>
    /// Must run before Team is read. It also performs the initial clickable-zone check.
    /// </summary>
    public virtual void Init(UnitTeam team) {
        this.team = team;
        PositionChecker.CheckBehaviourInClicableZoneLocating(this);
    }

    public virtual void Destroy() {
    }

    public virtual bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options) {
        WasAttacked(dealer, this, damage, dmgType, dmgDirX, options);
        return false;
    }

    public virtual void Heal(int healValue) {
    }

    public virtual void SpawnerInitialization(Spawner.SpawnInfo info) {
    }

    /// <summary>
    /// Call this before RaiseDied so that Died handlers receive true as the disintegration flag.
    /// </summary>
    protected void MarkDisintegrated() {
        Disintegrated = true;
    }

    public void RaiseDied() {
        Died(this, Disintegrated);
    }

    public virtual float GetResist(DamageType dmgType) {
        return Creature.Template.DamageResist.GetResist(dmgType);
    }

    public virtual float GetAntiResist(DamageType dmgType) {
        return Creature.Template.DamageResist.GetAntiResist(dmgType);
    }

    /// <summary>
    /// Combines this unit's resist with the dealer's anti-resist for the same damage type. A null
    /// dealer contributes an anti-resist of 0, and DamageResist computes the final integer.
    /// </summary>
    public int ApplyResistToDamage(ICommonBehaviour dealer, DamageType dmgType, int damageValue) {
        float attackResist = GetResist(dmgType);

        float antiResist = 0;
        if (dealer != null) {
            antiResist = dealer.GetAntiResist(dmgType);
        }

        int result = DamageResist.ApplyResistToDamage(dmgType, damageValue, attackResist, antiResist);
        return result;
    }

    /// <summary>
    /// Forwards the clip hash unchanged to AnimationChanged listeners.
    /// </summary>
    public virtual void ClipChangingCallback(int clip) {
        AnimationChanged(this, clip);
    }
}
