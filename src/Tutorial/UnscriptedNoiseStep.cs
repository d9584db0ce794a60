/*
 * Runs the noise-bar tutorial during battle as a fixed sequence driven by driver and balloon
 * events. Start marks the step passed, shows the stripes, removes the fade, makes the driver
 * appear, calls DisableUI and pauses the battle. Once the driver has appeared, the balloon opens
 * with the NoiseBar selection. When its text appears, the balloon's noise bar pulses. When the
 * driver starts leaving, the stripes and balloon are hidden and the UI is re-enabled. When the
 * driver has left, the battle resumes and the object deactivates itself. The noise bar itself is a
 * CanvasGroup cached in Awake.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;

using UnityEngine;

namespace Tutorial {
    public class UnscriptedNoiseStep : BaseTutorialStep {
        private CanvasGroup noiseBarInBalloon;

        public UnscriptedNoiseStep() {
        }

        public override string TutorialName {
            get { return "TutorialNoise"; }
        }

        /// <summary>
        /// Reading CanStart throws InvalidOperationException, so this step cannot be asked whether
        /// it may start.
        /// </summary>
        public override bool CanStart {
            get {
                throw new InvalidOperationException();
            }
        }

        protected override void Awake() {
            base.Awake();
            this.noiseBarInBalloon = GameController.Instance.CanvasHudBattle.DriverMenu.Balloon.NoiseBar;
            // The message key is fixed here, unlike UnscriptedStep, where Init supplies it.
            Balloon.BalloonDescId = "balloon.tutorial_noise.1";
        }

        protected override void OnEnable() {
            base.OnEnable();
            Driver.CharacterAppeared += OnDriverAppeared;
            Driver.CharacterDisappeared += OnDriverDisappeared;
            Driver.CharacterStartedDisappearing += OnDriverStartDisappear;
            Balloon.BalloonTextAppeared += OnBalloonTextAppeared;
            Balloon.BalloonTextDisappeared += OnBalloonTextDisappeared;
        }

        protected override void OnDisable() {
            Driver.CharacterAppeared -= OnDriverAppeared;
            Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;
            Driver.CharacterDisappeared -= OnDriverDisappeared;
            Balloon.BalloonTextAppeared -= OnBalloonTextAppeared;
            Balloon.BalloonTextDisappeared -= OnBalloonTextDisappeared;
            base.OnDisable();
        }

        private void Start() {
            MakePassed();

            Stripes.Show(animate: false);
            FadeController.InstantHideFade();
            Driver.BeginAppearing();
            DisableUI();
            GameController.Instance.IsBattlePaused = true;
        }

        private void OnDriverAppeared() {
            noiseBarInBalloon.alpha = 0f;
            Balloon.ShowAgain(BalloonAppear.Selection.NoiseBar);
        }

        private void OnDriverStartDisappear() {
            Stripes.Hide(animate: false);
            Balloon.Hide();
            EnableUI();
        }

        private void OnBalloonTextAppeared() {
            // Restarting from alpha 0 lets each text appearance fade in from hidden, then pulse to
            // 1 and back every 0.5 s forever on unscaled time.
            noiseBarInBalloon.alpha = 0f;

            noiseBarInBalloon.DOFade(1f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetUpdate(isIndependentUpdate: true);
        }

        private void OnBalloonTextDisappeared() {
        }


        private void OnDriverDisappeared() {
            GameController.Instance.IsBattlePaused = false;
            // Deactivating runs OnDisable, which removes all five event handlers.
            gameObject.SetActive(false);
        }

        protected override IEnumerable<GameObject> GetElementsToDisable() {
            var topLeftButtons = GameController.Instance.CanvasHudBattle.TopLeftPanels.gameObject;
            yield return topLeftButtons;

            var coinBar = GameController.Instance.MenuManager.CoinsBar.gameObject;
            yield return coinBar;

            var bottomPanels = GameController.Instance.CanvasHudBattle.BottomPanels.gameObject;
            yield return bottomPanels;

            var buffsPanel = GameController.Instance.CanvasHudBattle.BuffPanelHolder.gameObject;
            yield return buffsPanel;
        }
    }
}
