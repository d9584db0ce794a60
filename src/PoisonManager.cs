/*
 * Deals repeated poison damage. MakeRepeatDamage records a target with its damage and first due
 * time, and a coroutine on GameController checks on each fixed step which targets are due. Units
 * that die, are removed, turn null or are dead leave the table through the register's events or
 * the coroutine's sweep. Dispose unhooks both events and stops the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Poisoned units: each takes its poison damage (DamageType.Poison, no dealer) once per interval
/// until it dies. A unit poisoned again keeps the stronger poison. The interval is a plain value.
/// </summary>
public class PoisonManager
{
    public const float IntervalSeconds = 1f;

    private class PoisonInfo
    {
        public int Damage;
        public float NextTime;
    }

    private readonly UnitRegister unitRegister;
    /// <summary>
    /// One entry per poisoned unit; IsPoisoned answers from this table.
    /// </summary>
    private readonly Dictionary<ICommonBehaviour, PoisonInfo> poisoned = new Dictionary<ICommonBehaviour, PoisonInfo>();
    private readonly List<ICommonBehaviour> toRemove = new List<ICommonBehaviour>();
    private readonly Coroutine coroutine;

    public PoisonManager(UnitRegister unitRegister)
    {
        this.unitRegister = unitRegister;
        unitRegister.UnitDied += OnUnitGone;
        unitRegister.UnitRemoved += OnUnitGone;
        coroutine = GameController.Instance.StartCoroutine(CoPoisoning());
    }

    public bool IsPoisoned(ICommonBehaviour target)
    {
        return poisoned.ContainsKey(target);
    }

    public void MakeRepeatDamage(ICommonBehaviour target, int damage)
    {
        if (target == null || target.IsDead || damage <= 0)
        {
            return;
        }

        PoisonInfo info;
        if (poisoned.TryGetValue(target, out info))
        {
            // A stronger poison raises the damage but keeps the running schedule, and a weaker one
            // changes nothing.
            info.Damage = Mathf.Max(info.Damage, damage);
            return;
        }

        // The first hit comes one interval after poisoning: a unit poisoned at fixed time 10 is
        // hit at 11, 12, 13 and so on.
        poisoned.Add(target, new PoisonInfo { Damage = damage, NextTime = Time.fixedTime + IntervalSeconds });

        var unit = target as CommonUnitBehaviour;
        if (unit != null && unit.HealthBar != null)
        {
            unit.ApplyPoisonEffect();
        }
    }

    public void Dispose()
    {
        unitRegister.UnitDied -= OnUnitGone;
        unitRegister.UnitRemoved -= OnUnitGone;
        if (coroutine != null && GameController.Instance != null)
        {
            GameController.Instance.StopCoroutine(coroutine);
        }
        poisoned.Clear();
    }

    private void OnUnitGone(ICommonBehaviour unit)
    {
        poisoned.Remove(unit);
    }

    private IEnumerator CoPoisoning()
    {
        while (true)
        {
            yield return WaitFor.FixedUpdate;

            toRemove.Clear();
            // The hits are dealt after the walk: a hit may kill and unregister a unit.
            var due = new List<KeyValuePair<ICommonBehaviour, int>>();
            foreach (var pair in poisoned)
            {
                if (pair.Key == null || pair.Key.IsDead)
                {
                    toRemove.Add(pair.Key);
                    continue;
                }

                if (Time.fixedTime >= pair.Value.NextTime)
                {
                    // Advancing from the due time rather than from now keeps the beat steady;
                    // after a stall, each fixed step deals one late hit until the schedule catches
                    // up.
                    pair.Value.NextTime += IntervalSeconds;
                    due.Add(new KeyValuePair<ICommonBehaviour, int>(pair.Key, pair.Value.Damage));
                }
            }

            foreach (var unit in toRemove)
            {
                poisoned.Remove(unit);
            }

            foreach (var hit in due)
            {
                // No dealer is passed, and the damage is the one stored when the hit came due.
                AttackManager.DoAttack(null, hit.Key, hit.Value, DamageType.Poison, -1);
            }
        }
    }
}
