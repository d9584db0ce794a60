/*
 * A melee human with a saw whose critical attacks become a multi-hit special. When the target is
 * in melee range and the next attack is critical, CoPerformNonLoopMeleeAttack plays the special
 * start clip. It then loops the special idle clip, whose event deals hits through
 * OnMeleeLoopAttackTriggered, until five hits have landed or the target dies or leaves the zone.
 * ClipChangingCallback starts and releases the saw sound according to the clip being played.
 */
using System.Collections;

public class SawBehaviour : HumanBehaviour
{
    private int clipSpecialStart;
    private int clipSpecialIdle;

    private int attackLoops;
    private SawSoundController sawSoundController;

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        clipSpecialStart = info.BattleUnit.GetClip(ClipData.HashSpecialStart);
        clipSpecialIdle = info.BattleUnit.GetClip(ClipData.HashSpecialIdle);
        base.InitHuman(info);
        sawSoundController = new SawSoundController();
        sawSoundController.Init(this);
    }

    private void OnMeleeLoopAttackTriggered()
    {
        OnMeleeAttackTriggered();
        attackLoops++;
    }

    private bool IsNeedAttackLoopContinue()
    {
        // The loop continues only while a living target stays in the melee zone, with no extra
        // margin.
        return Target != null && !Target.IsDead && Targeter.IsTargetInMeleeZone(Target, 0f);
    }

    public override void ClipChangingCallback(int clip)
    {
        base.ClipChangingCallback(clip);
        if (clip == clipSpecialStart)
        {
            // The controller is created after base.InitHuman, so callbacks that arrive during init
            // find it null and are ignored.
            sawSoundController?.SawStart();
        }
        else if (clip != clipSpecialIdle)
        {
            // Any clip other than the two special clips releases the saw, while the idle loop
            // keeps it running.
            sawSoundController?.SawRelease();
        }
    }
		
    protected override IEnumerator CoPerformNonLoopMeleeAttack()
    {
        bool specialAttack = IsNeedAttackLoopContinue();
        // Attacks that are not critical, or whose target is out of range, use the plain base
        // attack.
        if (specialAttack && IsNextAttackCritical)
        {
            BattleUnit.PlayClip(clipSpecialStart, null);
            while (!IsDead)
            {
                yield return WaitFor.FixedUpdate;
                specialAttack = IsNeedAttackLoopContinue();
                // The start phase ends when its clip finishes or the target is lost, and losing
                // the target skips the loop.
                if (BattleUnit.IsClipEnded || !specialAttack)
                {
                    break;
                }
            }
        }
        else
        {
            IEnumerator baseAttack = base.CoPerformNonLoopMeleeAttack();
            while (baseAttack.MoveNext())
            {
                yield return baseAttack.Current;
            }
            yield break;
        }
        if (specialAttack)
        {
            attackLoops = 0;
            BattleUnit.PlayClip(clipSpecialIdle, OnMeleeLoopAttackTriggered);
            while (!IsDead)
            {
                yield return WaitFor.FixedUpdate;
                specialAttack = IsNeedAttackLoopContinue();
                // Checked once per fixed update. Example: after the loop event has fired 5 times,
                // attackLoops reaches 5 and the loop stops.
                if (attackLoops >= 5 || !specialAttack)
                {
                    break;
                }
            }
            // Detaches the hit event so the idle clip deals no more damage after the loop.
            BattleUnit.ClearEventDelegate(clipSpecialIdle);
        }            
    }
}
