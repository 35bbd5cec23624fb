using System.Text.Json.Serialization;

namespace CyveTor.Office365Calendar.Models
{
    /// <summary>
    /// A calendar of the signed-in user, as Microsoft Graph gives it.
    /// </summary>
    public class Office365Calendar
    {
        public string Id { get; set; }
        public string Name { get; set; }

        /// <summary>The calendar's colour as "#RRGGBB", or empty when it has none.</summary>
        [JsonPropertyName("hexColor")]
        public string? Color { get; set; }

        [JsonPropertyName("isDefaultCalendar")]
        public bool IsDefault { get; set; }
    }

    public class Location
    {
        public string? DisplayName { get; set; }
    }

    /// <summary>A time as written in a time zone, which the DateTime itself does not carry.</summary>
    public class DateTimeTimeZone
    {
        public DateTime DateTime { get; set; }
        public string TimeZone { get; set; }
    }

    public class CalendarItem
    {
        public string Id { get; set; }
        public string? Subject { get; set; }
        public Location? Location { get; set; }
        public List<object>? Categories { get; set; }
        public bool IsAllDay { get; set; }
        public DateTimeTimeZone Start { get; set; }
        public DateTimeTimeZone End { get; set; }
    }

    public class CalendarWithItems
    {
        public CalendarWithItems(Office365Calendar calendar, CalendarItem[] items)
        {
            Calendar = calendar;
            Items = items;
        }

        public Office365Calendar Calendar { get; }
        public IEnumerable<CalendarItem> Items { get; }
    }

    /// <summary>The mailbox's time zone, a Windows time zone id.</summary>
    public class Office365TimeZone
    {
        [JsonPropertyName("value")]
        public string TimeZone { get; set; }
    }

    public static class Office365DefaultCalendarColor
    {
        /// <summary>The colour, as ARGB, of a calendar that has none of its own.</summary>
        public static int Get() => unchecked((int)0xFF1BA0E9);
    }
}

namespace CyveTor.Office365Calendar.Dto
{
    /// <summary>One page of a Microsoft Graph collection and the link to the next one.</summary>
    public class GraphPage<T>
    {
        public T[] Value { get; set; } = [];

        [JsonPropertyName("@odata.nextLink")]
        public string? NextLink { get; set; }
    }
}
