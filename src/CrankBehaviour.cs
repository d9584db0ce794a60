/*
 * Adds a separate hand sprite to the zombie and turns its move clip into a stop-start shuffle.
 * Init builds a hidden hand that shares the body's material and animator controller. When the move
 * clip starts, the hand is shown and pinned to a world X in FixedUpdate, and the mover multiplier
 * is zeroed. Walk events then switch movement on and then off, counted by eventCounter, which each
 * move clip resets.
 */
using UnityEngine;

public class CrankBehaviour : ZombieBehaviour
{
	protected override void CustomZombieInit()
	{
		base.CustomZombieInit();
		GameObject gameObject = new GameObject("Hand");
		gameObject.transform.SetParent(this.BattleUnit.AnimatorSprite.transform.parent);
		SpriteRenderer spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
		spriteRenderer.material = this.BattleUnit.AnimatorSprite.material;
		this.handAnimator = gameObject.AddComponent<Animator>();
		this.handAnimator.runtimeAnimatorController = this.BattleUnit.Animator.runtimeAnimatorController;
		this.handAnimator.transform.localPosition = this.BattleUnit.Animator.transform.localPosition + Vector3.forward;
		this.handPositionX = this.handAnimator.transform.position.x;
		this.handAnimator.gameObject.SetActive(false);
	}

	protected override void ApplyFreezeEffect()
	{
		base.ApplyFreezeEffect();
		if (this.handAnimator == null)
		{
			return;
		}
		// While frozen the hand plays at 0.15 speed; the null check covers freeze calls made
		// before CustomZombieInit has built the hand.
		this.handAnimator.speed = ((!base.IsFrozen) ? 1f : 0.15f);
	}

	public override void ClipChangingCallback(int clip)
	{
		base.ClipChangingCallback(clip);
		if (clip == ClipData.HashMove)
		{
			this.handAnimator.gameObject.SetActive(true);
			this.handAnimator.Play(ClipData.HashHand, 0, 0f);
			this.handAnimator.transform.localScale = this.BattleUnit.AnimatorSprite.transform.localScale;
			this.handAnimator.transform.localPosition = this.BattleUnit.Animator.transform.localPosition + Vector3.forward;
			this.handPositionX = this.handAnimator.transform.position.x;
			this.freezeHand = true;
			this.eventCounter = 0;
			this.Creature.Speed.SetCustomMoverMult(0f);
		}
		else
		{
			this.handAnimator.gameObject.SetActive(false);
			this.freezeHand = false;
		}
	}

	private void FixedUpdate()
	{
		if (this.freezeHand)
		{
			// Only X is overwritten, so the hand stays at the world X captured when the move clip
			// began while its Y and Z still follow the parent.
			this.handAnimator.transform.position = new Vector3(this.handPositionX, this.handAnimator.transform.position.y, this.handAnimator.transform.position.z);
		}
	}

	protected override void OnWalkTriggered()
	{
		this.eventCounter++;
		// The first walk event of a move clip resumes movement and the second stops it; a third or
		// later only logs a warning, so the multiplier stays 0.
		switch (this.eventCounter)
		{
		case 1:
			this.Creature.Speed.SetCustomMoverMult(1f);
			break;
		case 2:
			this.Creature.Speed.SetCustomMoverMult(0f);
			break;
		default:
		{
			string message = string.Format("Unexpected event for {0} {1}; eventCounter: {2}", base.GetType(), base.name, this.eventCounter);
			Debug.LogWarning(message);
			break;
		}
		}
		base.OnWalkTriggered();
	}

	private Animator handAnimator;

	private float handPositionX;

	private bool freezeHand;

	private int eventCounter;

	private enum MoveEvent
	{
		None,
		Move,
		Stop
	}
}
