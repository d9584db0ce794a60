/*
 * Formats TimeSpans as localized duration text or fixed-width timer strings, and converts between
 * DateTime and Unix seconds. Every duration formatter writes into one static StringBuilder, so
 * each result is complete only once it has been returned as a string. Unit suffixes are cached,
 * and UpdateTranslations reloads them only when the current language changes. GetDurationText
 * walks days, hours, minutes and seconds from largest to smallest, and each step passes on the
 * span left after removing the whole units it printed.
 */
using System;
using System.Text;

public static class TimeUtils
{
	/// <summary>
	/// Shared by all duration methods; each public entry point sets Length to 0 before appending.
	/// </summary>
	private static StringBuilder builder = new StringBuilder();
	private static string shortDay;
	private static string shortHour;
	private static string shortMinute;
	private static string shortSecond;

	/// <summary>
	/// Starts at None, so the first call loads the suffixes whenever the current language is
	/// anything else.
	/// </summary>
	private static LocalizationManager.Language lastLanguage = LocalizationManager.Language.None;

	/// <summary>
	/// Difference between local and UTC "now", e.g. +03:00 for a zone three hours ahead of UTC.
	/// </summary>
	public static TimeSpan TimezoneOffset
	{
		get { return DateTime.Now - DateTime.UtcNow; }
	}

	private static void UpdateTranslations()
	{
		if (LocalizationManager.Instance.CurrentLanguage != lastLanguage)
		{
			lastLanguage = LocalizationManager.Instance.CurrentLanguage;
			shortDay = LocalizationManager.Instance.Get("date.day");
			shortHour = LocalizationManager.Instance.Get("date.hour");
			shortMinute = LocalizationManager.Instance.Get("date.minute");
			shortSecond = LocalizationManager.Instance.Get("date.second");
		}
	}

	/// <summary>
	/// At most two consecutive units are printed. Once a unit is printed, the next unit uses up a
	/// slot even when it is zero, so 1d 0h 5m gives "1d", not "1d 5m". 90 minutes gives "1h 30m". A
	/// zero span falls through to seconds, which always appends, giving "0" plus the seconds
	/// suffix. A componentsCount of 0 or less returns an empty string.
	/// </summary>
	public static string GetDurationText(TimeSpan duration, int componentsCount = 2)
	{
		if (componentsCount > 2)
		{
			throw new InvalidOperationException("componentsCount > 2 is not implemented");
		}

		UpdateTranslations();

		builder.Length = 0;

		bool foundFirstComponent = false;
		if (componentsCount > 0)
		{
			// The "|| foundFirstComponent" clause counts a skipped unit once an earlier unit was
			// printed. This keeps the two printed units adjacent.
			if (AppendDays(duration, foundFirstComponent, out duration) || foundFirstComponent)
			{
				foundFirstComponent = true;
				componentsCount--;
			}
		}
		if (componentsCount > 0)
		{
			if (AppendHours(duration, foundFirstComponent, out duration) || foundFirstComponent)
			{
				foundFirstComponent = true;
				componentsCount--;
			}
		}
		if (componentsCount > 0)
		{
			if (AppendMinutes(duration, foundFirstComponent, out duration) || foundFirstComponent)
			{
				foundFirstComponent = true;
				componentsCount--;
			}
		}
		if (componentsCount > 0)
		{
			if (AppendSeconds(duration, foundFirstComponent, out duration) || foundFirstComponent)
			{
				foundFirstComponent = true;
				componentsCount--;
			}
		}

		return builder.ToString();
	}

