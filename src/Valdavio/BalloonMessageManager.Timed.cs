using System.Collections;
using UnityEngine;

namespace Valdavio {
    public partial class BalloonMessageManager {
        /// <summary>
        /// Balloon with an optional close button that closes itself after disappearTimeInSec
        /// (0 keeps it open). worldSpace keeps the balloon at the parent's world position instead
        /// of the corner offset. BalloonMessage has a single fade-in, so headingAnimation changes
        /// nothing.
        /// </summary>
        public BalloonMessage SpawnBalloon(string message, Transform parent, Corners.CornerType cornerType, bool showCloseBtn, float disappearTimeInSec, bool headingAnimation, bool worldSpace) {
            var balloon = SpawnBalloon(message, worldSpace ? null : parent, cornerType, showCloseBtn, float.MinValue, false, false, disappearTimeInSec);
            if(worldSpace && parent != null) {
                var rectTransform = (RectTransform)balloon.transform;
                rectTransform.position = parent.position;
                rectTransform.SetParent(parent, true);
            }
            return balloon;
        }

        private IEnumerator CoCloseAfter(BalloonMessage balloon, float seconds) {
            yield return new WaitForSeconds(seconds);
            // The balloon may already be closed and destroyed by its owner.
            if(balloon != null)
                balloon.Close();
        }
    }
}
