/*
 * Debug panel for a shifted clock kept in local save. One offset moves the NTP-based date, and a
 * separate time-zone offset is added on top of it to give the local time. The buttons change these
 * offsets in hour or minute steps and refresh the labels at once. A coroutine started in Awake
 * also refreshes them every real-time second while the object is active. The activate button
 * toggles the stored flag and then either calls TimeManager.ActivateDebug or quits the
 * application.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DebugMenuLocalTime : MonoBehaviour
{
    [SerializeField] private TextV2 labelActive;
    [SerializeField] private TextV2 labelTimeNtp;
    [SerializeField] private TextV2 labelTimeLocal;
    [SerializeField] private TextV2 labelOffset;
    
    [SerializeField] private Button addHour;
    [SerializeField] private Button removeHour;
    [SerializeField] private Button addOffset;
    [SerializeField] private Button removeOffset;
    [SerializeField] private Button buttonActivate;
    [SerializeField] private Button addMin;
    [SerializeField] private Button removeMin;
    
    private void Awake()
    {
        addHour.onClick.AddListener(OnHourAdd);
        removeHour.onClick.AddListener(OnHourRemove);
        addOffset.onClick.AddListener(OnAddOffset);
        removeOffset.onClick.AddListener(OnRemoveOffset);
        buttonActivate.onClick.AddListener(OnActivateClick);
        addMin.onClick.AddListener(OnAddMinClick);
        removeMin.onClick.AddListener(OnRemoveMinClick);
        
        Refresh();
        StartCoroutine(CoRefresh());
    }

    IEnumerator CoRefresh()
    {
        while(true)
        {
            // The wait is in real time, so the one-second refresh keeps its pace even when
            // Time.timeScale changes.
            yield return new WaitForSecondsRealtime(1);
            Refresh();
        }
    }

    void OnActivateClick()
    {
        Settings.Instance.LocalSave.DebugLocalTimeActive = !Settings.Instance.LocalSave.DebugLocalTimeActive;
        Refresh();

        // The flag has already been flipped in local save at this point. Enabling goes on through
        // TimeManager.ActivateDebug, and disabling quits the application.
        if (Settings.Instance.LocalSave.DebugLocalTimeActive)
        {
            TimeManager.ActivateDebug();
        }
        else
        {
            Application.Quit();
        }
    }

    void OnRemoveOffset()
    {
        Settings.Instance.LocalSave.DebugTimeZoneOffset -= TimeSpan.FromHours(1);
        Refresh();
    }

    private void OnAddOffset()
    {
        Settings.Instance.LocalSave.DebugTimeZoneOffset += TimeSpan.FromHours(1);
        Refresh();
    }

    private void OnHourRemove()
    {
        Settings.Instance.LocalSave.DebugLocalTimeOffset -= TimeSpan.FromHours(1);
        Refresh();
    }

    private void OnHourAdd()
    {
        Settings.Instance.LocalSave.DebugLocalTimeOffset += TimeSpan.FromHours(1);
        Refresh();
    }

    void OnRemoveMinClick()
    {
        Settings.Instance.LocalSave.DebugLocalTimeOffset -= TimeSpan.FromMinutes(1);
        Refresh();
    }

    private void OnAddMinClick()
    {
        Settings.Instance.LocalSave.DebugLocalTimeOffset += TimeSpan.FromMinutes(1);
        Refresh();
    }
    
    private void Refresh()
    {
        labelActive.text = Settings.Instance.LocalSave.DebugLocalTimeActive == false ? "DISABLED" : "ENABLED";
        
        // Example: an NTP date of 10:00 with DebugLocalTimeOffset +1 h shows NTP 11:00. With
        // DebugTimeZoneOffset +3 h, LOC shows 14:00 and the offset label reads 3.0, formatted with
        // the invariant culture so the separator is a dot.
        var ntp = ConfigAndDateLoader.Instance.NTPBasedDate + Settings.Instance.LocalSave.DebugLocalTimeOffset;
        labelTimeNtp.text = "NTP: " + ntp.ToString("dd_MMM HH_mm_ss");
        labelTimeLocal.text = "LOC: " + (ntp + Settings.Instance.LocalSave.DebugTimeZoneOffset).ToString("dd_MMM HH_mm_ss");
        labelOffset.text = Settings.Instance.LocalSave.DebugTimeZoneOffset.TotalHours.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
    }
}
