/// <summary>
/// HTTP header names and values used by web requests.
/// </summary>
public static class Constants
{
    public const string ContentType = "Content-Type";
    public const string ApplicationJson = "application/json";
}
