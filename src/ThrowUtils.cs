using System;

public static class ThrowUtils
{
	/// <summary>
	/// Both bounds are inclusive. The message is passed through unchanged.
	/// </summary>
	public static void ThrowIfNotBetween<T> (T min, T max, T value, string message) where T : IComparable, IConvertible, IFormattable
	{
		if (value.CompareTo (min) < 0 || value.CompareTo (max) > 0)
		{
			throw new InvalidOperationException (message);
		}
	}
}
