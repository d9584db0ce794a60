/*
 * Quest button for the weekly event, which also shows the time left. The timer handler is attached
 * only while the object is enabled, separately from the notification handler that Init attaches
 * and Unsubscribe removes. Each timer update writes the text and starts a coroutine that
 * re-anchors it by width.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventQuestButton : BaseQuestButton
{
    [SerializeField]
    private TextV2 timerText;

    private void OnEnable()
    {
        WeeklyEventManager.Instance.EventData.TimerUpdated += OnEventTimerUpdated;
    }

    private void OnDisable()
    {
        WeeklyEventManager.Instance.EventData.TimerUpdated -= OnEventTimerUpdated;
    }

    private void OnEventTimerUpdated(System.TimeSpan timeLeft)
    {
        // Outside the Active state the timer text is emptied and not re-anchored.
        if (WeeklyEventManager.Instance.EventData.EventState != EventState.Active)
        {
            timerText.text = string.Empty;
           
            return;
        }
        
        timerText.text = TimeUtils.GetDurationText(timeLeft, 2);
        StartCoroutine(FitTimerText());
    }

    /// <summary>
    /// After waiting for the next fixed update, text narrower than 56 is centred on the bottom
    /// anchor. Wider text is anchored at the right, with its pivot there, 10 units further right.
    /// The y position is kept in both cases.
    /// </summary>
    IEnumerator FitTimerText()
    {
        yield return new WaitForFixedUpdate(); 

        var origText = timerText.rectTransform.anchoredPosition;

        if (timerText.rectTransform.sizeDelta.x < 56f)
        {
            timerText.rectTransform.pivot = new Vector2(0.5f, 1f);
            timerText.rectTransform.anchorMin = new Vector2(0.5f, 0);
            timerText.rectTransform.anchorMax = new Vector2(0.5f, 0);
            timerText.rectTransform.anchoredPosition = new Vector2(0f, origText.y);
        }
        else
        {
            timerText.rectTransform.pivot = new Vector2(1f, 1f);
            timerText.rectTransform.anchorMin = new Vector2(1f, 0);
            timerText.rectTransform.anchorMax = new Vector2(1f, 0);
            timerText.rectTransform.anchoredPosition = new Vector2(10, origText.y);
        }
    }

    public void Init()
    {
        Type = QuestType.WeeklyEvent;

        if (WeeklyEventManager.Instance.NeedShowNotification)
        {
            PrepareToAnimateAsCompleted();
        }
        else
        {
            SetRedMark(WeeklyEventManager.Instance.NeedShowNotification);
            SetCompleted(false);
        }

        Button.onClick.AddListener(OnButtonClicked);
        WeeklyEventManager.Instance.NotificationUpgraded += OnWeeklyEventNotificationUpgraded;
    }

    public override void Unsubscribe()
    {
        WeeklyEventManager.Instance.NotificationUpgraded -= OnWeeklyEventNotificationUpgraded;

        base.Unsubscribe();
    }

    /// <summary>
    /// When the reward menu is due, the completion animation is flagged; otherwise the mark follows
    /// NeedShowNotification.
    /// </summary>
    private void OnWeeklyEventNotificationUpgraded()
    {
        if (WeeklyEventManager.Instance.NeedShowRewardMenu)
        {
            PrepareToAnimateAsCompleted();
        }
        else
        {
            SetRedMark(WeeklyEventManager.Instance.NeedShowNotification);
            SetCompleted(false);
        }
    }

    private void OnButtonClicked()
    {
        RaiseButtonClicked();
    }
}
