/*
 * Runs a destructible base unit that works alongside a truck controller on the same object.
 * InitTruck sets up the team, size, health, registration and sounds, prepares the truck's bandit
 * bill and HP listener, and then starts a fixed-step loop. While the truck waits during the main
 * wave, that loop counts up time and sends the truck moving each time the cooldown passes.
 * Attacked filters hits by death, battle state and truck state, then applies damage and hit
 * effects. On death it unregisters the unit, raises the base-destroyed event and plays three timed
 * explosions before raising ExplosionsFinished.
 */
using System.Collections;
using UnityEngine;

public class BanditTruckBehaviour : CommonBaseBehaviour
{
	private BanditTruckController Truck { get; set; }

	public override CreatureTemplate.CreatureType CreatureType
	{
		get { return CreatureTemplate.CreatureType.z_base; }
	}

	protected override void Awake()
	{
		base.Awake();
		// Truck is read by InitTruck, CoMain, Attacked and CoExplosions, so the controller must
		// sit on this GameObject before any of them run.
		Truck = GetComponent<BanditTruckController>();
	}

	public void InitTruck(UnitTeam team, int hp)
	{
		base.Init(team);
		this.Width = 246;
		this.Depth = 10;
		HealthPoints = new HealthPoints(hp);
		HealthBar.Init(HealthPoints, true);
		Type = UnitType.Base;
		GameController.Instance.UnitRegister.RegisterUnit(this);
		InitSounds();

		// The predicate passed here returns true only while the battle is not paused.
		SoundManager.Instance.AddBattleAudioChecker(Truck.CarAudioSource, (bool paused)=>{return !paused;});

		AttackTimer = 0;
		Truck.CreateBanditBill();
		Truck.ListenHpChange();

		StartCoroutine(CoMain());
	}

	#region Battle
	private float AttackTimer { get; set; }

	private IEnumerator CoMain()
	{
		while (!IsDead)
		{
			if (Truck.CarState == CommonCar.State.Waiting && GameController.Instance.BattleState == GameController.BFState.MAIN_WAVE)
			{
				// Adds fixedDeltaTime because the loop advances once per yielded fixed update.
				AttackTimer += Time.fixedDeltaTime;
				int cooldown = BattleParams.Instance.BanditTruckAttackCooldown;
				if (AttackTimer > cooldown)
				{
					// Subtracting keeps the overshoot instead of discarding it; with a cooldown of
					// 5 and a timer of 5.02, the next cycle starts at 0.02.
					AttackTimer -= cooldown;
					Truck.CarState = CommonCar.State.Moving;
				}
			}

			yield return WaitFor.FixedUpdate;
		}
	}

	public event System.Action ExplosionsFinished = () => { };

	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		// The sound plays before any guard, so hits that are rejected below are still heard.
		PlayBarricadeAttackedSound();

		if (IsDead)
			return false;
		if (GameController.Instance.BattleState != GameController.BFState.MAIN_WAVE)
			return false;

		// The truck takes no damage while it is slowing or reversing.
		if (Truck.CarState == CommonCar.State.Slows || Truck.CarState == CommonCar.State.MoveBack)
			return false;

		Transform transformForSpark = options.TryGet<Transform>(AttackOption.TransformPosition);
		if (transformForSpark != null)
		{
			SpawnSparkOnHit(transformForSpark.position);
		}
		base.Attacked(dealer, damage, dmgType, dmgDirX, options);
		var position = Vector3.zero;
		if (transformForSpark != null)
		{
			position = transformForSpark.position;
		}
		else if (dealer != null)
		{
			position = dealer.XYZ;
		}
		else
		{
			position = this.transform.position;
		}


		this.HealthPoints.Subtract(damage, options.TryGet<bool>(AttackOption.DamagePastShield));
		DoBlinkOnHit();
		SpawnDamageTextOnHit(position + new Vector3(20, 0, 0), damage);

		Truck.ShakeCarcassOnHit();

		// A later hit returns at the IsDead guard, so only the first lethal hit reaches this
		// block.
		if (IsDead)
		{
			GameController.Instance.UnitRegister.UnregisterUnit(this);
			RaiseBaseDestroyed();
			StartCoroutine(CoExplosions());
			return true;
		}

		return false;
	}

	private IEnumerator CoExplosions()
	{
		// The first explosion waits until the truck has finished slowing.
		if (Truck != null)
			while (Truck.CarState == CommonCar.State.Slows)
				yield return WaitFor.FixedUpdate;

		float interval = 0.3f;
		float time = 0;
		this.MakeExplosion(-70, 15);
		time = Time.fixedTime + interval;
		while (Time.fixedTime < time)
			yield return WaitFor.FixedUpdate;
		// After the first blast the bill disengages and the truck reverses; three blasts 0.3 s
		// apart put ExplosionsFinished about 0.9 s after the sequence begins.
		Truck.BanditBill?.SetShouldEngage(false);
		Truck.CarState = CommonCar.State.MoveBack;
		this.MakeExplosion(0, 10);
		time = Time.fixedTime + interval;
		while (Time.fixedTime < time)
			yield return WaitFor.FixedUpdate;

		this.MakeExplosion(-35, 12);
		time = Time.fixedTime + interval;
		while (Time.fixedTime < time)
			yield return WaitFor.FixedUpdate;

		ExplosionsFinished?.Invoke();
	}

	private void MakeExplosion(float x, float y)
	{
		PlayBarricadeExplosionSound();
		AnimatedBattleFx explosion = GameObject.Instantiate<AnimatedBattleFx>(Truck.ExplosionPrefab);
		explosion.transform.SetParent(GameController.Instance.EffectsParent, false);
		// Offsets are relative to the carcass sprite, with z lowered by 0.01.
		explosion.transform.position = Truck.CarcassSprite.transform.position + new Vector3(x, y, -0.01f);
	}
	#endregion
}
