/*
 * Drives a zombie that runs slowly until a charger target shows up within 300 ahead, then plays
 * its found-target routine once and cries, which switches it to fast speed, activates the cry
 * effect and plays a sound. CustomZombieInit has to run before CoMain, because it fills in the
 * clips, the two speeds and the cry instance that the loop relies on. DidCry and IsRunningFast are
 * shared between CoMain, Slow, Cry and CoRun. On each pass CoMain attacks a melee target when one
 * is present; otherwise it runs one step and destroys the unit once it has left the battlefield.
 */
using System;
using System.Collections;
using UnityEngine;

public class WitchBehaviour : ZombieBehaviour
{
    FxDustExplosion cry;
    
    bool DidCry { get; set; }
    protected bool IsRunningFast { get; set; }
    protected int ClipRunSlow { get; set; }
    protected int ClipRunFast { get; set; }

    protected float SpeedSlowPPS { get; set; }
    protected float SpeedFastPPS { get; set; }
    protected bool IgnoreRunToBase { get; set; }
    protected bool CanWalk { get; set; }


    #region Init

    protected override void CustomZombieInit()
    {
        ClipRunSlow = BattleUnit.GetClip(ClipData.HashMove);
        ClipRunFast = BattleUnit.GetClip(ClipData.HashMove2);

        SpeedSlowPPS = UnitRandomizer.GetRandomizedMoveSpeed(110);
        SpeedFastPPS = UnitRandomizer.GetRandomizedMoveSpeed(200);

        cry = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.WitchCry);
        cry.transform.SetParent(BattleUnit.SpriteContainer.transform, false);

        // Mirrors the sprite horizontally to match the movement direction.
        BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);

        Slow();
        BattleUnit.PlayClip(ClipRunSlow);

        // Passed to ChargerHasTargetsOnWay when the witch scans ahead for targets.
        IgnoreRunToBase = true;
        // With CanWalk false, CoRun always takes the running branch unless CanWalk is set true
        // later.
        CanWalk = false;
    }

    #endregion

    #region Abilities

    protected virtual IEnumerator CoTargetFound()
    {
        yield break;
    }

    protected void Slow()
    {
        IsRunningFast = false;
        Creature.Speed.SetCustomSpeed(SpeedSlowPPS);
    }

    protected virtual void Cry()
    {
        IsRunningFast = true;
        Creature.Speed.SetCustomSpeed(SpeedFastPPS);
        cry.gameObject.SetActive(true);

        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => {
            m.WitchCry(BattleUnit.AudioSource);
        });
    }

    #endregion

    bool HasTargetOnDist()
    {
        // 300 is the scan distance handed to ChargerHasTargetsOnWay.
        return Targeter.ChargerHasTargetsOnWay(300, IgnoreRunToBase) ? true : false;
    }

    #region Main

    protected override IEnumerator CoMain()
    {
        yield return CoBeforeMainLoop();

        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();
            if (Target != null && Target.IsDead)
                ClearTarget();

            bool hasMeleeTarget;

            if (Target != null && IsAttackingMeleeTarget && Targeter.IsTargetInMeleeZone(Target, ExtraMoveX))
            {
                hasMeleeTarget = true;
            }
            else
            {
                ICommonBehaviour meleeTarget = Targeter.GetMeleeTarget(Target, ExtraMoveX);
                if (meleeTarget != null)
                    SetTarget(meleeTarget);

                hasMeleeTarget = (meleeTarget != null);
            }

            if (hasMeleeTarget)
            {
                // Once the witch has cried, later melee encounters attack straight away, without
                // the found-target routine.
                bool skipAnim = DidCry;
                if (!skipAnim)
                    yield return CoTargetFound();

                yield return CoAttack();

                // After any attack the witch drops back to slow speed. DidCry stays true, so it
                // never cries again and keeps running slowly afterwards.
                Slow();
            }
            else
            {
                if (!DidCry && HasTargetOnDist())
                {
                    yield return CoTargetFound();

                    DidCry = true;
                    Cry();
                }

                // Picks the run clip that matches the current speed, which Slow and Cry set.
                int clip = (!IsRunningFast) ? ClipRunSlow : ClipRunFast;
                yield return CoRun(clip);

                if (IsAwayFromBattlefield())
                {
                    Destroy();
                    break;
                }
            }
        }
    }

    IEnumerator CoRun(int clip)
    {
        if (CanWalk && !IsRunningFast)
        {
            if (NeedWalk())
            {
                yield return CoWalk();

                if (IsAwayFromBattlefield())
                    Destroy();
            }
            else
                yield return CoPlayClipOnce(ClipIdle);
        }
        else
        {
            // Checking first keeps the clip from restarting on every fixed step.
            if (!BattleUnit.IsPlayingClip(clip))
                BattleUnit.PlayClip(clip);

            UnitMover.MoveForward();
            // Each call advances only one physics step, so CoMain re-evaluates targets every fixed
            // update.
            yield return WaitFor.FixedUpdate;
        }
    }

    #endregion

}
