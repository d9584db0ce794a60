/*
 * A ranged shooter that stays hidden until told to engage. It then loops in fixed-update steps:
 * show the sprite, play the appear clip, fire up to seven shots while targets remain, play the
 * disappear clip, and hide again. SetShouldEngage sets the state the loop reads, and the loop
 * turns Hiding into Hidden once a pass ends. Incoming attacks are ignored. Each shot either deals
 * damage or spawns a bullet-hit effect at a randomized miss position.
 */
namespace ZaltaTor.Battle {
	using System.Collections;
	using UnityEngine;

	public class BanditBillBehaviour : HumanRangeBehaviour {
		/// <summary>
		/// Seconds, compared against Time.fixedTime. The cooldown only starts after a burst that
		/// fired at least once.
		/// </summary>
		private const int ShootCooldown = 3;
		private const int MaxShootCount = 7;
		private int clipAppear;
		private int clipDisappear;
		/// <summary>
		/// Set to float.MinValue in InitBandit, so the first IsOnCooldown check yields a huge
		/// difference and returns false.
		/// </summary>
		private float lastShootingTime;
		/// <summary>
		/// Anchor for fake misses. It is seeded randomly in InitBandit and replaced by the target
		/// position on every hit.
		/// </summary>
		private Vector2 lastShootTargetPosition;
		private SpriteRenderer billSprite;
		private LocationState state = LocationState.Hidden;
		/// <summary>
		/// Lets SetShouldEngage tell whether Bill is on screen, so it can go straight to Hidden or
		/// pass through Hiding.
		/// </summary>
		private bool isSpriteVisible;

		public LocationState State {
			get {
				return state;
			}
		}

		public void InitBandit(UnitTeam team, CreatureTemplate.CreatureType humanType, BattleUnit battleUnit) {
			lastShootingTime = float.MinValue;
			float x = Random.Range(-197.0f, transform.position.x);
			float z = Random.Range(0.0f, 92.0f);
			lastShootTargetPosition = new Vector2(x, z);
			clipAppear = battleUnit.GetClip(ClipData.HashAppear);
			clipDisappear = battleUnit.GetClip(ClipData.HashDisappear);
			billSprite = battleUnit.Animator.GetComponent<SpriteRenderer>();
			state = LocationState.Hidden;
			billSprite.enabled = false;

			Spawner.SpawnInfo info = new Spawner.SpawnInfo {
				Team = team,
				RealType = humanType,
				BattleUnit = battleUnit,
				SpawnLookDirectionX = Spawner.TeamToDir(team)
			};
			InitHuman(info);
			GameController.Instance.UnitRegister.UnregisterUnit(this);
		}

		/// <summary>
		/// Engaging always wins. Disengaging while off screen drops straight to Hidden. Disengaging
		/// while visible and engaging becomes Hiding: the shot loop stops at its next check, and
		/// CoStates sets Hidden after the disappear clip. Any other case keeps the current state.
		/// </summary>
		public void SetShouldEngage(bool shouldEngage) {
			if (shouldEngage) {
				state = LocationState.Engaging;
			} else if (!isSpriteVisible) {
				state = LocationState.Hidden;
			} else if (state == LocationState.Engaging) {
				state = LocationState.Hiding;
			}
		}

