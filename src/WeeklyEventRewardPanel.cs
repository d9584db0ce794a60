/*
 * Shows one weekly event reward tier: a localized caption formatted with the tier's highest
 * position, and a RewardPanel instance filled with the reward. Toggling the reward panel's info
 * opens a PutItemMenu listing the reward's items, with its arrow at the toggle; closing that menu
 * turns the toggle back off.
 */
using UnityEngine;
using UnityEngine.UI;

class WeeklyEventRewardPanel : MonoBehaviour
{
    [SerializeField] TextV2 rewardText;
    [SerializeField] PrefabInstance rewardPanelInstance;

    private QuestReward reward;
    private RewardPanel rewardPanel;
    
    private void Awake()
    {
        // Gets the reward panel from the prefab instance in Awake so that Init can fill it.
        rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        rewardPanel.ToggleInfoClicked += RewardPanel_ToggleInfoClicked;
    }

    public void Init(WeeklyEventReward reward)
    {
        this.reward = reward.Reward;
        rewardText.text = string.Format(LocalizationManager.Instance.Get("weeklyevent.menu.rewardPanel"), reward.PositionsForReward.MaxValue);
        rewardPanel.Set(this.reward);
    }

    //show dialog with actual reward's cases
    private void RewardPanel_ToggleInfoClicked(Toggle obj)
    {
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            var corners = new Vector3[4];
            ((RectTransform) rewardPanel.ToggleInfo.transform).GetWorldCorners(corners);
            // The arrow points at the middle of the toggle's top edge, in the menu's local space.
            var arrowPos = m.transform.InverseTransformPoint((corners[1] + corners[2]) / 2);
            
            PutItemMenuOptions options = new PutItemMenuOptions();
            options.SetItems(reward.Items, m.ItemsHolder);
            options.ArrowPosition = arrowPos;
            m.Init(options);
            m.MenuClosed += M_MenuClosed;
        });
    }

    private void M_MenuClosed(CommonMenu arg1, CommonMenu.CloseOptions arg2)
    {
        // Unsubscribes first so this menu no longer calls back here, then turns the toggle off.
        arg1.MenuClosed -= M_MenuClosed;
        rewardPanel.ToggleInfo.isOn = false;
    }
}
