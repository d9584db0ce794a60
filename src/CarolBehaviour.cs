/*
 * Gives this unit a long-range leap. When it is told to move toward a distant, eligible target, it
 * plays its critical melee clip once, then appears beside the target and attacks; otherwise it
 * uses the normal approach. CoMoveTo makes the choice, and JumpAndAttack runs after the clip using
 * the landing spot cached in targetPosition.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

class CarolBehaviour : HumanBehaviour
{

    private Vector3 targetPosition;
    /// <summary>
    /// Offset from the target to the landing point, built once in Awake after base setup;
    /// CheckTarget also uses it to test the landing bounds against fire zones.
    /// </summary>
    private Vector3 jumpPositionShift;

    protected override void Awake()
    {
        base.Awake();
        jumpPositionShift = new Vector3(-Targeter.MeleeZoneX, -ApplyFixedSpriteOffsetY.Get(1), -1);
    }

    private Vector3 CalcTargetPosition()
    {
        return Target.XYZ + jumpPositionShift;
    }

    private void JumpAndAttack()
    {
        if (IsDead)
            return;

        // If the target is lost during the clip, the unit still moves to the spot cached when the
        // jump began, but it does not attack.
        if (Target == null || Target.IsDead)
            XYZ = targetPosition;
        else
        {
            XYZ = CalcTargetPosition();
            Attack(true);
        }
    }

    private bool CheckIfUnitPassedEnemyBase(ICommonBehaviour unit)
    {
        if (unit == null)
            return false;

        switch (Team)
        {
            case UnitTeam.Left:
                return GameController.Instance.RightTeam.Base == null || unit.XZ.x < GameController.Instance.RightTeam.Base.Left;

            case UnitTeam.Right:
                return GameController.Instance.LeftTeam.Base == null || unit.XZ.x > GameController.Instance.LeftTeam.Base.Right;

            default:
                return true;
        }
    }

    bool CheckTarget(ICommonBehaviour target)
    {
        var playerPos = new BoundsDummy();
        playerPos.Set(target, jumpPositionShift);

        return !(target is CommonBaseBehaviour) &&
            CheckIfUnitPassedEnemyBase(target) &&
            !GameController.Instance.FireZonesTracker.IsInAnyFireZone(playerPos);
    }

    protected override IEnumerator CoMoveTo(ICommonBehaviour target)
    {
        float sqrDistToTarget = (XZ - target.XZ).sqrMagnitude;
        if (sqrDistToTarget > BattleParams.Instance.CarolJumpRangeSqrMagnitude && CheckTarget(target))
        {
            SetTarget(target);
            targetPosition = CalcTargetPosition();
            return CoPlayClipOnce(ClipMeleeCritical, JumpAndAttack);
        }

        return base.CoMoveTo(target);
    }
}
