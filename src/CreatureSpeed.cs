/*
 * Keeps a unit's movement speed as a base value plus modifiers and recomputes the derived speeds
 * after each change. Each setter stores one input and calls CaclulateValue, which raises
 * ValueChanged; the storm methods change SpdMultByStorm directly or through a DOTween tween that
 * recomputes on every step.
 */
using System;
using DG.Tweening;
using UnityEngine; // * need for Debug.Log...

public class CreatureSpeed
{
	public event Action ValueChanged = () => {};

	public float MoverSpeed { get; private set; }
	public float AnimatorMovePPS { get; private set; }
	public float AnimatorSpeed { get; private set; }
	public float DefaultSpeed { get; private set; }
	public float? CustomSpeed { get; private set; }
	public float CustomMoverMult { get; private set; }
	public float RandomSpeedDelta { get; private set; }
	public float FreezeMult { get; private set; }

	public float SpdMultByStorm { get; set; }
	

	public CreatureSpeed()
	{
		FreezeMult = 1.0f;
		CustomSpeed = null;
		CustomMoverMult = 1.0f;
		SpdMultByStorm = 1.0f;
	}

	public static float MoveSpeedVisualToBattle(int moveSpeedVisual)
	{
		return moveSpeedVisual * 5.0f;
	}

	/// <summary>
	/// Custom speed overrides the default; e.g. default 50, delta 2, storm 1, freeze 0.5 and mover
	/// mult 1 give v 52, MoverSpeed 26, AnimatorMovePPS 52 and AnimatorSpeed 0.5, so freeze slows
	/// the mover and the animation while the mover multiplier touches only the mover.
	/// </summary>
	private void CaclulateValue()
	{
		float v = 0.0f;
		if (CustomSpeed != null)
		{
			v = (float)CustomSpeed;
		}
		else
		{
			v = DefaultSpeed;
		}

		// A zero speed stays zero, so a standing unit gets no random drift.
		if (v != 0f) {
			v += RandomSpeedDelta;
		}

		v *= SpdMultByStorm;
		MoverSpeed = v * FreezeMult * CustomMoverMult;
		AnimatorMovePPS = v;
		AnimatorSpeed = FreezeMult;
		ValueChanged();
	}

	public void SetDefaultSpeed(CreatureTemplate template, UnitUpgradeManager.BonusBattle bonus)
	{
		//Unit speed is now equal to (distance traveled during anim)/(anim duration) during an animation, defined by the animation property "Pixels Per Second".
		var tempSpeed = MoveSpeedVisualToBattle(template.MoveSpeedVisual + bonus.MoveSpeedVisual);

		// A visual speed of 1 gives 5 and is raised to 10; only when both visual values are zero
		// can the speed stay below 10.
		if ((template.MoveSpeedVisual != 0 || bonus.MoveSpeedVisual != 0) && (tempSpeed < 10.0f))
		{
			Debug.LogWarningFormat("Min speed for {0}; {1}+{2} is invalid. Min value is {3}", 
				template.UnitId, template.MoveSpeedVisual, bonus.MoveSpeedVisual, 10.0f);
				tempSpeed = 10.0f;
		}

		DefaultSpeed = tempSpeed; 
		CaclulateValue();
	}

	public void SetRandomSpeedDelta(float randomSpeedDelta)
	{
		RandomSpeedDelta = randomSpeedDelta;
		CaclulateValue();
	}

	public void SetFreezeMult(float mult)
	{
		FreezeMult = mult;
		CaclulateValue();
	}

	public void SetCustomSpeed(float? speed)
	{
		CustomSpeed = speed;
		CaclulateValue();
	}

	public void SetCustomMoverMult(float mult)
	{
		CustomMoverMult = mult;
		CaclulateValue();
	}

	private Tween speedUpByStormTween;
	
	public void TrySlowdownByStorm(int moveDirectionX, PushInfo pushInfo)
	{
		if (moveDirectionX > 0) // игрок заталкивается в бурю, сбросить ускорение
		{
			TweenUtils.KillAndNull(ref speedUpByStormTween);
			
			// A resisted value of 0.3 leaves the unit at 0.7 of its speed.
			SpdMultByStorm = (1.0f - pushInfo.ApplyResistTo(0.3f));
			CaclulateValue();
		}
	}

	public void KillStormTween()
	{
		TweenUtils.KillAndNull(ref speedUpByStormTween);
	}

	public void SpeedUpByStorm(PushInfo pushInfo)
	{
		TweenUtils.KillAndNull(ref speedUpByStormTween);
		
		var val = pushInfo.ApplyResistTo(0.7f);
		var t = val;
		if (t <= 0) {
			return;
		}

		// The multiplier eases from its current value to 1 plus the resisted amount over that same
		// number of seconds, e.g. 0.7 gives 1.7 over 0.7 s; a result of zero or less skips the
		// tween.
		speedUpByStormTween = DOTween.To(() => SpdMultByStorm, v =>
		{
			SpdMultByStorm = v;
			CaclulateValue();
		}, 1 + val, t);

		speedUpByStormTween.OnKill(() => speedUpByStormTween = null);
	}
}
