/*
 * Wraps Google Calendar access for timelines. Each public call first authorizes through the OAuth
 * broker under the timeline key, with tokens kept in a file store at keyPath. It then builds a
 * CalendarService and hands it to GoogleApiService, which makes the actual request. Event queries
 * lazily fill the shared CalendarColors map once and pass it along. Calendar list entries become
 * unchecked list items with a brush converted from the calendar's color string.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Util.Store;
using System;
using Google.Apis.Calendar.v3.Data;
using CyveTor.GoogleCalendar;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Oblatix.CyveTor.Shared.Helpers;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using WPFColor = System.Windows.Media.Color;
using DrawingColor = System.Drawing.Color;
using System.Linq;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

        /// <summary>
        /// Created with fullPath true, so keyPath is used as given rather than under the user's
        /// application data folder.
        /// </summary>
        private readonly FileDataStore dataStore;
        private readonly string _clientSecret;
        private readonly string _clientId;

        public GoogleCalendarService(string keyPath)
        {
            _clientSecret = "YOUR_CLIENT_SECRET";
            _clientId = "YOUR_CLIENT_ID";

            dataStore = new FileDataStore(keyPath, true);
        }

        /// <summary>
        /// The timeline key is the broker's user id, so each key keeps its own stored token.
        /// Without a stored token the broker asks for consent interactively. Only read-only
        /// calendar scope is requested.
        /// </summary>
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var clientSecrets = new ClientSecrets
                {
                    ClientId = _clientId,
                    ClientSecret = _clientSecret
                };
                var scopes = new[] { CalendarService.Scope.CalendarReadonly };
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    clientSecrets,
                    scopes,
                    timelineKey,
                    cancellationToken,
                    dataStore).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                throw new Exception("Could not connect to Google Calendar, please restart the application and try again.");
            }
        }

        public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // Colors are fetched once and then reused by later calls until something resets the
            // property to null. When fetched here, authorization and service construction happen
            // twice in this call.
            if (CalendarColors == null)
            {
                await SetCalendarColors(timelineKey);
            }

            var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);
            return await GoogleApiService.GetCalendarEventsAsync(calendarService, from, to, calendarIds, CalendarColors).ConfigureAwait(false);
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            CalendarService calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);
            CalendarList listResults = await GoogleApiService.GetCalendarListAsync(calendarService);
            // Each entry is mapped by CreateCalendarListItem, keeping the list's order.
            return listResults.Items.Select(CreateCalendarListItem).ToArray();
        }

        private async Task SetCalendarColors(string timelineKey)
        {
            var calendarService = await GetCalendarService(timelineKey).ConfigureAwait(false);
            CalendarColors = await GoogleApiService.GetColorsAsync(calendarService);
        }

        private async Task<CalendarService> GetCalendarService(string timelineKey)
        {
            // Passing CancellationToken.None means authorization started from these paths cannot
            // be cancelled.
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            return new CalendarService(new Google.Apis.Services.BaseClientService.Initializer()
                                                       {
                                                           HttpClientInitializer = credential,
                                                           ApplicationName = "Google.Apis.Calendar.v3 settings page"
                                                       });
        }

        /// <summary>
        /// Splits a packed ARGB int into bytes; for example 0xFF336699 gives A=255, R=0x33, G=0x66,
        /// B=0x99, which are copied into a WPF color.
        /// </summary>
        private WPFColor ConvertDrawingColorToWpfColor(int argb)
        {
            DrawingColor drawingColor = DrawingColor.FromArgb(argb);
            return WPFColor.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
        }

        private GoogleCalendarListItem CreateCalendarListItem(CalendarListEntry calendar)
        {
            // Items start unchecked, so no calendar is selected until the user picks one.
            return new GoogleCalendarListItem
                       {
                           IsChecked = false,
                           Summary = calendar.Summary,
                           Id = calendar.Id,
                           Description = calendar.Description,
                           BackgroundColor = new SolidColorBrush(ConvertDrawingColorToWpfColor(ColorHelper.ToArgb(calendar.BackgroundColor)))
                       };
        }
    }
}
