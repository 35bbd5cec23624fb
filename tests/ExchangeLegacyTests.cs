using System.Text.Json;
using ClientPlugins.Timelines.ExchangeCalendar;

namespace Tests;

public sealed class EwsServerFixture : IDisposable
{
    public CalendarServer Server { get; } = new("""
        {"ews": {"username": "jane", "password": "secret", "items": [
          {"id": "l1", "subject": "Sync", "location": "Room 2", "categories": ["A", "B"], "isAllDayEvent": false, "start": "2026-03-02T09:00:00+01:00", "end": "2026-03-02T10:00:00+01:00"},
          {"id": "l2", "subject": "Late", "isAllDayEvent": false, "start": "2026-03-02T23:00:00+00:00", "end": "2026-03-03T02:00:00+00:00"},
          {"id": "l3", "subject": "Holiday", "isAllDayEvent": true, "start": "2026-03-02T00:00:00+00:00", "end": "2026-03-03T00:00:00+00:00"},
          {"id": "l4", "subject": "Trip", "isAllDayEvent": true, "start": "2026-03-01T00:00:00+00:00", "end": "2026-03-03T00:00:00+00:00"}]}}
        """, https: true);

    public void Dispose() => Server.Dispose();
}

// The legacy read goes over HTTPS, so these run the PluginHost program, which trusts the stand-in's
// certificate through SSL_CERT_FILE.
public class ExchangeLegacyTests(EwsServerFixture fixture) : IClassFixture<EwsServerFixture>, IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("exchange-legacy-").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private static Dictionary<string, object> Legacy(string password) => new() { ["Username"] = "jane", ["Office365Url"] = password };

    private string[] Run(CalendarServer server, string command, Dictionary<string, object> properties, string from, string to)
    {
        var settings = Path.Combine(_folder, "settings.json");
        File.WriteAllText(settings, JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["ExchangeCalendar-EwsEndpoint"] = server.HttpsAddress + "/EWS/Exchange.asmx"
        }));
        var timeline = Path.Combine(_folder, "timeline.json");
        File.WriteAllText(timeline, JsonSerializer.Serialize(new { Type = ExchangeCalendarLoaderPluginConstants.TimelineTypeName, Properties = properties }, JsonSerializerOptions.Web));
        return Host.Run(server.CertificateFile, "--settings", settings, "--data", Path.Combine(_folder, "data"), command, timeline, from, to);
    }

    [Fact]
    public void ALegacyTimelineShowsItsItemsInTheCalendarGroup()
    {
        var legacy = Legacy("secret");

        string[] expected =
        [
            $"{ExchangeCalendarTests.Local("2026-03-02T09:00:00+01:00")} - {ExchangeCalendarTests.Local("2026-03-02T10:00:00+01:00")} | Calendar #808080 | Sync, Room 2, (A, B)",
            "2026-03-02 00:00 - 2026-03-03 00:00 | Calendar #808080 | Holiday | inactive",
            $"{ExchangeCalendarTests.Local("2026-03-02T23:00:00+00:00")} - 2026-03-03 00:00 | Calendar #808080 | Late",
        ];
        Assert.Equal(expected, Run(fixture.Server, "dayview", legacy, "2026-03-02", "2026-03-02 23:59:59"));
        Assert.Equal(expected, Run(fixture.Server, "activities", legacy, "2026-03-02", "2026-03-02"));
    }

    [Fact]
    public void ALegacyTimelineWithATokenTakesTheLegacyPath()
    {
        // A token that no Graph server would take: the legacy properties win.
        var withToken = new Dictionary<string, object>(Legacy("secret"))
        {
            ["UserToken"] = "some-token",
            ["ValidUntilUtc"] = "2099-01-01T00:00:00Z",
            ["SerializedTokenCache"] = new[] { 1 },
            ["SerializedTokenCacheFormat"] = "MsalV3"
        };

        var lines = Run(fixture.Server, "activities", withToken, "2026-03-02", "2026-03-02");

        Assert.Equal(3, lines.Length);
        Assert.All(lines, l => Assert.Contains(" | Calendar #808080 | ", l));
    }

    [Fact]
    public void AWrongPasswordOrAnErrorResponseEndsInTheLoadersError()
    {
        var lines = Run(fixture.Server, "dayview", Legacy("wrong"), "2026-03-02", "2026-03-02 23:59:59");
        Assert.Equal("error: The HTTP request is unauthorized with client authentication scheme 'Basic'. The authentication header received from the server was 'Basic realm=\"EWS\"'.", Assert.Single(lines));

        using var failing = new CalendarServer("""
            {"ews": {"username": "jane", "password": "secret", "items": [],
              "error": {"responseClass": "Error", "responseCode": "ErrorMailboxMoveInProgress", "messageText": "The mailbox is being moved."}}}
            """, https: true);
        lines = Run(failing, "dayview", Legacy("secret"), "2026-03-02", "2026-03-02 23:59:59");
        Assert.Equal("error: Unexpected response code: ErrorMailboxMoveInProgress The mailbox is being moved.", Assert.Single(lines));
    }
}
