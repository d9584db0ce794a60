/*
 * Shows the Xmas personal goal bar. OnEnable starts an endless scroll of the diagonal lines, works
 * out the current reward stage from RememberedTotal, then starts a coroutine that counts up to the
 * player's current total. Each step moves the bar and saves the shown value. When a step reaches a
 * stage's score, RefreshBarFiller grants that stage's reward and moves the bounds to the next
 * stage. OnDisable kills the scroll and pops the high fps request made in OnEnable.
 */
using PRILEVIO.WeeklyEvent.ConfigReaders;
using DG.Tweening;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventMenuXmasHead : MonoBehaviour
{
    [SerializeField] private TextV2 titleText;
    [SerializeField] private TextV2 personalGoalText;
    [SerializeField] private RectTransform barFiller;
    [SerializeField] private Image diagonalLines;
    [SerializeField] private TextV2 boxCounter;
    [SerializeField] private Image icon;

    /// <summary>
    /// Index into PersonalRewards of the stage being filled. currentMin and currentMax are that
    /// stage's score bounds, and the lower bound is the previous stage's score, or 0 for the first
    /// stage.
    /// </summary>
    int currentStage;
    int currentMin;
    int currentMax;
    Tweener barTweener;

    void Awake()
    {
        titleText.text = LocalizationManager.Instance.Get("weeklyevent.menu.Xmas");
        personalGoalText.text = string.Format("{0}: {1}", LocalizationManager.Instance.Get("weeklyevent.menu.globalEventGoal"), NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Score));
    }

    void OnEnable()
    {
        int boxesCount = WeeklyEventManager.Instance.RememberedTotal;
        FpsManager.Instance.PushHighFps(GetType().Name);
        // Moves the lines from their current x to 20 over 2 seconds and repeats without end. The
        // OnKill reset to x 0 makes the next enable start again from the origin.
        barTweener = DOTween.To(
                            () => diagonalLines.transform.localPosition.x,
                            x => diagonalLines.transform.localPosition = new Vector3(x, 0, 0),
                            20, 2)
                        .SetLoops(-1)
                        .SetEase(Ease.Linear).OnKill(() =>
                        {
                            diagonalLines.transform.localPosition = new Vector3(0, 0, 0);
                        });

        if (WeeklyEventManager.Instance.Me == null ||
            WeeklyEventManager.Instance.Me.Total == null)
            return;

        boxCounter.text = boxesCount.ToString();
        currentStage = 0;
        // Counts the rewards scored below the remembered total, capped at the last index, so the
        // list has to rise in score. With scores 10, 50 and 100 and a total of 60, the stage
        // becomes 2 with bounds 50 to 100. A total of exactly 50 stays at stage 1.
        foreach (RangedPersonalReward item in WeeklyEventManager.Config.Xmas.PersonalRewards)
        {
            if (item.Score < boxesCount &&
                currentStage < WeeklyEventManager.Config.Xmas.PersonalRewards.Count - 1)
            {
                currentStage++;
                personalGoalText.text = string.Format("{0}: {1}", LocalizationManager.Instance.Get("weeklyevent.menu.globalEventGoal"), NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Score));
            }
        }
        currentMin = currentStage <= 0
                    ? 0
                    : WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage - 1).Score;
        currentMax = WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Score;

        StartCoroutine(CoFillBar(boxesCount, (int)WeeklyEventManager.Instance.Me.Total));
    }

    /// <summary>
    /// Both ends are included. RememberedTotal holds the last shown value, so a later enable
    /// resumes from there. Each step waits 0.12 s below 25, then shorter steps as the count grows.
    /// </summary>
    IEnumerator CoFillBar(int start, int stop)
    {
        for (int i = start; i <= stop; i++)
        {
            RefreshBarFiller(i);
            WeeklyEventManager.Instance.RememberedTotal = i;
            boxCounter.text = i.ToString();
            float waitTime = 0f;
            if (i < 25)
                waitTime = 0.12f;
            else if (i < 75)
                waitTime = 0.06f;
            else if (i < 150)
                waitTime = 0.04f;
            else if (i < 250)
                waitTime = 0.03f;
            else if (i < 400)
                waitTime = 0.02f;
            else if (i < 500)
                waitTime = 0.03f;
            else
                waitTime = 0.01f;
            yield return new WaitForSeconds(waitTime);
        }
    }

    void OnDisable()
    {
        FpsManager.Instance.PopFps(GetType().Name);
        if (barTweener != null)
        {
            barTweener.Kill();
            barTweener = null;
        }
    }

    void RefreshBarFiller(int x)
    {
        // Maps progress within the stage onto an x from 0 to 320, clamped at both ends. With
        // bounds 50 and 100 and x 75, 25 of 50 gives 0.5, so the filler sits at 160.
        int maxValue = currentMax - currentMin;
        int value = x - currentMin;
        float percent = (float)value / (float)maxValue;

        Vector3 newPosition = new Vector3(320f * percent, 0f, 0f);
        barFiller.localPosition = newPosition;

        Vector3 currentPos = barFiller.localPosition;
        if (currentPos.x < 0f)
            barFiller.localPosition = Vector3.zero;
        if (barFiller.localPosition.x > 320f)
            barFiller.localPosition = new Vector3(320f, 0f, 0f);

        // A reward string starting with unit names a creature type after the first space, and that
        // unit is unlocked. Any other string is given only while this stage is above
        // MaxXmasRewardStageReceived, so an already rewarded stage is not paid twice.
        if (value >= maxValue)
        {
			string rewardString = WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Reward;
            try
            {
                if (rewardString.StartsWith("unit"))
                {
                    string cr = rewardString.Split(' ')[1];
                    CreatureTemplate.CreatureType creature = (CreatureTemplate.CreatureType)System.Enum.Parse(typeof(CreatureTemplate.CreatureType), cr);
                    WeeklyEventManager.Instance.SetEventUnitLocked(creature, false);
					UnitsManager.Instance.SetUnitBought(creature, true, UnitsManager.UnitBuyMethod.WeeklyEvent, null, 0);
                }
                else
                {
                    QuestReward reward = QuestReward.Parse(rewardString);
					if (WeeklyEventManager.Instance.MaxXmasRewardStageReceived < currentStage)
					{
						reward.Give(true, true, DropManager.RandomSeed.Common);
						Game.Instance.FlyingRewardAnimator.AnimateReward(reward, SetStartPosition);
						WeeklyEventManager.Instance.MaxXmasRewardStageReceived = currentStage;
					}
                }
            }
            catch (System.InvalidOperationException)
            {
            }

            // At the last stage the bounds stay fixed, so every later step comes back into this
            // branch and relies on that stage guard.
            if (currentStage < WeeklyEventManager.Config.Xmas.PersonalRewards.Count - 1)
            {
                currentStage++;
                personalGoalText.text = string.Format("{0}: {1}", LocalizationManager.Instance.Get("weeklyevent.menu.globalEventGoal"), NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Score));
                currentMin = currentStage <= 0
                            ? 0
                            : WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage - 1).Score;
                currentMax = WeeklyEventManager.Config.Xmas.PersonalRewards.ElementAt(currentStage).Score;
            }
        }
    }
    private void SetStartPosition(RewardType rewardType, FlyingRewardAnimator.Positions positions)
    {
        positions.StartPosition = new FlyingMoney.AnimPosition(icon.transform.position, null);
    }
}
