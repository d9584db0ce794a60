/*
 * Gives a zombie a chance to fire its weapon as a special action, either instead of resting or
 * instead of its normal pre-attack action. Each success plays the weapon sound and the fire clip,
 * and the clip's callback spends one round and spawns one bullet per weapon charge.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class SmokerBehaviour : ZombieBehaviour
{
	private int clipSpecial;

	protected override void CustomZombieInit()
	{
		base.CustomZombieInit();
		BattleUnit.SetShieldEffects(true);
		// The special action reuses the unit's fire clip.
		clipSpecial = BattleUnit.GetClip(ClipData.HashFire);
	}

	protected override IEnumerator CoRest()
	{
		if (Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
		{
			yield return CoSpecial();
			yield break;
		}
		yield return base.CoRest();
	}

	protected override IEnumerator CoDoActionBeforeAttack(int clipWait)
	{
		if (Random.Range(0, 100) < Creature.Template.SpecialActionProbability)
		{
			yield return CoSpecial();
			yield break;
		}
		// On a failed roll the zombie does its usual pre-attack action.
		yield return base.CoDoActionBeforeAttack(clipWait);
	}

	private IEnumerator CoSpecial()
	{
		SoundManager.Instance.TryPlayOn(delegate(SoundsBattle m)
		{
			m.WeaponShoot(BattleUnit.AudioSource, Creature.Weapon.Type, null);
		});
		yield return CoPlayClipOnce(clipSpecial, Shoot);
	}

	private void Shoot()
	{
		// A volley costs one round of ammo however many charges it fires.
		Creature.Weapon.Cage.SpendAmmo(1);
		for (int i = 0; i < Creature.Weapon.Charges; i++)
		{
			SpawnBullet(i);
		}
	}

	private void SpawnBullet(int i)
	{
		Vector3 bulletPosDiff = default(Vector3);
		// Int Random.Range excludes the maximum, so the jitter is -12..5 added to OffsetX and
		// -7..7 vertically; multiplying by MoveDirectionX mirrors the offset when the unit faces
		// left.
		bulletPosDiff.x = (float)(Creature.Weapon.OffsetX + Random.Range(-12, 6)) * Targeter.MoveDirectionX;
		bulletPosDiff.y = Random.Range(-7, 8);
		Vector3 bulletPosition = XYZ + bulletPosDiff;
		Bullet bullet = Instantiate(GameController.Instance.Bullet);
		bullet.transform.position = bulletPosition;
		bullet.Init(this, Creature.Weapon, base.transform.position, Creature.Weapon.ShootAngle, base.gameObject.layer, Targeter.MoveDirectionX, Team);
	}
}
