using System.Text.Json;
using ClientPlugins.Timelines.GoogleCalendar;
using Google.Apis.Calendar.v3;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Tests;

public sealed class GoogleServerFixture : IDisposable
{
    public CalendarServer Server { get; } = new("""
        {"google": {"accessToken": "g-token", "pageSize": 2, "colors": {"1": "#AC725E", "2": "#D06B64"}, "calendars": [
          {"id": "team", "summary": "Team", "colorId": "2", "events": [
            {"id": "t1", "summary": "Standup", "location": "Room 1", "allDay": false, "start": "2026-03-02T09:00:00+01:00", "end": "2026-03-02T09:15:00+01:00"},
            {"id": "t2", "summary": "Offsite", "allDay": true, "start": "2026-03-02", "end": "2026-03-03"},
            {"id": "t3", "summary": "Late", "allDay": false, "start": "2026-03-02T23:00:00+00:00", "end": "2026-03-03T01:00:00+00:00"},
            {"id": "t4", "summary": "Review", "allDay": false, "start": "2026-03-03T10:00:00+00:00", "end": "2026-03-03T11:00:00+00:00"}]},
          {"id": "me", "summary": "Me", "backgroundColor": "#00AA00", "events": [
            {"id": "t1", "summary": "Gym", "description": "Legs", "allDay": false, "start": "2026-03-02T18:00:00+00:00", "end": "2026-03-02T19:00:00+00:00"}]},
          {"id": "hidden", "summary": "Hidden", "events": []}]}}
        """);

    public void Dispose() => Server.Dispose();
}

// Not run beside other tests: the Calendar API replacement reads its base URI from the client's current settings.
[CollectionDefinition(nameof(GoogleCalendarTests), DisableParallelization = true)]
public class GoogleCalendarCollection;

[Collection(nameof(GoogleCalendarTests))]
public class GoogleCalendarTests(GoogleServerFixture fixture) : IClassFixture<GoogleServerFixture>
{
    private Host NewHost() =>
        new(new Dictionary<string, object?> { [CalendarService.BaseUriSettingKey] = fixture.Server.HttpAddress + "/calendar/v3/" });

