/*
 * Applies knockback to units hit by melee, explosion or ImmortalBoss damage. The push amount comes
 * from the dealer's creature template and is reduced by the target template's resist, then a
 * DOTween tween on fixed update moves the target along x. Each unit holds at most one push tween
 * in the tweeners dictionary and stays push-frozen while it runs; completion, replacement or death
 * kills the tween and unfreezes the unit.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using DG.Tweening;

/// <summary>
/// Отбрасывание
/// </summary>
public class PushInfo
{
    public const float LeastFloatValue = 0.0001f;   // числа формата float считаются нулём, когда их abs. значение близко к нулю, но ещё не равно ноль

    private int common;
    private int critical;
    private float resist;
    private bool randomApplied;

    //конструктор класса
    public PushInfo(string configStr, float resist)
    {
        this.resist = resist;
        // One token sets only the critical push, so "5" gives common 0 and critical 5; two tokens
        // give common then critical, as in "2 5"; an empty string or three or more tokens throw.
        var pushes = configStr.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
        if (pushes.Length ==1 )
        {
            common = 0;
            critical = Convert.ToInt32(pushes[0]);
        }
        else if (pushes.Length == 2)
        {
            common = Convert.ToInt32(pushes[0]);
            critical = Convert.ToInt32(pushes[1]);
        }
        else
            throw  new Exception("Invalid push format at: " + configStr);
    }

    public bool HavePush
    {
        get
        {
            return common != 0 ||
                   critical != 0;
        }
    }

    public float ApplyResistTo(float value)
    {
        // The random offset from BattleParams is added once per PushInfo instance, on the first
        // call and only when resist is below 1; the clamped result is kept for all later calls.
        if (!randomApplied)
        {
            if(resist < 1)
                resist += UnityEngine.Random.Range(-BattleParams.Instance.RandomPushResist, BattleParams.Instance.RandomPushResist);
            resist = Mathf.Clamp(resist, 0, 1);
            randomApplied = true;
        }

        if (resist < LeastFloatValue)
            return value;

        // Resist removes that fraction of the magnitude and the sign is restored, so -4 with
        // resist 0.25 gives a cut of 1 and returns -3; the magnitude never goes below zero.
        float sign = Mathf.Sign(value);
        value = Mathf.Abs(value);
        float cut = value * resist;
        if (cut == 0.0f)
            cut = 1.0f;
        value -= cut;

        if (value < 0.0f)
            value = 0.0f;

        return value * sign;
    }

    public int GetPush(PushManager.PushType type)
    {
        switch (type)
        {
            case PushManager.PushType.Common:
                return common;
            case PushManager.PushType.Critical:
                return critical;
            default:
                throw new Exception("Unexpected push type for PushInfo.GetPush: " + type);
        }
    }
}

public class PushManager
{
    public enum PushType
    {
        None,
        Common,
        Critical
    }

    public const float PushTime = 0.1f;

    private static readonly List<CreatureTemplate.CreatureType> UnPushableUnits = new List<CreatureTemplate.CreatureType>()
    {
        CreatureTemplate.CreatureType.z_boss,
    };

    private Dictionary<ICommonBehaviour, Tweener> tweeners = new Dictionary<ICommonBehaviour, Tweener>();

    public PushManager()
    {
        tweeners.Clear();

        GameController.Instance.UnitRegister.UnitWasAttacked += OnUnitWasAttacked;
        GameController.Instance.UnitRegister.UnitDied += OnUnitDied;
    }

    private bool IsPushableDamageType(DamageType damageType)
    {
        switch (damageType)
        {
            case DamageType.Melee:
            case DamageType.Explosion:
            case DamageType.ImmortalBoss:
                return true;
        }

        return false;

    }

    public bool IsCanApplyPushTo(ICommonBehaviour attacked)
    {
        if (UnitsManager.IsStandingUnit(attacked))
            return false;

        if (UnPushableUnits.Contains(attacked.CreatureType))
            return false;

        return true;
    }

    private void OnUnitWasAttacked(ICommonBehaviour dealer, ICommonBehaviour attacked, int damage, DamageType dmgType,
        int dmgDirX, AttackOptions options)
    {
        if (!IsPushableDamageType(dmgType))
            return;

        if (!IsCanApplyPushTo(attacked))
            return;

        var isCritical = options.TryGet(AttackOption.Critical, false);
        // The push source is the DealerUnitId option when UnitsManager counts it as a human item,
        // otherwise the dealer's own creature type; with neither, or no template for that type,
        // push stays 0 and nothing moves.
        var dealerUnitId = options.TryGet(AttackOption.DealerUnitId, CreatureTemplate.CreatureType.None);

        var push = 0;

        var pushType = isCritical? PushType.Critical : PushType.Common;

        var unitType = CreatureTemplate.CreatureType.None;
        if (UnitsManager.IsHumanItem(dealerUnitId))
            unitType = dealerUnitId;
        else if (dealer != null)
            unitType = dealer.CreatureType;

        var creature = UnitsManager.Instance.GetCreature(unitType);
        if (creature != null)
            push = creature.PushInfo.GetPush(pushType);

        if (push != 0)
        {
            ApplyPushTo(attacked, push, dmgDirX, PushTime);
        }
    }

    private void TryMoveByPush(ICommonBehaviour target, Vector3 delta)
    {
        var pos = target.XYZ + delta;

        if (GameController.Instance.LeftTeam.BattleBus != null)
        {
            // A step that would land inside the left team's battle bus on x and z is dropped; the
            // tween's previous value still advances, so that distance is lost rather than retried.
            if (GameController.Instance.LeftTeam.BattleBus.IsInsideBus(pos.x, pos.z))
                return;
        }
        {
            target.XYZ = pos;
        }
    }

    public void ApplyPushTo(ICommonBehaviour unit, float push, int dmgDirX, float pushTime, Ease ease = Ease.Unset)
    {
        if (unit.IsDead)
        {
            CompletePush(unit);
            return;
        }

        var template = UnitsManager.Instance.GetCreature(unit.CreatureType);

        push = template.PushInfo.ApplyResistTo(push);

        if (Mathf.Abs(push) < PushInfo.LeastFloatValue)
            return;

        var val = Vector3.zero;
        var oldVal = Vector3.zero;
        // The tween runs a vector from zero to push times dmgDirX on x over pushTime, and the
        // setter applies only the change since the previous value, so other movement of the unit
        // during the push is kept.
        var tweener = DOTween.To(() => val, (pos) =>
        {
            TryMoveByPush(unit, pos - oldVal);
            oldVal = pos;
            val = pos;
        }, new Vector3(push * dmgDirX, 0, 0), pushTime);
        tweener.SetEase(ease);
        tweener.OnComplete(() => CompletePush(unit));
        // With auto-kill off, DOTween does not dispose the tween by itself; CompletePush kills it
        // through DestroyPushTweener.
        tweener.SetAutoKill(false);
        tweener.SetUpdate(UpdateType.Fixed);
        SetPushTweener(unit, tweener);
        GameController.Instance.FreezeManager.PushFreeze(unit);
    }

    private void CompletePush(ICommonBehaviour unit)
    {
        GameController.Instance.FreezeManager.PushUnfreeze(unit);
        DestroyPushTweener(unit);
    }

    public virtual void SetPushTweener(ICommonBehaviour unit, Tweener tweener)
    {
        // Finishing any current push kills the old tween and removes its entry, so Add cannot hit
        // a duplicate key; it also unfreezes the unit just before ApplyPushTo freezes it again.
        CompletePush(unit); 
        tweeners.Add(unit, tweener);
    }

    public virtual void DestroyPushTweener(ICommonBehaviour unit)
    {
        Tweener tweener;
        if (tweeners.TryGetValue(unit, out tweener))
        {
            tweener.Kill();
            tweeners.Remove(unit);
        }
    }

    private void OnUnitDied(ICommonBehaviour unit)
    {
        CompletePush(unit);
    }
}
