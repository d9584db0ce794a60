/*
 * Turns a heavy guard into a second combat form once its shield is broken. InitHuman records the
 * starting shield and subscribes to health changes, and the handler queues CoChangeState in
 * CustomMainLoopAction the first time the shield drops from positive to zero or below.
 * CoChangeState plays the transition clip, then swaps every animation clip and the melee list to
 * their "2" variants.
 */
using System.Collections;
using UnityEngine;

public class HeavyGuardBehaviour : HumanRangeBehaviour
{
    private int clipChangeState;
    private int lastShieldValue;

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);
        HealthBar.ShowHealthWhenFull = true;
        // If ShieldMax starts at zero or below, the first check in HealthPoints_Changed never
        // passes and the form never changes.
        lastShieldValue = Creature.HealthPoints.ShieldMax;
        Creature.HealthPoints.Changed += HealthPoints_Changed;
    }

    protected override void InitAnimationClips()
    {
        base.InitAnimationClips();
        clipChangeState = Animator.StringToHash("ChangeState");
    }

    private void HealthPoints_Changed()
    {
        if (lastShieldValue > 0 && Creature.HealthPoints.ShieldCurrent <= 0)
        {
            // Storing the now non-positive shield makes the condition false afterwards, so the
            // transition is queued only once.
            lastShieldValue = Creature.HealthPoints.ShieldCurrent;
            CustomMainLoopAction = CoChangeState();
        }
    }

    private IEnumerator CoChangeState()
    {
        HealthBar.HiddenBySpecial = true;
        var playClip = CoPlayClipOnce(clipChangeState);
        // Advancing stops as soon as the unit dies.
        while (!IsDead && playClip.MoveNext())
            yield return playClip.Current;
        HealthBar.HiddenBySpecial = false;
        GameController.Instance.CorpseManager.SpawnDecal(GameController.Instance.BattleEffects.FxShieldDecal, XYZ, Targeter.MoveDirectionX);

        ClipIdle = Animator.StringToHash("Idle2");
        ClipMove = Animator.StringToHash("Move2");
        ClipAim = Animator.StringToHash("Idle2");
        ClipFire = Animator.StringToHash("Fire2");
        ClipReload = Animator.StringToHash("Idle2");
        MeleeAttackClips.Clear();
        MeleeAttackClips.Add(Animator.StringToHash("Melee2"));
        CustomMainLoopAction = null;
        // Shifts the unit 20 units against its move direction, e.g. MoveDirectionX 1 moves x from
        // 300 to 280.
        XYZ += new Vector3(-20 * Targeter.MoveDirectionX, 0);
    }

    protected override int GetMeleeClip()
    {
        int clip;

        // Otherwise it uses the first melee clip, which is Melee2 after the form change, so
        // MeleeAttackClips must not be empty.
        if (ClipMeleeCritical != 0 && IsNextAttackCritical)
            clip = ClipMeleeCritical;
        else
            clip = MeleeAttackClips[0];

        return clip;
    }
}
