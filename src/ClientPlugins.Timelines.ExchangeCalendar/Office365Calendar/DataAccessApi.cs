using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using CyveTor.Office365Calendar.Dto;
using CyveTor.Office365Calendar.Models;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Office365Calendar
{
    /// <summary>
    /// Reads calendars over Microsoft Graph's REST calls with a signed-in user's access token.
    /// </summary>
    public class DataAccessApi
    {
        public const string GraphBaseUrlSettingKey = "ExchangeCalendar-GraphBaseUrl";
        public const string DefaultGraphBaseUrl = "https://graph.microsoft.com/v1.0/";

        private readonly HttpClient _httpClient = new HttpClient();
        private readonly GlobalAppSettings _appSettings;

        public DataAccessApi(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public async Task<Models.Office365Calendar[]> GetCalendars(string? accessToken)
        {
            var calendars = new List<Models.Office365Calendar>();
            await foreach (var calendar in GetPagesAsync<Models.Office365Calendar>(accessToken, "me/calendars", null).ConfigureAwait(false))
            {
                calendars.Add(calendar);
            }
            return calendars.ToArray();
        }

        /// <summary>
        /// The items of one calendar that overlap from..to, with their times in the mailbox's own time zone.
        /// </summary>
        public async IAsyncEnumerable<CalendarItem> GetCalendarItemsForCalendar(string? accessToken, string calendarId, DateTime from, DateTime to)
        {
            var timeZone = await GetCalendarTimeZoneSetting(accessToken).ConfigureAwait(false);
            var address = $"me/calendars/{Uri.EscapeDataString(calendarId)}/calendarView" +
                $"?startDateTime={Uri.EscapeDataString(ToIso8601(from))}&endDateTime={Uri.EscapeDataString(ToIso8601(to))}";
            await foreach (var item in GetPagesAsync<CalendarItem>(accessToken, address, timeZone.TimeZone).ConfigureAwait(false))
            {
                yield return item;
            }
        }

        public async Task<Office365TimeZone> GetCalendarTimeZoneSetting(string? accessToken)
        {
            using var response = await SendAsync(accessToken, "me/mailboxSettings/timeZone", null).ConfigureAwait(false);
            return (await response.Content.ReadFromJsonAsync<Office365TimeZone>(JsonSerializerOptions.Web).ConfigureAwait(false))!;
        }

        private async IAsyncEnumerable<T> GetPagesAsync<T>(string? accessToken, string address, string? timeZone)
        {
            for (string? next = address; next != null;)
            {
                using var response = await SendAsync(accessToken, next, timeZone).ConfigureAwait(false);
                var page = (await response.Content.ReadFromJsonAsync<GraphPage<T>>(JsonSerializerOptions.Web).ConfigureAwait(false))!;
                foreach (var value in page.Value)
                {
                    yield return value;
                }
                next = page.NextLink;
            }
        }

        private async Task<HttpResponseMessage> SendAsync(string? accessToken, string address, string? timeZone)
        {
            var baseUrl = _appSettings.GetSnapshot().Get<string?>(GraphBaseUrlSettingKey) ?? DefaultGraphBaseUrl;
            using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(baseUrl), address));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            if (timeZone != null)
            {
                request.Headers.Add("Prefer", $"outlook.timezone=\"{timeZone}\"");
            }
            var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                response.Dispose();
                throw new HttpRequestException($"Microsoft Graph answered {(int)response.StatusCode} {response.ReasonPhrase}: {body}", null, response.StatusCode);
            }
            return response;
        }

        private static string ToIso8601(DateTime value) =>
            new DateTimeOffset(value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Local) : value)
                .ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
    }
}
