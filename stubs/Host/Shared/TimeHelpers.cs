// Stand-in for the CyveTor client's time helpers. A day number is DateOnly's day number; a day runs from its midnight
// plus the day-start shift to the next day's.
using System;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static class DateTimeHelper
    {
        /// <summary>The calendar date of a date-time that carries no day-start shift (an all-day event's date).</summary>
        public static DateTime FromUnshiftedDateTime(DateTime dateTime) => dateTime.Date;
    }
}

namespace Oblatix.CyveTor.Shared.DayStartShifting
{
    public static class WindowsDayStartShiftHelper
    {
        public static TimeSpan GetDayStartShift(this IGlobalAppSettingsSnapshot settings) =>
            settings.Get<TimeSpan?>("DayStartShift") ?? TimeSpan.Zero;

        public static DateTime AsStartDateTime(int day, TimeSpan dayStartShift) =>
            DateOnly.FromDayNumber(day).ToDateTime(TimeOnly.MinValue) + dayStartShift;

        public static DateTime AsEndDateTime(int day, TimeSpan dayStartShift) => AsStartDateTime(day + 1, dayStartShift);

        /// <summary>The unshifted time of a shifted one: a day's start becomes its midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime dateTime, TimeSpan dayStartShift) => dateTime - dayStartShift;

        /// <summary>The date of the (shifted) day that the date-time lies in.</summary>
        public static DateTime AsStartDate(this DateTime dateTime, TimeSpan dayStartShift) => (dateTime - dayStartShift).Date;
    }
}

namespace Oblatix.CyveTor.Shared.Time
{
    using Oblatix.CyveTor.Shared.DayStartShifting;

    /// <summary>A moment in a time zone, for the day numbers of a day view's range.</summary>
    public class OffsetDateTime
    {
        private readonly DateTime _dayOfTime;

        private OffsetDateTime(DateTime dayOfTime) => _dayOfTime = dayOfTime;

        public static OffsetDateTime Create(DateTime localTime, TimeZoneInfo timeZone) => new(localTime);

        /// <summary>The day that starts at this moment.</summary>
        public OffsetDateTime ToDayStartDateTime() => new(_dayOfTime);

        /// <summary>The day that ends at this moment.</summary>
        public OffsetDateTime ToDayEndDateTime() => new(_dayOfTime.AddDays(-1));

        /// <summary>The day's number.</summary>
        public int ToNetTime(TimeZoneInfo timeZone) => DateOnly.FromDateTime(_dayOfTime).DayNumber;
    }

    public static class DayNumberExtensions
    {
        public static int AsDayNumber(this DateTime dateTime, TimeSpan dayStartShift) => DateOnly.FromDateTime(dateTime - dayStartShift).DayNumber;

        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) => WindowsDayStartShiftHelper.AsStartDateTime(day, dayStartShift);

        public static DateTime AsEndDateTime(this int day, TimeSpan dayStartShift) => WindowsDayStartShiftHelper.AsEndDateTime(day, dayStartShift);
    }
}
