/*
 * Decides whether a shooter may fire at a target. It uses a sector in the XZ plane whose vertex is
 * the bullet spawn point, bounded by lines of slope plus and minus the tangent of half the shoot
 * angle, and opening toward the targeter's MoveDirectionX. Init must run first: it stores the
 * targeter, spawn delegate and range, and caches the half-angle trigonometry that every check
 * reads. Range is measured along x only. The angle test covers either the target centre alone
 * (TargetFilterCanMiss) or the whole target as a circle of diameter Width (IsGoodShootAngle).
 * Spawn point and direction are re-read on each call.
 */
using System;
using static CreatureTemplate;
using UnityEngine;

public class UnitShootingUtils {
    /// <summary>
    /// Supplies MoveDirectionX, read on every query so a turn takes effect at once; its sign
    /// decides which side of each edge line counts as inside.
    /// </summary>
    private UnitTargeter Targeter { get; set; }
    /// <summary>
    /// Cosine, sine and tangent of half the shoot angle, cached by Init; the tangent is the slope
    /// of the sector edges, while cosine and sine build the edge directions for the perpendiculars
    /// and the gizmos.
    /// </summary>
    private float halfShootAngleCos;
    private float halfShootAngleSin;
    private float halfShootAngleTan;
    /// <summary>
    /// Reach along x from the spawn point, not a true circular radius.
    /// </summary>
    private float weaponRangeRadius;
    /// <summary>
    /// Called afresh in each query rather than cached, so the sector follows the moving spawn
    /// point; Init must set it before any other method runs.
    /// </summary>
    private Func<Vector2> getBulletSpawnPos;    

    public void Init(UnitTargeter targeter, Func<Vector2> getBulletSpawnPos, float weaponRangeRadius, float shootAngle) {
        this.Targeter = targeter;
        this.getBulletSpawnPos = getBulletSpawnPos;
        this.weaponRangeRadius = weaponRangeRadius;
        // Example: shootAngle 60 gives a half angle of 30 degrees, about 0.5236 rad, so the
        // tangent is about 0.577 and each edge rises or falls 0.577 in z per unit of x.
        float halfAngleInRad = shootAngle / 2f * Mathf.Deg2Rad;
        halfShootAngleCos = Mathf.Cos(halfAngleInRad);
        halfShootAngleSin = Mathf.Sin(halfAngleInRad);
        halfShootAngleTan = Mathf.Tan(halfAngleInRad);
    }

    /// <summary>
    /// Фильтр для целей, по которым можно не попасть (заведомо дальше дальности, или угол мимо сектора выстрела), но выстрелить можно
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public bool TargetFilterCanMiss(ICommonBehaviour t) {
        if (t.Type == UnitType.Base) return false; // удаляем базу из нормальных целей для стрелка, если мы, конечно, не говорим, что можем стрелять мимо
        // Only the target centre must lie in the sector, so a target spilling over an edge still
        // passes if its centre is inside, and one poking in with its centre outside is rejected.
        if (!IsTargetInShootRangeRadius(t) || !IsGoodShootAngleCanMiss(t)) return false;
        return true;
    }
    
    /// <summary>
    /// Right and left swap with the facing: when looking toward negative x the shooter's right is
    /// the other side of the line, so the above/below test flips.
    /// </summary>
    private bool IsPointToTheRightRelativeToRay(LineEquation ray, Vector2 point, int lookDirX) {
        return lookDirX > 0 ? ray.IsPointBelow(point) : ray.IsPointAbove(point);
    }
    
    private bool IsPointToTheLeftRelativeToRay(LineEquation ray, Vector2 point, int lookDirX) {
        return lookDirX > 0 ? ray.IsPointAbove(point) : ray.IsPointBelow(point);
    }

