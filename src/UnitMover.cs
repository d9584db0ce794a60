/*
 * Moves a unit one physics tick at a time on the X/Z plane and turns it left or right. The step
 * methods pick a destination: straight ahead, a line beside the target, an intercept point, or a
 * point clear of the target's melee band. MoveToXZ or MoveForward then takes one step of speed
 * times fixedDeltaTime and commits it through the fire-zone check. Init must run first, because
 * every step uses the owner, targeter and tracker it stores.
 */
using System;
using UnityEngine;

public class UnitMover
{
  private const float BusExtraCornerSpaceZ = 8f;
  public const float BusExtraCornerSpaceX = 6f;
  
  /// <summary>
  /// Offset from bus left edge where we stop firing and move to the corner of the bus
  /// </summary>
  public const float OffsetToBusCornerX = 156f;
  /// <summary>
  /// Bus corner
  /// </summary>
  public const float BusCornerX = -191f;
  /// <summary>
  /// Bus corner
  /// </summary>
  public const float BusCornerZ = 64f;
  /// <summary>
  /// Bus center
  /// </summary>
  public const float BusWheelCenter = -217f;

  public const float FreezeSlowdown = 0.15f;

  private ICommonBehaviour owner;
  private UnitTargeter targeter;
  private IFireZonesTracker fireZonesTracker;

  /// <summary>
  /// True outside PvP, and only then does MoveToXZ steer around the bus corner.
  /// </summary>
  private bool avoidBus;

  private ICommonBehaviour target;
  /// <summary>
  /// Signed Z shift from the target's line, re-rolled when Target changes to a different non-null
  /// unit; GetTargetXZ adds it to the target's Z.
  /// </summary>
  private float randomOffsetZ;
  /// <summary>
  /// Nearest enemy recorded by CheckChangeMoveDirByForcedTarget; null when there is none or once it
  /// is dead.
  /// </summary>
  private MoveByForcedTargetData moveByForcedTarget;

  public UnitMover()
  {
  }

  public ICommonBehaviour Target
  {
    get => target;

    // Assigning the same unit keeps the current offset, and null leaves the old offset in place.
    set
    {
      if (value == target)
      {
        return;
      }

      target = value;

      if (target != null)    
      {
        RecalcRandomOffsetY(value);
      }
    }
  }

  public IFireZonesTracker FireZonesTracker => fireZonesTracker;
  public bool EnableFireZoneTracker { get; set; }

  public void Init(CommonUnitBehaviour owner, UnitTargeter targeter, IFireZonesTracker fireZonesTracker)
  {
    this.owner = owner;
    this.targeter = targeter;
    this.fireZonesTracker = fireZonesTracker;
    EnableFireZoneTracker = true;
    avoidBus = (GameController.Settings.Mode != GameController.Mode.PvP);
  }

  /// <summary>
  /// The magnitude lies between 0 and half the target's depth plus MeleeZoneZ minus 1, and it is
  /// negated when the target sits at or above the owner. Example: depth 10 and MeleeZoneZ 6 give up
  /// to 10, so with the owner at z 20 and the target at z 40 the line falls between 30 and 40.
  /// </summary>
  private void RecalcRandomOffsetY(ICommonBehaviour target)
  {
    var maxMoveableDist = (target.Depth / 2) + targeter.MeleeZoneZ - 1;
    randomOffsetZ = UnityEngine.Random.Range(0, maxMoveableDist);
    if (Target.XYZ.z >= owner.XYZ.z)
    {
      randomOffsetZ = -randomOffsetZ;
    }
  }

  /// <summary>
  /// Returns the target's x with either the offset line or the exact target z. The exact z wins
  /// when the two lines lie on opposite sides of the owner's z, or when the owner sits exactly on
  /// one of them, since a Sign of 0 differs from ±1. Example: owner z 35, target z 40 and offset
  /// -10 give 30 and 40 on opposite sides, so 40 is used.
  /// </summary>
  private Vector2 GetTargetXZ(ICommonBehaviour target)
  {
    var currentPosition = owner.XZ;
    var exactTargetLineZ = target.XYZ.z;
    var detourTargetLineZ = target.XYZ.z + randomOffsetZ;
    var zIsLess = Math.Sign(exactTargetLineZ - currentPosition.y) != Math.Sign(detourTargetLineZ - currentPosition.y);
    var z = zIsLess ? exactTargetLineZ : detourTargetLineZ;
    Vector2 xz = new Vector2(target.XYZ.x, z);

    return xz;
  }

