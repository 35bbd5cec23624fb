/*
 * Turns calendar entries for one day range into timeline activities, using either the older
 * Exchange web service or the Office 365 service, depending on what the timeline holds. GetEvents
 * chooses the source: stored username and password properties take the legacy path, and an access
 * token takes the newer path. Otherwise it throws. Both builders filter all-day items to the
 * requested day and fit timed items to the range. Each builder also assigns a group and builds the
 * display name and descriptions. New activity and group objects come only from the supplied
 * factory delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Exchange365WS;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using CyveTor.Office365Calendar;
using CyveTor.Office365Calendar.Models;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        /// <summary>
        /// Blocks on the asynchronous Office 365 calls through Result, so the caller waits until
        /// the calendars and the timezone setting have arrived.
        /// </summary>
        public static Activity[] GetEvents(
            ExchangeCalendarTimeline timeline,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to,
            Office365CalendarService office365CalenderService,
            Func<string, string> decryptPassword, TimeSpan dayStartShift)
        {
            // Legacy
            if (timeline.Properties.TryGetValue("Office365Url", out var password) &&
                timeline.Properties.TryGetValue("Username", out var username))
            {
                // The value stored under "Office365Url" is run through decryptPassword and sent as
                // the password. The query range is from and to, each moved by a day count read
                // from ResourceConstants.
                var events = ExchangeCalendarService.GetCalendarItems(
                    (string)username,
                    decryptPassword((string)password),
                    from.AddDays(ResourceConstants.GetDouble(0)),
                    to.AddDays(ResourceConstants.GetDouble(1))
                );

                return CreateLegacy(getNewActivity, getNewGroup, events.ToArray(), from, to, dayStartShift);
            }

            if (timeline.AccessToken != null)
            {
                // The query uses the same offset range as the legacy branch; ToArrayAsync gathers
                // every selected calendar with its items before building starts.
                var calendars = office365CalenderService.GetSelectedCalendarsWithItems(
                    from.AddDays(ResourceConstants.GetDouble(0)), 
                    to.AddDays(ResourceConstants.GetDouble(1)),
                    timeline
                ).ToArrayAsync()
                .Result;
                var timezone = office365CalenderService.GetTimezoneSetting(timeline).Result;
                // When the timeline has no selected calendars, every calendar gets the grey
                // default group instead of its own name and colour.
                return Create(
                    getNewActivity, 
                    getNewGroup, 
                    calendars,
                    from,
                    to,
                    dayStartShift,
                    timezone,
                    timeline.SelectedCalendars.IsNullOrEmpty()
                );
            }

            // Reached only when the timeline has neither the legacy username and password
            // properties nor an access token.
            throw new Exception("missing login credentials");
        }

        private static Activity[] Create(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            CalendarWithItems[] calendars,
            DateTime dayFrom,
            DateTime dayTo,
            TimeSpan dayStartShift,
            Office365TimeZone timezone,
            // ReSharper disable once SuggestBaseTypeForParameter
            bool showAllCalendars)
        {
            var result = new List<Activity>();

            // Converts the mailbox timezone id from the service into a TimeZoneInfo;
            // CalendarItemService.GetTimes uses it for the timed items.
            var tz = TimeZoneInfo.FindSystemTimeZoneById(timezone.TimeZone);

            foreach (var calendar in calendars)
            {
                // A new group object is made for each calendar, even in show-all mode, so
                // calendars never share a group instance.
                var defaultGroup = showAllCalendars
                    // ReSharper disable once PossibleNullReferenceException
                    ? getNewGroup().SetDefaultGroupCalendar()
                    : getNewGroup().SetGroupToCalendar(calendar.Calendar.Name, calendar.Calendar.Color);

                foreach (var item in calendar.Items)
                {
                    // date filtering - doesn't work for all day events for some reason
                    // timezone issues - doesn't always deliver all items requested
                    if (item.IsAllDay && dayFrom.GetShiftedTime(dayStartShift) != item.Start.DateTime)
                        continue;

                    // A null result means the timed item does not fall inside the shifted range;
                    // all-day items are kept even when this is null.
                    var times = CalendarItemService.GetTimes(
                        item, 
                        tz,
                        dayFrom.GetShiftedTime(dayStartShift),
                        dayTo.GetShiftedTime(dayStartShift)
                    );
                    if (item.IsAllDay == false && times == null)
                        continue;

                    var newActivity = getNewActivity();

                    newActivity.SourceId = item.Id;

                    // For example, subject "Standup", location "Room 4" and categories Red and
                    // Blue give "Standup, Room 4 (Categories: Red, Blue)".
                    newActivity.DisplayName = item.Subject + (
                        string.IsNullOrEmpty(item.Location?.DisplayName)
                        ? ""
                        : ", " + item.Location.DisplayName
                    ) + (item.Categories != null && item.Categories.Count > 0
                        ? " (Categories: " + String.Join(", ", item.Categories) + ")"
                        : ""
                    );
                    newActivity.Group = defaultGroup;

                    var activityTooltip = newActivity.DisplayName;

                    newActivity.TooltipDescription = activityTooltip.GetPluginTooltipDescription(activityTooltip);
                    newActivity.DetailsDescription = activityTooltip.GetPluginDetailsDescription(activityTooltip);

                    // An all-day item covers the whole unshifted range and is marked inactive;
                    // timed items take the times GetTimes fitted to the range.
                    if (item.IsAllDay)
                    {
                        newActivity.StartTime = dayFrom;
                        newActivity.IsActive = false;
                        newActivity.EndTime = dayTo;
                    }
                    else
                    {
                        newActivity.StartTime = times.StartTime;
                        newActivity.EndTime = times.EndTime;
                    }

                    result.Add(newActivity);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Makes the group a fixed grey group with name, display key and source id all set to
        /// "Calendar", so all such groups look and key the same.
        /// </summary>
        private static Group SetDefaultGroupCalendar(this Group groupActivity)
        {
            groupActivity.DisplayName = "Calendar";
            groupActivity.Color = ColorHelper.RgbValuesToColor(128, 128, 128);
            groupActivity.DisplayKey = groupActivity.DisplayName;
            groupActivity.SourceId = "Calendar";
            return groupActivity;
        }
        /// <summary>
        /// The calendar name serves as display name, display key and source id, so two calendars
        /// with the same name get matching keys.
        /// </summary>
        private static Group SetGroupToCalendar(this Group groupActivity, string calendarName, string hexColor)
        {
            groupActivity.DisplayName = calendarName;
            groupActivity.DisplayKey = groupActivity.DisplayName;
            // A null or empty color falls back to the same grey as the default group.
            groupActivity.Color = !string.IsNullOrEmpty(hexColor) ? hexColor.ToRgb() : ColorHelper.RgbValuesToColor(128, 128, 128);
            groupActivity.SourceId = calendarName;

            return groupActivity;
        }

        // legacy support for accounts with the old plugin
        private static Activity[] CreateLegacy(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            CalendarItemType[] items,
            DateTime dayFrom,
            DateTime dayTo,
            TimeSpan dayStartShift)
        {
            // The legacy path has no calendar list, so one shared default group is used for every
            // item.
            var groupActivity = getNewGroup().SetDefaultGroupCalendar();

            var result = new List<Activity>();
            foreach (var item in items)
            {
                // All-day items are kept only when their start, converted to local time, equals
                // the shifted start of the day.
                if (item.IsAllDayEvent && dayFrom.GetShiftedTime(dayStartShift) != item.Start.ToLocalTime())
                    continue;

                var newActivity = getNewActivity();

                newActivity.SourceId = item.ItemId.Id;

                newActivity.DisplayName = item.Subject + (
                    string.IsNullOrEmpty(item.Location)
                        ? ""
                        : ", " + item.Location
                );
                // Categories are added in parentheses after a comma, so "Standup" at "Room 4" with
                // Red and Blue gives "Standup, Room 4, (Red, Blue)".
                if (item.Categories != null && item.Categories.Length > 0)
                {
                    newActivity.DisplayName += ", (";
                    foreach (var cat in item.Categories)
                    {
                        if (cat != item.Categories[0])
                            newActivity.DisplayName += ", ";

                        newActivity.DisplayName += cat;
                    }

                    newActivity.DisplayName += ")";
                }
                
                newActivity.Group = groupActivity;

                var activityTooltip = newActivity.DisplayName;

                newActivity.TooltipDescription = activityTooltip.GetPluginTooltipDescription(activityTooltip);
                newActivity.DetailsDescription = activityTooltip.GetPluginDetailsDescription(activityTooltip);

                if (item.IsAllDayEvent)
                {
                    newActivity.StartTime = dayFrom;
                    newActivity.IsActive = false;
                    newActivity.EndTime = dayTo;
                }
                else
                {
                    // Local start and end are clamped to the range. For example, a 07:00 to 09:00
                    // event on a day starting at 08:00 becomes 08:00 to 09:00.
                    newActivity.StartTime = dayFrom > item.Start.ToLocalTime() ? dayFrom : item.Start.ToLocalTime();
                    newActivity.EndTime = dayTo < item.End.ToLocalTime() ? dayTo : item.End.ToLocalTime();
                }

                result.Add(newActivity);
            }

            return result.ToArray();
        }
    }
}
