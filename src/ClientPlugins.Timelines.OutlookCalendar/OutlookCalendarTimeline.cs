/*
 * A timeline that keeps its calendar list and category flag in the base class's Properties
 * dictionary, keyed by the property names.
 */
using System;
using Oblatix.CyveTor.Plugins.Timelines;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            // A missing or null entry is replaced by a new empty list, which the assignment also
            // stores. Later reads and in-place edits then share that same list.
            get => GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) ??
                   (OutlookCalendars = new List<OutlookCalendar>());
            set => Properties[nameof(OutlookCalendars)] = value;
        }
        public bool UseCategories
        {
            // Defaults to true when unset, and reading writes that default into Properties.
            get => GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) ?? (UseCategories = true);
            set => Properties[nameof(UseCategories)] = value;
        }



        public OutlookCalendarTimeline(
            TimelineType timelineType,
            string typeName,
            string genericTypeName,
            Func<Timeline, string>? getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

    }
}
