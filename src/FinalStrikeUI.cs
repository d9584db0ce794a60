/*
 * Shows a countdown that hides itself when it reaches zero or when the battle ends; ShowTimer
 * activates the object before starting the coroutine, because Unity cannot start a coroutine on an
 * inactive object.
 */
using System;
using System.Collections;
using UnityEngine;

public class FinalStrikeUI : MonoBehaviour
{
    [SerializeField]
    private TextV2 timerText = default;

    DateTime fireAt;

    void Awake()
    {
        timerText.text = string.Empty;
        GameController.Instance.BattleEnded += OnBattleEnded;
    }

    void OnBattleEnded()
    {
        gameObject.SetActive(false);
    }

    public void ShowTimer(TimeSpan fireAfter)
    {
        gameObject.SetActive(true);
        StartCoroutine(CoTimer(fireAfter));
    }

    IEnumerator CoTimer(TimeSpan fireAfter)
    {
        var fireAt = Time.fixedTime + (float)fireAfter.TotalSeconds;
        // Counts on Time.fixedTime, which is scaled game time, so the countdown freezes while time
        // scale is zero; the text is rewritten every frame.
        while(Time.fixedTime < fireAt)
        {
            timerText.text = TimeUtils.GetDurationText(TimeSpan.FromSeconds(fireAt - Time.fixedTime));
            yield return null;
        }
        gameObject.SetActive(false);
    }
}
