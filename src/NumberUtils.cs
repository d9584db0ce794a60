/*
 * Formats a whole number with the digit group separator of the ru-RU culture.
 */
using System.Globalization;

public static class NumberUtils
{
  public static string GetGroupSeparatedNumber(long number)
  {
    CultureInfo ci = CultureInfo.GetCultureInfo("ru-RU");
    return number.ToString("N0", ci);
  }
}
