/*
 * Keeps one FreezeInfo per frozen target, created by freezing hits, zone freezes and pushed
 * freezes. The constructor starts the Freezing coroutine, which runs once per WaitFor.FixedUpdate.
 * On each pass it marks spent or dead entries, along with units reported dead through
 * disableFreezeOn, then unfreezes and drops them, and finally counts down the rest. Deaths
 * reported by UnitRegister are only queued, so entries are removed at a single point in the loop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FreezeManager
{
    public enum FreezeResult
    {
        None,               // Hотрабатывания  не произошло
        FireExtinguished,   // Фриз потушил пожар
        Frozen              // Юнит заморожен
    }
    
    private List<FreezeInfo> freezeInfos;
    private List<ICommonBehaviour> disableFreezeOn;

    
    public FreezeManager()
    {
        freezeInfos = new List<FreezeInfo>();
        disableFreezeOn = new List<ICommonBehaviour>();
        GameController.Instance.UnitRegister.UnitWasAttacked += OnUnitWasAttacked;
        GameController.Instance.UnitRegister.UnitDied += OnUnitDied;
        GameController.Instance.StartCoroutine(Freezing());
    }
    
    /// <summary>
    /// Null dealers need a critical hit; h_heavyGuard freezes on any hit.
    /// </summary>
    private bool NeedCritForFreeze(ICommonBehaviour dealer)
    {
        if (dealer == null)
            return true;
        
        var creature = dealer.CreatureType;
        switch (creature)
        {
            case CreatureTemplate.CreatureType.h_heavyGuard:
                return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// The dealer's GetAttackFreeze value is divided by 1000 to get seconds, so 1500 gives 1.5 s.
    /// Standing units, dead units, units that cannot be frozen and dealers that are not
    /// CommonUnitBehaviour are all skipped.
    /// </summary>
    private void OnUnitWasAttacked(ICommonBehaviour dealer,
        ICommonBehaviour attacked, 
        int damage, 
        DamageType dmgType, 
        int dmgDirX,
        AttackOptions options)
    {
        if (NeedCritForFreeze(dealer))
            if (!options.TryGet(AttackOption.Critical, false))
                return;

        if (UnitsManager.IsStandingUnit(attacked))
            return;

        var unit = attacked as CommonUnitBehaviour;
        if (unit == null || unit.IsDead)
            return;

        if (unit.CanBeFrozen == false)
            return;

        var dealerBehaviour = dealer as CommonUnitBehaviour;
        if (dealerBehaviour == null)
            return;

        var freezeAmount = dealer.GetAttackFreeze(dmgType); 
        if (freezeAmount <= 0)
            return;
        
        var freezeTime = freezeAmount/1000f;
        var info = InfoFor(attacked);
        if (info == null)
        {
            info = new FreezeInfo(attacked);
            freezeInfos.Add(info);
        }
        info.ApplyFreezeTime(freezeTime);
    }

    /// <summary>
    /// Throws on a duration of zero or less. A burning target is extinguished instead of frozen,
    /// and because this check comes before the unit type check, burning targets that are not
    /// CommonUnitBehaviour are still put out.
    /// </summary>
    public FreezeResult AddZoneFreeze(ICommonBehaviour attacked, float freezeSeconds)
    {
        if (freezeSeconds <= 0f)
            throw new System.Exception("AddZoneFreeze(). Invalid freeze duration: " + freezeSeconds);

        if (attacked.IsDead)
            return FreezeResult.None;

        if (GameController.Instance.FireManager.IsTargetBurning(attacked))
        {
            GameController.Instance.FireManager.Extinguish(attacked);
            return FreezeResult.FireExtinguished;
        }

        var unit = attacked as CommonUnitBehaviour;
        if (unit == null)
            return FreezeResult.None;

        if (unit.CanBeFrozen == false)
            return FreezeResult.None;

        var info = InfoFor(attacked);
        if (info == null)
        {
            info = new FreezeInfo(attacked);
            freezeInfos.Add(info);
        }

        info.ApplyFreezeTime(freezeSeconds);
        return FreezeResult.Frozen;
    }
    
    /// <summary>
    /// Each call must be matched by a PushUnfreeze, and the count floors at 0. The target must be a
    /// CommonUnitBehaviour, since FreezeInfo throws when it first applies the freeze.
    /// </summary>
    public void PushFreeze(ICommonBehaviour target)
    {
        var info = InfoFor(target);
        if (info == null)
        {
            info = new FreezeInfo(target);
            freezeInfos.Add(info);
        }
        info.PushFreeze();
    }

    public void PushUnfreeze(ICommonBehaviour target)
    {
        var info = InfoFor(target);
        if (info == null)
            return;

        info.PushUnfreeze();
    }

    /// <summary>
    /// Every method that adds an entry looks here first, so there is at most one entry per target.
    /// </summary>
    private FreezeInfo InfoFor(ICommonBehaviour unit)
    {
        return freezeInfos.FirstOrDefault(c => c.Target == unit);
    }
    
    private void OnUnitDied(ICommonBehaviour obj)
    {
        if (obj == null)
        {
            Debug.LogWarning("Somebody, who is null, died. This is strange.");
            return;
        }
        if (!disableFreezeOn.Contains(obj))
            disableFreezeOn.Add(obj);
    }
    
    private IEnumerator Freezing()
    {
        while (true)
        {
            var dt = Time.fixedDeltaTime;
            
            // Targets are collected first because freezeInfos cannot be changed while this foreach
            // runs.
            foreach (var info in freezeInfos)
            {
                if (info.ShouldSetAsRemoving())
                {
                    if (!disableFreezeOn.Contains(info.Target))
                    {
                        disableFreezeOn.Add(info.Target);
                    }
                }
            }

            foreach (var c in disableFreezeOn)
            {
                var info = InfoFor(c);
                if (info == null)
                    continue;
                
                // SetAsRemoving unfreezes the target before its entry is dropped.
                info.SetAsRemoving();
                freezeInfos.Remove(info);
            }
            disableFreezeOn.Clear();

            // Runs after removal, so an entry whose timer reaches 0 here unfreezes at once and is
            // dropped on the next tick.
            foreach (var info in freezeInfos)
            {
                info.TimeUpdate(dt);
            }
            
            yield return WaitFor.FixedUpdate;
        }
        // ReSharper disable once FunctionNeverReturns
    }
}
