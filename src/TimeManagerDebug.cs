/*
 * Debug counterpart of TimeManager that shifts the NTP-based date by a debug local-time offset and
 * a debug timezone offset from the local settings. It has no loaded guard, and its save and load
 * do nothing. localDate therefore starts at DateTime.MinValue and is raised on the first call.
 */
using UnityEngine;
using System;

public class TimeManagerDebug : TimeManager.ITimeManager, SaveGame.ISaveable
{
    public TimeManagerDebug()
    {
    }

    public DateTime LocalDate
    {
        get
        {
            this.UpdateLocalDate();

            return this.localDate;
        }
    }

    private System.DateTime CalculatedLocalDate
    {
        get { return this.UpdateLocalDate(); }
    }

    DateTime localDate;

    public System.TimeSpan GetTimeRemainingUntil(DateTime futureLocalDate)
    {
        DateTime currentDate = this.UpdateLocalDate();

        TimeSpan remained = futureLocalDate - currentDate;

        // Не показываем отрицательное время
        if (remained.Ticks < 0L)
            remained = TimeSpan.Zero;

        return remained;
    }

    #region SaveGame.ISaveable impl

    public void CleanupBeforeOnLoad() { }

    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
    }

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
    }

    /// <summary>
    /// Both offsets are read on every call, so changing them in settings takes effect immediately.
    /// Lowering them still cannot move LocalDate backward, because the stored value only rises.
    /// </summary>
    private System.DateTime UpdateLocalDate()
    {
        System.DateTime calcedDate = ConfigAndDateLoader.Instance.NTPBasedDate
            + Settings.Instance.LocalSave.DebugLocalTimeOffset
            + Settings.Instance.LocalSave.DebugTimeZoneOffset;

        if (calcedDate > this.localDate)
            this.localDate = calcedDate;

        return calcedDate;
    }

    #endregion
}
