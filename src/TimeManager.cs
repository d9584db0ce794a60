/*
 * Supplies the game's current local date through a swappable singleton: the date is the NTP-based
 * date from ConfigAndDateLoader plus the timezone offset. The stored local date is only ever moved
 * forward. It is saved to and restored from the server save, and LocalDate throws until OnLoad has
 * run. ActivateDebug replaces the singleton with TimeManagerDebug, which reads two extra offsets
 * from settings.
 */
using UnityEngine;
using System;

internal class TimeManager : TimeManager.ITimeManager, SaveGame.ISaveable
{
    public TimeManager()
    {
    }

    public static TimeManager.ITimeManager Instance => TimeManager.instance;

    public interface ITimeManager : SaveGame.ISaveable
    {
        DateTime LocalDate { get; }
        TimeSpan GetTimeRemainingUntil(DateTime futureLocalDate);
    }

    private static TimeManager.ITimeManager instance = new TimeManager();
    public DateTime LocalDate
    {
        get
        {
            if (!this.isLoaded)
                throw new System.InvalidOperationException("TimeManager is not loaded");

            this.UpdateLocalDate();

            return this.localDate;
        }
    }

    private System.DateTime CalculatedLocalDate
    {
        get { return this.UpdateLocalDate(); }
    }

    bool isLoaded;
    DateTime localDate;

    /// <summary>
    /// Once swapped, every later caller of Instance gets the debug implementation. The type check
    /// keeps repeated calls from discarding the debug object's stored date.
    /// </summary>
    public static void ActivateDebug()
    {
        if (Instance is TimeManagerDebug)
            return;

        instance = new TimeManagerDebug();
    }

    /// <summary>
    /// Counts whole days since DateTime.MinValue and drops the time of day, so 0001-01-03 at 23:59
    /// gives 2.
    /// </summary>
    public static int DayIndexByDate(System.DateTime dateTime)
    {
        return (dateTime.Date - DateTime.MinValue.Date).Days;
    }

    #region SaveGame.ISaveable impl

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem("TimeManager.LocalDate", this.localDate);
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad() { }

    /// <summary>
    /// A missing saved value falls back to the freshly calculated date. A saved date later than now
    /// is kept, because UpdateLocalDate only raises localDate.
    /// </summary>
    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        if (!loaderServer.LoadItem("TimeManager.LocalDate", out this.localDate, DateTime.MinValue))
            this.localDate = this.UpdateLocalDate();

        this.isLoaded = true;
    }

    /// <summary>
    /// Returns the freshly calculated date even when the stored localDate is later, so LocalDate
    /// and GetTimeRemainingUntil can disagree.
    /// </summary>
    private System.DateTime UpdateLocalDate()
    {
        System.DateTime calcedDate = ConfigAndDateLoader.Instance.NTPBasedDate + TimeUtils.TimezoneOffset;

        if (calcedDate > this.localDate)
            this.localDate = calcedDate;

        return calcedDate;
    }

    /// <summary>
    /// Example: target 12:00 and now 11:30 give 30 minutes, while now 12:10 gives zero instead of
    /// minus 10 minutes.
    /// </summary>
    public System.TimeSpan GetTimeRemainingUntil(DateTime futureLocalDate)
    {
        DateTime currentDate = this.UpdateLocalDate();

        TimeSpan remained = futureLocalDate - currentDate;

        // Не показываем отрицательное время
        if (remained.Ticks < 0L)
            remained = TimeSpan.Zero;

        return remained;
    }

    #endregion
}
