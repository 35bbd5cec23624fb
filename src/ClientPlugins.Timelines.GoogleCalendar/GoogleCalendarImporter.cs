/*
 * Turns events from one or more Google calendars into Activity objects for a timeline covering a
 * from–to range. GetEvents gets events grouped by calendar from GoogleCalendarService. It then
 * builds one Group per calendar and one Activity per kept event, using the factory delegates the
 * caller passes in. Timed events are kept only when their start falls inside the range after
 * day-start shifting, and are clipped to that range. All-day events are always kept and stretched
 * over the whole range. The activities from every calendar are flattened into one array.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using CyveTor.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter
{
    public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
    {
        _googleCalendarService = googleCalendarService;
        _globalAppSettings = globalAppSettings;
    }

    private readonly GoogleCalendarService _googleCalendarService;
    private readonly GlobalAppSettings _globalAppSettings;

    public Activity[] GetEvents(
        string timelineKey,
        Func<Group> createGroup,
        Func<Activity> createActivity,
        string[] calendarIds,
        DateTime from,
        DateTime to)
    {
        // Reading Result blocks the calling thread until the fetch task completes.
        var calendarEvents = _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result;

        return calendarEvents
            .SelectMany(g =>
            {
                var group = createGroup();
                group.DisplayName = g.Title;
                // DisplayKey copies the calendar title, so two calendars with the same title get
                // the same key.
                group.DisplayKey = group.DisplayName;
                group.Color = g.Color;
                group.SourceId = g.Id;

                // The day-start shift comes from a fresh settings snapshot once per calendar, not
                // once per event.
                var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
                return g.CalendarEvents
                    .Where(a =>
                    {
                        if (!a.IsAllDay)
                        {
                            var eventStart = a.StartTime;
                            // Both bounds are inclusive, and only the start is tested: an event
                            // that starts before from but runs into the range is dropped.
                            return
                                eventStart.DateTime.FromUnshiftedDateTime() <= to.AsStartDate(dayStartShift) &&
                                eventStart.DateTime.FromUnshiftedDateTime() >= from.AsStartDate(dayStartShift);
                        }

                        return true;
                    })
                    .Select(a =>
                    {
                        var activity = createActivity();
                        // Prefixing the group's id keeps activity ids distinct when two calendars
                        // hold events with the same id.
                        activity.SourceId = $"{group.GroupId}_{a.Id}";
                        activity.DisplayName = a.Summary +
                                               (string.IsNullOrEmpty(a.Location) ? "" : $" (Location: {a.Location})");
                        var activityDescription = a.Description;
                        activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(activityDescription);
                        activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(activityDescription);
                        activity.Group = group;
                        if (a.IsAllDay)
                        {
                            // All-day events ignore their own dates: they span exactly from to to
                            // and are marked inactive.
                            activity.StartTime = from;
                            activity.EndTime = to;
                            activity.IsActive = false;
                            return activity;
                        }

                        // Clip to the range, e.g. an event from 08:00 to 10:00 with from 09:00 and
                        // to 17:00 becomes 09:00–10:00.
                        activity.StartTime = a.StartTime.DateTime < from ? from : a.StartTime.DateTime;
                        activity.EndTime = a.EndTime.DateTime > to ? to : a.EndTime.DateTime;
                        return activity;
                    });
            })
            .ToArray();
    }
}
