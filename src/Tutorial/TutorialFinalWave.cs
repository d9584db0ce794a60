/*
 * Tutorial step that adds a pulsing highlight on the balloon's final-wave image to the
 * UnscriptedStep sequence. Awake caches the image. OnEnable hides it and subscribes to the
 * balloon's text-appeared event, which starts the pulse. OnDisable unsubscribes and stops the
 * pulse.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial {
    /// <summary>
    /// Обучалка для новой финальной полоски (из-за особенности реализации стандартный виновник TutorialTips не подходит[
    /// </summary>
    public class TutorialFinalWave : UnscriptedStep {
        private Image finalWaveImage;
        private Tween tween;

        public TutorialFinalWave() {
        }

        public override string TutorialName {
            get { return "TutorialFinalBar"; }
        }

        protected override void Awake() {
            base.Awake();
            finalWaveImage = GameController.Instance.CanvasHudBattle.DriverMenu.Balloon.ImageFinalWave;
        }

        protected override void OnEnable() {
            base.OnEnable();
            finalWaveImage.SetAlpha(0.0f);
            Balloon.BalloonTextAppeared += OnBalloonTextAppeared;
        }

        protected override void OnDisable() {
            Balloon.BalloonTextAppeared -= OnBalloonTextAppeared;
            TweenUtils.KillAndNull(ref tween);
            base.OnDisable();
        }

        private void OnBalloonTextAppeared() {
            // Killing the old tween first keeps repeated text appearances from stacking pulses.
            TweenUtils.KillAndNull(ref tween);
            // Fades from alpha 0 (set in OnEnable) to 1 and back every 0.5 s with endless yoyo
            // loops, ignoring Unity's time scale.
            tween = finalWaveImage.DOFade(1f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear).SetUpdate(isIndependentUpdate: true);
        }
    }
}
