/*
 * Builds the spin as one DOTween sequence. It runs an overshoot and a return to the target angle,
 * switches the lighting, shows the win glow, waits, then places the reward. The rotation is
 * tracked in currentRotation and pushed to the controller on each step. Init must be called before
 * Rotate, and Dispose kills any running spin.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class RouletteTweens : IDisposable {
	private RouletteController controller;
	private Sequence rotateSequence;
	private float currentRotation;

	public void Init(RouletteController controller) {
		this.controller = controller;
	}

	public void Rotate() {
		// Any earlier spin is killed so two sequences never drive the wheel at once.
		TweenUtils.KillAndNull(ref rotateSequence);
		rotateSequence = DOTween.Sequence();
		rotateSequence.OnKill(() => rotateSequence = null);

		controller.Lighting.SwitchMode(Roulette.Lighting.Rotate);

		// Starts from the wheel's current angle, so the spin continues from where the wheel
		// stands.
		currentRotation = controller.SegmentsRotation;
		// Five full turns, for example: reward ID 1 gives (60 + 11) * 30 + 15 = 2145 degrees plus
		// the offset.
		float targetRotation = RouletteManager.Instance.GetDestinationAngleForNextReward(5);

		RouletteScriptable.EasingOptions easingOptions = controller.AssetScriptable.RouletteEasing;

		Tween tweenStop = DOTween.To(GetRotation, SetRotation,
			targetRotation + easingOptions.RollBackAngle, easingOptions.TimeStop)
			.SetEase(easingOptions.EaseStop);
		rotateSequence.Append(tweenStop);

		Tween tweenBack = DOTween.To(GetRotation, SetRotation,
			targetRotation, easingOptions.TimeBack)
			.SetEase(easingOptions.EaseBack);
		rotateSequence.Append(tweenBack);

		rotateSequence.AppendCallback(() => {
			controller.Lighting.SwitchMode(Roulette.Lighting.Reward);
		});
		rotateSequence.AppendCallback(() => {
			controller.GlowWinShow();
		});

		// Leaves 0.3 seconds between the glow and placing the reward.
		rotateSequence.AppendInterval(0.3f);
		rotateSequence.AppendCallback(() => controller.PlaceCentralReward(true));
	}

	private void SetRotation(float v) {
		currentRotation = v;
		controller.SetRotation(v);
	}
	private float GetRotation() {
		return currentRotation;
	}

	public void Dispose() {
		TweenUtils.KillAndNull(ref rotateSequence);
	}
}
