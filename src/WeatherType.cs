/// <summary>
/// Names of mission weather values used outside MissionInfo (MissionInfo.WeatherType holds a
/// MissionInfo.WeatherTypes).
/// </summary>
public static class WeatherType
{
    public const MissionInfo.WeatherTypes None = MissionInfo.WeatherTypes.None;
}
