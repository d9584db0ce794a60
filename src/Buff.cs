/*
 * Parses a space-separated buff record into type, level and duration, returning null when the type
 * is not recognised or any step throws.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class Buff
{
    private Buff()
    {
    }

    public BuffManager.Type Type { get; private set; }

    public int BuffLevel { get; private set; }

    public TimeSpan Duration { get; private set; }

    [CanBeNull]
    public static Buff Parse(string s)
    {
        try
        {
            // Runs of spaces count as one separator. Tokens 2 and 3 are never read, and input with
            // fewer than five tokens or a null string throws and yields null. For "T 2 x y
            // 600000000", if T parses, the level is 2 and the duration is 60 seconds.
            var args = s.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);

            var buff = new Buff();

            if (!BuffManager.ParseBuff(args[0], out var type, logWarning: true))
                return null;

            buff.Type = type;
            buff.BuffLevel = Convert.ToInt32(args[1]);
            buff.Duration = TimeSpan.FromTicks(Convert.ToInt64(args[4]));

            return buff;
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message + e.StackTrace);
            return null;
        }
    }
}
