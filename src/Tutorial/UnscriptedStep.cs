/*
 * Generic base for battle tutorial steps that show one driver balloon. Init stores the balloon
 * message key and highlight selection. Start then marks the step passed, shows the stripes,
 * removes the fade, makes the driver appear, calls DisableUI and pauses the battle. Driver events
 * then open the balloon with the stored selection. As the driver leaves, they hide the stripes and
 * balloon and re-enable the UI. Finally they unpause the battle and deactivate the object.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

#region V2_SPECIFIC_CODE
namespace Tutorial {
    public abstract class UnscriptedStep : BaseTutorialStep {
        private BalloonAppear.Selection selection;

        protected UnscriptedStep() {
        }

        public override bool CanStart {
            get {
                // Reading CanStart throws InvalidOperationException for this class and every
                // subclass that does not override it.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Must run before the driver appears so that ShowAgain receives the intended selection.
        /// </summary>
        public void Init(string ballonMessageKey, BalloonAppear.Selection selection) {
            this.selection = selection;

            Balloon.BalloonDescId = ballonMessageKey;
            switch(selection) {
                case BalloonAppear.Selection.RageButton:
                    // Only the RageButton selection needs extra setup: the balloon shows the
                    // minigun rage cost as WaterManager.MaxRage.
                    Balloon.SetMinigunRageCost(global::WaterManager.MaxRage);
                break;
            }
        }

        protected override void OnEnable() {
            base.OnEnable();
            Driver.CharacterAppeared += OnDriverAppeared;
            Driver.CharacterStartedDisappearing += OnDriverStartDisappear;
            Driver.CharacterDisappeared += OnDriverDisappeared;
        }

        protected override void OnDisable() {
            Driver.CharacterAppeared -= OnDriverAppeared;
            Driver.CharacterStartedDisappearing -= OnDriverStartDisappear;
            Driver.CharacterDisappeared -= OnDriverDisappeared;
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
            Balloon.ShowAgain(selection);
        }

        private void OnDriverStartDisappear() {
            Stripes.Hide(animate: false);
            Balloon.Hide();
            EnableUI();
        }


        private void OnDriverDisappeared() {
            GameController.Instance.IsBattlePaused = false;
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
#endregion
