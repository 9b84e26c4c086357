using System.Globalization;

namespace MelbeVio.Client
{
    public static class DateTimeExtensions
    {
        public static string ToShortDateWithDayString(this DateTime local)
        {
            CultureInfo culturInfo = Thread.CurrentThread.CurrentCulture;

            return local.ToString($"ddd, {culturInfo.DateTimeFormat.ShortDatePattern}", culturInfo);
        }

        public static string? ToShortDateWithDayString(this DateTime? local)
        {
            if (!local.HasValue)
                return null;

            CultureInfo culturInfo = Thread.CurrentThread.CurrentCulture;

            return local.Value.ToString($"ddd, {culturInfo.DateTimeFormat.ShortDatePattern}", culturInfo);
        }


        public static string? ToShortDateString(this DateTime? local)
        {
            if (!local.HasValue)
                return null;

            CultureInfo culturInfo = Thread.CurrentThread.CurrentCulture;

            return local.Value.ToString(culturInfo.DateTimeFormat.ShortDatePattern, culturInfo);
        }

    }
}
