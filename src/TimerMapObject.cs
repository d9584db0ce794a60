/*
 * Refreshes a timer text with the NTP-based date once per WaitFor.Second while the object is
 * active; subclasses fill the text by overriding UpdateTimer.
 */
using System.Collections;
using Valdavio;
using UnityEngine;


public class TimerMapObject : SpecialMapObject {
    #region Private serialized fields

    [SerializeField]
    private TextV2 timer;

    #endregion
    
    #region Private methods 
    protected TextV2 Timer { get { return timer; } }
    
    private void OnEnable () {
        // Unity stops this loop when the object is deactivated, and re-enabling it starts a new
        // one.
        StartCoroutine(CoUpdateTimer());
    }

    private IEnumerator CoUpdateTimer() {
        while (true)
        {
            UpdateTimer(ConfigAndDateLoader.Instance.NTPBasedDate);
            yield return WaitFor.Second;
        }
    }

    protected virtual void UpdateTimer(System.DateTime ntpBaseTime) { }

    #endregion
}
