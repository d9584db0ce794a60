/*
 * Makes the dog zombie zigzag: it walks along its move direction while drifting in Z and bouncing
 * between Z 0 and 92. It is also exempt from fire disintegration.
 */
using System;
using System.Collections;
using UnityEngine;

public class DogBehaviour : ZombieBehaviour
{
	protected override void CustomZombieInit()
	{
		base.CustomZombieInit();
		this.DenyFireDisintegration = true;
		this.ChooseRandomDir();
	}

	protected override IEnumerator CoWalk()
	{
		this.BattleUnit.PlayClip(this.ClipMove);
		do
		{
			// The walk ends as soon as the dog dies or a melee target is in reach; otherwise it
			// steps once per physics tick until the move clip ends.
			if (this.IsDead || this.Targeter.GetMeleeTarget(this.Target, this.ExtraMoveX) != null)
			{
				yield break;
			}
			this.MoveForwardOffsetY(this.moveDirZ);
			yield return WaitFor.FixedUpdate;
		}
		while (!this.BattleUnit.IsClipEnded);
		yield break;
	}

	private void ChooseRandomDir()
	{
		if (UnityEngine.Random.Range(0, 2) == 0)
		{
			this.moveDirZ = -1f;
		}
		else
		{
			this.moveDirZ = 1f;
		}
	}

	private void CheckDir()
	{
		if (this.XYZ.z > 92f)
		{
			this.moveDirZ = -1f;
		}
		else if (this.XYZ.z < 0f)
		{
			this.moveDirZ = 1f;
		}
	}

	public void MoveForwardOffsetY(float dirZ)
	{
		if (base.IsFrozen)
		{
			return;
		}
		this.CheckDir();
		float d = this.Creature.Speed.MoverSpeed * Time.fixedDeltaTime * (float)this.Targeter.MoveDirectionX;
		// The Z drift is a quarter of the X step: an X step of 2 moves Z by 0.5 toward moveDirZ.
		float y = Mathf.Abs(d) * dirZ * 0.25f;
		this.XZ = new Vector2(this.XZ.x + d, this.XZ.y + y);
	}

	protected override void PlayDeathSound()
	{
		SoundManager.Instance.TryPlayOn<SoundsBattle>(delegate(SoundsBattle m)
		{
			m.DogZombieDeath();
		});
	}

	private float moveDirZ = 1f;
}
