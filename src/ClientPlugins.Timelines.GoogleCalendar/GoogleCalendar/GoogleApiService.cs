using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Oblatix.CyveTor.Shared.Helpers;

namespace CyveTor.GoogleCalendar
{
    /// <summary>
    /// One event of a calendar, its times as local times.
    /// </summary>
    public class CalendarEvent
    {
        public string Id { get; set; }
        public string? Summary { get; set; }
        public string? Location { get; set; }
        public string? Description { get; set; }
        public bool IsAllDay { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
    }

    /// <summary>
    /// The events of one calendar, with the calendar's title, id and colour (0xRRGGBB).
    /// </summary>
    public class CalendarEventGroup
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Color { get; set; }
        public IEnumerable<CalendarEvent> CalendarEvents { get; set; } = [];
    }

    /// <summary>
    /// The Google Calendar API calls of the plug-in.
    /// </summary>
    public static class GoogleApiService
    {
        private const string DefaultColor = "#808080";

        public static Task<CalendarList> GetCalendarListAsync(CalendarService service)
        {
            return service.CalendarList.List().ExecuteAsync();
        }

        public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service)
        {
            return (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar;
        }

        /// <summary>
        /// The events of each asked calendar between from and to, recurring events as their single occurrences.
        /// </summary>
        public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to,
            string[] calendarIds, IDictionary<string, ColorDefinition> colors)
        {
            var groups = new List<CalendarEventGroup>();
            foreach (var calendarId in calendarIds)
            {
                var calendar = await service.CalendarList.Get(calendarId).ExecuteAsync().ConfigureAwait(false);
                var color = calendar.ColorId != null && colors.TryGetValue(calendar.ColorId, out var definition)
                    ? definition.Background
                    : calendar.BackgroundColor;
                var events = new List<CalendarEvent>();
                var request = service.Events.List(calendarId);
                request.SingleEvents = true;
                request.TimeMinDateTimeOffset = from;
                request.TimeMaxDateTimeOffset = to;
                do
                {
                    var page = await request.ExecuteAsync().ConfigureAwait(false);
                    events.AddRange(page.Items.Select(CreateCalendarEvent));
                    request.PageToken = page.NextPageToken;
                } while (request.PageToken != null);

                groups.Add(new CalendarEventGroup
                {
                    Id = calendarId,
                    Title = calendar.Summary ?? calendarId,
                    Color = (color ?? DefaultColor).ToRgb(),
                    CalendarEvents = events
                });
            }
            return groups.ToArray();
        }

        private static CalendarEvent CreateCalendarEvent(Event calendarEvent)
        {
            var isAllDay = calendarEvent.Start.Date != null;
            return new CalendarEvent
            {
                Id = calendarEvent.Id,
                Summary = calendarEvent.Summary,
                Location = calendarEvent.Location,
                Description = calendarEvent.Description,
                IsAllDay = isAllDay,
                StartTime = Time(calendarEvent.Start),
                EndTime = Time(calendarEvent.End)
            };
        }

        // An all-day event's date is a local day; a timed event's time is given as local time.
        private static DateTimeOffset Time(EventDateTime time) =>
            time.Date != null
                ? new DateTimeOffset(DateTime.Parse(time.Date, System.Globalization.CultureInfo.InvariantCulture))
                : time.DateTimeDateTimeOffset!.Value.ToLocalTime();
    }
}