    private bool IsPointInShootAngle(Vector2 angleVertexXZ, Vector2 pointXZ, LineEquation leftRay, LineEquation rightRay) {
        int lookDirX = Targeter.MoveDirectionX;
        // точка должна быть впереди вершины угла по x в направлении взгляда
        if ((pointXZ.x - angleVertexXZ.x) * lookDirX <= 0) return false;
        // Two lines through the vertex bound both a forward wedge and its mirror behind; the x
        // test above drops the mirror, and with MoveDirectionX 0 it rejects every point. Both side
        // tests are strict, so a point exactly on an edge is outside.
        bool isPointInTargetAngle = IsPointToTheRightRelativeToRay(leftRay, pointXZ, lookDirX) &&
                                    IsPointToTheLeftRelativeToRay(rightRay, pointXZ, lookDirX);
        return isPointInTargetAngle;
    }

    private bool IsGoodShootAngleCanMiss(ICommonBehaviour target) {
        Vector2 bulletSpawnPos = getBulletSpawnPos();
        // Rays are rebuilt from the current spawn point on each call; the left edge always has the
        // positive slope and the right edge the negative one, for either facing.
        LineEquation leftRay = LineEquation.FromPointAndAngleTangent(bulletSpawnPos, halfShootAngleTan);
        LineEquation rightRay = LineEquation.FromPointAndAngleTangent(bulletSpawnPos, -halfShootAngleTan);
        if (IsPointInShootAngle(bulletSpawnPos, target.XZ, leftRay, rightRay)) return true;
        return false;
    }

    public bool IsTargetInShootRangeRadius(ICommonBehaviour target) {
        float originX = getBulletSpawnPos().x;
        int lookDirX = Targeter.MoveDirectionX;        
        // если враг слева от нас, считаем до его левого боковины
        float enemyDim1AlongShootAxis = target.XYZ.x - target.Width / 2f * lookDirX; // от 1й стороны спрайта в напрвл. выстрела
        // Multiplying by lookDirX turns the offset into distance ahead, so one formula serves both
        // facings. Example: facing +x, spawn x 0, target x 10, Width 4: near edge 8, diff 8, in
        // range when weaponRangeRadius is at least 8.
        float enemyDim1AlongShootAxisDiff = (enemyDim1AlongShootAxis - originX) * lookDirX;
        if (enemyDim1AlongShootAxisDiff < 0) {
            // если враг целиком позади нас, считаем до его правой боковины
            float enemyDim2AlongShootAxis = target.XYZ.x + target.Width / 2f * lookDirX;
            // Example: target x -1, Width 4: near edge -3 is behind, far edge 1 is ahead, so the
            // target straddles the spawn point and counts as in range whatever the radius; a
            // target wholly behind fails.
            float enemyDim2AlongShootLinedDiff = (enemyDim2AlongShootAxis - originX) * lookDirX;
            return enemyDim2AlongShootLinedDiff >= 0;
        }
        // Only x is compared; distance in z never limits range.
        return enemyDim1AlongShootAxisDiff <= weaponRangeRadius;
    }

    public bool IsPositionInShootRangeRadius(float positionX) {
        float originX = getBulletSpawnPos().x;
        // Example: facing -x, spawn x 50, range 30: positions 20 to 50 pass, 51 is behind and 19
        // is too far.
        float axisDiff = (positionX - originX) * Targeter.MoveDirectionX;
        return axisDiff >= 0 && axisDiff <= weaponRangeRadius;
    }
    
    /// <summary>
    /// Определяет, попадает ли часть цели в наш стреловидный не слевый сектор
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public bool IsGoodShootAngle(ICommonBehaviour target) {
        Vector2 bulletSpawnPos = getBulletSpawnPos();
        LineEquation leftRay = LineEquation.FromPointAndAngleTangent(bulletSpawnPos, halfShootAngleTan);
        LineEquation rightRay = LineEquation.FromPointAndAngleTangent(bulletSpawnPos, -halfShootAngleTan);

        // если цель полностью в секторе, значит можно стрелять
        if (IsTargetFullyInShootAngle(bulletSpawnPos, target, leftRay, rightRay)) return true;

        // если цель полностью закрывает наш сектор, значит можно стрелять
        if (IsShootAngleFullyCoveredByTarget(bulletSpawnPos, target, leftRay, rightRay)) return true;

        // A target that only partly overlaps an edge, without covering the whole sector, is
        // rejected.
        return false;
    }

