using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;
using Fentedor;

/// <summary>
/// Enemy that leaps onto a ranged defender standing outside its base, is untouchable while
/// airborne, and lands with area damage.
/// </summary>
public class InsectBehaviour : ZombieBehaviour
{
	#region FIELDS, PROPERTIES, DELEGATES

	private enum InsectEvents
	{
		None = 0,

		TrackEnemy = 1,
		Teleport = 2,
		Explosion = 3,
	}

	private const float MinRadiusJump = 100;
	private const float MinRadiusJumpSqr = MinRadiusJump * MinRadiusJump;	// 100 * 100 = 10'000

	private const float MaxRadiusJump = 300;
	private const float MaxRadiusJumpSqr = MaxRadiusJump * MaxRadiusJump;	// 300 * 300 = 90'000

	private const int TrackingFrames = 2;
	private const int LandingFrames = 4;
	private const float LandingDurationScale = 2.0f;
	private const float LandingFrontOffset = 20;
	private const float LandingOffsetZ = -5f;
	private const float MaxLandingDX = 30;

	private int clipSpecial;

	private bool nowJumping;
	private CommonUnitBehaviour targetUnit;
	private Vector3 jumpingSavedXYZ;
	private Vector3 trackEnemyXYZ;
	private int eventsCounter;

	#endregion

	#region ZombieBehaviour IMPLEMENTATION

	public override bool CanBeFrozen
	{
		get
		{
			return (nowJumping == false);
		}
	}

	public override bool CanBurn
	{
		get
		{
			return (nowJumping == false);
		}
	}

	protected override void CustomZombieInit()
	{
		base.CustomZombieInit ();
		this.clipSpecial = ClipSpecial;
	}

	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		// When "nowJumping == true" the Insect is "invulnerable".

