using System;
using System.Globalization;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="DateTimeOffset"/>.
    /// </summary>
    public static class DateTimeOffsetExtensions
    {
        /// <summary>
        /// Compares only up to the second
        /// </summary>
        public static bool Comparable(this DateTimeOffset value, DateTimeOffset? other)
        {
            // Both sides are converted to UTC first, so equal instants with different offsets
            // compare equal.
            var thisVal = value.ToUniversalTime().TrimMilliseconds();
            var otherVal = other?.ToUniversalTime().TrimMilliseconds();
            // A null other always gives false, because the lifted comparison of a value with null
            // is false.
            return thisVal == otherVal;
        }

        public static DateTimeOffset TopOfTheHour(this DateTimeOffset value)
        {
            var timeOfDay = value.TimeOfDay;
            // Example: 10:20 gives ceiling 11h minus 10:20, which is 40 minutes. Exactly 10:00
            // gives 0, so the value is returned unchanged.
            var delta = TimeSpan.FromHours(Math.Ceiling(timeOfDay.TotalHours)) - timeOfDay;
            var secondsRemainder = delta.TotalSeconds;

            return value.AddSeconds(secondsRemainder);
        }

        public static bool IsLastWeek(this DateTimeOffset value)
        {
            // Uses the date part in this value's own offset, not the local zone, and compares it
            // with local today.
            return value.Date.IsLastWeek();
        }

        public static bool IsThisWeek(this DateTimeOffset value)
        {
            return value.Date.IsThisWeek();
        }

        public static bool IsThisMonth(this DateTimeOffset value)
        {
            return value.Date.IsThisMonth();
        }

        public static bool IsLastMonth(this DateTimeOffset value)
        {
            return value.Date.IsLastMonth();
        }

        public static bool IsToday(this DateTimeOffset value)
        {
            return value.Date.IsToday();
        }

        public static bool IsYesterday(this DateTimeOffset value)
        {
            return value.Date.IsYesterday();
        }

        /// <summary>
        /// Changes the time of <see cref="DateTimeOffset"/>..
        /// </summary>
        /// <param name="date"><see cref="DateTimeOffset"/> from description.</param>
        /// <param name="hours">New hours.</param>
        /// <param name="minutes">New minutes.</param>
        /// <param name="seconds">New seconds.</param>
        /// <returns><see cref="DateTimeOffset"/> with new time value.</returns>
        public static DateTimeOffset SetTime(this DateTimeOffset date, int hours, int minutes, int seconds)
        {
            var timeSpan = new TimeSpan(hours, minutes, seconds);
            return date.SetTime(timeSpan);
        }

        /// <summary>
        /// Changes the time of <see cref="DateTimeOffset"/>..
        /// </summary>
        /// <param name="date"><see cref="DateTimeOffset"/> from description.</param>
        /// <param name="time">Time.</param>
        /// <returns><see cref="DateTimeOffset"/> with new time value.</returns>
        public static DateTimeOffset SetTime(this DateTimeOffset date, TimeSpan time)
        {
            // Keeps the original offset. Crossing a daylight-saving change is not adjusted.
            return date.Subtract(date.TimeOfDay).Add(time);
        }

        /// <summary>
        /// Converts offset to string using explicit format and invariant culture.
        /// </summary>
        /// <param name="value"><see cref="DateTimeOffset"/> instance.</param>
        /// <param name="format">Format to use.</param>
        /// <returns>String representation of timestamp.</returns>
        public static string ToStringInvariant(this DateTimeOffset value, string format)
        {
            if (format == null)
                throw new ArgumentNullException(nameof(format));

            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Convert <see cref="DateTimeOffset"/> to <see cref="DateTime"/> according to local timezone
        /// This is a UI method, and should always return the date as it would be displayed
        /// in the local system timezone
        /// </summary>
        /// <returns>DateTime instance.</returns>
        public static DateTime ToLocalDateTime(this DateTimeOffset dateTimeUtc)
        {
            return dateTimeUtc.ToLocalDateTime(null);
        }

        /// <summary>
        /// Convert <see cref="DateTimeOffset"/> to <see cref="DateTime"/> according to local timezone
        /// </summary>
        /// <param name="dateTimeUtc"><see cref="DateTimeOffset"/> in UTC.</param>
        /// <param name="localTimeZone">The local time zone to convert to</param>
        /// <returns>DateTime instance.</returns>
        public static DateTime ToLocalDateTime(this DateTimeOffset dateTimeUtc, TimeZoneInfo localTimeZone)
        {
            localTimeZone = localTimeZone ?? TimeZoneInfo.Local;
            // Converts the instant into the zone's wall-clock time. The returned DateTime has Kind
            // Unspecified.
            return TimeZoneInfo.ConvertTime(dateTimeUtc, localTimeZone).DateTime;
        }

        /// <summary>
        /// Returns <see cref="DateTimeOffset"/> value, rounded to the nearest day
        /// </summary>
        public static DateTimeOffset ToNearestDay(this DateTimeOffset value)
        {
            // Keeps the original offset, so the result is midnight in that offset, not in local
            // time.
            var trimmedTime = new DateTimeOffset(value.Year, value.Month, value.Day, 0, 0, 0, 0, value.Offset);

            if (value.Hour >= 12)
                return trimmedTime.AddDays(1);

            return trimmedTime;
        }

        /// <summary>
        /// Returns <see cref="DateTimeOffset"/> value, rounded to the nearest hour
        /// </summary>
        public static DateTimeOffset ToNearestHour(this DateTimeOffset value)
        {
            var trimmedTime = new DateTimeOffset(value.Year, value.Month, value.Day, value.Hour, 0, 0, 0, value.Offset);

            if (value.Minute >= 30)
                return trimmedTime.AddHours(1);

            return trimmedTime;
        }
        /// <summary>
        /// Returns <see cref="DateTimeOffset"/> value, rounded to the nearest minute
        /// </summary>
        public static DateTimeOffset ToNearestMinute(this DateTimeOffset value)
        {
            var trimmedTime = new DateTimeOffset(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, 0, value.Offset);

            if (value.Second >= 30)
                return trimmedTime.AddMinutes(1);

            return trimmedTime;
        }

        /// <summary>
        /// Returns <see cref="DateTimeOffset"/> value, rounded to the nearest second
        /// </summary>
        public static DateTimeOffset ToNearestSecond(this DateTimeOffset value)
        {
            // The 7-argument constructor sets milliseconds to 0, the same as TrimMilliseconds.
            var trimmedTime = new DateTimeOffset(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, value.Offset);

            if (value.Millisecond >= 500)
                return trimmedTime.AddSeconds(1);

            return trimmedTime;
        }

        /// <summary>
        /// Returns <see cref="DateTimeOffset"/> value, rounding up to the next minute
        /// </summary>
        public static DateTimeOffset ToNextMinute(this DateTimeOffset value)
        {
            // Always moves forward: 10:05:00 exactly still becomes 10:06.
            return value.TrimSeconds().AddMinutes(1);
        }

        /// <summary>
        /// Returns <see cref="DateTimeOffset"/> value, setting hours, minutes, seconds, milliseonds to 0
        /// </summary>
        public static DateTimeOffset TrimHours(this DateTimeOffset value)
        {
            return new DateTimeOffset(value.Year, value.Month, value.Day, 0, 0, 0, 0, value.Offset);
        }

        /// <summary>
        /// Returns <see cref="DateTimeOffset"/> value, setting milliseonds to 0
        /// </summary>
        public static DateTimeOffset TrimMilliseconds(this DateTimeOffset value)
        {
            return new DateTimeOffset(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, 0, value.Offset);
        }

        /// <summary>
        /// Returns <see cref="DateTimeOffset"/> value, setting minutes, seconds, milliseonds to 0
        /// </summary>
        public static DateTimeOffset TrimMinutes(this DateTimeOffset value)
        {
            return new DateTimeOffset(value.Year, value.Month, value.Day, value.Hour, 0, 0, 0, value.Offset);
        }

        /// <summary>
        /// Returns <see cref="DateTimeOffset"/> value, setting seconds, milliseonds to 0
        /// </summary>
        public static DateTimeOffset TrimSeconds(this DateTimeOffset value)
        {
            return new DateTimeOffset(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, 0, value.Offset);
        }
    }
}
