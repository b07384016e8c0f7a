using System;
using System.Globalization;
using System.Linq;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="DateTime"/>.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Gets date of yesterday.
        /// </summary>
        /// <param name="value"><see cref="DateTime"/>.</param>
        /// <returns>Date of yesterday.</returns>
        public static DateTime Yesterday(this DateTime value)
        {
            return value.AddDays(-1);
        }

        /// <summary>
        /// Gets date of tomorrow.
        /// </summary>
        /// <param name="value"><see cref="DateTime"/>.</param>
        /// <returns>Date of tomorrow.</returns>
        public static DateTime Tomorrow(this DateTime value)
        {
            return value.AddDays(1);
        }
        
        public static TimeSpan TimeUntilMidnight(this DateTime value)
        {
            // Counts from the value's time of day. Example: at 18:00 the result is 6 hours.
            return TimeSpan.FromMilliseconds(86400000d - value.TimeOfDay.TotalMilliseconds);
        }

        public static bool IsAzureDateTimeVariable(this string value)
        {
            // Matches text that begins with a quote, then \/Date(, as in a JSON-escaped Date(...)
            // value.
            return value.StartsWith("\"\\/Date(", StringComparison.Ordinal);
        }

        public static DateTime? FromAzureDateTimeVariable(this string value)
        {
            // All digits are joined, so a minus sign or offset digits such as +0100 become part of
            // the number.
            var number = new string(value.Where(char.IsDigit).ToArray());
            // An input with no digits gives an empty string, which fails to parse and returns
            // null.
            if (!decimal.TryParse(number, out var numericDate))
                return null;

            // 1500000000000 ms / 1000 gives 1500000000 s for FromTimestampUtc.
            var secondsSinceEpoch = numericDate / 1000;

            return ((long)secondsSinceEpoch).FromTimestampUtc();
        }

        /// <summary>
        /// Formats a <see cref="DateTime"/> to a string in ISO 8601 UTC format.
        /// </summary>
        /// <param name="value">The <see cref="DateTime"/> to format.</param>
        /// <returns>The <see cref="DateTime"/> formatted as a <see cref="string"/>.</returns>
        public static string ToStringUtc(this DateTime value)
        {
            // The value is not converted. The Z suffix is only correct when the value is already
            // UTC.
            return value.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Create <see cref="DateTime"/> from unix timestamp.
        /// </summary>
        /// <param name="value">Timestamp</param>
        /// <returns><see cref="DateTime"/> instance</returns>
        public static DateTime FromTimestampUtc(this long value)
        {
            // Example: 86400 gives 1970-01-02 00:00:00 UTC.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(value);
        }

        public static string ToDiscoveryDateTimeString(this DateTime value)
        {
            return value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string ToGeneralPatternString(this DateTime value)
        {
            return value.ToString("G", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Local offset in hours at the moment of reading, for example 2.0 for UTC+2. The two clock
        /// reads can differ by a few ticks.
        /// </summary>
        public static double UtcOffset => DateTime.Now.Subtract(DateTime.UtcNow).TotalHours;

        /// <summary>
        /// Gets a value indicating whether date occurs between desired dates.
        /// </summary>
        /// <param name="source"><see cref="DateTime"/> from description.</param>
        /// <param name="startDate">Lower date to compare to.</param>
        /// <param name="endDate">Upper date to compare to.</param>
        /// <returns><c>true</c> if date occurs between desired dates; otherwise, <c>false</c>.</returns>
        public static bool IsBetween(this DateTime source, DateTime startDate, DateTime endDate)
        {
            // Both ends are inclusive, and Kind is ignored in the comparison.
            return source >= startDate && source <= endDate;
        }

        /// <summary>
        /// Gets a value indicating whether the day is today.
        /// </summary>
        /// <param name="date"><see cref="DateTime"/> from description.</param>
        /// <returns><c>true</c> if the day is today; otherwise, <c>false</c>.</returns>
        public static bool IsToday(this DateTime date)
        {
            return date.Date == DateTime.Today;
        }

        /// <summary>
        /// Gets a value indicating whether the day is this week.
        /// </summary>
        /// <param name="date"><see cref="DateTime"/> from description.</param>
        /// <returns><c>true</c> if the day is this week; otherwise, <c>false</c>.</returns>
        public static bool IsThisWeek(this DateTime date)
        {
            // Week numbers follow the current culture's calendar rule, so results can differ
            // between cultures.
            return date.Year == DateTime.Today.Year && date.GetWeekOfYear() == DateTime.Today.GetWeekOfYear();
        }

        /// <summary>
        /// Gets a value indicating whether the day is last week.
        /// </summary>
        /// <param name="date"><see cref="DateTime"/> from description.</param>
        /// <returns><c>true</c> if the day is last week; otherwise, <c>false</c>.</returns>
        public static bool IsLastWeek(this DateTime date)
        {
            var today = DateTime.Today;
            var currentWeek = today.GetWeekOfYear();
            var lastWeek = date.GetWeekOfYear();

            // Outside week 1 the date must be less than two weeks ago and in the previous week
            // number.
            if (currentWeek != 1)
                return date.Date > today.AddDays(-14) && lastWeek == currentWeek - 1;

            // In week 1 only week 53 of the previous year counts. Years that end in week 52 never
            // match.
            return date.Year == today.Year - 1 && lastWeek == 53;
        }

        /// <summary>
        /// Gets a value indicating whether the day was yesterday.
        /// </summary>
        /// <param name="date"><see cref="DateTime"/> from description.</param>
        /// <returns><c>true</c> if the day was yesterday; otherwise, <c>false</c>.</returns>
        public static bool IsYesterday(this DateTime date)
        {
            return date.Date == DateTime.Today.AddDays(-1).Date;
        }

        /// <summary>
        /// Gets a value indicating whether the day is this month.
        /// </summary>
        /// <param name="date"><see cref="DateTime"/> from description.</param>
        /// <returns><c>true</c> if the day is this month; otherwise, <c>false</c>.</returns>
        public static bool IsThisMonth(this DateTime date)
        {
            // Mixes Now and Today, which agree except for a call made exactly at midnight.
            if (date.Year != DateTime.Now.Year)
                return false;

            return date.Month == DateTime.Today.Month;
        }

        /// <summary>
        /// Gets a value indicating whether the day was last month.
        /// </summary>
        /// <param name="date"><see cref="DateTime"/> from description.</param>
        /// <returns><c>true</c> if the day was last month; otherwise, <c>false</c>.</returns>
        public static bool IsLastMonth(this DateTime date)
        {
            var today = DateTime.Today;
            // January is handled separately so that last month becomes December of the previous
            // year.
            if (today.Month != 1)
                return date.Year == DateTime.Today.Year && date.Month == today.Month - 1;

            return date.Year == DateTime.Today.Year - 1 && date.Month == 12;
        }

        /// <summary>
        /// Gets ordinal value of week in year of the specified date.
        /// </summary>
        /// <param name="dateTime">Date from description.</param>
        /// <returns>Ordinal value of week in year of the specified date.</returns>
        public static int GetWeekOfYear(this DateTime dateTime)
        {
            var dateTimeFormatInfo = DateTimeFormatInfo.CurrentInfo;
            // Returns 0 if there is no current format info.
            return dateTimeFormatInfo != null
                ? dateTimeFormatInfo.Calendar.GetWeekOfYear(dateTime, dateTimeFormatInfo.CalendarWeekRule, dateTimeFormatInfo.FirstDayOfWeek)
                : 0;
        }

        /// <summary>
        /// Changes the time of <see cref="DateTime"/>..
        /// </summary>
        /// <param name="date"><see cref="DateTime"/> from description.</param>
        /// <param name="hours">New hours.</param>
        /// <param name="minutes">New minutes.</param>
        /// <param name="seconds">New seconds.</param>
        /// <returns><see cref="DateTime"/> with new time value.</returns>
        public static DateTime SetTime(this DateTime date, int hours, int minutes, int seconds)
        {
            // Hours above 23 roll over into the next day through TimeSpan addition.
            return date.SetTime(new TimeSpan(hours, minutes, seconds));
        }

        /// <summary>
        /// Changes the time of <see cref="DateTime"/>..
        /// </summary>
        /// <param name="date"><see cref="DateTime"/> from description.</param>
        /// <param name="time">Time.</param>
        /// <returns><see cref="DateTime"/> with new time value.</returns>
        public static DateTime SetTime(this DateTime date, TimeSpan time)
        {
            // Keeps Kind and the date, then adds time to midnight.
            return date.Date.Add(time);
        }

        /// <summary>
        /// Convert <see cref="DateTime"/> to <see cref="DateTimeOffset"/> according to local timezone.
        /// </summary>
        /// <param name="localDateTime">Date time in local timezone</param>
        /// <returns>DateTimeOffset instance.</returns>
        public static DateTimeOffset ToDateTimeOffset(this DateTime localDateTime)
        {
            return localDateTime.ToDateTimeOffset(null);
        }

        /// <summary>
        /// Convert <see cref="DateTime"/> to <see cref="DateTimeOffset"/> according to local timezone.
        /// </summary>
        /// <param name="localDateTime">Date time in local timezone</param>
        /// <param name="localTimeZone">TimeZoneInfo instance. Optional - use <see cref="TimeZoneInfo.Local"/> if not specified.</param>
        /// <returns>DateTimeOffset instance.</returns>
        public static DateTimeOffset ToDateTimeOffset(this DateTime localDateTime, TimeZoneInfo localTimeZone)
        {
            localTimeZone = localTimeZone ?? TimeZoneInfo.Local;

            // Kind is dropped, so a UTC or Local value is read as wall-clock time in localTimeZone
            // rather than converted from its own zone.
            if (localDateTime.Kind != DateTimeKind.Unspecified)
            {
                localDateTime = new DateTime(localDateTime.Ticks, DateTimeKind.Unspecified);
            }

            // The resulting DateTimeOffset has offset zero. An invalid local time, such as one in
            // a spring-forward gap, throws ArgumentException.
            return TimeZoneInfo.ConvertTimeToUtc(localDateTime, localTimeZone);
        }

        /// <summary>
        /// Gets days number between 2 dates.
        /// </summary>
        /// <param name="fromDate">Date from.</param>
        /// <param name="toDate">Date to.</param>
        /// <returns>Days number between 2 dates.</returns>
        public static int GetDays(this DateTime fromDate, DateTime toDate)
        {
            // Rounds to the nearest whole day: 1.5 days gives 2. Negative when toDate is earlier.
            return Convert.ToInt32(toDate.Subtract(fromDate).TotalDays);
        }

        /// <summary>
        /// Convert <see cref="DateTime"/> to Unix timestamp.
        /// </summary>
        /// <param name="source"><see cref="DateTime"/> instance.</param>
        /// <returns>Seconds that passed since <see cref="DateTime"/> to 1.1.1970 00:00:00 UTC.</returns>
        public static long ToUnixTime(this DateTime source)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Unspecified Kind is treated as local by ToUniversalTime. The cast truncates
            // fractional seconds toward zero.
            return (long)(source.ToUniversalTime() - epoch).TotalSeconds;
        }

        /// <summary>
        /// Convert <see cref="DateTime"/> to Unix timestamp.
        /// </summary>
        /// <param name="source"><see cref="DateTime"/> instance.</param>
        /// <returns>Milliseconds that passed since <see cref="DateTime"/> to 1.1.1970 00:00:00 UTC.</returns>
        public static long ToUnixTimeInMilliseconds(this DateTime source)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            
            return (long)(source.ToUniversalTime() - epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Gets the elapsed time since the specified time to the current <see cref="DateTime"/>.
        /// </summary>
        public static TimeSpan Elapsed(this DateTime datetime)
        {
            // Assumes datetime is local time. The Kind is not considered in the subtraction.
            return DateTime.Now - datetime;
        }

        /// <summary>
        /// Returns DateTime value, setting milliseconds to 0
        /// </summary>
        public static DateTime TrimMilliseconds(this DateTime value)
        {
            // Sub-millisecond ticks are also dropped, because the value is rebuilt from whole
            // fields.
            return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, 0, value.Kind);
        }

        /// <summary>
        /// Returns DateTime value, setting seconds, milliseonds to 0
        /// </summary>
        public static DateTime TrimSeconds(this DateTime value)
        {
            return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, 0, value.Kind);
        }

        /// <summary>
        /// Returns DateTime value, rounded to the nearest second
        /// </summary>
        public static DateTime ToNearestSecond(this DateTime value)
        {
            var trimmedTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, 0, value.Kind);

            // Halves round up: 12:00:00.500 becomes 12:00:01.
            if (value.Millisecond >= 500)
                return trimmedTime.AddSeconds(1);
            
            return trimmedTime;
        }

        /// <summary>
        /// Returns DateTime value, rounded to the nearest minute
        /// </summary>
        public static DateTime ToNearestMinute(this DateTime value)
        {
            var trimmedTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, 0, value.Kind);

            // Only whole seconds decide: 12:00:29.999 rounds down to 12:00.
            if (value.Second >= 30)
                return trimmedTime.AddMinutes(1);

            return trimmedTime;
        }

        /// <summary>
        /// Returns DateTime value, rounded to the nearest hour
        /// </summary>
        public static DateTime ToNearestHour(this DateTime value)
        {
            var trimmedTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, 0, 0, 0, value.Kind);

            if (value.Minute >= 30)
                return trimmedTime.AddHours(1);

            return trimmedTime;
        }

        /// <summary>
        /// Returns DateTime value, rounded to the nearest day
        /// </summary>
        public static DateTime ToNearestDay(this DateTime value)
        {
            var trimmedTime = new DateTime(value.Year, value.Month, value.Day, 0, 0, 0, 0, value.Kind);

            if (value.Hour >= 12)
                return trimmedTime.AddDays(1);

            return trimmedTime;
        }
    }
}
