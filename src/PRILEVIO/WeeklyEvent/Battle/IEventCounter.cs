using System;

namespace PRILEVIO.WeeklyEvent.Battle
{
    /// <summary>
    /// Score of a weekly-event battle; ValueChanged passes the new value after each change.
    /// </summary>
    public interface IEventCounter
    {
        event Action<int> ValueChanged;

        int Value { get; }
    }
}
