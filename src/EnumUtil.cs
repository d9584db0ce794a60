using System;

/// <summary>
/// Enum helpers.
/// </summary>
public static class EnumUtil
{
    /// <summary>
    /// Number of declared members of the enum T.
    /// </summary>
    public static int GetLength<T>() where T : struct
    {
        return Enum.GetValues(typeof(T)).Length;
    }
}
