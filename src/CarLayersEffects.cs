/*
 * Animates a car built from back, middle and front layers, a holder and a separate no-jump
 * transform by shifting their local positions. The constructor records each layer's starting
 * position, and every effect is measured from and restored to those origins. At most one rolling
 * sequence and one jump sequence run at a time; starting one can cancel or be blocked by the
 * other. Kill is one-way: afterwards every public method does nothing, and GetCorpseOffset logs an
 * error and returns zero.
 */
using DG.Tweening;
using UnityEngine;

public class CarLayersEffects
{
	public CarLayersEffects(Transform noJumpTransform, Transform back, Transform middle, Transform front, Transform holder)
	{
		NoJumpTransform = noJumpTransform;
		Back = back;
		Middle = middle;
		Front = front;
		Holder = holder;

		// Origins are captured once here, so any position the layers have at construction time
		// becomes the rest pose that rolling, jumping and kill callbacks return to.
		OriginBack = Back.localPosition;
		OriginMiddle = Middle.localPosition;
		OriginFront = Front.localPosition;
		OriginHolder = holder.localPosition;
		TweenerRoll = null;
		TweenerJump = null;
		OffsetDeltaWheels = Vector2.zero;
		KillEffectsCalled = false;
	}

	private Transform NoJumpTransform
	{
		get;
		set;
	}

	private Transform Back
	{
		get;
		set;
	}

	private Transform Middle
	{
		get;
		set;
	}

	private Transform Front
	{
		get;
		set;
	}

	private Transform Holder
	{
		get;
		set;
	}

	private Vector3 OriginBack
	{
		get;
		set;
	}

	private Vector3 OriginMiddle
	{
		get;
		set;
	}

	private Vector3 OriginFront
	{
		get;
		set;
	}

	private Vector3 OriginHolder
	{
		get;
		set;
	}

	private Sequence TweenerRoll
	{
		get;
		set;
	}

	private Sequence TweenerJump
	{
		get;
		set;
	}

	/// <summary>
	/// Running corpse offset applied so far, kept so SetCorpseOffset can take absolute targets and
	/// move the transforms only by the change.
	/// </summary>
	private Vector2 OffsetDeltaWheels
	{
		get;
		set;
	}

	/// <summary>
	/// Set before the tweens are killed so their OnKill callbacks skip restoring positions, and
	/// checked first by every public method.
	/// </summary>
	private bool KillEffectsCalled
	{
		get;
		set;
	}

	/// <summary>
	/// Places a fixed tilt at once: back up 1, front down 1, middle unchanged, all shifted by
	/// offsetY; with offsetY 2 the back sits at +3, middle at +2 and front at +1.
	/// </summary>
	public void SetRollToDown(int offsetY = 0)
	{
		if (KillEffectsCalled)
			return;

		Back.localPosition = OriginBack + new Vector3(0f, 1 + offsetY, 0f);
		Middle.localPosition = OriginMiddle + new Vector3(0f, offsetY, 0f);
		Front.localPosition = OriginFront + new Vector3(0f, -1 + offsetY, 0f);
	}

	public void Kill()
	{
		if (KillEffectsCalled)
			return;

		// Setting the flag before killing the sequences makes their OnKill callbacks leave
		// positions where they are and only clear the fields.
		KillEffectsCalled = true;

		if (TweenerRoll != null)
		{
			TweenerRoll.Kill();
			TweenerRoll = null;
		}

		if (TweenerJump != null)
		{
			TweenerJump.Kill();
			TweenerJump = null;
		}
	}

    /// <summary>
    /// The sequence spans 0.2 s with front and back in opposite phase (front +1 then -1 then
    /// origin, back the reverse); timeScale 0.2 stretches one cycle to 1 s, and the default -1
    /// makes DOTween loop it without end.
    /// </summary>
    public void StartRolling(int loops = -1)
    {
		if (KillEffectsCalled)
			return;

		// Any earlier roll is killed first, whose OnKill puts front and back back at their origins
		// before the new sequence is built.
		if (TweenerRoll != null)
		{
			TweenerRoll.Kill();
			TweenerRoll = null;
		}

		Front.localPosition = OriginFront;
		Back.localPosition = OriginBack;

		var rolling = DOTween.Sequence().SetLoops(loops);
		rolling.Insert(0f, Front.DOLocalMoveY(OriginFront.y + 1f, 0.05f).SetEase(Ease.Linear));
		rolling.Insert(0.05f, Front.DOLocalMoveY(OriginFront.y - 1f, 0.1f).SetEase(Ease.Linear));
		rolling.Insert(0.15f, Front.DOLocalMoveY(OriginFront.y, 0.05f).SetEase(Ease.Linear));
		rolling.Insert(0f, Back.DOLocalMoveY(OriginBack.y - 1f, 0.05f).SetEase(Ease.Linear));
		rolling.Insert(0.05f, Back.DOLocalMoveY(OriginBack.y + 1f, 0.1f).SetEase(Ease.Linear));
		rolling.Insert(0.15f, Back.DOLocalMoveY(OriginBack.y, 0.05f).SetEase(Ease.Linear));
		rolling.timeScale = 0.2f;

		rolling.OnKill(() =>
		{
			if (!KillEffectsCalled)
			{
				Front.localPosition = OriginFront;
				Back.localPosition = OriginBack;
			}
			// Clearing goes through the identity check so a callback from an older sequence cannot
			// null out a newer one already stored in TweenerRoll.
			SetRollingToNull(rolling);
		});

		TweenerRoll = rolling;
	}

