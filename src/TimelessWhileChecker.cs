using System;
using UnityEngine;

/// <summary>
/// Guards a coroutine's while loop against spinning without time going on: called once per
/// pass, it throws when the loop has passed MaxPassesInOneStep times within one fixed step, which
/// means the loop forgot to yield (the limit is a plain value).
/// </summary>
public class TimelessWhileChecker
{
    public const int MaxPassesInOneStep = 1000;

    private float stepTime = -1f;
    private int frame = -1;
    private int passes;

    public void CheckTimelessWhile(Func<string> describe)
    {
        if (Time.fixedTime != stepTime || Time.frameCount != frame)
        {
            stepTime = Time.fixedTime;
            frame = Time.frameCount;
            passes = 0;
        }

        passes++;
        if (passes > MaxPassesInOneStep)
        {
            passes = 0;
            throw new InvalidOperationException("Loop without yield in " + (describe == null ? "?" : describe()));
        }
    }
}
