/*
 * Reads Office 365 calendars, their items and the mailbox time zone setting through DataAccessApi.
 * Each public call first runs EnsureAuthenticatedAsync, which signs in or refreshes silently when
 * the shared credentials expire within ten minutes. If a timeline was passed, the new token,
 * expiry and token cache are copied onto it and it is saved through the timelines message client.
 * Every data call reads the access token from the shared credentials object after that step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Client.Main.Logic;
using Oblatix.CyveTor.Client.Timelines.Messaging;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Helpers;
using CyveTor.Office365Calendar;
using CyveTor.Office365Calendar.Models;
using Timeline = Oblatix.CyveTor.Plugins.Timelines.Timeline;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Authentication authentication;

        private readonly Office365Credentials credentials;

        private readonly TimelinesMessageClient timelinesMessageClient;

        private readonly DataAccessApi dataAccessApi;

        public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient, DataAccessApi dataAccessApi)
        {
            credentials = globCredentials;
            this.authentication = authentication;
            this.timelinesMessageClient = timelinesMessageClient;
            this.dataAccessApi = dataAccessApi;
        }

        /// <summary>
        /// Yields one calendar at a time, each paired with all of its items between from and to,
        /// gathered into an array before the yield.
        /// </summary>
        public async IAsyncEnumerable<CalendarWithItems> GetSelectedCalendarsWithItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            await EnsureAuthenticatedAsync(timeline).ConfigureAwait(false);
            var timelineCalendarIds = timeline?.SelectedCalendars;
            var cals = await dataAccessApi.GetCalendars(this.credentials.AccessToken).ConfigureAwait(false);
            // With no timeline or an empty selection, only default calendars pass; otherwise only
            // calendars whose id is in the selection, so selected ids that match no calendar are
            // ignored.
            var filteredCalendars = cals.Where(c => EnumerableHelper.IsNullOrEmpty(timelineCalendarIds) ? c.IsDefault : timelineCalendarIds.Contains(c.Id)).ToList();
            foreach (Office365Calendar calendar in filteredCalendars)
            {
                var calendarItems = await GetCalendarItemsAsync(calendar.Id, from, to).ToArrayAsync();
                yield return new CalendarWithItems(calendar, calendarItems);
            }

            // Reads credentials.AccessToken when called, so it uses the token checked at the start
            // of the enumeration.
            async IAsyncEnumerable<CalendarItem> GetCalendarItemsAsync(string calendarId, DateTime fromDate, DateTime toDate)
            {
                await foreach (var item in dataAccessApi.GetCalendarItemsForCalendar(credentials.AccessToken, calendarId, fromDate, toDate).ConfigureAwait(false))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Returns every calendar, unfiltered by any timeline selection.
        /// </summary>
        public async Task<Office365Calendar[]> GetCalendars(ExchangeCalendarTimeline? timeline = null)
        {
            await EnsureAuthenticatedAsync(timeline).ConfigureAwait(false);
            return await dataAccessApi.GetCalendars(this.credentials.AccessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds unchecked picker entries; a calendar with no color gets the default calendar
        /// color, any other color string is converted to ARGB.
        /// </summary>
        public async Task<Office365CalendarViewModelItem[]> GetCalendarViewModelItems()
        {
            return (await GetCalendars().ConfigureAwait(false))
                .Select(a => new Office365CalendarViewModelItem
                {
                    Id = a.Id,
                    Name = a.Name,
                    IsChecked = false,
                    CalendarColor = ClientColorHelper.FromArgb(a.Color.IsNullOrEmpty() ? Office365DefaultCalendarColor.Get() : ColorHelper.ToArgb(a.Color))
                })
                .ToArray();
        }

        private async Task EnsureAuthenticatedAsync(ExchangeCalendarTimeline? timeline, CancellationToken cancellationToken = default)
        {
            // Refreshes ahead of expiry: a token valid until 12:05 checked at 11:58 fails, since
            // 12:05 is earlier than 12:08.
            if (credentials.ValidUntilUtc < DateTime.UtcNow.Add(TimeSpan.FromMinutes(10)))
            {
                // With no token cache there is nothing for a silent refresh to use, so a full
                // sign-in runs instead.
                if (credentials.SerializedTokenCache == null)
                {
                    await authentication.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await authentication.RefreshTokenSilentlyAsync(false, cancellationToken).ConfigureAwait(false);
                }
                // Only a passed timeline gets the new credentials saved; calls without one refresh
                // only the shared credentials.
                if (timeline != null)
                {
                    SaveTimelineCredentials(timeline);
                }
            }
        }

        /// <summary>
        /// Returns the time zone setting from DataAccessApi after the same authentication check.
        /// </summary>
        public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline? timeline = null)
        {
            await EnsureAuthenticatedAsync(timeline).ConfigureAwait(false);

            return await dataAccessApi.GetCalendarTimeZoneSetting(credentials.AccessToken).ConfigureAwait(false);
        }

        private void SaveTimelineCredentials(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = credentials.AccessToken;
            // Stores the expiry as an ISO 8601 string and the token cache bytes as an int array.
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(credentials.ValidUntilUtc);
            timeline.SerializedTokenCache =
                credentials.SerializedTokenCache.Select(b => (int)b).ToArray();
            timeline.SerializedTokenCacheFormat =
                credentials.SerializedTokenCacheFormat;
            // Blocks until the save completes, then copies the returned timestamp so the in-memory
            // timeline matches the stored one.
            Timeline savedTimeline = timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
            timeline.Timestamp = savedTimeline.Timestamp;
        }
    }
}
