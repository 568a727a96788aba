/*
 * Formats dates as text: the "s" pattern yields yyyy-MM-ddTHH:mm:ss with the invariant culture,
 * and the custom pattern yields day-month-year with 24-hour time.
 */
using System;
using System.Globalization;

namespace Brarovo.Front.Api.EfstaFr.Extension
{
    internal static class DateTimeExtensions
    {
        public static string ToSortableString(this DateTime dateTime)
        {
            return dateTime.ToString("s", CultureInfo.InvariantCulture);
        }
        public static string ToCustomString(this DateTime dateTime)
        {
            // No culture is passed, so the current culture's calendar and time separator apply
            // here.
            return dateTime.ToString("dd-MM-yyyy HH:mm:ss");
        }
    }
}
