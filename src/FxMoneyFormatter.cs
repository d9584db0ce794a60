/*
 * Formats integers with space-separated thousands and no decimals, optionally prefixed with a plus
 * sign.
 */
using System.Globalization;

public static class FxMoneyFormatter
{
	/// <summary>
	/// Cloned because the invariant culture's format info is read-only and cannot be changed in
	/// place.
	/// </summary>
	private static NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();

	static FxMoneyFormatter()
	{
		nfi.NumberDecimalDigits = 0;
		nfi.NumberGroupSeparator = " ";
	}

	public static string FormatMoney(int val, bool showPlusSign = false)
	{
		string formatText;

		formatText = val.ToString("N", nfi);
		if (showPlusSign && val > 0)
			formatText = "+" + formatText;

		return formatText;
	}
}