  /// <summary>
  /// Steps only along Z, keeping x; false means there is no target or the owner is already on the
  /// line, so nothing moved.
  /// </summary>
  public bool MoveByZ(ICommonBehaviour target)
  {
    if(target == null)
    {
      return false;
    } // If the target is dead or something bad has happened

    var currentPosition = owner.XZ;
    var targetXZ = GetTargetXZ(target);    

    var alreadyOnLine = Mathf.Abs(currentPosition.y - targetXZ.y)  <= 0.0001f;
    if (alreadyOnLine)
    {
      return false;
    }

    return MoveToXZ(currentPosition.x, targetXZ.y);
  }

  public bool MoveInterceptStep(ICommonBehaviour target)
  {
    if (target is BanditTruckBehaviour)
    {
      // In random place on a road between lines
      var targetXZ = GetTargetXZ(target);
      var targetX = target.Left;
      var currentPosition = owner.XZ;
      if (currentPosition.x > targetX) // if we moved behind
        return MoveForward();
      return MoveToXZ(targetX, targetXZ.y);
    }
    
    if (this.owner is CommonHumanBehaviour && target is BusBehaviour)
    {
      return MoveToXZ(target.XYZ.x + 100f, target.XYZ.z);
    }
    
    if (target.Type == UnitType.Base)
    {
      return MoveForward();
    }

    var xz = owner.XZ;
    var targetXZ2 = GetTargetXZ(target);
    var ownerSpeed = owner.Creature.Speed.MoverSpeed;
    var targetSpeed = target.Creature.Speed.MoverSpeed;

    if (targetSpeed == 0)
    {
      return MoveToXZ(targetXZ2.x, targetXZ2.y);
    }

    var currentPosition2 = owner.XZ;
    var zDistance = Math.Abs(targetXZ2.y - xz.y);
    var xDistance = Math.Abs(targetXZ2.x - xz.x);

    var timeToMoveZ = zDistance / ownerSpeed;
    var timeToMoveX = xDistance / targetSpeed;

    // If the owner needs longer to reach the target's line than the target needs to close the X
    // gap, it heads straight along Z.
    if (timeToMoveZ > timeToMoveX)
    {
      return MoveToXZ(currentPosition2.x, targetXZ2.y);
    }

    // Solves sqrt(d² + z²) / ownerSpeed = (x − d) / targetSpeed for the forward distance d at
    // which both arrive together. This is a quadratic in d; when the speed ratio is near 1 it
    // reduces to d = (x² − z²) / 2x. Example: x 10, z 6 and ratio 1 give d 3.2, so the owner
    // travels sqrt(3.2² + 36) = 6.8 and the target covers 10 − 3.2 = 6.8.
    var speedRatio = ownerSpeed / targetSpeed;

    var sqrtPart = speedRatio * speedRatio * (zDistance * zDistance + xDistance * xDistance) - zDistance * zDistance;

    float moveDistance;
    if (Mathf.Abs(speedRatio - 1f) < 0.01f)
    {
      moveDistance = (xDistance * xDistance - zDistance * zDistance) / (2 * xDistance);
    }
    else
    {
      moveDistance = (speedRatio * speedRatio * xDistance - Mathf.Sqrt(sqrtPart)) / (speedRatio * speedRatio - 1);
    }

    Vector2 vector = new Vector2(xz.x + targeter.MoveDirectionX * moveDistance, targetXZ2.y);

    return MoveToXZ(vector.x, vector.y);
  }

