/*
 * Runs a human unit's battle AI as Unity coroutines. InitHuman starts one of two endless loops:
 * CoMainZombieBaseAttacker for units the targeter marks as enemy base attackers, and CoMain for
 * all others. Each pass of a loop yields one sub-coroutine (idle, move, melee attack or outflank)
 * picked by a fixed priority. The loop runs until the unit dies, or until it has strayed from the
 * battlefield, which raises the run-away event and destroys it. Both loops share the meleeTargets
 * buffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HumanBehaviour : CommonHumanBehaviour
{
    /// <summary>
    /// Scratch list filled by Targeter.FindMeleeTargets. Its contents are only meaningful right
    /// after a fill in the same pass.
    /// </summary>
    private List<ICommonBehaviour> meleeTargets = new List<ICommonBehaviour>();

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        base.InitHuman(info);

        // When this flag is set, no main loop is started here.
        if (DenyStartMainCoroutineOnInit) return;

        var coroutineFunc = Targeter.IsEnemyBaseAttacker() ? CoMainZombieBaseAttacker() : CoMain();
        StartCoroutine(coroutineFunc);
    }

    protected override void ResurrectActions()
    {
        base.ResurrectActions();
        if (VisualType == CreatureTemplate.CreatureType.h_glenn2)
            Creature.HealthPoints.Subtract((int)(Creature.HealthPoints.Max * 0.1f),isCritical:false);
    }

    protected IEnumerator CoMain()
    {
        yield return CoResurrect();

        if (GameController.Settings.Mode == GameController.Mode.PvP)
        {
            // While the PvP GUI is blocked, the unit idles and shows the start balloon on each
            // step. The idle clip restarts if it finishes before the block lifts.
            while (GameController.Instance.PVPBattleGui.Blocked)
            {
                var idle = CoIdle(ClipIdle);
                while (idle.MoveNext() && GameController.Instance.PVPBattleGui.Blocked)
                {
                    SpawnBalloon(UnitReplics.ReplicType.HumanStartPVP, false);
                    yield return idle.Current;
                }
            }
        }

        if (!IsDead)
        {
            // Faces the sprite along the move direction by mirroring its x scale.
            BattleUnit.SpriteScale = new Vector3(Targeter.MoveDirectionX, 1, 1);
            Randomizer.UpdateVisualBonusEffect();
        }

        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();
            if (Target != null && Target.IsDead)
                ClearTarget();

            // Priority order: a frozen idle, leaving the bus way, a leaving bandit, a queued
            // custom action, then normal targeting.
            if (FreezeDebuffActive && HaveIdle)
            {
                yield return CoIdle(ClipIdle);
            }
            else if (IsMovingAwayFromBusWay)
            {
                yield return CoMoveAwayFromBusWay();
            }
            else if (IsBanditLeavingBase())
            {
                yield return CoMoveWithoutTarget();
            }
            else if (CustomMainLoopAction != null)
            {
                // The action is held in a local, so the loop ends if the action clears the slot
                // itself. The slot is reset afterwards so a finished action is not rerun.
                var customAction = CustomMainLoopAction;
                while (CustomMainLoopAction != null && customAction.MoveNext())
                    yield return customAction.Current;
                CustomMainLoopAction = null;
            }
            else
            {
                var isChangedMoveDir = UnitMover.ApplyChangeMoveDirByForcedTarget();
                // A forced direction change drops the current target.
                if (isChangedMoveDir) ClearTarget();
                var isDistantTargetNeeded = false;
                ICommonBehaviour updatedMeleeTarget = null;
                var isMeleeTargetUpdated = false;

                var isNeedToFindMelee = false;
                // A melee search is needed when the unit is already fighting in melee, or when an
                // enemy base stands in its melee zone. In the second case the buffer is already
                // filled, and isMeleeTargetUpdated stops a second fill.
                if (IsAttackingMeleeTarget)
                {
                    isNeedToFindMelee = true;
                }
                else
                {
                    isMeleeTargetUpdated = true;
                    Targeter.FindMeleeTargets(meleeTargets);
                    var foundHarmfullBase = meleeTargets.Find(t => t.Type == UnitType.Base &&
                                                                   Targeter.IsTargetInMeleeZone(t, ExtraMoveX));
                    if (foundHarmfullBase != null)
                        isNeedToFindMelee = true;
                }

                if (!isNeedToFindMelee)
                {
                    // Without a melee need, distant targets come first, and a high-priority one is
                    // attacked or approached at once.
                    isDistantTargetNeeded = true;
                    updatedMeleeTarget = FindDistantTarget();
                    if (updatedMeleeTarget != null && Targeter.IsHighPriorityTarget(updatedMeleeTarget))
                    {
                        yield return CoAttackOrMoveTo(updatedMeleeTarget);
                        continue;
                    }
                }

                if (!isMeleeTargetUpdated)
                    Targeter.FindMeleeTargets(meleeTargets);
                // The current Target is passed along with the buffer, so GetMeleeTarget can take
                // it into account.
                var meleeTarget = Targeter.GetMeleeTarget(meleeTargets, Target, ExtraMoveX);
                if (meleeTarget != null)
                {
                    yield return CoAttackMelee(meleeTarget, ClipIdle);
                    continue;
                }

                if (!isDistantTargetNeeded)
                    updatedMeleeTarget = FindDistantTarget();
                if (updatedMeleeTarget != null)
                {
                    yield return CoMoveTo(updatedMeleeTarget);
                    continue;
                }

                // With nothing to pursue, the unit walks on in PvE and stands idle in PvP.
                yield return GameController.Settings.Mode != GameController.Mode.PvP
                    ? CoMoveWithoutTarget()
                    : CoIdle(ClipIdle);

                if (IsAwayFromBattlefield())
                {
                    RaiseRunAwayEvent();
                    Destroy();
                    break;
                }
            }
        }
    }

    // Если есть Ceph, то ставим Ceph как вспомогательную цель. Иначе ставим базу
    private IEnumerator CoMainZombieBaseAttacker()
    {
        if (!IsDead) Randomizer.UpdateVisualBonusEffect();
        while (!IsDead)
        {
            CheckTimelessWhileInMainCoroutine();
            if (Target != null && Target.IsDead)
                ClearTarget();

            if (IsMovingAwayFromBusWay)
            {
                yield return CoMoveAwayFromBusWay();
                continue;
            }

            if (FreezeDebuffActive && HaveIdle)
            {
                yield return CoIdle(ClipIdle);
                continue;
            }

            // Uses the first Cephalopoda on the right team, or the opposing base if there is none.
            // The unit walks toward it until it is within vertical melee range.
            var targetCeph = GameController.Instance.UnitRegister.GetUnits(UnitTeam.Right)
                                 .FirstOrDefault(t => t is CephalopodaBehaviour) ??
                             GameController.Instance.GetOtherTeam(Team).Base;
            if (targetCeph != null && !targetCeph.IsDead && !Targeter.IsTargetInVerticalMeleeZone(targetCeph))
            {
                yield return CoMoveTo(targetCeph);
                continue;
            }

            Targeter.FindMeleeTargets(meleeTargets);
            // Only bases and Cephalopoda are melee-attacked here. Other units found are outflanked
            // instead.
            var meleeTarget =
                meleeTargets.Find(t => (t.Type == UnitType.Base || t is CephalopodaBehaviour) &&
                                       Targeter.IsTargetInMeleeZone(t, ExtraMoveX));
            if (meleeTarget != null)
            {
                yield return CoAttackMelee(meleeTarget, ClipIdle);
                continue;
            }

            var distantTarget = FindDistantTargetExceptEnemyBase();
            if (distantTarget != null)
            {
                yield return CoOutflank(distantTarget);
                continue;
            }

            yield return CoMoveWithoutTarget();

            if (IsAwayFromBattlefield())
            {
                RaiseRunAwayEvent();
                Destroy();
                break;
            }
        }
    }

    private IEnumerator CoAttackOrMoveTo(ICommonBehaviour target)
    {
        yield return CoSetTarget(target, ClipIdle);

        // The extra reach ExtraMoveX applies only when the unit is not already attacking in melee.
        var isTargetInMeleeZone = Targeter.IsTargetInMeleeZone(target, IsAttackingMeleeTarget ? 0 : ExtraMoveX);
        if (isTargetInMeleeZone)
            yield return CoAttackMelee(target, ClipIdle);
        else
            yield return CoMoveTo(target);
    }

    private ICommonBehaviour FindDistantTarget()
    {
        Func<ICommonBehaviour, bool> highPriorityTargets = t => true;
        // After leaving the bus way, only targets with z below 64 qualify. Before that, any target
        // does.
        Func<ICommonBehaviour, bool> defaultPriorityTargets = t => t.XYZ.z < 64;

        if (DidMoveAwayFromBusWay)
            return Targeter.FindBestDistTargetForHumanAttacker(defaultPriorityTargets);

        return Targeter.FindBestDistTargetForHumanAttacker(highPriorityTargets);
    }

    private ICommonBehaviour FindDistantTargetExceptEnemyBase()
    {
        // The same split as FindDistantTarget, with all base creature types excluded.
        Func<ICommonBehaviour, bool> highPriorityTargets = t => !UnitsManager.IsBase(t.CreatureType);
        Func<ICommonBehaviour, bool> defaultPriorityTargets = t => !UnitsManager.IsBase(t.CreatureType) && t.XYZ.z < 64;

        if (DidMoveAwayFromBusWay)
            return Targeter.FindBestDistTargetForHumanAttacker(defaultPriorityTargets);

        return Targeter.FindBestDistTargetForHumanAttacker(highPriorityTargets);
    }

    private IEnumerator CoOutflank(ICommonBehaviour target)
    {
        // Shows the move clip when MoveOutflankStep reports the step done, and idle otherwise.
        // Each call advances a single fixed update.
        var isOutflankStepComplete = UnitMover.MoveOutflankStep(target);
        if (isOutflankStepComplete)
            BattleUnit.PlayClipIfNotPlaying(ClipMove);
        else
            BattleUnit.PlayClipIfNotPlaying(ClipIdle);
        yield return WaitFor.FixedUpdate;
    }

    protected override void Die()
    {
        base.Die();
    }
}
