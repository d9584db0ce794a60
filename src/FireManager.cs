/*
 * Deals fire damage in two ways: single zone hits, and repeating burns. The Burning coroutine
 * advances the repeating burns; the constructor starts it, and it runs once per
 * WaitFor.FixedUpdate. New burns wait in DamageInfoToAdd and removals wait in TargetsToDelete
 * until the top of the next tick, so DamageInfo is not changed while it is being enumerated.
 * SubscribedOn lists each burning target once and backs IsTargetBurning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AoeBoxes;
using UnityEngine;

public class FireManager
{
    public static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(1f);
    public const int DefaultZoneBurningTime = 8;
    public const float DeadUnitBurnTime = 4.6f;

    private const float DeadFireOffset = 30f;
    private const int DeadUnitFiresCount = 20;
    private const float UnitFiresDelay = 0.2f;

    /// <summary>
    /// Built once by MakeFireDamage; it turns off the attack's own sound because the fire sound has
    /// already been played.
    /// </summary>
    private static Action<AttackOptions> cut;
    /// <summary>
    /// One repeating burn; IntervalCurrent counts down to its next hit, and DealerType drives the
    /// molotov undead achievement.
    /// </summary>
    private class TimedDamageInfo
    {
        public ICommonBehaviour Target { get; set; }
        public ICommonBehaviour Dealer { get; set; }
        public int Damage { get; set; }
        public float IntervalOriginal { get; set; }
        public float IntervalCurrent { get; set; }
        public CreatureTemplate.CreatureType DealerType { get; set; }
    }

    public FireManager()
    {
        DamageInfo = new List<TimedDamageInfo>();
        TargetsToDelete = new List<ICommonBehaviour>();
        SubscribedOn = new List<ICommonBehaviour>();
        DamageInfoToAdd = new List<TimedDamageInfo>();
        GameController.Instance.StartCoroutine(Burning());
    }

    private List<TimedDamageInfo> DamageInfo { get; set; }
    private List<TimedDamageInfo> DamageInfoToAdd { get; set; }
    private List<ICommonBehaviour> SubscribedOn { get; set; }
    private List<ICommonBehaviour> TargetsToDelete { get; set; }

    /// <summary>
    /// Like CanBurnTarget, except that bandit trucks always pass.
    /// </summary>
    public static bool CanMakeZoneFireDamage(ICommonBehaviour target)
    {
        if (target is BanditTruckBehaviour)
            return true;
        return CanBurnTarget(target);
    }

    /// <summary>
    /// Fails for dead or frozen targets, Megavolt dealers, Base or Support types other than
    /// barrels, targets with CanBurn false, and targets whose fire resist is 1 or more.
    /// </summary>
    public static bool CanBurnTarget(ICommonBehaviour target, ICommonBehaviour dealer = null)
    {
        if (target.IsDead)
            return false;

        if (dealer is MegavoltBehaviour)
            return false;

        if (!(target is BarrelBehaviour))
        {
            if (target.Type == UnitType.Base || target.Type == UnitType.Support)
                return false;
        }

        if (target.IsFrozen)
            return false;
        
        if (!target.CanBurn)
            return false;
        
        var creature = UnitsManager.Instance.GetCreature(target.CreatureType);
        if (creature.DamageResist.GetResist(DamageType.Fire) >= 1f)
            return false;

        return true;
    }

    /// <summary>
    /// Only X moves, against the direction: 1 gives x - 30, -1 gives x + 30, and 0 gives no shift.
    /// </summary>
    public static Vector3 GetDeadFireOffset(int positionOffsetDirection)
    {
        return new Vector3(-DeadFireOffset * positionOffsetDirection, 0f, 0f);
    }

    private bool IsTargetIgnitedByDealer(ICommonBehaviour target, ICommonBehaviour dealer)
    {
        var allDamageInfo = DamageInfo.Concat(DamageInfoToAdd);
        return allDamageInfo.Any(c => c.Target == target && c.Dealer == dealer);
    }

    /// <summary>
    /// Makes one randomised hit that leaves no lasting burn, and returns AttackManager.DoAttack's
    /// result.
    /// </summary>
    public bool MakeDamageOnce(ICommonBehaviour target, int damageValue, ICommonBehaviour dealer = null)
    {
        if (target == null)
        {
            Debug.LogWarning("Trying to add zone fire damage to unit == null");
            return false;
        }

        if (target.IsDead)
            return false;
        
        if (!CanMakeZoneFireDamage(target))
            return false;

        return MakeFireDamage(target, GetRandomFireDamage(damageValue));
    }

    /// <summary>
    /// Refused for null, dead or unburnable targets, for targets staged for removal, while rain is
    /// active, and when this non-null dealer already burns the target; a null dealer can stack
    /// several burns. IntervalCurrent starts at 0, so the first hit lands on the next tick.
    /// </summary>
    public void MakeRepeatDamage(ICommonBehaviour target, TimeSpan interval, int damageValue, ICommonBehaviour dealer = null, CreatureTemplate.CreatureType dealerType = CreatureTemplate.CreatureType.None)
    {
        if (target == null)
        {
            Debug.LogWarning("Trying to add timed damage to unit == null");
            return;
        }

        if (target.IsDead)
            return;

        if (TargetsToDelete.Contains(target))
        {
            Debug.LogWarning("Unit waiting to delete, but trying to add timed damage");
            return;
        }

        if (!CanBurnTarget(target))
            return;

        if (dealer != null && IsTargetIgnitedByDealer(target, dealer))
            return;

        if (RainEffect.Active)
            return;

        var info = new TimedDamageInfo();
        info.Target = target;
        // Only one Died subscription is made per target, however many burns it has.
        if (!SubscribedOn.Contains(target))
        {
            SubscribedOn.Add(target);
            info.Target.Died += OnTargetDied;
        }

        info.Damage = damageValue;
        info.IntervalOriginal = (float) interval.TotalSeconds;
        info.IntervalCurrent = 0f;
        info.Dealer = dealer;
        info.DealerType = dealerType;

        DamageInfoToAdd.Add(info);
    }

    /// <summary>
    /// The TargetsToDelete guard turns repeat calls before the next tick into no-ops; the target's
    /// burn entries are dropped at the top of that tick.
    /// </summary>
    private void OnTargetDied(ICommonBehaviour target, bool disintegrated)
    {
        if (TargetsToDelete.Contains(target))
            return;

        target.Died -= OnTargetDied;
        SubscribedOn.Remove(target);
        TargetsToDelete.Add(target);

        if (disintegrated)
            return;

        if (target is BarrelBehaviour)
            return; // для бочек пламя должно оставаться на той же координате, иначе выйдут за зону

        // Targets that are not CommonUnitBehaviour keep offset 0, so their fire stays at their
        // last position.
        int corpseOffset = 0;
        var operativeBehaviour = target as CommonUnitBehaviour;
        if (operativeBehaviour != null)
            corpseOffset = operativeBehaviour.PositionDirectionOffsetOnDeath;

        GameController.Instance.StartCoroutine(SpawnFireOnDeadUnit(target.XYZ, corpseOffset));
    }

    /// <summary>
    /// Spawns twenty fires at one point, 0.2 s apart, over about four seconds.
    /// </summary>
    private IEnumerator SpawnFireOnDeadUnit(Vector3 position, int corpseOffset)
    {
        position += GetDeadFireOffset(corpseOffset);
        for (var i = 0; i < DeadUnitFiresCount; i++)
        {
            var fire = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxBurning);
            fire.transform.SetParent(GameController.Instance.EffectsParent, true);
            fire.Ignite(position);
            yield return new WaitForSeconds(UnitFiresDelay);
        }
    }

    /// <summary>
    /// Spawns up to five flames 0.2 s apart at the unit's current position, and stops once the unit
    /// is null, dead, not a CommonBehaviour or unable to burn.
    /// </summary>
    private IEnumerator SpawnFireCoroutine(ICommonBehaviour unit)
    {
        for (var i = 0; i < 5; ++i)
        {
            if (unit == null)
            {
                Debug.LogWarning("FireManager. Detected unit = null");
                yield break;
            }

            if (unit.IsDead)
                yield break;

            var commonBehaviour = unit as CommonBehaviour;
            if (commonBehaviour == null)
            {
                Debug.LogWarning("FireManager. Detected unit is not CommonBehaviour: " + unit.CreatureType);
                yield break;
            }

            if (!unit.CanBurn)
                yield break;

            var fire = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxBurning);
            fire.transform.SetParent(GameController.Instance.EffectsParent, true);
            fire.Ignite(unit.XYZ, true);
            yield return new WaitForSeconds(UnitFiresDelay);
        }
    }

    /// <summary>
    /// Adds a uniform offset of up to 20% (the swing reuses UnitFiresDelay, 0.2), then rounds: 10
    /// gives 8 to 12, and 0 gives 0.
    /// </summary>
    private int GetRandomFireDamage(int sourceDamage)
    {
        var swing = sourceDamage * UnitFiresDelay;
        var offset = UnityEngine.Random.Range(-swing, swing);
        return Mathf.RoundToInt(sourceDamage + offset);
    }

    /// <summary>
    /// The attack has no dealer; Burning counts a true result as damage applied.
    /// </summary>
    private bool MakeFireDamage(ICommonBehaviour target, int finalDamage)
    {
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayFireDamage(target));

        if (cut == null)
            cut = o => { o[AttackOption.PlaySound] = false; };

        var action = cut;
        return AttackManager.DoAttack(null, target, finalDamage, DamageType.Fire, -1, action);
    }

    private IEnumerator Burning()
    {
        while (true)
        {
            DamageInfo.AddRange(DamageInfoToAdd);
            DamageInfoToAdd.Clear();

            // Because this list is cleared here, MakeRepeatDamage refuses a removed target only
            // until this tick.
            if (TargetsToDelete.Count > 0)
            {
                foreach (var i in TargetsToDelete)
                    DamageInfo.RemoveAll(c => c.Target == i);
                TargetsToDelete.Clear();
            }

            // Counts molotov hits on undead targets that DoAttack accepted, posted as one
            // achievement update per tick.
            int corpsesToAchieveUndeads = 0;
            foreach (var info in DamageInfo)
            {
                // With a 1 s interval and a 0.02 s step, a new entry goes from 0 to -0.02, hits,
                // and resets to 0.98; keeping the overshoot stops the hits from drifting.
                var dt = Time.fixedDeltaTime;
                info.IntervalCurrent -= dt;
                if (info.IntervalCurrent > 0f)
                    continue;

                info.IntervalCurrent = info.IntervalOriginal + info.IntervalCurrent;
                // Dead targets keep their entry until their removal is applied, but they take no
                // hits.
                if (info.Target.IsDead == false)
                {
                    GameController.Instance.StartCoroutine(SpawnFireCoroutine(info.Target));
                    var isDamageApplied = MakeFireDamage(info.Target, GetRandomFireDamage(info.Damage));
                    if (isDamageApplied && info.DealerType == CreatureTemplate.CreatureType.item_molotov && CorpseManager.IsUndead(info.Target.CreatureType))
                        corpsesToAchieveUndeads++;
                }
            }
            if (corpsesToAchieveUndeads > 0)
                AchievementService.Instance.Post(Achievement.KillUndeadMolotov, corpsesToAchieveUndeads);

            yield return WaitFor.FixedUpdate;
        }
        // ReSharper disable once FunctionNeverReturns
    }

    /// <summary>
    /// True from the first accepted MakeRepeatDamage until death or Extinguish, even before the
    /// entry reaches DamageInfo.
    /// </summary>
    public bool IsTargetBurning(ICommonBehaviour target)
    {
        return SubscribedOn.Contains(target);
    }

    /// <summary>
    /// Does the same bookkeeping as OnTargetDied but without corpse fires, and also stops the
    /// unit's smoke.
    /// </summary>
    public void Extinguish(ICommonBehaviour target)
    {
        if (!SubscribedOn.Contains(target))
            return;

        if (TargetsToDelete.Contains(target))
            return;

        target.Died -= OnTargetDied;
        SubscribedOn.Remove(target);
        TargetsToDelete.Add(target);
        
        var unit = target as CommonUnitBehaviour;
        if (unit != null && unit.BattleUnit != null)
            unit.BattleUnit.KillSmoke();
    }
}
