/// <summary>
/// Weekly event phase names used by the quest button; the same values as WeeklyEventData.EventStates.
/// </summary>
public static class EventState
{
    public const WeeklyEventData.EventStates Active = WeeklyEventData.EventStates.Active;
}
