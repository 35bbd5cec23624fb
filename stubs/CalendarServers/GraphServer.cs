// Stand-in for the Microsoft Graph calendar calls: the user's calendars, one calendar's calendar view in the asked
// time zone (paged by next links) and the mailbox time zone, for the one bearer token the data file holds.
using System.Globalization;
using System.Text.RegularExpressions;

namespace CalendarServers;

public record GraphEvent(string Id, string Subject, string? Location, string[]? Categories, bool IsAllDay, DateTimeOffset Start, DateTimeOffset End);

public record GraphCalendar(string Id, string Name, string? HexColor, bool IsDefaultCalendar, GraphEvent[] Events);

public record GraphData(string AccessToken, string TimeZone, int PageSize, GraphCalendar[] Calendars);

public static partial class GraphServer
{
    public static void Map(WebApplication app, GraphData? data)
    {
        if (data == null)
        {
            return;
        }
        var graph = app.MapGroup("/v1.0/me").AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers.Authorization == "Bearer " + data.AccessToken
                ? await next(context)
                : Results.Json(new { error = new { code = "InvalidAuthenticationToken", message = "Access token is empty or invalid." } }, statusCode: 401));

        graph.MapGet("/calendars", () => new
        {
            value = data.Calendars.Select(c => new { id = c.Id, name = c.Name, hexColor = c.HexColor ?? "", isDefaultCalendar = c.IsDefaultCalendar })
        });

        graph.MapGet("/mailboxSettings/timeZone", () => new { value = data.TimeZone });

        graph.MapGet("/calendars/{id}/calendarView", (HttpRequest request, string id, DateTimeOffset startDateTime, DateTimeOffset endDateTime, int? skip) =>
        {
            var calendar = data.Calendars.SingleOrDefault(c => c.Id == id);
            if (calendar == null)
            {
                return Results.NotFound(new { error = new { code = "ErrorItemNotFound", message = "The specified object was not found in the store." } });
            }
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(PreferredTimeZone(request) ?? "UTC");
            var from = skip ?? 0;
            var events = calendar.Events
                .Where(e => Start(e, timeZone) < endDateTime && End(e, timeZone) > startDateTime)
                .OrderBy(e => e.Start)
                .ToArray();
            var next = from + data.PageSize < events.Length
                ? $"{request.Scheme}://{request.Host}{request.Path}?startDateTime={Uri.EscapeDataString(startDateTime.ToString("o"))}&endDateTime={Uri.EscapeDataString(endDateTime.ToString("o"))}&skip={from + data.PageSize}"
                : null;
            return Results.Json(new Dictionary<string, object?>
            {
                ["value"] = events.Skip(from).Take(data.PageSize).Select(e => new
                {
                    id = e.Id,
                    subject = e.Subject,
                    location = new { displayName = e.Location ?? "" },
                    categories = e.Categories ?? [],
                    isAllDay = e.IsAllDay,
                    start = new { dateTime = Written(e.Start, e.IsAllDay, timeZone), timeZone = timeZone.Id },
                    end = new { dateTime = Written(e.End, e.IsAllDay, timeZone), timeZone = timeZone.Id },
                }),
                ["@odata.nextLink"] = next
            });
        });
    }

    // An all-day event keeps its dates in every time zone.
    private static DateTimeOffset Start(GraphEvent e, TimeZoneInfo timeZone) => e.IsAllDay ? Floating(e.Start, timeZone) : e.Start;

    private static DateTimeOffset End(GraphEvent e, TimeZoneInfo timeZone) => e.IsAllDay ? Floating(e.End, timeZone) : e.End;

    private static DateTimeOffset Floating(DateTimeOffset value, TimeZoneInfo timeZone) =>
        new(value.DateTime, timeZone.GetUtcOffset(value.DateTime));

    private static string Written(DateTimeOffset value, bool isAllDay, TimeZoneInfo timeZone) =>
        (isAllDay ? value.DateTime : TimeZoneInfo.ConvertTime(value, timeZone).DateTime).ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff", CultureInfo.InvariantCulture);

    private static string? PreferredTimeZone(HttpRequest request)
    {
        var match = PreferTimeZone().Match(request.Headers["Prefer"].ToString());
        return match.Success ? match.Groups[1].Value : null;
    }

    [GeneratedRegex("outlook\\.timezone=\"([^\"]+)\"")]
    private static partial Regex PreferTimeZone();
}
