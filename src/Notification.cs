/*
 * Base class for the scheduled local notifications. Each subclass fixes its type and its two flags
 * in the constructor, fills WillSchedule, FireAfter and AlertBody in Setup, and may raise
 * PossibleActionCompleted when its action stops being available. ParseType turns a stored name
 * back into the enum.
 */
using System;


public class Notification
{
    /// <summary>
    /// It starts with an empty delegate, so raising it needs no null check even when nothing has
    /// subscribed.
    /// </summary>
    public event Action<Notification> PossibleActionCompleted = delegate(Notification a) { };

    public NotificationType Type { get; protected set; }
    public bool WillSchedule { get; protected set; }
    public TimeSpan FireAfter { get; protected set; }
    public string AlertBody { get; protected set; }
    public bool IncrementsBadgeNumber { get; private set; }
    public bool CancelOnGameResume { get; private set; }

    public virtual bool CanCompleteAction
    {
        get { return false; }
    }

    public Notification(NotificationType type, bool incrementsBadgeNumber, bool cancelOnGameResume)
    {
        Type = type;
        IncrementsBadgeNumber = incrementsBadgeNumber;
        CancelOnGameResume = cancelOnGameResume;
    }

    public static NotificationType ParseType(string s)
    {
        try
        {
            var res = (NotificationType)Enum.Parse(typeof(NotificationType), s);
            return res;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("Parse notification type exception: " + e);
            // Any string that fails Enum.Parse, including null or empty, is logged and becomes
            // None.
            return NotificationType.None;
        }
    }

    public virtual void Setup()
    {
    }

    protected void RaisePossibleActionCompleted()
    {
        // The event fires only while CanCompleteAction is false, so listeners hear only that the
        // action is no longer available.
        if(!CanCompleteAction)
            PossibleActionCompleted(this);
    }
}
