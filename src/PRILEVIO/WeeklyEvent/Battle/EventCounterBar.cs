/*
 * Shows a weekly-event counter with its icon. Init picks the sprite by name and subscribes to the
 * counter; after that, each ValueChanged writes the new value to the text, which stays unchanged
 * until the first change.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace PRILEVIO.WeeklyEvent.Battle
{
    public class EventCounterBar : MonoBehaviour
    {
        [SerializeField]
        private TextV2 counterText;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private SpriteHolder icons;



        public void Init(IEventCounter counter, string iconName)
        {
            this.icon.sprite = icons.GetSprite(iconName);
            counter.ValueChanged += OnCounterIncremented;
        }


        private void OnCounterIncremented(int value)
        {
            counterText.text = value.ToString();
        }
    }
}
