/*
 * A ranged unit that fights in melee by shooting at close range. While it has a melee target, a
 * flag swaps in a near-fire clip and moves the bullet spawn point to its own edge. The melee
 * routine reloads if needed and sets the target, then either shifts vertically to get a usable
 * angle or fires; the flag clears when no melee target remains.
 */
using System.Collections;
using UnityEngine;

public class Charlotte : HumanRangeBehaviour
{
    int clipFireNear;
    bool hasMeleeTarget = false;

    protected override int ClipFire => hasMeleeTarget ? clipFireNear : base.ClipFire;

    protected override Vector2 BulletSpawnPos
    {
        get
        {
            var spawnPos = base.BulletSpawnPos;
            if (hasMeleeTarget)
                spawnPos.x = Targeter.MoveDirectionX <= 0 ? Left + 0.1f : Right - 0.1f;
            return spawnPos;
        }
    }

    public override void InitHuman(Spawner.SpawnInfo info)
    {
        clipFireNear = info.BattleUnit.GetClip(ClipData.HashFireNear);
        base.InitHuman(info);
    }

    protected override IEnumerator CoHasNoMeleeTarget()
    {
        hasMeleeTarget = false;
        return base.CoHasNoMeleeTarget();
    }

    protected override IEnumerator CoMeleeAttackTarget(ICommonBehaviour target)
    {
        hasMeleeTarget = true;

        if (!CanShootWithoutReload())
        {
            for (var e = CoReload(); e.MoveNext();)
                yield return e.Current;
        }

        for (var e = CoSetTarget(target, ClipIdle); e.MoveNext();)
            yield return e.Current;

        if (!ShootingUtils.IsGoodShootAngle(target))
        {
            // Without a good angle it only repositions and waits one physics step, so the shot is
            // left to a later pass.
            for (var e = CoMoveToTargetVertically(target); e.MoveNext();)
                yield return e.Current;

            // stay in position
            yield return WaitFor.FixedUpdate;
            yield break;
        }

        var shootAtClose = CoShootAtCloseRange();
        while (shootAtClose.MoveNext())
            yield return shootAtClose.Current;
    }

    protected IEnumerator CoShootAtCloseRange()
    {
        for (var en = CoBeforeMeleeAttack(ClipIdle); en.MoveNext();)
            yield return en.Current;

        if (!IsDead && !Target.IsDead)
        {
            for (var en = CoShoot(); en.MoveNext();)
                yield return en.Current;
        }
    }
}
