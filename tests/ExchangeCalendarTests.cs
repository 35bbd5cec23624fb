using System.Globalization;
using ClientPlugins.Timelines.ExchangeCalendar;
using CyveTor.Office365Calendar;

namespace Tests;

public sealed class GraphServerFixture : IDisposable
{
    public CalendarServer Server { get; } = new("""
        {"graph": {"accessToken": "good-token", "timeZone": "W. Europe Standard Time", "pageSize": 2, "calendars": [
          {"id": "cal-1", "name": "Work", "hexColor": "#1BA0E9", "isDefaultCalendar": true, "events": [
            {"id": "w1", "subject": "Sync", "location": "Room 2", "categories": ["A", "B"], "isAllDay": false, "start": "2026-03-02T09:00:00+01:00", "end": "2026-03-02T10:00:00+01:00"},
            {"id": "w2", "subject": "Late", "isAllDay": false, "start": "2026-03-02T23:00:00+01:00", "end": "2026-03-03T02:00:00+01:00"},
            {"id": "w3", "subject": "Holiday", "isAllDay": true, "start": "2026-03-02T00:00:00+00:00", "end": "2026-03-03T00:00:00+00:00"},
            {"id": "w4", "subject": "Trip", "isAllDay": true, "start": "2026-03-01T00:00:00+00:00", "end": "2026-03-03T00:00:00+00:00"},
            {"id": "w6", "subject": "Early", "isAllDay": false, "start": "2026-03-03T00:30:00+00:00", "end": "2026-03-03T01:30:00+00:00"},
            {"id": "w5", "subject": "Other day", "isAllDay": false, "start": "2026-03-04T09:00:00+01:00", "end": "2026-03-04T10:00:00+01:00"}]},
          {"id": "cal-2", "name": "Home", "hexColor": "#00FF00", "isDefaultCalendar": false, "events": [
            {"id": "h1", "subject": "Dentist", "location": "Town", "isAllDay": false, "start": "2026-03-02T15:00:00+01:00", "end": "2026-03-02T16:00:00+01:00"}]},
          {"id": "cal-3", "name": "Hidden", "isDefaultCalendar": false, "events": [
            {"id": "x1", "subject": "Not shown", "isAllDay": false, "start": "2026-03-02T15:00:00+01:00", "end": "2026-03-02T16:00:00+01:00"}]},
          {"id": "cal-4", "name": "Family", "hexColor": "", "isDefaultCalendar": false, "events": [
            {"id": "f1", "subject": "Visit", "isAllDay": false, "start": "2026-03-02T17:00:00+01:00", "end": "2026-03-02T18:00:00+01:00"}]}
        ]}}
        """);

    public void Dispose() => Server.Dispose();
}

public class ExchangeCalendarTests(GraphServerFixture fixture) : IClassFixture<GraphServerFixture>
{
    private Host NewHost(string? dayStartShift = null)
    {
        var settings = new Dictionary<string, object?> { [DataAccessApi.GraphBaseUrlSettingKey] = fixture.Server.HttpAddress + "/v1.0/" };
        if (dayStartShift != null)
        {
            settings["DayStartShift"] = dayStartShift;
        }
        return new Host(settings);
    }

    private static Oblatix.CyveTor.Plugins.Timelines.Timeline TokenTimeline(Host host, string token, params string[] selectedCalendars) =>
        host.Timeline(new
        {
            Type = ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
            Properties = new Dictionary<string, object>
            {
                ["UserToken"] = token,
                ["ValidUntilUtc"] = "2099-01-01T00:00:00Z",
                ["SerializedTokenCache"] = new[] { 1, 2, 3 },
                ["SerializedTokenCacheFormat"] = "MsalV3",
                ["SelectedCalendars"] = selectedCalendars
            }
        });

    /// <summary>A time of the mailbox zone as the local time a line shows.</summary>
    internal static string Local(string time) =>
        DateTimeOffset.Parse(time, CultureInfo.InvariantCulture).LocalDateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