  /// <summary>
  /// Used when the target's melee band (its z ± MeleeZoneZ + 1) overlaps the owner's Front–Back
  /// span. The owner then heads for the nearer Z line just outside that band that stays within 0 to
  /// 92; otherwise it moves forward.
  /// </summary>
  public bool MoveOutflankStep(ICommonBehaviour target)
  {
    var commonUnitTarget = target as CommonUnitBehaviour;

    if (commonUnitTarget == null)
    {
      return MoveForward();
    }

    var minDistToCircleTangents = commonUnitTarget.Targeter.MeleeZoneZ;

    var aboveCircleTangentZ = target.XYZ.z + (minDistToCircleTangents + 1);
    var belowCircleTangentZ = target.XYZ.z - (minDistToCircleTangents + 1);

    var undangerousBackBound = this.owner.Back;
    var undangerousFrontBound = this.owner.Front;

    var tanentInTrapZone = UnitMath.GetIntersectionSizeOf2Segments(belowCircleTangentZ, aboveCircleTangentZ,
      undangerousFrontBound, undangerousBackBound) >= 0;

    if (!tanentInTrapZone)
    {
      // if we're not in the trap 
      return MoveForward();
    }

    // Half the owner's depth keeps its whole body outside the band. Example: target z 50 and
    // MeleeZoneZ 5 give 44 to 56, owner depth 10 gives 61 and 39, and an owner at 48 picks 39,
    // which is 9 away rather than 13.
    var goodAboveZ = aboveCircleTangentZ + this.owner.Depth / 2;
    var goodBelowZ = belowCircleTangentZ - this.owner.Depth / 2;

    var doesGoodAboveFitInBounds = goodAboveZ <= 92f;
    var doesGoodBelowFitInBounds = goodBelowZ >= 0f;

    if (!doesGoodAboveFitInBounds && !doesGoodBelowFitInBounds)
    {
      return MoveForward();
    }

    float targetZ;

    if (doesGoodAboveFitInBounds && doesGoodBelowFitInBounds)
    {
      var diistToGoodAbove = goodAboveZ - this.owner.XYZ.z;
      var distToGoodBelow = this.owner.XYZ.z - goodBelowZ;
      targetZ = diistToGoodAbove < distToGoodBelow ? goodAboveZ : goodBelowZ;
    }
    else
    {
      targetZ = doesGoodAboveFitInBounds ? goodAboveZ : goodBelowZ;
    }

    // Aims in front of the target's melee zone on its low-X side. The X step is raised to at least
    // the Z distance and at least 2, so the path is never steeper than 45 degrees and always goes
    // toward increasing X.
    var targetX = target.XYZ.x - this.owner.Width / 2 - commonUnitTarget.Targeter.MeleeZoneX - 1;
    var minDist = Math.Abs(targetZ - this.owner.XYZ.z);
    var projectionX = targetX - this.owner.XYZ.x;
    if(projectionX < minDist)
        projectionX = minDist;
    if(projectionX < 2)
    {
      projectionX = 2; //this is done to avoid weird calculation errors at low distances
    }
    targetX = this.owner.XYZ.x + projectionX;
    return MoveToXZ(targetX, targetZ);
  }

  public bool MoveForward()
  {
    var vector = this.owner.XZ;
    float offset = this.owner.Creature.Speed.MoverSpeed * Time.fixedDeltaTime * (float) targeter.MoveDirectionX;
    Vector2 newVector = new Vector2(vector.x + offset, vector.y);

    return TrySetNewPositionAvoidingFire(vector, newVector);
  }

  /// <summary>
  /// Returns whether the owner moved. When fire blocks the diagonal step, it retries with x held so
  /// that a Z-only step can still succeed.
  /// </summary>
  public bool MoveToXZ(float destPosX, float destPosZ)
  {
    var vector = owner.XZ;
    if (vector.x == destPosX && vector.y == destPosZ)
    {
      return false;
    }

    float offset = this.owner.Creature.Speed.MoverSpeed * Time.fixedDeltaTime;

    var destination = new Vector2(destPosX, destPosZ);

    // Example: from (-250, 80) toward (-150, 70) the path slope is -0.1 and the slope to the
    // corner is -16/59 ≈ -0.27, so the unit heads for (-191, 64).
    if (avoidBus && (this.targeter.MoveDirectionX > 0 && vector.x < BusCornerX - 0.01f 
                                                      && destination.y > BusCornerZ))
    {
      if (destination.x < BusCornerX)
      {
        destination.x = BusCornerX;
      }

      var moveFromEnemyLineSlope = (destination.y - vector.y) / (destination.x - vector.x);
      var slopeToBus = (BusCornerZ - vector.y) / (BusCornerX - vector.x);

      if (moveFromEnemyLineSlope > slopeToBus) // as slopes are negative
      {
        destination = new Vector2(BusCornerX, BusCornerZ);
      }
    }

    Vector2 result = Vector2.MoveTowards(vector, destination, offset);

    if (TrySetNewPositionAvoidingFire(vector, result))
    {
      return true;
    }

    if (vector.x == destination.x)
    {
      return false;
    }

    // try avoid fire move only by Z axis then
    return MoveToXZ(vector.x, destination.y);
  }

  /// <summary>
  /// One probe shared by all instances; each check overwrites it with the owner's bounds shifted by
  /// the step.
  /// </summary>
  static BoundsDummy boundsDummy = new BoundsDummy();

