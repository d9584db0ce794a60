/*
 * Lets the unit heal itself through a special animation, while its other behaviour comes from
 * HumanBehaviour. Each animation event heals a fixed slice, and the heal becomes available only
 * below an HP threshold, outside cooldown, unfrozen, alive and during battle. Every state-change
 * handler funnels into CheckSpecialAction. In PvP that method requests the heal automatically;
 * otherwise it toggles a button whose click makes the request. A request stores the coroutine in
 * CustomMainLoopAction, which blocks further requests until it clears.
 */
using System;
using System.Collections;
using UnityEngine;

public class HumanChopperBehaviour : HumanBehaviour {
    public const int HealEvents = 4;

    BattleUnitButton button;
    bool actionOnCooldown;
    int healPerEvent;
    int hpForMakeHealAvailable;

    bool ActionRequested => CustomMainLoopAction != null;
    /// <summary>
    /// The threshold leaves room for all HealEvents slices, so a full heal never pushes HP above
    /// Max.
    /// </summary>
    bool CanHealByHP => (Creature.HealthPoints.Current <= hpForMakeHealAvailable);

    public override void InitHuman(Spawner.SpawnInfo info) {
        base.InitHuman(info);

        // For example, if Max × ChopperPercentForHeal is 200, each event heals 50 and the
        // threshold becomes 1000 − 200 = 800 for Max 1000.
        healPerEvent = Mathf.RoundToInt(Creature.HealthPoints.Max * BattleParams.Instance.ChopperPercentForHeal / HealEvents);
        hpForMakeHealAvailable = Creature.HealthPoints.Max - healPerEvent * HealEvents;

        if (GameController.Settings.Mode == GameController.Mode.PvP) {
            GameController.Instance.PVPBattleGui.BlockedSet += OnPvpBlockSet;
        } else {
            button = info.BattleUnit.GetBattleUnitButtonInstance(UnitButtonOffset);
            button.Init(BattleUnitButton.Type.Chopper);
            button.Clicked += RequestSpecialAction;
        }

        FreezeEffectChanged += OnFreezeChanged;
        FreezeDebuffActiveChanged += OnFreezeDebuffActiveChanged;
        GameController.Instance.BattleEnded += OnBattleEnded;
        Creature.HealthPoints.Changed += OnHpChanged;

        CheckSpecialAction();
    }

    private void RequestSpecialAction() {
        if (!IsActionRequestAvailable()) {
            return;
        }

        CustomMainLoopAction = CustomBehaviourMainLoopAction();
        // In PvP this re-enters RequestSpecialAction, which returns at once because
        // ActionRequested is now true.
        CheckSpecialAction();
    }

    IEnumerator CustomBehaviourMainLoopAction() {
        // The cooldown flag is set before the animation, so the button stays disabled while the
        // clip plays.
        actionOnCooldown = true;
        CheckSpecialAction();
        var co = CoPlayClipOnce(ClipSpecial, new BattleUnit.AnimationEventDelegate(SpecialAnimationEvent));
        // Stepping stops early on death, so no further heal events fire.
        while (!IsDead && co.MoveNext()) {
            yield return co.Current;
        }

        // The cooldown timer starts only after the clip finishes or the unit dies.
        StartCoroutine(StartActionCooldown());

        CustomMainLoopAction = null;
        CheckSpecialAction();
    }

    private void SpecialAnimationEvent() {
        Heal(healPerEvent);
    }

    IEnumerator StartActionCooldown() {
        float cooldownStarted = Time.fixedTime;
        float cooldown = BattleParams.Instance.ChopperHealCooldown;
        float cooldownEnds = cooldownStarted + cooldown;

        // Fixed time is used, so the cooldown follows the physics clock.
        while (Time.fixedTime < cooldownEnds) {
            yield return WaitFor.FixedUpdate;
        }

        actionOnCooldown = false;
        CheckSpecialAction();
    }

    void CheckSpecialAction() {
        if (GameController.Settings.Mode == GameController.Mode.PvP) {
            // PvP has no button, so whenever the conditions allow, the heal is requested
            // automatically.
            RequestSpecialAction();
            return;
        }

        if (button != null) {
            button.Toggle(IsActionRequestAvailable());
        }
    }

    bool IsActionRequestAvailable() {
        if (GameController.Instance == null
            || GameController.Instance.BattleState != GameController.State.Battle) {
            return false;
        }

        if (ActionRequested) {
            return false;
        }

        if (IsFrozen) {
            return false;
        }

        if (FreezeDebuffActive) {
            return false;
        }

        if (IsDead) {
            return false;
        }

        if (actionOnCooldown) {
            return false;
        }

        if (!CanHealByHP) {
            return false;
        }

        if (GameController.Settings.Mode == GameController.Mode.PvP
            && GameController.Instance.PVPBattleGui.Blocked) {
            return false;
        }

        return true;
    }

    void OnFreezeChanged(ICommonBehaviour unit) {
        CheckSpecialAction();
    }

    void OnFreezeDebuffActiveChanged() {
        CheckSpecialAction();
    }

    void OnBattleEnded() {
        CheckSpecialAction();
    }

    void OnHpChanged() {
        CheckSpecialAction();
    }

    void OnPvpBlockSet() {
        CheckSpecialAction();
    }

    protected override void OnMeleeAttackTriggered() {
        base.OnMeleeAttackTriggered();
        if (IsNextAttackCritical) {
            // On critical hits, a dust effect spawns 38 units ahead in the movement direction.
            Vector3 v3 = new Vector3(Targeter.MoveDirectionX * 38, 0, 0);
            Vector3 pos = XYZ + v3;
            Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, pos, Quaternion.identity);
        }
    }

    protected override void Die() {
        CheckSpecialAction();
        base.Die();
    }

    private void OnDestroy() {
        // Only handlers attached to GameController-owned objects are detached here.
        if (GameController.Instance) {
            GameController.Instance.BattleEnded -= OnBattleEnded;
            if (GameController.Instance.PVPBattleGui != null) {
                GameController.Instance.PVPBattleGui.BlockedSet -= OnPvpBlockSet;
            }
        }
    }
}