    [Fact]
    public void PluginsListsTheExchangeTimeline()
    {
        using var host = NewHost();

        var lines = host.Plugins();

        Assert.Contains("timeline type: CyveTor/ExchangeCalendar (CyveTor.Plugin.ExchangeCalendar.Name, several instances: True)", lines);
        Assert.Contains("timeline factory: CyveTor/ExchangeCalendar -> ClientPlugins.Timelines.ExchangeCalendar.ExchangeCalendarTimeline", lines);
        Assert.Contains("entity factory: CyveTor/ExchangeCalendar -> Oblatix.CyveTor.Plugins.Activities.SingleGroupActivity", lines);
        Assert.Contains("day view loader: CyveTor/ExchangeCalendar -> ClientPlugins.Timelines.ExchangeCalendar.ExchangeCalendarDayViewLoader", lines);
        Assert.Contains("add timeline page: CyveTor/ExchangeCalendar -> ClientPlugins.Timelines.ExchangeCalendar.Wizard.AddExchangeCalendarSourceTimelineViewModel", lines);
        Assert.Contains("activity fetcher: CyveTor/ExchangeCalendar -> ClientPlugins.Timelines.ExchangeCalendar.ExchangeCalendarActivityFetcher", lines);
        Assert.Contains("source type: CyveTor/ExchangeCalendar (CyveTor.Plugin.ExchangeCalendar.NewTitle)", lines);
    }

    [Fact]
    public void DayViewAndFetcherShowTheSelectedCalendarsEventsOfTheDay()
    {
        using var host = NewHost();
        var timeline = TokenTimeline(host, "good-token", "cal-1", "cal-2", "cal-4");

        string[] expected =
        [
            $"{Local("2026-03-02T09:00:00+01:00")} - {Local("2026-03-02T10:00:00+01:00")} | Work #1BA0E9 | Sync, Room 2 (Categories: A, B)",
            $"{Local("2026-03-02T15:00:00+01:00")} - {Local("2026-03-02T16:00:00+01:00")} | Home #00FF00 | Dentist, Town",
            $"{Local("2026-03-02T17:00:00+01:00")} - {Local("2026-03-02T18:00:00+01:00")} | Family #808080 | Visit",
            "2026-03-02 00:00 - 2026-03-03 00:00 | Work #1BA0E9 | Holiday | inactive",
            $"{Local("2026-03-02T23:00:00+01:00")} - 2026-03-03 00:00 | Work #1BA0E9 | Late",
        ];
        Assert.Equal(expected, host.DayView(timeline, "2026-03-02", "2026-03-02 23:59:59"));
        Assert.Equal(expected, host.Activities(timeline, "2026-03-02", "2026-03-02"));
    }

    [Fact]
    public void WithNoCalendarSelectedTheDefaultCalendarIsInTheGreyCalendarGroup()
    {
        using var host = NewHost();

        var lines = host.Activities(TokenTimeline(host, "good-token"), "2026-03-02", "2026-03-02");

        Assert.Equal(["Sync, Room 2 (Categories: A, B)", "Holiday", "Late"], lines.Select(l => l.Split(" | ")[2]));
        Assert.All(lines, l => Assert.Contains(" | Calendar #808080 | ", l));
    }

    [Fact]
    public void WithADayStartShiftTimedItemsOutsideTheCalendarDayAreDroppedAndAllDayItemsKept()
    {
        using var host = NewHost("02:00:00");

        var lines = host.DayView(TokenTimeline(host, "good-token", "cal-1"), "2026-03-02 02:00", "2026-03-02 23:59");

        Assert.Contains("2026-03-02 02:00 - 2026-03-03 02:00 | Work #1BA0E9 | Holiday | inactive", lines);
        Assert.Contains(lines, l => l.EndsWith("| Late"));
        // Asked from the server for the shifted day, but after the calendar day that GetTimes clips to.
        Assert.DoesNotContain(lines, l => l.EndsWith("| Early"));
        Assert.Equal(3, lines.Length);
    }

    [Fact]
    public void AWrongTokenEndsInTheErrorTheLoaderReports()
    {
        using var host = NewHost();

        var lines = host.DayView(TokenTimeline(host, "wrong-token", "cal-1"), "2026-03-02", "2026-03-02 23:59:59");

        Assert.Single(lines);
        Assert.StartsWith("error: Microsoft Graph answered 401 Unauthorized", lines[0]);
    }
}
