/*
 * Formats a date as two-digit month/day/four-digit year, the same in every culture.
 */
using System;
using System.Globalization;

namespace Progress
{
    public static class DateTimeExtensions
    {
        public static string GetAsFormattedString(this DateTime value) =>
            value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
    }
}
