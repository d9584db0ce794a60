/*
 * Runs a destructible barricade base. Awake creates a zombie spawner under the barricade and
 * caches four explosion handlers found by name under "ExplosionOnDeath". The campaign and
 * corn-farm entry points both call InitBarricade for health, size and registration. Each then
 * loads a sprite set from an asset bundle and places the three layers and their masks using a
 * BarricadePositions record. Attacked applies damage unless immortality is on. On death it runs a
 * staged explosion coroutine that fades background layers, spawns debris into a new container and
 * finally raises ExplosionsFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BarricadeBehaviour : CommonBaseBehaviour
{
	/// <summary>
	/// Checked in Attacked together with the saved immortal-bases setting; either one stops health
	/// loss, but the hit effects still play.
	/// </summary>
	public bool IsImmortal { get; set; }

	public override CreatureTemplate.CreatureType CreatureType
	{
		get { return CreatureTemplate.CreatureType.z_base; }
	}

	/// <summary>
	/// Assigned to Width and Depth in InitBarricade.
	/// </summary>
	public const float BarricadeWidth = 88;
	public const float BarricadeDepth = 1000;

	[SerializeField] private SpriteRenderer bg2;
	[SerializeField] private SpriteRenderer bg2Mask;
	[SerializeField] private SpriteRenderer bg1;
	[SerializeField] private SpriteRenderer bg1Mask;
	[SerializeField] private SpriteRenderer fg;
	[SerializeField] private SpriteRenderer fgMask;

	[SerializeField] private Transform zombieNode;
	
	[SerializeField] private ZombieSpawner zombieSpawnerPrefab;

	[SerializeField] private List<RuntimeAnimatorController> breakParticles;
	[SerializeField] private BarricadeBreakParticle breakParticlePrefab;
	
	//this is a list of positions of sprites.
	//it is different for different base sets.
	[SerializeField] private List<BarricadePositions> offsets;

	/// <summary>
	/// Awake finds this object and its explosion1 to explosion4 children by name; if a child is
	/// missing, Find returns null and the lookup throws.
	/// </summary>
	private GameObject explosionOnDeath;

	private AnimationEventHandler explosion1;
	private AnimationEventHandler explosion2;
	private AnimationEventHandler explosion3;
	private AnimationEventHandler explosion4;
	
	private ZombieSpawner zombieSpawner;
	public ZombieSpawner ZombieSpawner => zombieSpawner;

	public GameObject ParticleContainer { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		IsImmortal = false;
		
		// The spawner is created in Awake, so it exists before either init path runs.
		zombieSpawner = GameObject.Instantiate<ZombieSpawner>(zombieSpawnerPrefab);
		zombieSpawner.transform.SetParent(transform, false);

		explosionOnDeath = transform.Find("ExplosionOnDeath").gameObject;

		explosion1 = explosionOnDeath.transform.Find("explosion1").GetComponent<AnimationEventHandler>();
		explosion2 = explosionOnDeath.transform.Find("explosion2").GetComponent<AnimationEventHandler>();
		explosion3 = explosionOnDeath.transform.Find("explosion3").GetComponent<AnimationEventHandler>();
		explosion4 = explosionOnDeath.transform.Find("explosion4").GetComponent<AnimationEventHandler>();
	}

	#region Initialize

	public void InitCampaignBarricade(UnitTeam team)
	{
		InitBarricade(team, (int)GameController.Settings.Mission.HP);
		InitCampaignSprites(GameController.Settings.Mission);
	}

	public void InitCornFarmBarricade(int barricadeLevel, int healthPoints)
	{
		InitBarricade(UnitTeam.Right, healthPoints);
		// The corn farm path always uses UnitTeam.Right and is the only path that calls
		// BarricadeLevel.Init.
		this.BarricadeLevel.Init(barricadeLevel);
		InitCornFarmSprites();
	}

	private void InitBarricade(UnitTeam team, int healthPoints)
	{
		Init(team);
		this.Width = BarricadeWidth;
		this.Depth = BarricadeDepth;
		this.HealthPoints = new HealthPoints(healthPoints);
		HealthBar.Init(HealthPoints, true);
		InitSounds();
		zombieNode.gameObject.SetActive(true);
		InitMasksTween();
		Type = UnitType.Base;
		GameController.Instance.UnitRegister.RegisterUnit(this);
	}
	#endregion

	public event Action<BarricadeBehaviour> ExplosionsFinished = (barricade) => { };
	
	public override bool Attacked(ICommonBehaviour dealer, int damage, DamageType dmgType, int dmgDirX, AttackOptions options)
	{
		PlayBarricadeAttackedSound();
		
		// A null dealer is rejected here, which lets the position code below read dealer.XYZ
		// without another check.
		if (IsDead || dealer == null)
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
		else
		{
			BossBehaviour boss = null;
			if (dealer is BossBehaviour)
				boss = (BossBehaviour)dealer;
			if (boss == null)
				position = dealer.XYZ;
			else
				position = XYZ - new Vector3(20, 0, 0);
		}

		// When immortal, the damage text still shows the full value, but health is unchanged, so
		// IsDead cannot become true from this hit.
		if (Settings.Instance.LocalSave.IsImmortalBasesOn == false && IsImmortal == false)
		{
			this.HealthPoints.Subtract(damage, options.TryGet<bool>(AttackOption.DamagePastShield));
		}
		DoBlinkOnHit();
		SpawnDamageTextOnHit(position + new Vector3(20, 0, 0), damage);

		if (IsDead)
		{
			// The explosion coroutine runs on this component, so it starts before the unit is
			// unregistered and the destroyed event is raised.
			StartCoroutine(CoMainBaseExplosions());
			GameController.Instance.UnitRegister.UnregisterUnit(this);
			RaiseBaseDestroyed();
			return true;
		}

		return false;
	}

	private IEnumerator CoMainBaseExplosions()
	{
		// There are four stages 0.4 s apart, so ExplosionsFinished is raised about 1.6 s after
		// death.
		float explosionTimeInterval = 0.4f;
		explosionOnDeath.SetActive(true);
		// The container is created with no parent; every debris piece spawned during the sequence
		// goes under it.
		this.ParticleContainer = new GameObject("BarricadeDestroyingParticles");
		PlayBarricadeExplosionSound();
		explosion1.gameObject.SetActive(true);
		StartCoroutine(SpawnBarricadeParticles(explosion1.gameObject, ParticleContainer.transform));
		// Each explosion hides itself when its animation fires the handler's event.
		explosion1.AnimationEvent = () => { explosion1.gameObject.SetActive(false); };
		float time = Time.fixedTime + explosionTimeInterval;
		while (Time.fixedTime < time)
			yield return WaitFor.FixedUpdate;
		// bg1 fades to zero alpha over 0.3 s after the first stage and bg2 after the second; fg is
		// not faded here.
		DOTween.ToAlpha(()=> bg1.color, x=> bg1.color = x, 0, 0.3f);
		explosion2.gameObject.SetActive(true);
		StartCoroutine(SpawnBarricadeParticles(explosion2.gameObject, ParticleContainer.transform));
		explosion2.AnimationEvent = ()=> { explosion2.gameObject.SetActive(false); };
		time = Time.fixedTime + explosionTimeInterval;
		while (Time.fixedTime < time)
			yield return WaitFor.FixedUpdate;
		DOTween.ToAlpha(()=> bg2.color, x=> bg2.color = x, 0, 0.3f);
		explosion3.gameObject.SetActive(true);
		StartCoroutine(SpawnBarricadeParticles(explosion3.gameObject, ParticleContainer.transform));
		explosion3.AnimationEvent = () => { explosion3.gameObject.SetActive(false); };

		time = Time.fixedTime + explosionTimeInterval;
		while (Time.fixedTime < time)
			yield return WaitFor.FixedUpdate;
		explosion4.gameObject.SetActive(true);
		StartCoroutine(SpawnBarricadeParticles(explosion4.gameObject, ParticleContainer.transform));
		// The last handler also deactivates the whole ExplosionOnDeath root.
		explosion4.AnimationEvent = ()=>
		{
			explosion4.gameObject.SetActive(false);
			explosionOnDeath.SetActive(false);
		};
		
		time = Time.fixedTime + explosionTimeInterval;
		while (Time.fixedTime < time)
			yield return WaitFor.FixedUpdate;

		ExplosionsFinished?.Invoke(this);
	}
	
	private void InitCampaignSprites(MissionInfo missionInfo)
	{
		var setId = missionInfo.SetId;
		SpriteHolder spriteHolder = null;
		if (missionInfo.MainWaveHasBandits)
		{
			// Bandit missions use the bandits bundle and offsets[0]; other missions load the
			// bundle named by SetId and use offsets[SetId].
			setId = 0;
			spriteHolder = GameController.Instance.AssetBundleLoaderBanditsBase.LoadBundle("banditsbase").Sprites;
		}
		else
		{
			spriteHolder = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle(missionInfo.SetId.ToString()).Barricade;
		}

		ApplySprites(spriteHolder, GetBarricadeOffsets(setId));
	}

	private void InitCornFarmSprites()
	{
		var resources = GameController.Instance.AssetBundleLoaderCornFarmBase.LoadBundle("cornFarm");
		var spriteHolder = resources.Resources.Barricade;
		var offsets = resources.Positions;
		ApplySprites(spriteHolder, offsets);
	}

	private void ApplySprites(SpriteHolder holder, BarricadePositions positions)
	{
		bg1.sprite = holder.GetSprite("bg1");
		bg1Mask.sprite = holder.GetSprite("bg1_mask");
		bg2.sprite = holder.GetSprite("bg2");
		bg2Mask.sprite = holder.GetSprite("bg2_mask");
		fg.sprite = holder.GetSprite("fg");
		fgMask.sprite = holder.GetSprite("fg_mask");

		bg1.transform.localPosition = positions.Background1;
		// Vector3.back is (0,0,-1), so each mask sits 0.01 lower in z than its layer.
		bg1Mask.transform.localPosition = positions.Background1 + Vector3.back * .01f;
		bg2.transform.localPosition = positions.Background2;
		bg2Mask.transform.localPosition = positions.Background2 + Vector3.back * .01f;

		fg.transform.localPosition = positions.Foreground;
		fgMask.transform.localPosition = positions.Foreground + Vector3.back * .01f;
	}
	
	public BarricadePositions GetBarricadeOffsets(int setId)
	{
		// setId must be a valid index into the serialized list, or the indexer throws.
		return offsets[setId];
	}


	private IEnumerator SpawnBarricadeParticles(GameObject parent, Transform container)
	{
		// Random.Range with ints excludes the upper bound, so each count is 1 or 2.
		int maxQuantityBrokenParticles = UnityEngine.Random.Range(1, 3);
		int maxQuantityBrokenPlates = UnityEngine.Random.Range(1, 3);
		// The <= makes the loop run one pass more than the larger count; with plates 2 and
		// particles 1, i takes 0, 1 and 2, and pass 2 spawns nothing. Each pass waits one frame.
		for (int i = 0; i <= Math.Max(maxQuantityBrokenParticles, maxQuantityBrokenPlates); i++)
		{
			if (i < maxQuantityBrokenPlates)
			{
				SpawnOneParticle(parent, container);
			}
			if (i < maxQuantityBrokenParticles)
			{
				var brokenParticle = UnityEngine.GameObject.Instantiate(breakParticlePrefab);
				brokenParticle.Init(parent.transform.position, container);
			}

			yield return null;
		}
	}

	private void SpawnOneParticle(GameObject parent, Transform container)
	{
		GameObject particleObject = new GameObject("BarricadeParticle");
		particleObject.transform.SetParent(container, true);
		// random is -1 or 1 and picks the side; the X offset is 35 to 79 times that sign, Z is -15
		// to 15, and x scale is set to the opposite sign.
		int random = UnityEngine.Random.Range(0, 2) != 0 ? -1 : 1;
		float randomX = UnityEngine.Random.Range(35, 80) * random;
		float randomZ = UnityEngine.Random.Range(-15, 16);;
		// Y is derived from the final z through ApplySpriteOffsetY.Get, minus 3.
		particleObject.transform.position = new Vector3(parent.transform.position.x + randomX, -3 + ApplySpriteOffsetY.Get(parent.transform.position.z + randomZ), parent.transform.position.z + randomZ); 
		particleObject.transform.localScale = new Vector3(-random, 1, 1);
		
		particleObject.AddComponent<SpriteRenderer>();
		Animator anim = particleObject.AddComponent<Animator>();
		var randomIndex = UnityEngine.Random.Range(0, breakParticles.Count);
		anim.runtimeAnimatorController = breakParticles[randomIndex];
		// A controller with no clips logs a warning and leaves the object in place without playing
		// anything.
		if (anim.runtimeAnimatorController.animationClips.Length < 1)
		{
			Debug.LogWarning("Not found animation for broken part of barricade!", this);
			return;
		}
		
		anim.Play(anim.runtimeAnimatorController.animationClips[0].name);
	}
}

/// <summary>
/// Serialized so the offsets list can hold one record per base set; the read-only properties give
/// the local positions that ApplySprites uses.
/// </summary>
[Serializable]
public class BarricadePositions
{
	[SerializeField] private Vector3 background2;
	public Vector3 Background2 => background2;
	[SerializeField] private Vector3 background1;
	public Vector3 Background1 => background1;
	[SerializeField] private Vector3 foreground;
	public Vector3 Foreground => foreground;
}
