/*
 * On enable it snaps to its parent's origin. BloodToBg pushes the object onto the stacked effects,
 * then reapplies its earlier world scale as its local scale.
 */
using UnityEngine;

namespace DA2.Fx
{
    public class AnimationEventBloodToBg : MonoBehaviour
    {
        private void OnEnable()
        {
            transform.localPosition = Vector3.zero;
        }

        public void BloodToBg()
        {
            Vector3 scale = transform.lossyScale;
            GameController.Instance.StackedEffects.Push(gameObject);
            transform.localScale = scale;
        }
    }
}
