using System;

/// <summary>
/// Enum helpers.
/// </summary>
public static class EnumUtil
{
    /// <summary>
    /// Number of declared members of the enum T, not counting a Count member that marks its end
    /// (LanguageSelectMenu makes one panel per language code below it).
    /// </summary>
    public static int GetLength<T>() where T : struct
    {
        return Enum.GetValues(typeof(T)).Length - (Enum.IsDefined(typeof(T), "Count") ? 1 : 0);
    }
}
