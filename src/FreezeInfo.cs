/*
 * Tracks freeze state for one target from two sources: a timed freeze, which keeps the longest
 * duration and counts it down, and a count of pushed freezes. The target is frozen while either
 * source is active and Removing is unset. UpdateTarget touches the target only when that need
 * changes, so the mutators can be called every tick.
 */
using System;
using UnityEngine;

public class FreezeInfo
{
    public FreezeInfo(ICommonBehaviour target)
    {
        Target = target;
        IsUnitFrozen = false;
        Removing = false;
        PushFreezes = 0;
        TimedFreeze = 0;
    }

    public ICommonBehaviour Target { get; private set; }
    public bool IsUnitFrozen { get; private set; }
    private bool Removing { get; set; }
    private int PushFreezes { get; set; }
    private float TimedFreeze { get; set; }

    /// <summary>
    /// Only extends the freeze: with 2 s left, applying 1.5 s changes nothing, while applying 3 s
    /// sets it to 3.
    /// </summary>
    public void ApplyFreezeTime(float time)
    {
        if (TimedFreeze >= time)
            return;
        TimedFreeze = time;
        UpdateTarget();
    }

    public void TimeUpdate(float dt)
    {
        if (TimedFreeze > 0)
            TimedFreeze -= dt;
        if (TimedFreeze < 0)
            TimedFreeze = 0;
        UpdateTarget();
    }

    public void PushFreeze()
    {
        PushFreezes += 1;
        UpdateTarget();
    }

    public void PushUnfreeze()
    {
        PushFreezes -= 1;
        if (PushFreezes < 0)
            PushFreezes = 0;
        UpdateTarget();
    }

    /// <summary>
    /// Also true once both sources have run out, so FreezeManager drops spent entries as well as
    /// dead ones.
    /// </summary>
    public bool ShouldSetAsRemoving()
    {
        return Target == null || Target.IsDead || !IsNeedFreeze();
    }

    /// <summary>
    /// Removing is never cleared, so after this call the target is unfrozen and stays unfrozen.
    /// </summary>
    public void SetAsRemoving()
    {
        Removing = true;
        UpdateTarget();
    }

    private bool IsNeedFreeze()
    {
        var forTime = TimedFreeze > 0;
        var forContinuous = PushFreezes > 0;

        return !Removing && (forTime || forContinuous);
    }

    /// <summary>
    /// Throws only on a state change, so a null target or one that is not a CommonUnitBehaviour
    /// fails as soon as it first needs freezing.
    /// </summary>
    private void UpdateTarget()
    {
        var needFreeze = IsNeedFreeze();
        var isFreezed = IsUnitFrozen;
        if (needFreeze == isFreezed)
            return;
        
        if (Target == null)
            throw new Exception("Failed to apply freeze to target, because it == null");
        
        if (!(Target is CommonUnitBehaviour))
            throw new Exception("Target to apply freeze info is not CommonUnitBehaviour");

        Target.SetFreezeEffect(needFreeze);
        IsUnitFrozen = needFreeze;
        UpdateVisualEffects();
    }

    /// <summary>
    /// The colour effect follows only the timed freeze, so a freeze that is only pushed shows no
    /// effect.
    /// </summary>
    private void UpdateVisualEffects()
    {
        var unitBehaviour = Target as CommonUnitBehaviour;
        if (unitBehaviour == null || unitBehaviour.BattleUnit == null || unitBehaviour.BattleUnit.AnimatorSprite == null)
            return;

        var hasTimedFreezee = TimedFreeze > 0;
        var isDead = unitBehaviour.IsDead;
        var needEffect = hasTimedFreezee && !isDead;
        var colorController = unitBehaviour.BattleUnit.ColorController;
        colorController.SetFreezeEffect(needEffect);
    }
}
