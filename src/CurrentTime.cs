using System;

/// <summary>
/// The current time for code that keeps timestamps (e.g. when a server was last reached).
/// </summary>
public class CurrentTime
{
    private static readonly CurrentTime instance = new CurrentTime();

    private CurrentTime()
    {
    }

    public static CurrentTime Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Local time.
    /// </summary>
    public DateTime Date
    {
        get { return DateTime.Now; }
    }

    public DateTime UTC
    {
        get { return DateTime.UtcNow; }
    }
}
