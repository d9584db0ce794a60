using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window with the time boxes. Showing it counts as viewing them: TimeBoxes clears its "new"
/// state and runs the first-show tutorial step. Each box slot shows the time left while the box
/// opens and its claim button once it is ready; the clocks a claim brings buy shop boxes.
/// </summary>
public class TimeBoxesMenu : WindowMenu
{
    [SerializeField] private Button[] buttonsClaim;
    [SerializeField] private Text[] textsTimeLeft;

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < buttonsClaim.Length; i++)
        {
            int index = i;
            buttonsClaim[i].onClick.AddListener(() => OnButtonClaimClicked(index));
        }
    }

    public void Init()
    {
        TimeBoxes.Instance.TimeBoxesMenuShowed();
        Refresh();
    }

    private void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        // Before the tutorial is done only the first slot shows, holding the tutorial box.
        var infos = TimeBoxes.Instance.BoxInfos.ToList();
        for (int i = 0; i < buttonsClaim.Length; i++)
        {
            bool shown = i < infos.Count;
            buttonsClaim[i].gameObject.SetActive(shown && infos[i].State == TimeBoxes.BoxState.ReadyToClaim);
            textsTimeLeft[i].gameObject.SetActive(shown && infos[i].State == TimeBoxes.BoxState.Opening);
            if (textsTimeLeft[i].gameObject.activeSelf)
            {
                textsTimeLeft[i].text = TimeUtils.GetFormatTimerTextHMS(infos[i].TimeRemaining);
            }
        }
    }

    private void OnButtonClaimClicked(int index)
    {
        var reward = TimeBoxes.Instance.GetBoxInfo(index).ClaimRewardWithAnimating();
        if (reward == null)
            return;

        // The reward flies from the box's button. The flight leaves out clocks: they go to the
        // clock counter here, then buy what boxes they pay for.
        FlyingRewardAnimator.GetPositionsDelegate fromButton = (rewardType, positions) =>
            positions.StartPosition = new FlyingMoney.AnimPosition(buttonsClaim[index].image);
        Game.Instance.FlyingRewardAnimator.AnimateReward(reward, fromButton);
        MoneyManager.Instance.AddCurrencyFromStash(TimeBoxes.BoxCompleteCurrency, reward.Currencies[TimeBoxes.BoxCompleteCurrency]);
        var boxes = TimeBoxes.Instance.ProcessClockReward();
        if (boxes != null)
        {
            Game.Instance.FlyingRewardAnimator.AnimateReward(boxes, fromButton);
        }
        Refresh();
    }
}
