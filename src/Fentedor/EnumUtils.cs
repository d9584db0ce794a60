using System;

namespace Fentedor
{
    /// <summary>
    /// Enum parsing that falls back to a default instead of throwing.
    /// </summary>
    public static class EnumUtils
    {
        /// <summary>
        /// The named or numeric value that value spells, or defaultValue when it is empty, unknown
        /// or a number that is no defined member.
        /// </summary>
        public static T TryParse<T>(string value, T defaultValue, bool ignoreCase) where T : struct
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            T result;
            if (!Enum.TryParse(value.Trim(), ignoreCase, out result))
                return defaultValue;

            // Enum.TryParse also accepts any number, so "42" must name a defined member too.
            return Enum.IsDefined(typeof(T), result) ? result : defaultValue;
        }

        /// <summary>
        /// The member whose value is value, or defaultValue when no member has it. ignoreCase has
        /// no effect on a number.
        /// </summary>
        public static T TryParse<T>(int value, T defaultValue, bool ignoreCase) where T : struct
        {
            if (!Enum.IsDefined(typeof(T), value))
                return defaultValue;

            return (T)Enum.ToObject(typeof(T), value);
        }
    }
}
