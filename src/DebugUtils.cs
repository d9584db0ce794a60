using System.Diagnostics;
using System.Linq;

/// <summary>
/// Debug helpers that prefix messages with the calling method.
/// </summary>
public static class DebugUtils
{
    /// <summary>
    /// Logs the caller's name followed by the arguments, e.g. "RouletteManager.Select: Selected
    /// reward: 3"; with no arguments only the caller is logged.
    /// </summary>
    public static void Log(params object[] args)
    {
        string message = CallerName(2);
        if (args != null && args.Length > 0)
        {
            message += ": " + string.Join(" ", args.Select(a => a == null ? "null" : a.ToString()).ToArray());
        }
        UnityEngine.Debug.Log(message);
    }

    /// <summary>
    /// The message with the caller's name in front, for exception texts.
    /// </summary>
    public static string Trace(string message)
    {
        return CallerName(2) + ": " + message;
    }

    /// <summary>
    /// A problem that the developers should see; it goes to the error log, which the log
    /// collector and crash reporting pick up.
    /// </summary>
    public static void ReportToDevelopment(string message)
    {
        UnityEngine.Debug.LogError(CallerName(2) + ": " + message);
    }

    private static string CallerName(int skipFrames)
    {
        StackFrame frame = new StackFrame(skipFrames, false);
        var method = frame.GetMethod();
        if (method == null)
        {
            return "?";
        }
        return (method.DeclaringType != null ? method.DeclaringType.Name + "." : string.Empty) + method.Name;
    }
}