	/// <summary>
	/// Plays a single 0.31 s wobble in the phase opposite to StartRolling, and is skipped entirely
	/// while a roll or a jump is running.
	/// </summary>
	public void StartRollingTouch()
	{
		if (KillEffectsCalled)
			return;

		if (TweenerRoll != null || TweenerJump != null)
			return;

		// Snaps front down and back up first, so the opening 0.06 s steps start from the pose they
		// tween toward.
		SetRollToDown();

		var rolling = DOTween.Sequence();
		rolling.Insert(0f, Front.DOLocalMoveY(OriginFront.y - 1f, 0.06f).SetEase(Ease.Linear));
		rolling.Insert(0.06f, Front.DOLocalMoveY(OriginFront.y + 1f, 0.15f).SetEase(Ease.Linear));
		rolling.Insert(0.21f, Front.DOLocalMoveY(OriginFront.y, 0.1f).SetEase(Ease.Linear));
		rolling.Insert(0f, Back.DOLocalMoveY(OriginBack.y + 1f, 0.06f).SetEase(Ease.Linear));
		rolling.Insert(0.06f, Back.DOLocalMoveY(OriginBack.y - 1f, 0.15f).SetEase(Ease.Linear));
		rolling.Insert(0.21f, Back.DOLocalMoveY(OriginBack.y, 0.1f).SetEase(Ease.Linear));
		rolling.OnKill(() =>
		{
			if (!KillEffectsCalled)
			{
				Front.localPosition = OriginFront;
				Back.localPosition = OriginBack;
			}
			SetRollingToNull(rolling);
		});

		TweenerRoll = rolling;
	}

	private void SetRollingToNull(Sequence sequence)
	{
		if (TweenerRoll == sequence)
			TweenerRoll = null;
	}

	private void SetJumpingToNull(Sequence sequence)
	{
		if (TweenerJump == sequence)
			TweenerJump = null;
	}

	/// <summary>
	/// A second call during a jump is ignored, while any roll is cancelled so the layers return to
	/// origin before the holder moves.
	/// </summary>
	public void Jump()
	{
		if (KillEffectsCalled)
			return;

		if (TweenerJump != null)
			return;

		if (TweenerRoll != null)
		{
			TweenerRoll.Kill();
			TweenerRoll = null;
		}
		
		var jumping = DOTween.Sequence();
		// Each step tweens only the vertical offset, feeding the current X back unchanged: up to 4
		// in 0.1 s, down to -2 in 0.2 s, then back to 0 in 0.2 s.
		jumping.Append(DOTween.To(() => GetCorpseOffset(false), c => SetCorpseOffset(GetCorpseOffset(true), c), 4f, 0.1f).SetEase(Ease.OutCirc));
		jumping.Append(DOTween.To(() => GetCorpseOffset(false), c => SetCorpseOffset(GetCorpseOffset(true), c), -2f, 0.2f).SetEase(Ease.OutCubic));
		jumping.Append(DOTween.To(() => GetCorpseOffset(false), c => SetCorpseOffset(GetCorpseOffset(true), c), 0f, 0.2f).SetEase(Ease.OutCubic));

		jumping.OnKill(() =>
		{
			// Only the holder is reset here; the no-jump transform and the stored offset are left
			// as the last SetCorpseOffset call put them.
			if (!KillEffectsCalled)
				Holder.localPosition = OriginHolder;
			SetJumpingToNull(jumping);
		});

		TweenerJump = jumping;
	}

	public void StopRolling()
	{
		if (KillEffectsCalled)
            return;

        if (TweenerRoll != null)
		{
			TweenerRoll.Kill();
			TweenerRoll = null;
		}
	}

	/// <summary>
	/// Targets are absolute. With the stored Y at 1 and deltaY 4 the difference is 3: the holder
	/// moves up 3, the no-jump transform moves down 3, and the stored Y becomes 4.
	/// </summary>
	public void SetCorpseOffset(float deltaX, float deltaY)
	{
		if (KillEffectsCalled)
			return;

		var differenceX = deltaX - GetCorpseOffset(true);
		var differenceY = deltaY - GetCorpseOffset(false);
		var difference = new Vector3(differenceX, differenceY, 0f);

		Holder.localPosition += difference;
		NoJumpTransform.localPosition -= difference;
		OffsetDeltaWheels += new Vector2(differenceX, differenceY);
	}

	/// <summary>
	/// Passing true returns the X part of the stored offset, false the Y part.
	/// </summary>
	public float GetCorpseOffset(bool x)
	{
		if (KillEffectsCalled)
		{
			Debug.LogError("Shouldn't GetCorpse offset after CarLayersEffects killed");
			return 0f;
		}
		
		return x ? OffsetDeltaWheels.x : OffsetDeltaWheels.y;
	}
}