	/// <summary>
	/// Uses truncated TotalHours, so hours go past 24: 26h 5m 3s gives "26:05:03".
	/// </summary>
	public static string GetFormatTimerTextHMS(TimeSpan remainingTime)
	{
		return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)remainingTime.TotalHours, remainingTime.Minutes, remainingTime.Seconds);
	}

	/// <summary>
	/// Uses truncated TotalMinutes, so 1h 2m 5s gives "62:05".
	/// </summary>
	public static string GetFormatTimerTextMS(TimeSpan remainingTime)
	{
		return string.Format("{0:D2}:{1:D2}", (int)remainingTime.TotalMinutes, remainingTime.Seconds);
	}

	/// <summary>
	/// Rounds the whole span to seconds with no larger units: 90.6 s gives "91" plus the seconds
	/// suffix.
	/// </summary>
	public static string GetDurationTextTotalSeconds(TimeSpan duration)
	{
		UpdateTranslations();

		builder.Length = 0;

		AppendSeconds((int)Math.Round(duration.TotalSeconds));
		return builder.ToString();
	}

	/// <summary>
	/// Returns true only when at least one whole day was printed. It adds a separating space when
	/// an earlier unit exists, and the out span keeps only the remainder below one day.
	/// </summary>
	private static bool AppendDays(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration)
	{
		if (duration.TotalDays >= 1)
		{
			if (foundFirstComponent)
			{
				builder.Append(' ');
			}
			var days = (int)duration.TotalDays;
			AppendDays(days);
			reducedDuration = duration.Subtract(TimeSpan.FromDays(days));
			return true;
		}
		else
		{
			reducedDuration = duration;
			return false;
		}
	}

	private static bool AppendHours(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration)
	{
		if (duration.TotalHours >= 1)
		{
			if (foundFirstComponent)
			{
				builder.Append(' ');
			}
			var hours = (int)duration.TotalHours;
			AppendHours(hours);
			reducedDuration = duration.Subtract(TimeSpan.FromHours(hours));
			return true;
		}
		else
		{
			reducedDuration = duration;
			return false;
		}
	}

	private static bool AppendMinutes(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration)
	{
		if (duration.TotalMinutes >= 1)
		{
			if (foundFirstComponent)
			{
				builder.Append(' ');
			}
			var minutes = (int)duration.TotalMinutes;
			AppendMinutes(minutes);
			reducedDuration = duration.Subtract(TimeSpan.FromMinutes(minutes));
			return true;
		}
		else
		{
			reducedDuration = duration;
			return false;
		}
	}

	/// <summary>
	/// Unlike the other unit steps it has no threshold, so it always appends. Fractional seconds
	/// are truncated, so 59.9 s prints 59.
	/// </summary>
	private static bool AppendSeconds(TimeSpan duration, bool foundFirstComponent, out TimeSpan reducedDuration)
	{
		if (foundFirstComponent)
		{
			builder.Append(' ');
		}
		var seconds = (int)duration.TotalSeconds;
		AppendSeconds(seconds);
		reducedDuration = duration.Subtract(TimeSpan.FromSeconds(seconds));
		return true;
	}

	/// <summary>
	/// The number is followed directly by the localized suffix with no space between them. The same
	/// holds for the three overloads below.
	/// </summary>
	private static void AppendDays(int days)
	{
		builder.Append(days);
		builder.Append(shortDay);
	}

	private static void AppendHours(int hours)
	{
		builder.Append(hours);
		builder.Append(shortHour);
	}

	private static void AppendMinutes(int minutes)
	{
		builder.Append(minutes);
		builder.Append(shortMinute);
	}

	private static void AppendSeconds(int seconds)
	{
		builder.Append(seconds);
		builder.Append(shortSecond);
	}

	/// <summary>
	/// The epoch is built with the input's Kind so the subtraction compares like with like.
	/// 1970-01-02 00:00 gives 86400, and fractional seconds are truncated by the int cast.
	/// </summary>
	public static int ConvertToUnixTimestamp(DateTime date)
	{
		var span = (date - new DateTime(1970, 1, 1, 0, 0, 0, date.Kind));
		int timestamp = (int)span.TotalSeconds;
		return timestamp;
	}

	/// <summary>
	/// Always returns a UTC DateTime; a timestamp of 86400 gives 1970-01-02 00:00 UTC.
	/// </summary>
	public static DateTime ConvertToDateTime(int unixTimestamp)
	{
		var unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		return unixStart.AddSeconds(unixTimestamp);
	}

	/// <summary>
	/// Switches the thread culture to invariant for the parse so the result does not depend on the
	/// user's regional settings, then puts the previous culture back.
	/// </summary>
	public static TimeSpan ParseInvariant(string s)
	{
		var previousCultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
		System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

		var result = TimeSpan.Parse(s);

		System.Threading.Thread.CurrentThread.CurrentCulture = previousCultureInfo;

		return result;
	}
}
