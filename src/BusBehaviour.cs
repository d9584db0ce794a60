using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Life of anything is set by these constants and it's also convenient
/// to set barricade in fight with other dudes.
/// </summary>
public class BusBehaviour : CommonBaseBehaviour
{
	public const float BusWidth = 300f;
	public const float BusHalfWidth = 150f;
	public const float BusRight = -197f;
	public const float BusExtraHalfWidthForAttackers = 10f;
	public const float BusMinZ = 72f;

	private const int HealthBarWidth = 60;
	private const float BusCenterX = -347f;

	[SerializeField] private GameObject explosionOnDeath;

	private AnimationEventHandler explosion1, explosion2, explosion3, explosion4;

	public event Action ExplosionsFinished = () =>
	{
	};

	public event Action BusInited = () =>
	{
	};

	/// <summary>
	/// Caches to check there are no extra window shield in bul left
	/// </summary>
	private int lastShieldValue;
	/// <summary>
	/// Windows as queue of oldest damaged left first
	/// </summary>
	private Queue<CarPartBase> partsForDamage;

	public override CreatureTemplate.CreatureType CreatureType
	{
		get { return CreatureTemplate.CreatureType.h_base; }
	}

	public BattleBus Bus { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		Bus = GetComponent<BattleBus>();
	}

	private void OnDisable()
	{
		if (GameController.Instance != null)
		{
			GameController.Instance.UnitRegister.UnregisterUnit(this);
		}
	}

	/// <summary>
	/// Team is required, cos inheritor UnitBehaviour has team on start,
	/// which is using by MeowSpawnerBhv to spawn friend if bus has meow upgraded to max lvl.
	/// </summary>
	public override void Init(UnitTeam team)
	{
		base.Init(team);

		//Rounds
		explosion1 = explosionOnDeath.transform.Find("explosion1").GetComponent<AnimationEventHandler>();
		explosion2 = explosionOnDeath.transform.Find("explosion2").GetComponent<AnimationEventHandler>();
		explosion3 = explosionOnDeath.transform.Find("explosion3").GetComponent<AnimationEventHandler>();
		explosion4 = explosionOnDeath.transform.Find("explosion4").GetComponent<AnimationEventHandler>();

		// various params
		Width = 320f;
		Depth = 1000f;

		//Cache
		lastShieldValue = BusManager.Instance.GetFeatureValue(
			BusManager.Feature.Shield,
			BusManager.FeatureSource.PlacedParts,
			BusManager.FeatureLevel.Current
		);
		var hpCount = BusManager.Instance.GetFeatureValue(
			BusManager.Feature.Durability,
			BusManager.FeatureSource.Full,
			BusManager.FeatureLevel.Current
		);
		// Shield capacity comes only from the fitted windows, so it matches the sum of the parts
		// that are later damaged in queue order.
		HealthPoints = new HealthPoints(hpCount, lastShieldValue);

		// at the start bus may already have some shield
		HealthPoints.RestoreFullShield();

		// Hides healthBar, cos shield calculating isn't ready yet, if there is any window
		HealthBar.HiddenByPreparing = true;

		var shieldList = new List<HealthPoints> { HealthPoints };
		var windowsList = new List<HealthPoints>();
		partsForDamage = Bus.Presenter.GetWindowsForMakeDamage();
		if (partsForDamage != null)
		{
			HealthBar.ShowHealthWhenFull = true;
			foreach (var part in partsForDamage)
			{
				windowsList.Add(part.HP);
			}
		}
		// because they are in order [old, ..., new], then showing from left to right
		windowsList.Reverse();

		HealthBar.Init(shieldList, windowsList, HealthPoints.ValueType.HP, HealthPoints.ValueType.HP, true, false);

		Bus.CarSlowsFinished += OnBusSlowsFinished;
		Type = UnitType.Base;
		GameController.Instance.UnitRegister.RegisterUnit(this);
		InitSounds();
		SoundManager.Instance.AddBattleAudioChecker(Bus.CarAudioSource, paused => { return !paused; });
		
		BusInited();
	}

	private void OnBusSlowsFinished()
	{
		HealthBar.HiddenByPreparing = false;
	}
	
	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		PlayBarricadeAttackedSound();

		// After a win, hits still play a sound but never lower health or trigger death.
		if (GameController.Instance.IsTeamWon(Team))
		{
			// player shouldn't receive "damaged", "destroyed", no slow effect...
			return false;
		}
		
		var failDrive = options.TryGet<Transform>(AttackOption.TransformPosition);
		if (IsDead || dealer == null)
		{
			return false;
		}
		// Damage is copied before the base call, and this copy is what shows in the damage text.
		var dmg = damage;

		Vector3 pos;
		if (failDrive != null)
		{
			pos = failDrive.position + new Vector3(20, 0, 0);
			SpawnSparkOnHit(failDrive.position);
		}
		else
		{
			var boss = dealer as BossBehaviour;
			pos = boss == null
				? dealer.XYZ + new Vector3(-20, 0, 0) // Owl flies pretty fast and push in front Bus/Barricade
				: XYZ + new Vector3(140, 0, 0); // Boss push Barricade from itself
		}

