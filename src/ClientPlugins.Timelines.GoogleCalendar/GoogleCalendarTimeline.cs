/*
 * Defines a timeline with two extra settings, a group colour and the calendars to show. Both are
 * kept in the base Timeline's Properties collection, each under its own property name.
 */
using System;
using Oblatix.CyveTor.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarTimeline : Timeline
{
    public int GroupColor
    {
        get => GetPropertyValueOrDefault<int>(nameof(GroupColor));
        set => Properties[nameof(GroupColor)] = value;
    }

    public string[] CalendarsToShow
    {
        // Reads go through the base helper, while writes use the Properties indexer directly.
        get => GetPropertyValueOrDefault<string[]>(nameof(CalendarsToShow));
        set => Properties[nameof(CalendarsToShow)] = value;
    }

    public GoogleCalendarTimeline(
        TimelineType timelineType,
        string typeName,
        string genericTypeName,
        Func<Timeline, string> getDefaultDisplayName)
        : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
}