  /// <summary>
  /// Refuses only a step that would carry the owner from outside fire into fire. False means the
  /// position was left unchanged.
  /// </summary>
  private bool TrySetNewPositionAvoidingFire(Vector2 oldPosition, Vector2 newPosition)
  {
    if (fireZonesTracker == null || !EnableFireZoneTracker )
    {
      owner.XZ = newPosition;
      return true;
    }
    
    if (fireZonesTracker.IsInAnyFireZone(owner))
    {
      owner.XZ = newPosition; // already in fire -- better to move out of it
      return true;
    }

    boundsDummy.Set(owner, newPosition - oldPosition);    
    bool willBeInFire = fireZonesTracker.IsInAnyFireZone(boundsDummy);
    if (!willBeInFire)
    {
      owner.XZ = newPosition;
      return true;
    }

    return false;
  }

  public bool SetAndLookAtForcedTarget(ICommonBehaviour forcedTarget)
  {
    if (forcedTarget.IsDead)
    {
      return false;
    }

    // A forced target at exactly the owner's x counts as to the right.
    var dirToForcedTarget = owner.XZ.x > forcedTarget.XZ.x ? -1 : 1;
    CheckChangeMoveDirByForcedTarget(dirToForcedTarget, forcedTarget);
    return ApplyChangeMoveDirByForcedTarget();
  }

  /// <summary>
  /// Faces the recorded target or, with none, the free move direction, and returns whether the
  /// facing changed. Units that find targets everywhere never turn here.
  /// </summary>
  public bool ApplyChangeMoveDirByForcedTarget()
  {
    if (targeter.FindsTargetsEverywhere)
    {
      return false;
    }

    ValidateMoveByForcedTarget();

    if (moveByForcedTarget == null)
    {        
      return LookAtDir(targeter.FreeMoveDirectionX);
    }
    else
    {
      return LookAt(moveByForcedTarget.ForcedTarget);
    }
  }

  /// <summary>
  /// Records a candidate only if the owner is not already facing it, both are CommonUnitBehaviour,
  /// and they are on different teams. The nearest candidate wins, measured against the distance
  /// stored when the current record was made.
  /// </summary>
  public void CheckChangeMoveDirByForcedTarget(int dirToForcedTarget, ICommonBehaviour forcedTarget)
  {
    if (targeter.FindsTargetsEverywhere)
    {
      return;
    }

    ValidateMoveByForcedTarget();

    if (targeter.MoveDirectionX == dirToForcedTarget)
    {
      return; // direction to forced target
    }
    
    var forcedCommonUnitTarget = forcedTarget as CommonUnitBehaviour;
    if (forcedCommonUnitTarget == null)
    {
      return;
    }

    var commonOwner = owner as CommonUnitBehaviour;
    if (commonOwner == null)
    {
      return;
    }

    if (forcedTarget.Team == owner.Team)
    {
      return;
    }

    var dist = Vector2.Distance(commonOwner.XZ, forcedCommonUnitTarget.XZ);
    if (moveByForcedTarget == null || dist < moveByForcedTarget.Dist)
    {      
      moveByForcedTarget = new MoveByForcedTargetData();
      moveByForcedTarget.ForcedTarget = forcedCommonUnitTarget;
      moveByForcedTarget.Dist = dist;
    }
  }

  private void ValidateMoveByForcedTarget()
  {
    if (moveByForcedTarget == null)
    {
      return;
    }

    if (moveByForcedTarget.ForcedTarget == null || moveByForcedTarget.ForcedTarget.IsDead)
    {
      moveByForcedTarget = null;
    }
  }

  private class MoveByForcedTargetData
  {    
    public float Dist { get; set; }
    public CommonUnitBehaviour ForcedTarget { get; set; }
  }

  /// <summary>
  /// A target at exactly the owner's x makes it face -1.
  /// </summary>
  public bool LookAt(ICommonBehaviour target)
  {
    var dir = target.XZ.x > owner.XZ.x ? 1 : -1;
    return LookAtDir(dir);
  }

  /// <summary>
  /// Scale x is set to the direction, which mirrors the owner; when it already faces that way, it
  /// returns false and leaves the scale alone.
  /// </summary>
  private bool LookAtDir(int dir)
  {
    if(targeter.MoveDirectionX == dir)
    {
      return false;
    }

    targeter.MoveDirectionX = dir;
    owner.Scale = new Vector3((float)dir, 1f, 1f);
    return true;
  }

}