    private Vector2 GetPerpendicularDirectionToLeftRay() {
        int lookDirX = Targeter.MoveDirectionX;
        // Unit direction of the left edge for the current facing; the rotated vector is the offset
        // GetTargetPointNearLeftRay scales by half the Width, treating the target as a circle
        // around XZ.
        Vector2 dir = new Vector2(halfShootAngleCos * lookDirX, halfShootAngleSin * lookDirX);
        Vector2 perpDir = dir.Rotate90DegreesCounterclockwise();
        return perpDir;
    }

    private Vector2 GetPerpendicularDirectionToRightRay() {
        int lookDirX = Targeter.MoveDirectionX;
        // Mirror of the left-edge case: the edge direction has its sine negated and is turned by
        // the clockwise extension instead.
        Vector2 dir = new Vector2(halfShootAngleCos * lookDirX, -halfShootAngleSin * lookDirX);
        Vector2 perpDir = dir.Rotate90DegreesClockwise();
        return perpDir;
    }
    
    // ближе всех к лучу будет точка, которая дальше всех в перпендикулярном к лучу направлении
    private Vector2 GetTargetPointNearLeftRay(ICommonBehaviour target) {
        Vector2 perpDir = GetPerpendicularDirectionToLeftRay();
        Vector2 pointNearLeftRay = target.XZ + perpDir * (target.Width / 2f);
        return pointNearLeftRay;
    }
    
    // ближе всех к лучу будет точка, которая дальше всех в перпендикулярном к лучу направлении
    private Vector2 GetTargetPointNearRightRay(ICommonBehaviour target) {
        Vector2 perpDir = GetPerpendicularDirectionToRightRay();
        Vector2 pointNearRightRay = target.XZ + perpDir * (target.Width / 2f);
        return pointNearRightRay;
    }

    /// <summary>
    /// Inclusive counterparts of the strict side tests, so a point exactly on the edge line counts;
    /// used by the coverage check.
    /// </summary>
    private bool IsPointToTheLeftOrOnRay(LineEquation ray, Vector2 point, int lookDirX) {
        return lookDirX > 0 ? ray.IsPointAboveOrOnLine(point) : ray.IsPointBelowOrOnLine(point);
    }
    
    private bool IsPointToTheRightOrOnRay(LineEquation ray, Vector2 point, int lookDirX) {
        return lookDirX > 0 ? ray.IsPointBelowOrOnLine(point) : ray.IsPointAboveOrOnLine(point);
    }

    private bool IsTargetFullyInShootAngle(Vector2 angleVertexXZ, ICommonBehaviour target, LineEquation leftRay, LineEquation rightRay) {
        // ищем центр таргета
        bool centerIsInShootAngle = IsPointInShootAngle(angleVertexXZ, target.XZ, leftRay, rightRay);
        // The strict centre test also requires the target to lie ahead of the spawn point.
        if (!centerIsInShootAngle) return false;

        int lookDirX = Targeter.MoveDirectionX;
        
        // точка таргета, ближайшая к левому лучу, не должна быть левее луча
        Vector2 nearPointOnTargetLeft = GetTargetPointNearLeftRay(target);
        if (IsPointToTheLeftRelativeToRay(leftRay, nearPointOnTargetLeft, lookDirX)) return false;
        
        // аналогично проверяем другую сторону
        Vector2 nearPointOnTargetRight = GetTargetPointNearRightRay(target);
        if (IsPointToTheRightRelativeToRay(rightRay, nearPointOnTargetRight, lookDirX)) return false;

        return true;
    }

