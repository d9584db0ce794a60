/*
 * A support unit that plays a spawn animation and then repeats a cycle: wait a configured
 * interval, play an action clip, drop a water pickup worth 25, and damage itself. The cycle ends
 * once it is dead. Its hit points come from an upgrade value, and each drop deals
 * BattleParams.GeneratorOnSpawnDamage to itself. On death it plays "Death" with a fire explosion
 * if another unit dealt the blow, or "Suicide" if it drained itself. It then leaves the matching
 * decal and destroys itself.
 */
namespace ZaltaTor.Battle {
	using System.Collections;
	using UnityEngine;

	public class GeneratorBehaviour : CommonBaseBehaviour {
		[SerializeField]
		private Animator animator;

		[SerializeField]
		private BoxCollider boxCollider;

		[SerializeField]
		private Sprite afterDeath;

		[SerializeField]
		private Sprite afterSuicide;

		/// <summary>
		/// Replaced in Init before CoStates starts, so the idle wait uses the upgrade value.
		/// </summary>
		private float spawnWaterIntervalInSeconds = 1073741824.0f;

		public override CreatureTemplate.CreatureType CreatureType {
			get { return CreatureTemplate.CreatureType.item_generator; }
		}

		/// <summary>
		/// True only when layer 0 is in the named state and has played it through. Right after
		/// Play, the previous state still counts as a mismatch.
		/// </summary>
		private bool IsClipEnded(string clipName) {
			var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
			return stateInfo.normalizedTime >= 1.0f && stateInfo.IsName(clipName);
		}

		protected override void Awake() {
			base.Awake();
			// Extents are half-sizes of the world-space bounds, hence the doubling.
			Width = boxCollider.bounds.extents.x * 2.0f;
			Depth = boxCollider.bounds.extents.z * 2.0f;
		}

		public override void Init(UnitTeam team) {
			base.Init(team);

			Creature = new CreatureInstance(
				UnitsManager.Instance.GetCreature(CreatureType),
				UnitUpgradeManager.Instance.GetBonusBattle(CreatureType),
				isPlayerUnit: false
			);
			spawnWaterIntervalInSeconds = BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType,
				BattleItemUpgradeManager.UpgradeType.GeneratorWaterInterval);
			animator.Play("Idle");

			AudioSource = gameObject.AddComponent<AudioSource>();
			SoundManager.Instance.SetMasterMixerGroupToSource(AudioSource);

			// This upgrade value becomes the hit points. The cast truncates, so 7.9 becomes 7.
			var moneyDamage = (int) BattleItemUpgradeManager.Instance.GetParameterValue(CreatureType,
				BattleItemUpgradeManager.UpgradeType.GeneratorAttackDamage);
			HealthPoints = new HealthPoints(moneyDamage);
			HealthBar.Init(HealthPoints, false, false);

			Type = UnitType.Support;

			GameController.Instance.UnitRegister.RegisterUnit(this);

			StartCoroutine(CoStates());
		}

		private IEnumerator CoStates() {
			var spawnEnumerator = CoSpawn();
			while (spawnEnumerator.MoveNext()) {
				yield return spawnEnumerator.Current;
			}

			// Death is checked between cycles, and the idle and action waits also exit on death.
			while (!IsDead) {
				var idleEnumerator = CoIdle();
				while (idleEnumerator.MoveNext()) {
					yield return idleEnumerator.Current;
				}

				var spawnResourceEnumerator = CoSpawnResource();
				while (spawnResourceEnumerator.MoveNext()) {
					yield return spawnResourceEnumerator.Current;
				}
			}
		}

		private void OnDisable() {
			if (GameController.Instance != null) {
				GameController.Instance.UnitRegister.UnregisterUnit(this);
			}
		}

		private IEnumerator CoSpawn() {
			animator.Play("Spawn");
			while (!IsDead && !IsClipEnded("Spawn")) {
				yield return WaitFor.FixedUpdate;
			}

			// If killed during the spawn clip, registration and collider enabling are skipped.
			if (IsDead) {
				yield break;
			}

			GameController.Instance.UnitRegister.RegisterUnit(this);
			boxCollider.enabled = true;
		}

		private IEnumerator CoIdle() {
			if (IsDead) {
				yield break;
			}
			animator.Play("Idle");

			// Example: with a 20 s interval at fixedTime 100, the drop comes at 120.
			var resourceSpawnTime = Time.fixedTime + spawnWaterIntervalInSeconds;
			while (!IsDead && Time.fixedTime < resourceSpawnTime) {
				yield return WaitFor.FixedUpdate;
			}
		}

		private IEnumerator CoSpawnResource() {
			// Outside a Live battle there is no drop and no self-damage, and the loop waits
			// another full interval.
			if (IsDead || GameController.Instance.BattleState != BattleState.Live) {
				yield break;
			}
			animator.Play("Action");
			while (!IsDead && !IsClipEnded("Action")) {
				yield return WaitFor.FixedUpdate;
			}

			var lootPrefab = Instantiate(GameController.Instance.BattleEffects.FxLoot);
			lootPrefab.Init(BattleLoot.InBattleItemType.Water, 25);
			Events.Instance.RaiseGeneratedWater(25);
			// Scatters the pickup ±8 on x and 1 to 9 lower on z.
			lootPrefab.transform.position = XYZ + new Vector3(Random.Range(-8.0f, 8.0f), 0.0f, Random.Range(-1.0f, -9.0f));

			if (!IsDead) {
				// The dealer is this unit, so a lethal drop makes Attacked start CoDie with
				// explode false.
				AttackManager.DoAttack(this, this, BattleParams.Instance.GeneratorOnSpawnDamage, DamageType.Melee, 1);
			}
		}

		private IEnumerator CoDie(bool explode) {
			SoundManager.Instance.TryPlayOn<SoundsBattle>((m) => { m.ObjectExplosion(AudioSource); });

			string clipName = "Suicide";
			Sprite deathDecal = afterSuicide;
			if (explode) {
				GameController.Instance.AoeTemplates.Spawn(Aoe.Template.SmallFireExplosion, XYZ);
				clipName = "Death";
				deathDecal = afterDeath;
			}

			var collider = GetComponent<BoxCollider>();
			if (collider != null) {
				collider.enabled = false;
			}
			animator.Play(clipName);
			while (!IsClipEnded(clipName)) {
				yield return WaitFor.FixedUpdate;
			}

			GameController.Instance.CorpseManager.SpawnDecal(deathDecal, XYZ, 1.0f, animator.transform.localPosition);
			Destroy();
		}

		public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX,
			AttackOptions options) {
			if (IsDead) {
				return false;
			}
			var died = CommonAttacked(dealer, damage, dmgType, dmgDirX, options);
			if (died) {
				// explode is true unless this generator is the dealer, so any other dealer,
				// generator or not, triggers the explosion path.
				StartCoroutine(CoDie(dealer as GeneratorBehaviour != this));
			}

			// Base handling runs on every live hit, including the killing one.
			base.Attacked(dealer, damage, dmgType, dmgDirX, options);
			return died;
		}
	}
}
