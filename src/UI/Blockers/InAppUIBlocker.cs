/*
 * Shows a blocking "please wait" menu with a localized message and dots that cycle every half
 * second. Setting IsBlocked to true presents the menu through MenuManager, and setting it to false
 * raises the menu-closed event. Each Show calls Lock and, after a minimum wait (3 s in production,
 * 0.1 s otherwise), Unlock. Closing through the fullscreen close button unblocks the menu and
 * raises BlockRemovedManually so callers can react.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Blockers
{
    public class InAppUIBlocker : CommonMenu, IBlocker
    {
        private static readonly TimeSpan MinWaitingTimeDev  = TimeSpan.FromSeconds(0.1f);
        private static readonly TimeSpan MinWaitingTimeProd = TimeSpan.FromSeconds(3f);
        private static readonly TimeSpan DotsAnimTime       = TimeSpan.FromSeconds(0.5f);

        [SerializeField]
        private TextV2 text;

        [SerializeField]
        private TextV2 dots;

        private List<string> loadingSymbols;
        private int index;

        /// <summary>
        /// The empty default handler lets the event be invoked without a null check.
        /// </summary>
        public event Action BlockRemovedManually = () => {};

        /// <summary>
        /// Reading IsBlocked reports whether the menu is showing. Both setter paths return early
        /// when already in the requested state, so repeated sets are harmless.
        /// </summary>
        public bool IsBlocked
        {
            get => IsShowing;
            set
            {
                if (value)
                {
                    Block();
                }
                else
                {
                    Unblock();
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The three strings give the dot animation its cycle length. CoDots wraps on the
            // list's Count.
            loadingSymbols = new List<string>();
            loadingSymbols.Add(".");
            loadingSymbols.Add("..");
            loadingSymbols.Add("...");
            index = 0;
            text.text = LocalizationManager.Instance.Get("store.pleasewait");
            dots.text = loadingSymbols[index];
            FullscreenCloseButtonClicked.AddListener(OnCloseButtonClicked);
        }

        private void Block()
        {
            if (IsShowing)
                return;

            MenuManager.Instance.Present<InAppUIBlocker>();
        }

        public override void Show()
        {
            base.Show();
            index = 0;
            Lock();
            StartCoroutine(CoAllowClickTimeout());
            StartCoroutine(CoDots());
        }

        public override void Hide()
        {
            base.Hide();
            // Deactivating the GameObject also stops the timeout and dot coroutines started in
            // Show.
            gameObject.SetActive(false);
        }

        private IEnumerator CoAllowClickTimeout()
        {
            // The wait is chosen each time Show runs, so the same build uses the longer delay only
            // when Game.IsProduction is true.
            var timeout = (float) (Game.IsProduction ? MinWaitingTimeProd : MinWaitingTimeDev).TotalSeconds;
            yield return new WaitForSeconds(timeout);
            Unlock();
        }

        private IEnumerator CoDots()
        {
            while (true)
            {
                // The index wraps on reaching Count, giving ".", "..", "..." and then "." again.
                // Show resets it to 0, so each showing starts from one dot.
                if (index == loadingSymbols.Count)  index = 0;
                dots.text = loadingSymbols[index];
                yield return new WaitForSeconds((float) DotsAnimTime.TotalSeconds);
                index ++;
            }
        }

        private void Unblock()
        {
            if (!IsShowing)
                return;
            
            RaiseMenuClosed();
        }

        private void OnCloseButtonClicked()
        {
            Unblock();
            // The event fires only for the close-button path, not when IsBlocked is set to false.
            BlockRemovedManually();
        }
    }
}
