using CyveTor.Office365Calendar.Models;

namespace CyveTor.Office365Calendar
{
    public class CalendarItemTimes
    {
        public CalendarItemTimes(DateTime startTime, DateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTime StartTime { get; }
        public DateTime EndTime { get; }
    }

    public static class CalendarItemService
    {
        /// <summary>
        /// The item's start and end, written in the mailbox zone, as local times clipped to from..to; null when
        /// the item does not overlap that range.
        /// </summary>
        public static CalendarItemTimes? GetTimes(CalendarItem item, TimeZoneInfo mailboxTimeZone, DateTime from, DateTime to)
        {
            var start = ToLocalTime(item.Start.DateTime, mailboxTimeZone);
            var end = ToLocalTime(item.End.DateTime, mailboxTimeZone);
            if (end <= from || start >= to)
            {
                return null;
            }
            return new CalendarItemTimes(start < from ? from : start, end > to ? to : end);
        }

        private static DateTime ToLocalTime(DateTime value, TimeZoneInfo timeZone) =>
            TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(value, DateTimeKind.Unspecified), timeZone, TimeZoneInfo.Local);
    }
}