		protected override IEnumerator CoStates() {
			while (true) {
				if (state == LocationState.Hidden) {
					yield return WaitFor.FixedUpdate;
					continue;
				}

				if (IsOnCooldown()) {
					yield return WaitFor.FixedUpdate;
					continue;
				}

				// Targets are checked before appearing, so Bill only shows up when something is
				// shootable.
				SetTarget(FindShootableTarget());
				if (Target == null) {
					yield return WaitFor.FixedUpdate;
					continue;
				}

				billSprite.enabled = true;
				isSpriteVisible = true;
				BattleUnit.PlayClip(clipAppear, null);
				// Waits at least one fixed step before each IsClipEnded check.
				do {
					yield return WaitFor.FixedUpdate;
				} while (!BattleUnit.IsClipEnded);

				bool hasShot = false;
				// A burst ends early when state turns Hiding or no target remains.
				for (int shootNumber = 0; shootNumber < MaxShootCount; shootNumber++) {
					if (state == LocationState.Hiding) {
						break;
					}
					SetTarget(FindShootableTarget());
					if (Target == null) {
						break;
					}
					hasShot = true;
					// CoShoot is stepped by hand so its yields pass through this coroutine.
					var shootEnumerator = CoShoot();
					while (shootEnumerator.MoveNext()) {
						yield return shootEnumerator.Current;
					}
				}

				ClearTarget();
				// If nothing was fired, no cooldown starts, and Bill may reappear on the next
				// step.
				if (hasShot) {
					lastShootingTime = Time.fixedTime;
				}
				BattleUnit.PlayClip(clipDisappear, null);
				do {
					yield return WaitFor.FixedUpdate;
				} while (!BattleUnit.IsClipEnded);

				billSprite.enabled = false;
				isSpriteVisible = false;
				if (state == LocationState.Hiding) {
					state = LocationState.Hidden;
				}
			}
		}

		protected override void Fire(bool spawnBullet, bool playSound = true) {
			// The caller's flags are ignored. Base fire always runs without a bullet and with
			// sound, and the outcome comes from Attack.
			base.Fire(false);
			Attack(WillBulletHit(), Creature.Template.Weapon.Damage.Value);
		}

		protected bool WillBulletHit() {
			if (Target.IsDead) {
				return false;
			}

			// 10 - 100%
			const float chance0 = 100.0f;
			const float chance1 = 10.0f;
			float maxXDist = Creature.Weapon.RangeRadius;
			float dist = XYZ.x - Target.XZ.x;
			const float linearityStartXDist = 30.0f;
			// Example: with RangeRadius 130 and dist 80, (80-30)/100 = 0.5, giving a 55% chance. A
			// dist of 30 or less gives 100%, and a dist at or past the radius gives 10%. A
			// negative dist (target to the right) clamps to 100%.
			float distNormalized = Mathf.Clamp01((dist - linearityStartXDist) / (maxXDist - linearityStartXDist));
			float chance = Mathf.LerpUnclamped(chance0, chance1, distNormalized);
			bool willHit = chance > Random.Range(0.0f, 100.0f);
			return willHit;
		}

		public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options) {
			return false;
		}

		protected override void OnMoralDebuffApplied(bool debuffApplied) {
		}

		private void Attack(bool willBulletHit, int weaponDamage) {
			// Any of a failed roll, a dead target or a target out of range turns the shot into a
			// fake miss.
			if (!willBulletHit || Target.IsDead || !ShootingUtils.IsTargetInShootRangeRadius(Target)) {
				FakeMissedShot();
			} else {
				lastShootTargetPosition = Target.XZ;
				AttackManager.DoAttack(this, Target, weaponDamage, DamageType.Range, Targeter.MoveDirectionX);
			}
		}

		private void FakeMissedShot() {
			// X lands at least 100 left of Bill, ±15. Example: own x 50 and anchor x -20 give
			// min(-20, -50) = -50, so -65 to -35.
			var fakeTargetPositionX = Mathf.Min(lastShootTargetPosition.x, transform.position.x - 100.0f) + Random.Range(-15.0f, 15.0f);
			var fakeTargetPositionZ = lastShootTargetPosition.y + Random.Range(-15.0f, 15.0f);
			FxBulletHit bulletHit = Instantiate(GameController.Instance.BattleEffects.FxBulletHit);
			bulletHit.transform.position = new Vector3(fakeTargetPositionX, ApplySpriteOffsetY.Get(fakeTargetPositionZ), fakeTargetPositionZ);
		}

		private bool IsOnCooldown() {
			return Time.fixedTime - lastShootingTime < ShootCooldown;
		}

		private ICommonBehaviour FindShootableTarget() {
			// A dead current target is cleared before the targeter is given it.
			if (Target != null && Target.IsDead) {
				ClearTarget();
			}
			var target = Targeter.FindBestDistTargetForRangedHumanAttacker(Target, ShootingUtils.IsTargetInShootRangeRadius);
			return target;
		}

		public enum LocationState {
			Hidden,
			Engaging,
			Hiding
		}
	}
}
