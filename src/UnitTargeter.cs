/*
 * Finds what a unit can hit: melee targets through x and z overlap of zones around the owner,
 * distant targets ranked by priority and distance, and targets picked at random, by touch or by
 * nearest edge. Init must run before anything else. It fixes the owner, the candidate sequence
 * every search walks, the melee zone overrides, the per-creature targeting data and the melee
 * priority function. MoveDirectionX, also read by UnitShootingUtils, decides which side counts as
 * ahead and raises MoveDirectionSetEvent on each assignment. Searches return null when nothing
 * qualifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static CreatureTemplate;
using UnityEngine;

public class UnitTargeter {
    /// <summary>
    /// Defaults used when the owner's own zone is 0: the horizontal reach ahead and the z
    /// half-height of the melee zone.
    /// </summary>
    public const float VerticalMeleeZone = 0f;
    public const float HorizontalMeleeZone = 28f;

    public int FreeMoveDirectionX { get; private set; }
    public bool IsAttackingMeleeTarget { get; set; }
    public bool FindsTargetsEverywhere { get; private set; }

    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public event Action MoveDirectionSetEvent = () => { };

    private int internalMoveDirX;
    public int MoveDirectionX {
        get { return internalMoveDirX; }
        set {
            // The event fires on every assignment, even when the value is unchanged.
            internalMoveDirX = value;
            MoveDirectionSetEvent();
        }
    }

    private float personalHorizontalMeleeZone;
    public float MeleeZoneX {
        // A personal value of 0 means unset, so the zone falls back to 28 and can't be made zero;
        // for example, 0 gives 28 and 35 gives 35.
        get { return personalHorizontalMeleeZone != 0 ? personalHorizontalMeleeZone : HorizontalMeleeZone; }
        set { personalHorizontalMeleeZone = value; }
    }
    private float personalVerticalMeleeZone;
    public float MeleeZoneZ {
        // The default is 0, so this yields the personal value in every case; with 0 the z zone
        // shrinks to the owner's own z.
        get { return personalVerticalMeleeZone != 0 ? personalVerticalMeleeZone : VerticalMeleeZone; }
        set { personalVerticalMeleeZone = value; }
    }
    /// <summary>
    /// Candidate sequence from Init, walked anew by every search; if it is lazy, as GetHumanTargets
    /// is, each pass sees the current units.
    /// </summary>
    private IEnumerable<ICommonBehaviour> targets;

    private CommonBehaviour owner;
    private UnitTargetingInfo targetingInfo;
    /// <summary>
    /// Chosen in Init from the owner's creature type; the higher result wins in GetMeleeTarget.
    /// </summary>
    private Func<ICommonBehaviour, ICommonBehaviour, int> prioritySelector;
    /// <summary>
    /// True for CommonHumanBehaviour owners; lets them weigh other targets with the full zone while
    /// attacking a base.
    /// </summary>
    private bool isLookingForOtherMeleeTargetsWhenAttackingBase;

    public void Init(int freeMoveDirectionX, CommonBehaviour owner, IEnumerable<ICommonBehaviour> targets, bool findsTargetsEverywhere,
        float personalHorizontalMeleeZone = 0f, float personalVerticalMeleeZone = 0f) {
        this.owner = owner;
        // Set before the other fields, so MoveDirectionSetEvent fires here while targets and zones
        // are still unassigned.
        MoveDirectionX = freeMoveDirectionX;
        // An owner that finds targets everywhere reports a free direction of 0, while
        // MoveDirectionX keeps the given one.
        FreeMoveDirectionX = findsTargetsEverywhere ? 0 : freeMoveDirectionX;
        this.targets = targets;
        FindsTargetsEverywhere = findsTargetsEverywhere;
        this.personalHorizontalMeleeZone = personalHorizontalMeleeZone;
        this.personalVerticalMeleeZone = personalVerticalMeleeZone;
        // Holds the VisRadius, PriorityTargets and base-attacker flag read later; fetched once per
        // Init.
        targetingInfo = DataReader.GetInstance().GetUnitTargetingInfo(owner.CreatureType);

        isLookingForOtherMeleeTargetsWhenAttackingBase = owner is CommonHumanBehaviour;

        if (UnitsManager.IsHumanPersonOrUnCollectibleHuman(owner.CreatureType) || UnitsManager.IsBandit(owner.CreatureType)) {
            prioritySelector = GetMeleeTargetPriorityForHumanAttacker;
        } else {
            prioritySelector = GetMeleeTargetPriorityForZombieAttacker;
        }
    }

    public void FindMeleeTargets(List<ICommonBehaviour> listToFill) {
        // Cleared and refilled so the caller can reuse one buffer; the full zone is used, with no
        // reduction.
        listToFill.Clear();
        foreach (ICommonBehaviour comB in targets) {
            if (IsTargetInMeleeZone(comB, 0)) {
                listToFill.Add(comB);
            }
        }
    }

    public ICommonBehaviour GetMeleeTarget(IEnumerable<ICommonBehaviour> targetsList, ICommonBehaviour activeTarget, float extraMoveX) {
        // Starts below any priority so the first target in the zone wins; the strict comparison
        // keeps the earliest on ties, and null comes back when none is in range.
        int bestTargetPriority = Int32.MinValue;
        ICommonBehaviour bestTarget = null;
        foreach (ICommonBehaviour t in targetsList) {
            ZombieBehaviour zomB = owner as ZombieBehaviour;
            // Zombie owners skip bases when spawned in the bus zone, and final-wave zombies skip
            // right-team bases.
            if (zomB != null && t.Type == UnitType.Base) {
                if (zomB.InitedInBusZone) continue;
                if (zomB != null && zomB.FromFinalWave && t.Team == UnitTeam.Right) continue;
            }
            KamikazeBehaviour kamikaze = owner as KamikazeBehaviour;
            if (kamikaze != null && GameController.Settings.Mode == GameController.Mode.Rage && t.XYZ.x >= GameController.BarricadePosition.x) continue; //камикадзи в первую очередь атаковать только нас, а не город 
            // extraMoveX shrinks the zone for new targets. It is 0 for the target already under
            // attack, so that target is tested with the full zone. It is also 0 for any other
            // target when a human owner is attacking a base. Example: zone 28, extraMoveX 8: a new
            // target must overlap the first 20 units ahead.
            float extraMove = (IsAttackingMeleeTarget && activeTarget == t)
                ? 0
                : ((isLookingForOtherMeleeTargetsWhenAttackingBase && IsAttackingMeleeTarget && activeTarget != null && t != activeTarget && UnitsManager.IsBase(activeTarget.CreatureType))
                    ? 0
                    : extraMoveX);
            if (!IsTargetInMeleeZone(t, extraMove)) continue;

            int priority = prioritySelector(t, activeTarget);
            if (priority > bestTargetPriority) {
                bestTargetPriority = priority;
                bestTarget = t;
            }
        }
        return bestTarget;
    }

    public ICommonBehaviour GetMeleeTarget(ICommonBehaviour activeTarget, float extraMoveX) {
        return GetMeleeTarget(targets, activeTarget, extraMoveX);
    }

    public ICommonBehaviour GetEventBillRandomTarget() {
        var filteredTargets = targets.Where(t => !UnitsManager.IsBase(t.CreatureType));
        if (filteredTargets.Any()) {
            // Random.Range with ints excludes the maximum, so every index 0 to Count-1 is
            // possible; the lazy query runs up to three times, through Any, Count and ElementAt.
            return filteredTargets.ElementAt(UnityEngine.Random.Range(0, filteredTargets.Count()));
        }
        return null;
    }

    public ICommonBehaviour GetRandomTargetForLeftTeamBillMinigun() {
        var filteredTargets = targets.Where(t => !UnitsManager.IsBase(t.CreatureType));
        // Keeps only non-base targets whose x is left of the barricade.
        filteredTargets = filteredTargets.Where(t => t.XZ.x < GameController.BarricadePosition.x);
        if (filteredTargets.Any()) {
            return filteredTargets.ElementAt(UnityEngine.Random.Range(0, filteredTargets.Count()));
        }
        return null;
    }

    public bool CanMeleeAoeAttackTarget(ICommonBehaviour target) {
        // Bases and support units are never hit by melee area attacks.
        return target.Type != UnitType.Base && target.Type != UnitType.Support;
    }

    public void GetMeleeAoeTargets(List<ICommonBehaviour> listToFill) {
        listToFill.Clear();
        foreach (ICommonBehaviour t in targets) {
            if (!IsTargetInMeleeZone(t, 0)) continue;
            if (!CanMeleeAoeAttackTarget(t)) continue;
            listToFill.Add(t);
        }
    }

    /// <summary>
    /// Scale for humans and bandits: base 1, others 2, priority creature types 4, and the active
    /// target gets 1 more. Any unit therefore outranks a base, and staying on the current target
    /// wins ties within a class.
    /// </summary>
    private int GetMeleeTargetPriorityForHumanAttacker(ICommonBehaviour target, ICommonBehaviour activeTarget) {
        UnitType targetType = target.Type;
        if (targetType == UnitType.Base) {
            return 1;
        }
        CreatureType targetCreatureType = target.CreatureType;
        if (targetingInfo.PriorityTargets.Contains(targetCreatureType)) {
            return target != activeTarget ? 4 : 5;
        }
        return target != activeTarget ? 2 : 3;
    }

    /// <summary>
    /// Zombie scale: support 6 and base 5 outrank all units; priority types score 3 or 4 and others
    /// 1 or 2, the higher when it is the active target.
    /// </summary>
    private int GetMeleeTargetPriorityForZombieAttacker(ICommonBehaviour target, ICommonBehaviour activeTarget) {
        UnitType targetType = target.Type;
        if (targetType == UnitType.Support) {
            return 6;
        }
        if (targetType == UnitType.Base) {
            return 5;
        }
        CreatureType targetCreatureType = target.CreatureType;
        if (targetingInfo.PriorityTargets.Contains(targetCreatureType)) {
            return target != activeTarget ? 3 : 4;
        }
        return target != activeTarget ? 1 : 2;
    }

    private bool IsValidDistantTarget(ICommonBehaviour target, Vector2 targetXZFront, Func<ICommonBehaviour, bool> filter) {
        // Owners that find targets everywhere skip the facing and vision checks; only the filter
        // applies.
        if (!FindsTargetsEverywhere) {

            // The centre must be strictly ahead; VisRadius caps how far the front edge may be,
            // with no lower bound.
            if (!IsTargetInFront(target)) return false;
            if (!IsPointInVisRadius(targetXZFront.x, targetingInfo.VisRadius))
                return false; // фикс, потому что target.XZ здесь указывает на центр его спрайта, а не на перед, как в 2 других случаях
        }

        if (!filter(target)) return false;
        return true;
    }

    // вообще аоешку тоже можно заюзать по идее
    private bool IsTargetInFront(ICommonBehaviour target) {
        // With MoveDirectionX 0 nothing is in front.
        return MoveDirectionX * (target.XZ.x - owner.XZ.x) > 0;
    }

    private Vector2 GetTargetFrontPoint(ICommonBehaviour target) {
        Vector2 frontPoint = target.XZ;
        // Edge of the target facing the owner. Example: facing +x, x 100, Width 20: front x 90;
        // facing -x it is 110.
        frontPoint.x -= target.Width / 2f * MoveDirectionX;
        return frontPoint;
    }

    private bool IsPointInVisRadius(float x, int visRadius) {
        return (x - owner.XZ.x) * MoveDirectionX <= visRadius;
    }

    public ICommonBehaviour FindTargetForManualBillShoot(Func<ICommonBehaviour, bool> filter, Vector2 touchWorldXZ) {
        ICommonBehaviour bestTarget = null;
        // Squared distances from the touch point to each valid target's centre are compared, so
        // the tap radius is squared as well.
        float bestEntityDistYZ = float.MaxValue;
        foreach (ICommonBehaviour t in targets) {
            Vector2 targetXZFront = GetTargetFrontPoint(t);
            if (!IsValidDistantTarget(t, targetXZFront, filter)) continue;

            float touchedTargetDistSqXZ = (t.XZ - touchWorldXZ).sqrMagnitude;
            if (touchedTargetDistSqXZ < bestEntityDistYZ) {
                bestEntityDistYZ = touchedTargetDistSqXZ;
                bestTarget = t;
            }
        }


        if (bestTarget == null) return null;
        int tapRadius = BattleParams.Instance.BillManualShootTapRadius;
        // Example: tap radius 50 gives 2500; a nearest target at squared distance 2600 is ignored
        // and null is returned.
        int sqrTapRadius = tapRadius * tapRadius;

        if (bestEntityDistYZ > sqrTapRadius) return null; // если тапнули далеко, то и не стреляем
        
        return bestTarget;
    }

    public ICommonBehaviour FindBestDistTargetForHumanAttacker(Func<ICommonBehaviour, bool> filter) {
        ICommonBehaviour bestTarget = null;
        int bestTargetPriority = Int32.MinValue;
        float bestTargetDistXZ = Single.MaxValue;
        foreach (ICommonBehaviour t in targets) {
            Vector2 targetXZFront = GetTargetFrontPoint(t);
            if (!IsValidDistantTarget(t, targetXZFront, filter)) continue;
            // Ranks by priority first, then by squared distance from the owner to the target's
            // front edge.
            int priority = GetDistTargetPriorityForHumanAttacker(t);

            // если у нового таргета меньше приоритет (например, мы нашли скрытого плевуна, а у нас есть вышка и элиты), то он неинтересен.
            if (priority < bestTargetPriority) continue;

            // если навелись на другую цель с приоритетом выше, то забываем прошлое. ближе у прошлой цели расстояние или нет - без разницы.
            if (priority > bestTargetPriority) {
                bestTargetPriority = priority;
                // Resetting the distance lets the first target of a new higher class win at once.
                bestTargetDistXZ = Single.MaxValue;
            }

            float newTargetDist = (targetXZFront - owner.XZ).sqrMagnitude;
            if (newTargetDist < bestTargetDistXZ) {
                bestTargetDistXZ = newTargetDist;
                bestTarget = t;
            }
        }

        return bestTarget;
    }

    // а есть ли у нас более интересная цель для переключения с текущей
    public ICommonBehaviour FindBestDistTargetForRangedHumanAttacker(ICommonBehaviour currentTarget, Func<ICommonBehaviour, bool> filter) {
        // Without a current target this is the plain search.
        if (currentTarget == null) return FindBestDistTargetForHumanAttacker(filter);

        ICommonBehaviour bestTarget = null;
        int bestTargetPriority = Int32.MinValue;
        float bestTargetDistXZ = Single.MaxValue;
        bool currentTargetFoundAndHasBestPriority = false;
        foreach (ICommonBehaviour t in targets) {
            Vector2 targetXZFront = GetTargetFrontPoint(t);
            if (!IsValidDistantTarget(t, targetXZFront, filter)) continue;
            int priority = GetDistTargetPriorityForHumanAttacker(t);

            // если у нового таргета меньше приоритет (например, мы нашли скрытого плевуна, а у нас есть вышка и элиты), то он неинтересен.
            if (priority < bestTargetPriority) continue;
            
            // Set when the current target is met with a priority not below the best so far; a
            // higher class found later can still outrank it, so its priority is checked again
            // after the loop.
            if (t == currentTarget) currentTargetFoundAndHasBestPriority = true;

            // если навелись на другую цель с приоритетом выше, то забываем прошлое. ближе у прошлой цели расстояние или нет - без разницы.
            if (priority > bestTargetPriority) {
                bestTargetPriority = priority;
                bestTargetDistXZ = Single.MaxValue;
            }

            float newTargetDist = (targetXZFront - owner.XZ).sqrMagnitude;
            if (newTargetDist < bestTargetDistXZ) {
                bestTargetDistXZ = newTargetDist;
                bestTarget = t;
            }
        }
        
        
        if (bestTarget != currentTarget) {
            // Applies only when the current target passed the filters and shares the best
            // priority. Example: front-edge distances 40 and 30 differ by 10, so the current
            // target is kept; 45 and 30 differ by 15, so the switch happens.
            if (currentTargetFoundAndHasBestPriority && GetDistTargetPriorityForHumanAttacker(currentTarget) == bestTargetPriority) {
                float curTargetDist = (GetTargetFrontPoint(currentTarget) - owner.XZ).magnitude;
                float bestTargetDist = Mathf.Sqrt(bestTargetDistXZ);
                float distToCurIfChange = curTargetDist - bestTargetDist;
                // не переключаемся, если текущая цель дальше лучшей меньше чем на 12
                if (distToCurIfChange < 12) bestTarget = currentTarget; 
            }
        }

        return bestTarget;
    }
    
    // вдоль 1й оси расстояние считаем непосредственно до цели, вдоль другой - до плоскости бордюра цели
    public ICommonBehaviour FindNearestTargetForNeutralZombieAttacker(CommonUnitBehaviour zombie, IEnumerable<ICommonBehaviour> targets, out int directionToTarget) {
        
        // Uses the targets argument, which hides the field; an empty sequence yields null and
        // direction 1.
        ICommonBehaviour nearestTarget = null;
        directionToTarget = 1;
        float lowestSegmentIntersectionCentersDist = float.MaxValue;
        foreach (ICommonBehaviour t in targets) {
            var zomXZ = zombie.XZ;
            float zomX = zomXZ.x;

            // если зомби по x находится в пределах цели, выбираем направление случайно, но цель сразу выбираем
            if (t.Left <= zomX && zomX <= t.Right) {
                // Random.Range(0, 2) yields 0 or 1, so each direction is equally likely; the first
                // overlapping target in order is returned.
                directionToTarget = UnityEngine.Random.Range(0, 2) != 0 ? -1 : 1;
                return t;
            }

            // Otherwise both edges are scored by absolute x gap, and the sign gives the direction
            // to walk. Example: zombie x 10, target spanning 30 to 50: left gap 20, direction 1.
            float diff = t.Left - zomX;
            if (Math.Abs(diff) < lowestSegmentIntersectionCentersDist) {
                lowestSegmentIntersectionCentersDist = Math.Abs(diff);
                directionToTarget = Math.Sign(diff);
                nearestTarget = t;
            }

            diff = t.Right - zomX;
            if (Math.Abs(diff) < lowestSegmentIntersectionCentersDist) {
                lowestSegmentIntersectionCentersDist = Math.Abs(diff);
                directionToTarget = Math.Sign(diff);
                nearestTarget = t;
            }
        }

        return nearestTarget;
    }

    private int GetDistTargetPriorityForHumanAttacker(ICommonBehaviour target) {
        CreatureType targetCreatureType = target.CreatureType;
        // Detects bases by creature type, whereas the melee scales use UnitType.
        if (UnitsManager.IsBase(targetCreatureType)) {
            return 1;
        }
        if (IsHighPriorityTarget(target)) {
            return 3;
        }
        return 2;
    }

    public bool IsHighPriorityTarget(ICommonBehaviour target) {
        if (targetingInfo.PriorityTargets.Contains(target.CreatureType)) {
            return true;
        }
        return false;
    }

    public bool ChargerHasTargetsOnWay(float chargeDist, bool ignoreBase) {
        foreach (ICommonBehaviour t in targets) {
            // Support units never count as in the way; bases count only when ignoreBase is false.
            if (ignoreBase && t.Type == UnitType.Base) continue;
            if (t.Type == UnitType.Support) continue;
            float deltaX = t.XZ.x - owner.XZ.x;
            // Unity's Mathf.Sign returns 1 for 0, so a target at the owner's x, or any target when
            // MoveDirectionX is 0, is not skipped here.
            if (Mathf.Sign(MoveDirectionX * deltaX) <= 0) continue;
            if (!IsTargetInVerticalMeleeZone(t)) continue;
            // Centre-to-centre x distance, compared with chargeDist inclusively.
            if (Mathf.Abs(deltaX) <= chargeDist) {
                return true;
            }
        }
        return false;
    }

    public bool IsTargetInMeleeZone(ICommonBehaviour target, float reduceZoneByX = 0f) {
        if (target == null) return false;
        // Clamping keeps at least 0.1 of zone, so a large reduction can't invert the owner's
        // segment.
        if (reduceZoneByX > MeleeZoneX - 0.1f) reduceZoneByX = MeleeZoneX - 0.1f;
        
        // тут отвлеченная функция с абстрактными сегментами, которые мы определяем в контексте нашей задачи
        float segment1From;
        float segment1To;
        float segment2From;
        float segment2To;
        // Facing -x, the target's right half meets the zone reaching back from the owner;
        // otherwise, including direction 0, its left half meets the zone reaching forward.
        if (MoveDirectionX == -1) {
            segment1From = target.XYZ.x;
            segment1To = target.Right;
            segment2From = owner.XYZ.x - (MeleeZoneX - reduceZoneByX);
            segment2To = owner.XYZ.x;
        } else {
            segment1From = target.Left;
            segment1To = target.XYZ.x;
            segment2From = owner.XYZ.x;
            segment2To = owner.XYZ.x + (MeleeZoneX - reduceZoneByX);
        }
        // An overlap size of 0 or more counts, so touching segments pass. Example: facing +x,
        // owner x 0, zone 28, reduction 8 gives zone 0 to 20; a target at x 25 with left edge 20
        // only touches it and is in range.
        bool isTargetInHorizMeleeZone = UnitMath.GetIntersectionSizeOf2Segments(segment1From, segment1To, segment2From, segment2To) >= 0;
        if (isTargetInHorizMeleeZone && IsTargetInVerticalMeleeZone(target)) return true;
        return false;
    }

    public float GetExcessHorizontalMeleeDistance(IBounds target) {
        // Full-zone reach past the target's near edge; positive while that edge is inside the
        // zone. Example: facing +x, owner x 0, zone 28, Left 20 gives 8.
        if (MoveDirectionX == -1) return target.Right - (owner.XYZ.x - MeleeZoneX);
        return (owner.XYZ.x + MeleeZoneX) - target.Left;
    }

    public bool IsTargetInVerticalMeleeZone(ICommonBehaviour target) {
        // Compares the target's z span from Front to Back with the owner's z plus or minus
        // MeleeZoneZ; with the default 0 the owner's z must fall inside that span.
        float segment1From = target.Front;
        float segment1To = target.Back;
        float segment2From = owner.XYZ.z - MeleeZoneZ;
        float segment2To = owner.XYZ.z + MeleeZoneZ;
        bool isTargetInVerticalMeleeZone = UnitMath.GetIntersectionSizeOf2Segments(segment1From, segment1To, segment2From, segment2To) >= 0;
        return isTargetInVerticalMeleeZone;
    }

    public bool IsEnemyBaseAttacker() {
        return targetingInfo.IsEnemyBaseAttacker;
    }

    /// <summary>
    /// The targets of a human (or turret) owner, given to Init: the other sides' units in the register, read
    /// lazily once Init has set the owner (as ZombieBehaviour.GetTargets).
    /// </summary>
    public IEnumerable<ICommonBehaviour> GetHumanTargets() {
        // Each enumeration asks the register again, so every search over the targets field sees
        // the units present at that moment.
        foreach (ICommonBehaviour t in GameController.Instance.UnitRegister.GetUnitsForOtherTeam(owner.Team)) {
            yield return t;
        }
    }
}
