// Stand-in for the host client's day numbers, day-start shift and intervals.
// A day number is a whole OLE Automation date (days since 1899-12-30).
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.DayStartShifting
{
    public static class DayStartShiftExtensions
    {
        public static TimeSpan GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) =>
            snapshot.Get<TimeSpan?>(GlobalAppSettings.DayStartShiftKey) ?? TimeSpan.Zero;

        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) => DateTime.FromOADate(day) + dayStartShift;

        public static DateTime AsEndDateTime(this int day, TimeSpan dayStartShift) => (day + 1).AsStartDateTime(dayStartShift);

        /// <summary>The day (its midnight) that a time falls in when days start dayStartShift after midnight.</summary>
        public static DateTime AsStartDate(this DateTime value, TimeSpan dayStartShift) => (value - dayStartShift).Date;

        /// <summary>The day of a time that is not shifted, such as the start of an all-day event.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime value) => value.Date;

        /// <summary>A shifted day's time as the calendar's time: the day-start shift taken off.</summary>
        public static DateTime GetShiftedTime(this DateTime value, TimeSpan dayStartShift) => value - dayStartShift;
    }
}

namespace Oblatix.CyveTor.Shared.Intervals
{
    public static class Interval
    {
        public static Interval<T> Create<T>(T start, T end) where T : IComparable<T> => new(start, end);
    }

    public readonly record struct Interval<T>(T Start, T End) where T : IComparable<T>
    {
        /// <summary>Whether the two intervals share any time; touching ends do not count.</summary>
        public bool Intersects(Interval<T> other) => Start.CompareTo(other.End) < 0 && other.Start.CompareTo(End) < 0;
    }
}

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class DateTimeExtensions
    {
        public static DateTime ToDateTime(this DateTime value, DateTimeKind kind) => DateTime.SpecifyKind(value, kind);
    }
}

