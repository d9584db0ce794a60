/*
 * Gives a human unit a grenade throw with a cooldown. In single-player, the throw is started from
 * an on-screen button. In PvP, CheckSpecialAction requests it automatically whenever the throw
 * becomes available. A request stores a coroutine in CustomMainLoopAction; the special clip's
 * animation event spawns the grenade and starts the cooldown. Every state change that can affect
 * availability calls CheckSpecialAction: freeze, freeze debuff, battle end, PvP block, throw
 * finished, cooldown over and death. The cooldown length depends on the creature type, and only
 * two types are handled.
 */
using System.Collections;
using UnityEngine;
using ZaltaTor.Battle;

public class GrenaderBehaviour : HumanBehaviour
{
    private BattleUnitButton button;
    private bool grenadeOnCooldown;

    /// <summary>
    /// A throw counts as pending from the request until CustomMainLoopActionGrenade clears the
    /// field.
    /// </summary>
    private bool GrenadeRequested => CustomMainLoopAction != null;

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);

        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            GameController.Instance.PVPBattleGui.BlockedSet += OnPvpBlockSet;
        }
        else
        {
            // The button exists only outside PvP. CheckSpecialAction skips toggling it when it is
            // null.
            button = info.BattleUnit.GetBattleUnitButtonInstance(UnitButtonOffset);
            button.Init(BattleUnitButton.Type.Grenade);
            button.Clicked += RequestSpecialAction;
        }

        FreezeEffectChanged += OnFreezeChanged;
        FreezeDebuffActiveChanged += OnFreezeDebuffActiveChanged;
        GameController.Instance.BattleEnded += OnBattleEnded;

        CheckSpecialAction();

        // Visual preview of the grenade
        if (Settings.Instance.LocalSave.IsDebugEffectsOn)
        {
            // In debug-effects mode, a preview grenade is parented to the unit at the throw
            // offset.
            GrenadeBehaviour preview = Instantiate(GameController.Instance.GrenadePrefab, transform, false).GetComponent<GrenadeBehaviour>();
            preview.transform.localPosition = GetGrenadeOffset();
            preview.MoveDirX = Targeter.MoveDirectionX;
            preview.SetupAsPreview();
        }
    }

    private void RequestSpecialAction()
    {
        // The request is dropped unless every check in IsGrenadeThrowAvailable passes, including
        // that no throw is already pending.
        if (!IsGrenadeThrowAvailable())
        {
            return;
        }

        CustomMainLoopAction = CustomMainLoopActionGrenade();
        CheckSpecialAction();
    }

    private IEnumerator CustomMainLoopActionGrenade()
    {
        var co = CoPlayClipOnce(ClipSpecial, SpecialAnimationEvent);
        // Stepping stops if the unit dies mid-clip. The request is still cleared, so
        // GrenadeRequested becomes false.
        while (!IsDead && co.MoveNext())
        {
            yield return co.Current;
        }

        CustomMainLoopAction = null;
        CheckSpecialAction();
    }

    private void SpecialAnimationEvent()
    {
        SpawnGrenade();
    }

    private Vector3 GetGrenadeOffset()
    {
        // For example, facing right (direction 1) gives an offset of (42, 0, 74), and facing left
        // gives (-42, 0, 74).
        return new Vector3(Targeter.MoveDirectionX * 42, 0, 74);
    }

    private void SpawnGrenade()
    {
        GrenadeBehaviour grenade = Instantiate(GameController.Instance.GrenadePrefab).GetComponent<GrenadeBehaviour>();
        grenade.MoveDirX = Targeter.MoveDirectionX;
        grenade.transform.position = XYZ + GetGrenadeOffset();
        grenade.transform.localScale = Scale;

        // The cooldown flag is set as soon as the grenade is spawned, before the clip ends, so the
        // button turns off at once.
        grenadeOnCooldown = true;
        CheckSpecialAction();

        StartCoroutine(StartGrenadeCooldown());
    }

    private float GetGrenadeCooldownSeconds()
    {
        switch (CreatureType)
        {
            case CreatureTemplate.CreatureType.h_grenader:
                return BattleParams.Instance.GrenaderGrenadeCooldownSeconds;

            case CreatureTemplate.CreatureType.h_queen:
                return BattleParams.Instance.QueenGrenadeCooldownSeconds;

            default:
                // Types other than grenader and queen throw here, when the cooldown coroutine
                // first runs after a spawn.
                throw new System.NotSupportedException("Invalid creature type");
        }
    }

    private IEnumerator StartGrenadeCooldown()
    {
        var startTime = Time.fixedTime;
        var seconds = GetGrenadeCooldownSeconds();
        var finishTime = startTime + seconds;

        // For example, a 6-second cooldown started at t=12 ends on the first FixedUpdate at or
        // after t=18.
        while (Time.fixedTime < finishTime)
        {
            yield return WaitFor.FixedUpdate;
        }

        grenadeOnCooldown = false;
        CheckSpecialAction();
    }

    private void CheckSpecialAction()
    {
        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            // In PvP, every availability check also tries to throw, so a throw starts as soon as
            // all conditions hold.
            RequestSpecialAction();
        }
        else if (button != null)
        {
            button.Toggle(IsGrenadeThrowAvailable());
        }
    }

    private bool IsGrenadeThrowAvailable()
    {
        // The checks run in order, and the first failing one returns false. A missing
        // GameController or a battle that is not in the STARTED state rules out a throw.
        if (GameController.Instance == null || GameController.Instance.BattleState != GameController.State.STARTED)
        {
            return false;
        }

        if (GrenadeRequested)
        {
            return false;
        }

        if (IsFrozen)
        {
            return false;
        }

        if (FreezeDebuffActive)
        {
            return false;
        }

        if (IsDead)
        {
            return false;
        }

        if (grenadeOnCooldown)
        {
            return false;
        }

        if (GameController.Settings.Mode == GameController.Mode.PvP && GameController.Instance.PVPBattleGui.Blocked)
        {
            return false;
        }

        return true;
    }

    private void OnFreezeChanged(ICommonBehaviour unit)
    {
        CheckSpecialAction();
    }

    private void OnFreezeDebuffActiveChanged()
    {
        CheckSpecialAction();
    }

    private void OnBattleEnded()
    {
        CheckSpecialAction();
    }

    private void OnPvpBlockSet()
    {
        CheckSpecialAction();
    }

    protected override void OnDieAnimEvent()
    {
        base.OnDieAnimEvent();

        if (CreatureType == CreatureTemplate.CreatureType.h_grenader)
        {
            SmallExplosionDeath(CreatureType);
        }
    }

    protected override void Die()
    {
        // Only the grenader type is marked disintegrated and gets the small explosion in
        // OnDieAnimEvent.
        if (CreatureType == CreatureTemplate.CreatureType.h_grenader)
        {
            MarkDisintegrated();
        }

        // Availability is rechecked before base death handling.
        CheckSpecialAction();
        base.Die();
    }

    private void OnDestroy()
    {
        // The null checks guard teardown when the GameController or PvP GUI has already been
        // destroyed.
        if (GameController.Instance != null)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
            if (GameController.Instance.PVPBattleGui != null)
            {
                GameController.Instance.PVPBattleGui.BlockedSet -= OnPvpBlockSet;
            }
        }
    }
}
