/*
 * Relays Animator clip events to delegates that can be assigned: OnAnimationEvent and
 * OnAnimationFreeze each call their delegate, and do nothing when it is unassigned.
 */
using UnityEngine;


    public class AnimationEventHandler : MonoBehaviour
    {
        public delegate void AnimationEventDelegate();

        public AnimationEventDelegate AnimationEvent { get; set; }
        public AnimationEventDelegate AnimationFreeze { get; set; }

        public void OnAnimationEvent()
        {
            if (AnimationEvent != null)
                AnimationEvent();
        }

        public void OnAnimationFreeze()
        {
            if (AnimationFreeze != null)
                AnimationFreeze();
        }
    }