    private bool IsShootAngleFullyCoveredByTarget(Vector2 angleVertexXZ, ICommonBehaviour target, LineEquation leftRay, LineEquation rightRay) {
        // Coverage is judged at the target's distance: the sector counts as covered when the
        // target circle reaches both edges there, or when the spawn point lies inside the circle.
        float distSq = (target.XZ - angleVertexXZ).sqrMagnitude;
        float targetRadius = 0.5f * target.Width;
        if (distSq < targetRadius * targetRadius) {
            return true; // центр цели радиус-рядом с прицелом, значит, покрыли
        }
        if ((target.XZ.x - angleVertexXZ.x) * Targeter.MoveDirectionX <= 0) return false; // центр не дальше от стрелка по X, чем стрелок
        
        int lookDirX = Targeter.MoveDirectionX;
        // Inside the left edge means on its inner side or on it, and likewise for the right, so
        // both true places the centre within the sector, borders included.
        bool centerIsInsideLeftTangent = IsPointToTheRightOrOnRay(leftRay, target.XZ, lookDirX);
        bool centerIsInsideRightTangent = IsPointToTheLeftOrOnRay(rightRay, target.XZ, lookDirX);
        
        Vector2 oxzNearLeftRay = GetTargetPointNearLeftRay(target);
        Vector2 oxzNearRightRay = GetTargetPointNearRightRay(target);
        
        // Centre inside the sector: covered only when neither extreme point stays strictly inside,
        // that is, the circle touches or crosses both edges.
        if (centerIsInsideLeftTangent) {
            if (centerIsInsideRightTangent) {
                return !IsPointToTheRightRelativeToRay(leftRay, oxzNearLeftRay, lookDirX) &&
                       !IsPointToTheLeftRelativeToRay(rightRay, oxzNearRightRay, lookDirX);
            }
        }
        // Centre beyond the left edge: covered when the circle also reaches the right edge; the
        // final return is the mirror case of a centre beyond the right edge.
        if (centerIsInsideRightTangent) {
            return IsPointToTheRightOrOnRay(rightRay, oxzNearRightRay, lookDirX);
        }
        return IsPointToTheLeftOrOnRay(leftRay, oxzNearLeftRay, lookDirX);
    }

    public void DrawGizmosHRBehaviour(ICommonBehaviour target) {
        Vector2 bulletOrigin = getBulletSpawnPos();
        // Gizmo lines lie in the y = 0 plane, mapping the 2D second coordinate back to world z;
        // each edge is weaponRangeRadius long and flipped by MoveDirectionX.
        Vector3 bulletOrigin3 = new Vector3(bulletOrigin.x, 0, bulletOrigin.y);
        float coneSlopeCosine = halfShootAngleCos;
        float coneSlopeSine = halfShootAngleSin;
        Vector3 coneSlopeVector3 = new Vector3(coneSlopeCosine, 0, coneSlopeSine);
        Vector3 coneSlopeVector3Y = new Vector3(coneSlopeCosine, 0, -coneSlopeSine);
        float coneLength = weaponRangeRadius;
        Vector3 topLine = bulletOrigin3 + coneSlopeVector3 * coneLength * Targeter.MoveDirectionX;
        Vector3 botLine = bulletOrigin3 + coneSlopeVector3Y * coneLength * Targeter.MoveDirectionX;

        // Red: no target, a dead one, or out of range; yellow: in range but IsGoodShootAngle
        // fails; green: both pass.
        if (target == null || target.IsDead || !IsTargetInShootRangeRadius(target))
            Gizmos.color = Color.red;
        else if (!IsGoodShootAngle(target))
            Gizmos.color = Color.yellow;
        else Gizmos.color = Color.green;
        
        Gizmos.DrawLine(bulletOrigin3, topLine);
        Gizmos.DrawLine(bulletOrigin3, botLine);
    }
}