		if (this.nowJumping) {
			return false;
		}
		return base.Attacked (dealer, damage, dmgType, dmgDirX, options);
	}

	protected override IEnumerator CoRest()
	{
		// Random chance to Jump to Enemy.

		if (UnityEngine.Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
		{
			IEnumerable<ICommonBehaviour> enemies = GameController.Instance.UnitRegister.GetUnitsForOtherTeam(Team);
			List<ICommonBehaviour> targetsInRange = enemies.Where(u => IsTargetToJump(u)).ToList();

			if (targetsInRange.Count < 1) {
				return base.CoRest ();
			}

			ICommonBehaviour target = targetsInRange[UnityEngine.Random.Range(0, targetsInRange.Count)];
			// The cast never yields null here, because IsTargetToJump accepted only
			// HumanRangeBehaviour targets.
			return this.JumpToRangeEnemy(target as HumanRangeBehaviour);
		}

		// Standard behaviour - Just Rest.

		return base.CoRest();
	}

	#endregion

	#region PRIVATE METHODS.

	private bool IsTargetToJump(ICommonBehaviour target)
	{
		// Target is valid && not in a base && has range 100..300 pixels.

		HumanRangeBehaviour enemy = target as HumanRangeBehaviour;
		if (enemy == null) {
			return false;
		}
		if (PositionChecker.IsPointInsideBase(enemy.Team, enemy.XYZ)) {
			return false;
		}
		float sqrDistance = (this.XZ - enemy.XZ).sqrMagnitude;

		// Both bounds are exclusive: a target exactly 100 or 300 units away is skipped. Squared
		// values avoid a square root per candidate.
		if (InsectBehaviour.MinRadiusJumpSqr >= sqrDistance || sqrDistance >= InsectBehaviour.MaxRadiusJumpSqr) {
			return false;
		}

		return true;
	}

	private IEnumerator JumpToRangeEnemy(HumanRangeBehaviour target)
	{
		// Uninitialize for while.

		if (GameController.Instance != null) {
			GameController.Instance.UnitRegister.UnregisterUnit (this);
		}
		this.BattleUnit.CapsuleCollider.enabled = false;
		this.HealthBar.HiddenBySpecial = true;

		// Turn off bonus effect.

		UnitRandomizer.Bonus bonusSaved = this.Randomizer.CurrentBonus;
		this.Randomizer.ChangeCurrentBonus (UnitRandomizer.Bonus.None);
		this.Randomizer.UpdateVisualBonusEffect ();

		// Wait end of clip.
		// Save target XYZ and teleport to new position.

		this.nowJumping = true;
		this.targetUnit = target;
		this.jumpingSavedXYZ = target.XYZ;
		this.trackEnemyXYZ = target.XYZ;
		// OnAnimationEvent counts from zero on every jump; without this reset a second jump would
		// map its events to wrong values.
		this.eventsCounter = 0;

		SoundManager.Instance.TryPlayOn<SoundsBattle> (m => m.PlayInsectJump (base.BattleUnit.AudioSource));

		yield return this.CoPlayClipOnce(this.clipSpecial, OnAnimationEvent);

		// Jump back - lost target or not - no matter.

		this.nowJumping = false;
		if (IsTargetValid()) {
			this.UnitMover.SetAndLookAtForcedTarget (this.targetUnit);
		}
		this.targetUnit = null;
		this.jumpingSavedXYZ = Vector3.zero;
		this.trackEnemyXYZ = Vector3.zero;

		// Re-Init after Jump.

		if (IsDead == false)
		{
			if (GameController.Instance != null) {
				GameController.Instance.UnitRegister.RegisterUnit (this);
			}
			base.BattleUnit.CapsuleCollider.enabled = true;
			this.HealthBar.HiddenBySpecial = false;
			this.Randomizer.ChangeCurrentBonus (bonusSaved);
			this.Randomizer.UpdateVisualBonusEffect ();
		}
	}

	private void OnAnimationEvent()
	{
		// Events are identified by arrival order, not payload: the first clip event tracks, the
		// second teleports, the third explodes.
		eventsCounter++;

		// Decode event; exception - unexpected event; skip - None.

		InsectEvents evt = EnumUtils.TryParse (eventsCounter, InsectEvents.None, true);
		if (evt == InsectEvents.None) {
			return;
		}

		switch (evt)
		{
		case InsectEvents.None: break;

		case InsectEvents.TrackEnemy: EventTrackEnemy (); break;
		case InsectEvents.Teleport: EventTeleport (); break;
		case InsectEvents.Explosion: EventExplosion (); break;

		default:
			throw new Exception ("Unexpected event: " + evt + "; Counter: " + eventsCounter);
		}
	}

	private bool IsTargetValid()
	{
		return (this.targetUnit != null) && (this.targetUnit.IsDead == false);
	}

	private void EventTrackEnemy()
	{
		// Update Tracking XYZ (every 2 frames).

		if (IsTargetValid()) {
			this.trackEnemyXYZ = this.targetUnit.XYZ;
		}
	}

	private void EventTeleport()
	{
		// NOTE: (nowXYZ + movalDirection) => Jump into target's run direction.

		if (IsTargetValid()) {
			// Position = target.XYZ + (distance between OLD and NEW positions).
			float dx = this.targetUnit.XYZ.x - trackEnemyXYZ.x;
			float landingDxM = dx * LandingDurationScale;
			float dxOffset = this.targetUnit.Targeter.MoveDirectionX * LandingFrontOffset;
			float landingDx = (landingDxM + dxOffset);
			landingDx = Mathf.Clamp (landingDx, -MaxLandingDX, MaxLandingDX);

			Vector3 landingXYZ = this.targetUnit.XYZ + new Vector3 (landingDx, 0, LandingOffsetZ);
			float clampedZ = ZombieSpawner.ClampRoadZ (landingXYZ.z);	// Fix [out of bounds] when away from Base.
			landingXYZ = new Vector3 (landingXYZ.x, landingXYZ.y, clampedZ);

			this.XYZ = landingXYZ;
		}

		// Target unit is dead - come back on last position.

		else {
			// jumpingSavedXYZ holds the target's position when the jump began, not the insect's
			// own start point.
			this.XYZ = this.jumpingSavedXYZ;
		}
	}

	private void EventExplosion()
	{
		// FX Effect on 0..1 Layers at once (same as for Zombie Walk effects).

		Instantiate (GameController.Instance.BattleEffects.FxDustExplosion, base.transform.position, Quaternion.identity);

		// Boom!
		// Init with CreatureType, Style, Damage and Collider Size.
		// Team is set by ZombieBehaviour.SetExplosionTeam() on Send.

		BoxColliderExplosion dmgArea = Instantiate (GameController.Instance.Explosions.BoxColliderExplosion, base.transform.position, Quaternion.identity);
		int damage = BattleParams.Instance.InsectJumpDamage;
		Vector3 size =  BattleParams.Instance.InsectJumpColliderSize;
		dmgArea.Init (this.CreatureType, damage, size, false);

		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayInsectFall(this.BattleUnit.AudioSource));
	}

	protected override void PlayDeathSound()
	{
		SoundManager.Instance.TryPlayOn<SoundsBattle> (m => m.PlayInsectDeath());
	}

	#endregion
}
