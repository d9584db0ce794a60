/*
 * Raises Clicked repeatedly while the button is held. Pressing starts a coroutine that passes 0 at
 * once, then 1 after 0.3 s, and 2, 3 and so on every 0.05 s after that; releasing stops it. Delays
 * use real time, so a changed time scale doesn't affect them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary> Клик по кнопке никогда не прекратится, пока не отпустишь мышь. </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Button))]
public class RepeatButton : MonoBehaviour
{
    private const float InitialDelay = 0.3f;
    private const float RepeatDelay = 0.05f;

    public event Action<int> Clicked = _ => { };

    private Coroutine coRaiseEvents;

    /// <summary>
    /// Multiplies by multiplier once per full block of everyRepeats. With the defaults, repeatCount
    /// 45 gives 45/20 = 2 steps, so 100, and anything below 20 gives 1. A product smaller than the
    /// running result returns int.MaxValue.
    /// </summary>
    public static int GetRepeatMultiplier(int repeatCount, int multiplier = 10, int everyRepeats = 20)
    {
        var result = 1;
        var rate = repeatCount / everyRepeats;
        for (var i = 0; i < rate; i++)
        {
            var r = result * multiplier;
       
            if (r < result)
            {
                return int.MaxValue;
            }
            result = r;
        }
        return result;
    }

    private void Awake()
    {
        var eventTrigger = GetComponent<PointerEvents>();

        if (eventTrigger == null)
        {
            eventTrigger = gameObject.AddComponent<PointerEvents>();
        }
        eventTrigger.PointerDown.AddListener(OnPressed);
        eventTrigger.PointerUp.AddListener(OnReleased);
    }

    private void OnPressed(PointerEventData data)
    {
        // Ignores a second press while a coroutine is running, so only one runs at a time.
        if (coRaiseEvents == null)
        {
            coRaiseEvents = StartCoroutine(CoRaiseEvents());
        }
    }

    private void OnReleased(PointerEventData data)
    {
        if (coRaiseEvents != null)
        {
            StopCoroutine(coRaiseEvents);
            coRaiseEvents = null;
        }
    }

    [DebuggerHidden]
    private IEnumerator CoRaiseEvents()
    {
        Clicked(0);
        yield return new WaitForSecondsRealtime(InitialDelay);
        for (var i = 0; true; ++i)
        {
            Clicked(i + 1);
            yield return new WaitForSecondsRealtime(RepeatDelay);
        }
        // ReSharper disable once FunctionNeverReturns
    }
}