		base.Attacked(dealer, damage, dmgType, dmgDirX, options);
		if (!Settings.Instance.LocalSave.IsImmortalBasesOn)
		{
			HealthPoints.Subtract(dmg, options.TryGet(AttackOption.DamagePastShield, false));
		}

		CheckDamageForShieldParts();

		SpawnDamageTextOnHit(pos, dmg);
		DoBlinkOnHit();
		// Go shake, go shake the carcass
		Bus.ShakeCarcassOnHit();

		// check dead
		if (IsDead)
		{
			// The bus is removed from the register and its door locked before the event fires, so
			// listeners never see a dead bus that is still registered or still spawning.
			GameController.Instance.UnitRegister.UnregisterUnit(this);
			Bus.Spawner.LockDoorNow();
			RaiseBaseDestroyed();

			StartCoroutine(CoDeathExplosion());
			return true;
		}
		return false;
	}

	/// <summary>
	/// Checks windows for damage
	/// </summary>
	void CheckDamageForShieldParts()
	{
		if (partsForDamage == null)
		{
			return;
		}
		var currentShield = HealthPoints.ShieldCurrent;
		if (lastShieldValue == currentShield)
		{
			return;
		}
		// A positive change is shield lost since the last check; it is cached before use, so the
		// same loss is never applied to the windows twice.
		var change = lastShieldValue - currentShield;
		lastShieldValue = currentShield;
		if (change < 0)
		{
			Debug.LogWarning("Look bus shield healed, remove this warning, if bus can restore shield");
			return;
		}
		var restDamageValue = change;
		// Damage is spent on windows oldest first. Each part takes the remaining damage and the
		// loop then deducts that part's total HP, so a change of 50 against parts of 30 and 40
		// breaks the first and leaves 20 for the second.
		while (restDamageValue > 0 && partsForDamage != null)
		{
			var part = partsForDamage.Peek();
			var partHP = part.HP.Total;
			var partIsDestroyed = part.Attacked(restDamageValue);
			if (partIsDestroyed)
			{
				part.OwnedPart.SetNoCar();
				CarPartsManager.Instance.DeleteUnequippedOwnedPart(part.OwnedPart.Id, 1);
				partsForDamage.Dequeue();
				if (partsForDamage.Count < 1)
				{
					// The queue is set to null once empty, which ends the loop and makes every
					// later check return early instead of calling Peek on an empty queue.
					partsForDamage = null;
				}
			}
			restDamageValue -= partHP;
		}
	}

	private IEnumerator CoDeathExplosion()
	{
		// wait if bus stop or try to stop
		while (Bus != null && Bus.CarState == CommonCar.State.Slows)
		{
			yield return WaitFor.FixedUpdate;
		}

		PlayBarricadeExplosionSound();

		// The effect is detached so it keeps its place after the bus starts moving back.
		explosionOnDeath.transform.parent = null;
		explosionOnDeath.SetActive(true);
		// The four blasts start 0.4 s apart, timed in fixed time, so ExplosionsFinished fires
		// about 1.6 s after the first one. Each blast hides itself through its own animation
		// event.
		var waitTime = 0.4f;
		var timeIsUp = 0f;
		if (Bus != null)
		{
			Bus.CarState = CommonCar.State.MoveBack;
		}

		explosion1.AnimationEvent = () => { explosion1.gameObject.SetActive(false); };
		explosion1.gameObject.SetActive(true);
		timeIsUp = Time.fixedTime + waitTime;
		while (Time.fixedTime < timeIsUp)
		{
			yield return WaitFor.FixedUpdate;
		}

		explosion2.AnimationEvent = () => { explosion2.gameObject.SetActive(false); };
		explosion2.gameObject.SetActive(true);
		timeIsUp = Time.fixedTime + waitTime;
		while (Time.fixedTime < timeIsUp)
		{
			yield return WaitFor.FixedUpdate;
		}

		explosion3.AnimationEvent = () => { explosion3.gameObject.SetActive(false); };
		explosion3.gameObject.SetActive(true);
		timeIsUp = Time.fixedTime + waitTime;
		while (Time.fixedTime < timeIsUp)
		{
			yield return WaitFor.FixedUpdate;
		}

		explosion4.AnimationEvent = () => { explosion4.gameObject.SetActive(false); };
		explosion4.gameObject.SetActive(true);
		timeIsUp = Time.fixedTime + waitTime;
		while (Time.fixedTime < timeIsUp)
		{
			yield return WaitFor.FixedUpdate;
		}

		ExplosionsFinished();
	}

	#region VictoryMove

	public void BeginVictoryMove()
	{
		// The spawner is stopped and the door locked before driving off, so no unit leaves the
		// moving bus.
		Bus.Spawner.Stop();
		Bus.Spawner.LockDoorNow();

		StartCoroutine(CoWaitForBillAndMove());
	}

	private IEnumerator CoWaitForBillAndMove()
	{
		// The bus only drives off after the driver object has been deactivated.
		while (Bus.DriverMoveFromBus.gameObject.activeSelf)
		{
			yield return WaitFor.FixedUpdate;
		}
		Bus.CarState = CommonCar.State.Moving;
	}

	#endregion VictoryMove
}