    /// <summary>A timeline signed in as the file data store keeps it: a token file for the timeline's key.</summary>
    private static Timeline SignedInTimeline(Host host, string key, string token, params string[] calendars)
    {
        File.WriteAllText(Path.Combine(host.DataDir, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + key), JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["access_token"] = token,
            ["token_type"] = "Bearer",
            ["expires_in"] = 365 * 24 * 3600,
            ["IssuedUtc"] = DateTime.UtcNow
        }));
        return host.Timeline(new { Type = GoogleCalendarPlugin.TimelineTypeName, TimelineKey = key, Properties = new Dictionary<string, object> { ["CalendarsToShow"] = calendars } });
    }

    [Fact]
    public void PluginsListsTheGoogleTimeline()
    {
        using var host = NewHost();

        var lines = host.Plugins();

        Assert.Contains("timeline type: CyveTor/GoogleCalendar (CyveTor.Plugin.GoogleCalendar.Name, several instances: True)", lines);
        Assert.Contains("timeline factory: CyveTor/GoogleCalendar -> ClientPlugins.Timelines.GoogleCalendar.GoogleCalendarTimeline", lines);
        Assert.Contains("day view loader: CyveTor/GoogleCalendar -> ClientPlugins.Timelines.GoogleCalendar.GoogleCalendarDayViewLoader", lines);
        Assert.Contains("add timeline page: CyveTor/GoogleCalendar -> ClientPlugins.Timelines.GoogleCalendar.Wizard.AddGoogleCalendarTimelineViewModel", lines);
        Assert.Contains("activity fetcher: CyveTor/GoogleCalendar -> ClientPlugins.Timelines.GoogleCalendar.GoogleCalendarActivityFetcher", lines);
        Assert.Contains("source type: CyveTor/GoogleCalendar (CyveTor.Plugin.GoogleCalendar.Name)", lines);
    }

    [Fact]
    public void DayViewShowsEachCalendarsEventsInItsGroup()
    {
        using var host = NewHost();
        var timeline = SignedInTimeline(host, "tl-1", "g-token", "team", "me");

        Assert.Equal(
        [
            "2026-03-02 00:00 - 2026-03-02 23:59 | Team #D06B64 | Offsite | inactive",
            $"{ExchangeCalendarTests.Local("2026-03-02T09:00:00+01:00")} - {ExchangeCalendarTests.Local("2026-03-02T09:15:00+01:00")} | Team #D06B64 | Standup (Location: Room 1)",
            $"{ExchangeCalendarTests.Local("2026-03-02T23:00:00+00:00")} - 2026-03-02 23:59 | Team #D06B64 | Late",
            $"{ExchangeCalendarTests.Local("2026-03-02T18:00:00+00:00")} - {ExchangeCalendarTests.Local("2026-03-02T19:00:00+00:00")} | Me #00AA00 | Gym",
        ], host.DayView(timeline, "2026-03-02", "2026-03-02 23:59"));
    }

    [Fact]
    public void TheFetcherWalksDaysNewestFirstWithSourceIdsPerGroup()
    {
        using var host = NewHost();
        var timeline = SignedInTimeline(host, "tl-2", "g-token", "team", "me");
        var fetcher = host.Composition.Registry.ActivityFetchers[GoogleCalendarPlugin.TimelineTypeName];

        var activities = fetcher.Enumerate(timeline, (int)new DateTime(2026, 3, 2).ToOADate(), (int)new DateTime(2026, 3, 3).ToOADate(), "", default).ToArray();

        Assert.Equal(["Review", "Offsite", "Late", "Gym", "Standup (Location: Room 1)"], activities.Select(a => a.DisplayName));
        var gym = activities.Single(a => a.DisplayName == "Gym");
        var standup = activities.Single(a => a.DisplayName == "Standup (Location: Room 1)");
        Assert.Equal($"{gym.Group.GroupId}_t1", gym.SourceId);
        Assert.Equal($"{standup.Group.GroupId}_t1", standup.SourceId);
        Assert.NotEqual(gym.SourceId, standup.SourceId);
        Assert.Equal("Gym" + Environment.NewLine + "Legs", gym.DetailsDescription);
    }

    [Fact]
    public void ACalendarOrTokenThatFailsEndsInTheErrorOfThatTimelineAlone()
    {
        using var host = NewHost();
        var good = SignedInTimeline(host, "tl-3", "g-token", "me");
        var unknownCalendar = SignedInTimeline(host, "tl-4", "g-token", "me", "other");
        var wrongToken = SignedInTimeline(host, "tl-5", "bad-token", "me");
        var results = new List<(Timeline Timeline, DayViewLoadResult? Result, Exception? Error)>();
        var done = new CountdownEvent(3);

        host.Composition.Registry.DayViewLoaders[GoogleCalendarPlugin.TimelineTypeName].BeginLoad(
            new Dictionary<Timeline, object> { [good] = null!, [unknownCalendar] = null!, [wrongToken] = null! },
            new DateTime(2026, 3, 2), new DateTime(2026, 3, 2, 23, 59, 0),
            (loaded, error) =>
            {
                lock (results)
                {
                    results.AddRange(loaded.Select(l => (l.Key, (DayViewLoadResult?)l.Value, (Exception?)error)));
                }
                done.Signal();
            });

        Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal("Gym", Assert.Single(results.Single(r => r.Timeline == good).Result!.Activities).DisplayName);
        Assert.Contains("NotFound", results.Single(r => r.Timeline == unknownCalendar).Error!.GetBaseException().Message);
        Assert.Contains("Unauthorized", results.Single(r => r.Timeline == wrongToken).Error!.GetBaseException().Message);
    }
}
