/*
 * Counts claimed Xmas boxes as the event score, adding one each time XmasBoxesDropController
 * raises BoxClaimed.
 */
using System;
using UnityEngine;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class XmasScoreController : IEventCounter
    {
        public event Action<int> ValueChanged;

        public int Value { get { return currentScore; } }

        private int currentScore;

        public XmasScoreController(XmasBoxesDropController xmasBoxesDropController)
        {
            xmasBoxesDropController.BoxClaimed += OnXmasBoxClaimed;
        }

        private void OnXmasBoxClaimed()
        {
            // Listeners receive the new total after each claim.
            ValueChanged(++currentScore);
        }
    }
}
