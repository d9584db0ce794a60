/*
 * Wires a purchase button to a cost display. Init resolves the reward panel instance, passes it
 * with the cost to the nameplate, and replaces any earlier click handler with the given one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonBuyBig : MonoBehaviour
{
    [SerializeField] private CostNameplate cost = null;
    [SerializeField] private PrefabInstance rewardPanelInstance = null;
    [SerializeField] private Button button = null;

    private RewardPanel rewardPanel = null;

    public Button BuyButton { get { return button; } }

    public bool IsCostVisible
    {
        // This reads and toggles the panel's active state, so Init must run first; until then
        // rewardPanel is null.
        get { return rewardPanel.gameObject.activeSelf; }
        set { rewardPanel.gameObject.SetActive(value); }
    }

    public void Init(QuestReward buyCost, UnityAction onClick)
    {
        rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        cost.SetCost(buyCost, rewardPanel);

        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onClick);
    }
}
