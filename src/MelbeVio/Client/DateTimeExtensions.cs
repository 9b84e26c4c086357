/*
 * Formats dates with the current thread's culture, optionally prefixed by the abbreviated weekday;
 * the nullable overloads return null when there is no value.
 */
using System.Globalization;

namespace MelbeVio.Client
{
    public static class DateTimeExtensions
    {
        public static string ToShortDateWithDayString(this DateTime local)
        {
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;

            // Under de-DE the format becomes "ddd, dd.MM.yyyy", so the weekday name and the date
            // order both come from the same culture.
            return local.ToString($"ddd, {cultureInfo.DateTimeFormat.ShortDatePattern}", cultureInfo);
        }

        public static string? ToShortDateWithDayString(this DateTime? local)
        {
            if (!local.HasValue)
                return null;

            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;

            return local.Value.ToString($"ddd, {cultureInfo.DateTimeFormat.ShortDatePattern}", cultureInfo);
        }


        /// <summary>
        /// Same as the nullable weekday overload, but without the day-name prefix.
        /// </summary>
        public static string? ToShortDateString(this DateTime? local)
        {
            if (!local.HasValue)
                return null;

            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;

            return local.Value.ToString(cultureInfo.DateTimeFormat.ShortDatePattern, cultureInfo);
        }

    }
}
