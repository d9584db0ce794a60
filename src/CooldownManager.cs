/*
 * Tracks per-unit cooldowns for a battle on Unity's fixed-time clock. The constructor registers
 * one CooldownInfo for each battle unit, for h_bill, and for the grenade in Rage mode, each
 * treated as having already waited skipSeconds. Callers query readiness and progress and record
 * uses with UpdateLastCallTime, while SetBuffActive rescales every cooldown at once and keeps each
 * unit's fraction of progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CooldownManager {
    public event Action<bool> IsBuffActiveChanged = (_) => { };

    public bool IsBuffActive {
        get; private set;
    }

    private Dictionary<CreatureTemplate.CreatureType, CooldownInfo> cooldownInfos = new Dictionary<CreatureTemplate.CreatureType, CooldownInfo>();
    private bool cooldownsEnabled = true;

    /// <summary>
    /// battleUnits must not repeat a type or contain h_bill, or item_grenade in Rage mode, since
    /// Dictionary.Add throws on a duplicate key.
    /// </summary>
    public CooldownManager(IEnumerable<CreatureTemplate.CreatureType> battleUnits, float skipSeconds) {
        foreach (CreatureTemplate.CreatureType unit in battleUnits) {
            this.AddInfo(unit, skipSeconds);

            var creatureTemplate = UnitsManager.Instance.GetCreature(unit);
            var abilities = UnitAbilitiesManager.Instance.GetAbilitiesForUnit(creatureTemplate);

            var hasHeadStartAbility = abilities.Any(o => o.Id == UnitAbilitiesManager.AbilityId.HeadStart);

            // head start
            if (hasHeadStartAbility) {
                // A unit with the HeadStart ability is ready at the start of the battle.
                cooldownInfos[unit].ForceCooldownEnd();
            }
        }

        this.AddInfo(CreatureTemplate.CreatureType.h_bill, skipSeconds);
        if (GameController.Settings.Mode == GameController.Mode.Rage) {
            this.cooldownInfos.Add(CreatureTemplate.CreatureType.item_grenade, new CooldownInfo(Time.fixedTime - skipSeconds, WeeklyEventManager.Config.Rage.GrenadeCooldown));
        }
    }

    /// <summary>
    /// Backdating lastCallTime by skipSeconds counts that time as already elapsed; for example a 10
    /// s cooldown with skipSeconds 4 is 40 % done at once.
    /// </summary>
    private void AddInfo(CreatureTemplate.CreatureType type, float skipSeconds) {
        this.cooldownInfos.Add(
            type,
            new CooldownInfo(Time.fixedTime - skipSeconds, (float)UnitsManager.Instance.GetCreature(type).Cooldown.TotalSeconds));
    }

    /// <summary>
    /// Lookups throw KeyNotFoundException for a type the constructor did not register. With
    /// cooldowns disabled every unit reports ready, but uses are still recorded.
    /// </summary>
    public bool IsCooldownOver(CreatureTemplate.CreatureType unit) {
        if (!this.cooldownsEnabled) {
            return true;
        }

        return this.cooldownInfos[unit].IsCooldownOver;
    }

    public float GetCooldownRatio(CreatureTemplate.CreatureType unit) {
        if (!this.cooldownsEnabled) {
            return 1.0f;
        }

        return this.cooldownInfos[unit].CooldownRatio;
    }

    public void UpdateLastCallTime(CreatureTemplate.CreatureType unit) {
        this.cooldownInfos[unit].UpdateLastCallTime();
    }

    public void ForceCooldownEnd(CreatureTemplate.CreatureType unit) {
        this.cooldownInfos[unit].ForceCooldownEnd();
    }

    public void SetCooldownsEnabled(bool isActive) {
        this.cooldownsEnabled = isActive;
    }

    public void SetBuffActive(bool active) {
        if (this.IsBuffActive == active) {
            return;
        }

        this.IsBuffActive = active;

        float speedValue = 1.0f;
        if (active) {
            float value = BuffManager.Instance.GetBuffRankDependentValue(BuffManager.Type.EnergyDrink, BuffManager.RankDependentType.Value, -1);
            // The buff value is a percentage taken off the duration multiplier, e.g. 20 gives 0.8,
            // so each cooldown gets 20 % shorter.
            speedValue -= value * 0.01f;
        }

        foreach (var pair in this.cooldownInfos) {
            pair.Value.SetSpeedCoeff(speedValue);
        }

        this.IsBuffActiveChanged(active);
    }

    /// <summary>
    /// cooldownTime is baseCoolDownTime scaled by speed; UpdateLastCallTime applies the current
    /// speed to each new cooldown.
    /// </summary>
    public class CooldownInfo {
        private float lastCallTime;
        private float baseCoolDownTime;
        private float cooldownTime;
        private float speed = 1.0f;

        public CooldownInfo(float lastCallTime, float cooldownTime) {
            this.lastCallTime = lastCallTime;
            this.cooldownTime = baseCoolDownTime = cooldownTime;
        }

        public bool IsCooldownOver {
            get { return Time.fixedTime - this.lastCallTime >= this.cooldownTime; }
        }

        public float CooldownRatio {
            get { return Mathf.Min(1, (Time.fixedTime - this.lastCallTime) / this.cooldownTime); }
        }

        public void UpdateLastCallTime() {
            this.lastCallTime = Time.fixedTime;
            this.cooldownTime = this.baseCoolDownTime * this.speed;
        }

        public void ForceCooldownEnd() {
            // Puts the elapsed time exactly at cooldownTime, so IsCooldownOver becomes true
            // through its >= test and CooldownRatio is 1.
            this.lastCallTime = Time.fixedTime - this.cooldownTime;
        }

        public void SetSpeedCoeff(float speed) {
            if (this.speed == speed) {
                return;
            }

            this.speed = speed;

            float time = Time.fixedTime;
            float oldTime = this.cooldownTime;

            this.cooldownTime = this.baseCoolDownTime * speed;

            // Rescales the elapsed time so the fraction done stays the same: base 10 s with 4 s
            // elapsed is 0.4, and speed 0.8 gives an 8 s cooldown with 3.2 s elapsed, still 0.4.
            float ratio = this.cooldownTime / oldTime;
            float fromPrevCall = time - this.lastCallTime;
            float fromPrevCallWithNewSpeed = fromPrevCall * ratio;
            this.lastCallTime = time - fromPrevCallWithNewSpeed;
        }
    }
}
