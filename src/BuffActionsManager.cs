/*
 * Runs the left team's in-battle buffs. A panel click spends one stored buff and activates it, and
 * per-step polling in FixedUpdate ends it once its in-game duration runs out. Only one buff is
 * active at a time, tracked in ActiveBuff. ImprovedGenerator hooks Game.Instance.Updated to spawn
 * water loot at intervals. EnergyDrink toggles the cooldown manager's buff flag. EnhancedTeam
 * raises damage of existing and newly added left units and remembers which units were raised. The
 * owner must call FixedUpdate every step and Dispose to unhook the events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuffActionsManager : IDisposable {
    /// <summary>
    /// Starts with a no-op handler so BuffExpired can be raised without a null check.
    /// </summary>
    public event Action<BuffManager.Type> BuffExpired = a => { };

    /// <summary>
    /// Lazily projected, so each enumeration reports the use counts as they are at that moment.
    /// </summary>
    public IEnumerable<KeyValuePair<BuffManager.Type, int>> UsedBattleBuffs => buffStates.Select(s => new KeyValuePair<BuffManager.Type, int>(s.BuffType, s.UseCount));

    public BuffManager.Type ActiveBuff { get; private set; }

    public BuffActionsManager(BuffPanel_v2 buffPanel) {
        this.buffPanel = buffPanel;
        ActiveBuff = BuffManager.Type.None;

        waterAmountPerDrop = BattleParams.Instance.WaterBuffDropAmount;
        waterDropInterval = BuffManager.Instance.GetBuffRankDependentValue(BuffManager.Type.ImprovedGenerator, BuffManager.RankDependentType.Value, -1);

        int currentLevel = BuffManager.Instance.Level;
        // Builds states for type values 0 to 2 in order, so list index equals the type's integer
        // value; every buffStates[(int)type] lookup relies on this.
        for(int i = 0; i < 3; i++) {
            BuffManager.Type type = (BuffManager.Type)i;
            buffStates.Add(new BuffState(type, currentLevel));
        }

        GameController.Instance.UnitRegister.LeftUnitAdded += OnLeftUnitAdded;
        GameController.Instance.UnitRegister.LeftUnitRemoved += OnLeftUnitRemoved;

        GameController.Instance.BattleEnded += OnBattleEnded;

        buffPanel.BuffButtonClicked += OnBuffClicked;

        // This pass only raises units if the state at index 0 already reports active, which
        // happens from the start when its duration is zero.
        GameController.Instance.StartCoroutine(BuffUnits());
    }

    public void Dispose() {
        // Global event sources may already be gone during teardown, so those unsubscriptions are
        // guarded; the panel and water hooks are released regardless.
        if (GameController.Instance != null) {
            GameController.Instance.UnitRegister.LeftUnitAdded -= OnLeftUnitAdded;
            GameController.Instance.UnitRegister.LeftUnitRemoved -= OnLeftUnitRemoved;

            GameController.Instance.BattleEnded -= OnBattleEnded;
        }

        buffPanel.BuffButtonClicked -= OnBuffClicked;

        SetWaterDropEnabled(false);
    }

    public void FixedUpdate(float fixedDeltaTime) {
        // A zero-duration buff always reports active, so it is never ended here.
        if (ActiveBuff != BuffManager.Type.None && !buffStates[(int)ActiveBuff].IsActive) {
            DeactivateBuff(ActiveBuff);
        }
    }

    public bool IsUnitBuffedWithEnhancedTeam(ICommonBehaviour unit) {
        return unitsBuffedWithEnhancedTeam.Contains(unit);
    }

    private bool IsBuffStartAvailable() {
        // Blocks a second buff while one is running and any activation outside an ongoing battle.
        if(GameController.Instance.BattleState != BattleState.InProgress || ActiveBuff != BuffManager.Type.None) {
            return false;
        }
        return true;
    }

    private void OnBuffClicked(BuffManager.Type buffType) {
        if(!IsBuffStartAvailable()) { 
            return;
        }

        // Takes one from storage before activating; the stored count itself is not checked here.
        BuffManager.Instance.AddBuffToStorage(buffType, -1);

        ActivateBuff(buffType);
    }

    /// <summary>
    /// Unlike OnBuffClicked, this does no availability check and leaves storage untouched.
    /// </summary>
    public void ActivateBuff(BuffManager.Type buffType) {
        buffPanel.AnimateClickedBuff(buffType);

        ActiveBuff = buffType;
        // Throws if this buff's own timed state is still running.
        buffStates[(int)buffType].Activate();

        switch(buffType) {
            case BuffManager.Type.ImprovedGenerator:
                SetWaterDropEnabled(true);
                break;

            case BuffManager.Type.EnhancedTeam:
                // Raises the units present now; units spawned later are handled by
                // OnLeftUnitAdded.
                GameController.Instance.StartCoroutine(BuffUnits());
                break;

            case BuffManager.Type.EnergyDrink:
                GameController.Instance.CooldownManager.SetBuffActive(true);
                break;

            default:
                break;
        }
    }

    private void DeactivateOnBuffAppearanceEffectCompleted(BuffManager.Type type) {
        DeactivateBuff(type);
    }

    private void DeactivateBuff(BuffManager.Type buffType) {
        // Throws unless the given type is the one currently active.
        if(ActiveBuff != buffType) {
            throw new InvalidOperationException($"{buffType} {ActiveBuff}");
        }

        ActiveBuff = BuffManager.Type.None;
        switch(buffType) {
            case BuffManager.Type.ImprovedGenerator:
                SetWaterDropEnabled(false);
                break;

            // Nothing is undone: damage already added to units stays for the rest of their life.
            case BuffManager.Type.EnhancedTeam:
                break;

            case BuffManager.Type.EnergyDrink:
                GameController.Instance.CooldownManager.SetBuffActive(false);
                break;

            default:
                // Any type other than the three handled above throws here.
                throw new InvalidOperationException(buffType.ToString());
        }

        // Raised after ActiveBuff is reset, so handlers see None.
        BuffExpired(buffType);
    }

    private void SetWaterDropEnabled(bool isEnabled) {
        // Keeps calls idempotent so the Updated handler is never subscribed twice.
        if(isWaterDropEnabled == isEnabled) {
            return;
        }

        if(isEnabled) {
            Game.Instance.Updated += OnUpdated;
            // The first drop comes one second after enabling.
            nextGainTime = Time.fixedTime + 1.0f;
        } else {
            Game.Instance.Updated -= OnUpdated;
        }

        isWaterDropEnabled = isEnabled;
    }

    private void OnUpdated() {
        // The next time advances by a fixed interval instead of resetting from now, so drops keep
        // a steady rhythm. For example, interval 2 and enabled at time 10 gives drops at 11, 13
        // and 15. At most one drop happens per update.
        if(nextGainTime <= Time.fixedTime) {
            nextGainTime += waterDropInterval;
            DropOneWater();
        }
    }

    private void DropOneWater() {
        FxLoot fxLoot = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxLoot);
        Vector3 pos = new Vector3(0.0f, 0.0f, 0.0f);
        int minX_Screen_Pos = (int)GameController.Instance.LeftTeam.Base.Right + 20;
        // Without a right base, the upper bound is the barricade x minus 64.
        int maxX_Screen_Pos = (int)GameController.BarricadePosition.x - 44 - 20;
        if(GameController.Instance.RightTeam.Base != null) {
            maxX_Screen_Pos = (int)GameController.Instance.RightTeam.Base.Left - 20;
        }

        // The int overload of Range excludes its max, so adding one makes maxX reachable. For
        // example, a left base right edge of 100 and a barricade at 500 give x in 120 to 436.
        pos.x = UnityEngine.Random.Range(minX_Screen_Pos, maxX_Screen_Pos + 1);
        pos.z = UnityEngine.Random.Range(0f, 92f);

        fxLoot.Init(BattleLoot.InBattleItemType.Water, waterAmountPerDrop);
        fxLoot.transform.position = pos;
    }

    private IEnumerator BuffUnits() {
        IEnumerable<ICommonBehaviour> enemyUnits = GameController.Instance.UnitRegister.LeftUnits.ToList();
        // Buffs one unit every 1/30 s. It iterates a copy of LeftUnits, since units spawn and die
        // during the waits; a unit destroyed meanwhile reads as null and is skipped.
        foreach(ICommonBehaviour beh in enemyUnits) {
            CommonUnitBehaviour enemy = beh as CommonUnitBehaviour;
            if(enemy == null) {
                continue;
            }

            if(buffStates[0].IsActive && !IsUnitBuffedWithEnhancedTeam(enemy)) {
                ApplyEnhancedTeam(enemy);
            }

            yield return BattleParams.FromSeconds(1.0f / 30.0f);
        }
    }

    private void OnLeftUnitAdded(ICommonBehaviour beh) {
        CommonUnitBehaviour enemy = beh as CommonUnitBehaviour;
        if(enemy == null) {
            return;
        }

        // The membership check keeps a unit from being raised twice when this handler and a
        // BuffUnits pass both see it.
        if(buffStates[0].IsActive && !IsUnitBuffedWithEnhancedTeam(enemy)) {
            ApplyEnhancedTeam(enemy);
        }
    }

    private void OnLeftUnitRemoved(ICommonBehaviour beh) {
        if(!(beh is CommonUnitBehaviour)) {
            return;
        }

        CommonUnitBehaviour unit = (CommonUnitBehaviour)beh;
        unit.BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Rage);
        // Dropping the unit from the list lets a later, unrelated unit be judged on its own.
        unitsBuffedWithEnhancedTeam.Remove(beh);
    }

    private void ApplyEnhancedTeam(CommonUnitBehaviour unit) {
        BuffManager.Type buffType = BuffManager.Type.EnhancedTeam;
        DoBuffEffect(unit, buffType);
        // The unit is recorded before its stats change; both melee and weapon damage get the same
        // coefficient.
        unitsBuffedWithEnhancedTeam.Add(unit);

        float coeff = BuffManager.Instance.GetBuffCoeff(buffType);
        CreatureInstance creature = unit.Creature;
        int delta = GetBuffDelta(creature.MeleeDamage.Value, coeff);
        creature.MeleeDamage.Value = creature.MeleeDamage.Value + delta;

        if(creature.Weapon != null) {
            delta = GetBuffDelta(creature.Weapon.Damage.Value, coeff);
            creature.Weapon.Damage.Value = creature.Weapon.Damage.Value + delta;
        }
    }

    private void DoBuffEffect(CommonUnitBehaviour unit, BuffManager.Type buffType) {
        unit.BattleUnit.StartMoraleIndication(FearAndRageAnimation.AnimationType.Rage);

        FxBuff fxBuff = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxBuff);
        fxBuff.transform.SetParent(unit.BattleUnit.SpriteContainer.transform, false);
        fxBuff.Init(buffType, true, 1f);
    }

    private void OnBattleEnded() {
        RemoveBuffIndications();
    }

    private void RemoveBuffIndications() {
        foreach(ICommonBehaviour beh in GameController.Instance.UnitRegister.LeftUnits) {
            CommonUnitBehaviour unit = beh as CommonUnitBehaviour;
            if(unit != null) {
                unit.BattleUnit.StopMoraleIndication(FearAndRageAnimation.AnimationType.Rage);
            }
        }
    }

    private int GetBuffDelta(int param, float buffCoeff) {
        // The ceiling rounds up any fractional gain. For example, damage 10 with coefficient 1.25
        // gives ceil(2.5) = 3, so damage becomes 13.
        return Mathf.CeilToInt(param * (buffCoeff - 1.0f));
    }

    public TimeSpan GetRemainingTime(BuffManager.Type buffCalled) {
        // Yields zero for a timed buff never activated or already over, and also for a
        // zero-duration buff.
        return buffStates[(int)buffCalled].TimeRemaining;
    }

    private class BuffState {
        public BuffManager.Type BuffType { get; private set; }
        /// <summary>
        /// Zero duration means permanently active. The float.MinValue start keeps a timed buff
        /// inactive until its first activation.
        /// </summary>
        public bool IsActive => inGameDuration == 0 || Time.fixedTime < startTime + inGameDuration;
        public TimeSpan TimeRemaining => TimeSpan.FromSeconds(Math.Max(0f, startTime + inGameDuration - Time.fixedTime));
        public int UseCount { get; private set; }

        public BuffState(BuffManager.Type type, int buffLevel) {
            BuffType = type;
            inGameDuration = BuffManager.Instance.GetBuffRankDependentValue(type, BuffManager.RankDependentType.InGameDuration, buffLevel);
        }

        public void Activate() {
            // A zero-duration buff may be re-activated; only a running timed buff is refused.
            if(IsActive && inGameDuration != 0) {
                throw new InvalidOperationException("buff is already active");
            }
            startTime = Time.fixedTime;
            // This fails when start time plus duration does not exceed the current fixed time,
            // such as with a negative duration.
            if(!IsActive) {
                throw new InvalidOperationException("failed to activate buff");
            }
            UseCount++;
        }

        private float inGameDuration;
        private float startTime = float.MinValue;
    }

    private BuffPanel_v2 buffPanel;
    private List<ICommonBehaviour> unitsBuffedWithEnhancedTeam = new List<ICommonBehaviour>();
    private List<BuffState> buffStates = new List<BuffState>(3);
    private float nextGainTime;
    private bool isWaterDropEnabled;
    private int waterAmountPerDrop;
    private float waterDropInterval;
}
