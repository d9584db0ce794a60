/*
 * Moves a fired projectile in a straight line on the ground plane and applies its hit once. Init
 * must run first: it copies the weapon's speed, range, damage and friendly-fire settings, picks a
 * direction inside the weapon's spread and sets the physics layer. FixedUpdate then advances the
 * bullet until it passes its range, and OnTriggerEnter filters the target, hands damage to
 * AttackManager and removes the bullet.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bullet : MonoBehaviour
{
	private struct BulletInfo
	{
		public float SpriteOffsetY { get; set; }
		public float BulletPosY { get; set; }
	}
	
	/// <summary>
	/// Sprite and collider heights per weapon type; only these three types have entries, so Init's
	/// lookup for a visible bullet of any other type throws.
	/// </summary>
	private static Dictionary<Weapon.WeaponType, BulletInfo> bulletInfos;

	[SerializeField] private SpriteRenderer icon; 
	[SerializeField] private SpriteHolder holder;
	
	private float bulletSpeed;
	private float bulletMaxDist;
	private Damage dmg;
	private Vector3 moveDirection;
	private Vector3 startPos;
	private float timeLived;
	private int friendlyLayer;
	private int friendlyFireMinDist;
	private bool visibleBullet;
	private Vector3 shooterPos;
	private ICommonBehaviour dealer;

	private UnitTeam dealerTeam;

	
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(transform.position, 1);
	}
	
	
	static Bullet()
	{
		bulletInfos = new Dictionary<Weapon.WeaponType, BulletInfo>
		{
			{ Weapon.WeaponType.Shotgun, new BulletInfo { SpriteOffsetY = -1, BulletPosY = 23} },
			{ Weapon.WeaponType.Smoker, new BulletInfo { SpriteOffsetY = 0, BulletPosY = 30} },
			{ Weapon.WeaponType.Spas, new BulletInfo { SpriteOffsetY = -1, BulletPosY = 24} },
		};
	}


	private SphereCollider sphereCollider;

	private void Awake()
	{
		sphereCollider = GetComponent<SphereCollider>();
	}


	public void Init(ICommonBehaviour dealer, Weapon weapon, Vector3 shooterPos, float shootAngleDegrees,
		int friendlyLayer, int shooterMoveDirectionX, UnitTeam team)
	{
		this.dealer = dealer;
		startPos = transform.position;
		bulletSpeed = weapon.BulletSpeed;
		bulletMaxDist = weapon.BulletMaxDist;
		dmg = new Damage(weapon.Damage.Type, weapon.Damage.Value, 0);
		visibleBullet = weapon.BulletsVisible;
		this.friendlyLayer = friendlyLayer;
		friendlyFireMinDist = weapon.FriendlyFireMinDist;
		this.shooterPos = shooterPos;

		dealerTeam = dealer.Team;

		float shootAngleRad = shootAngleDegrees * Mathf.Deg2Rad;
		// The spread is split evenly around the facing: a 20-degree spread gives an angle between
		// -10 and 10 degrees.
		float angle = Random.Range(-shootAngleRad / 2.0f, shootAngleRad / 2.0f);
	
		// shooterMoveDirectionX flips the x part for left-facing shooters, while the sine goes to
		// z, so the bullet never changes height.
		moveDirection = new Vector3((Mathf.Cos(angle) * shooterMoveDirectionX), 0.0f, Mathf.Sin(angle));

		if (visibleBullet)
		{
			icon.sprite = holder.GetSprite("bullet_" + weapon.Type);
			var info = bulletInfos[weapon.Type];
			icon.transform.localPosition = new Vector3(0, info.SpriteOffsetY, 0);
			sphereCollider.center = new Vector3(0, info.BulletPosY, 0);
		}
		else
		{
			icon.gameObject.SetActive(false);
			sphereCollider.center = new Vector3(0, 25, 0);
		}

		// фреднли файр включить в Настройках
		if (BattleParams.Instance.FriendlyFireOn 
		    && // и шанс выпал
		    weapon.FriendlyFireChance > Random.Range(0, 100))
		{
			// FriendlyFireChance is a percentage: Random.Range(0, 100) yields 0 to 99, so a chance
			// of 30 passes for 30 of those 100 values, and the bullet goes on the layer for all
			// attackers instead of its team's.
			gameObject.layer = Layers.LayerAllAttacker;
		}
		else {
			gameObject.layer = team == UnitTeam.Left ? Layers.LayerLeftTeamAttacker : Layers.LayerRightTeamAttacker;	
		}
	}

	private void FixedUpdate()
	{
		// Position is recomputed from startPos and elapsed time rather than added per step, and
		// timeLived grows after the move, so the first step leaves the bullet at its start; only
		// the x distance is checked against the range.
		var newPos = startPos + bulletSpeed * timeLived * moveDirection;
		if (Mathf.Abs(newPos.x - startPos.x) > bulletMaxDist)
		{
			Destroy(gameObject);

			return;
		}

		transform.position = newPos;
		timeLived += Time.fixedDeltaTime;
	}

	private void OnTriggerEnter(Collider coll)
	{
		var target = coll.GetComponentInParent<CommonBehaviour>();
		if (target == null) {
			return;
		}
		
		if (coll.gameObject.layer == friendlyLayer)
		{
			var x = coll.transform.position;
			var diff = x.x - shooterPos.x;

			// A friendly-layer hit this close, in x, to where the shooter stood is ignored, so the
			// bullet passes through nearby allies.
			if (System.Math.Abs(diff) <= friendlyFireMinDist)
			{
				return;
			}
		}

		if (target.Type == UnitType.Base || UnitsManager.IsSupportUnitIgnoredByBullets(target, dealerTeam))
		{
			return;
		}
		
		var onRight = moveDirection.x > 0 
			? 1
			: -1; 

		if (dmg.Type == DamageType.Fire)
		{
			if (FireManager.CanBurnTarget(target)) {
				// Only when the target can burn, fire damage starts a repeating burn through
				// FireManager and also goes through AttackManager with sound and the damage effect
				// turned off.
				GameController.Instance.FireManager.MakeRepeatDamage(target, FireManager.DefaultInterval, dmg.Value, dealer, dealer.CreatureType);
			
				System.Action<AttackOptions> ignite = options =>
				{
					options[AttackOption.TransformPosition] = transform;
					options[AttackOption.PlaySound] = false; // чтобы нёс не издавал звуковых эффектов с которыми нужно что-то делать
					options[AttackOption.DenySpawnDamageEffect] = true;
				};

				AttackManager.DoAttack(dealer, target, dmg.Value, dmg.Type, onRight, ignite);
			}
		}
		else
		{
			System.Action<AttackOptions> fire = options => { options[AttackOption.TransformPosition] = transform; };
	                
			AttackManager.DoAttack(dealer, target, dmg.Value, dmg.Type, onRight, fire);

 
			// A range bullet from this creature type can also set the target burning, with chance
			// and damage taken from BattleParams and no dealer credited.
			if (dealer.CreatureType == CreatureTemplate.CreatureType.h_swat && 
			    dmg.Type == DamageType.Range &&
			    Random.Range(0, 100) < BattleParams.Instance.SwatFireChance) {
				
				GameController.Instance.FireManager.MakeRepeatDamage(target, FireManager.DefaultInterval, BattleParams.Instance.SwatFireDamage, null, CreatureTemplate.CreatureType.None);
			}			
		}


		// Deactivating first disables the collider at once, since Destroy only takes effect at the
		// end of the frame.
		gameObject.SetActive(false);
		Destroy(gameObject);
	}
}
