// Stand-in for the Google Calendar API v3 calls: the calendar list, one calendar list entry, the colours and one
// calendar's events in the asked range (as single events, paged by page tokens), for the one bearer token the data
// file holds.
using System.Globalization;

namespace CalendarServers;

public record GoogleEvent(string Id, string Summary, string? Location, string? Description, bool AllDay, DateTimeOffset Start, DateTimeOffset End);

public record GoogleCalendar(string Id, string Summary, string? Description, string? ColorId, string? BackgroundColor, GoogleEvent[] Events);

public record GoogleData(string AccessToken, int PageSize, Dictionary<string, string> Colors, GoogleCalendar[] Calendars);

public static class GoogleServer
{
    public static void Map(WebApplication app, GoogleData? data)
    {
        if (data == null)
        {
            return;
        }
        var google = app.MapGroup("/calendar/v3").AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers.Authorization == "Bearer " + data.AccessToken
                ? await next(context)
                : Error(401, "Invalid Credentials"));

        google.MapGet("/users/me/calendarList", () => new { items = data.Calendars.Select(Entry) });

        google.MapGet("/users/me/calendarList/{id}", (string id) =>
            data.Calendars.SingleOrDefault(c => c.Id == id) is { } calendar ? Results.Json(Entry(calendar)) : Error(404, "Not Found"));

        google.MapGet("/colors", () => new
        {
            calendar = data.Colors.ToDictionary(c => c.Key, c => new { background = c.Value, foreground = "#1D1D1D" })
        });

        google.MapGet("/calendars/{id}/events", (string id, DateTimeOffset timeMin, DateTimeOffset timeMax, string? pageToken) =>
        {
            var calendar = data.Calendars.SingleOrDefault(c => c.Id == id);
            if (calendar == null)
            {
                return Error(404, "Not Found");
            }
            var from = int.Parse(pageToken ?? "0", CultureInfo.InvariantCulture);
            var events = calendar.Events.Where(e => e.Start < timeMax && e.End > timeMin).OrderBy(e => e.Start).ToArray();
            return Results.Json(new
            {
                summary = calendar.Summary,
                items = events.Skip(from).Take(data.PageSize).Select(e => new
                {
                    id = e.Id,
                    summary = e.Summary,
                    location = e.Location,
                    description = e.Description,
                    start = Time(e.Start, e.AllDay),
                    end = Time(e.End, e.AllDay),
                }),
                nextPageToken = from + data.PageSize < events.Length ? (from + data.PageSize).ToString(CultureInfo.InvariantCulture) : null
            });
        });
    }

    private static object Entry(GoogleCalendar calendar) => new
    {
        id = calendar.Id,
        summary = calendar.Summary,
        description = calendar.Description,
        colorId = calendar.ColorId,
        backgroundColor = calendar.BackgroundColor
    };

    private static object Time(DateTimeOffset value, bool allDay) => allDay
        ? new { date = value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) }
        : new { dateTime = value.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture) };

    private static IResult Error(int code, string message) =>
        Results.Json(new { error = new { code, message, errors = new[] { new { message, reason = code == 404 ? "notFound" : "authError" } } } }, statusCode: code);
}
