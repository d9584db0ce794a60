/// <summary>
/// Weekly event phase names used by the welcome screen: the event is running while it is active.
/// </summary>
public static class WeeklyEventState
{
    public const WeeklyEventData.EventStates Running = WeeklyEventData.EventStates.Active;
}
