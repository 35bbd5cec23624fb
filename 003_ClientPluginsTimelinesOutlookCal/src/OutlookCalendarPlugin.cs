using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using System.Collections.Concurrent;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Oblatix.CyveTor.Shared.Plugins.Plugin]
    public class OutlookCalendarPlugin
    {
        /// <summary>
        /// The name of the timeline source.
        /// </summary>
        public const string SourceTypeName = "CyveTor/OutlookCalendar";

        /// <summary>
        /// The field name for the OutlookCalendar Name property
        /// </summary>
        private const string OutlookCalendarNameFieldName = "CyveTor.Plugin.OutlookCalendar.Name";

        /// <summary>
        /// Same string as SourceTypeName, so the timeline type and the source share one identifier.
        /// </summary>
        public const string TimelineTypeName = "CyveTor/OutlookCalendar";

        /// <summary>
        /// The event handler when this plugin tries to register itself.
        /// </summary>
        /// <param name="context">The plugin context.</param>
        private void OnPluginCreate(IPluginContext context)
        {
            // The timeline type is registered first because the source type's factory below
            // captures it; both use the same type and generic names.
            var timelineType = context.ComputerTimelineType.TimelineTypes.Register(
                OutlookCalendarTimeline.Prefix,
                typeName: TimelineTypeName,
                genericTypeName: SourceTypeName,
                getDefaultDisplayName: a => a.TimelineType.GetDefaultDisplayName());

            // Each call to the factory builds a new timeline bound to the timeline type registered
            // above, with the same naming rules.
            var sourceType = context.ComputerTimelineType.SourceTypes.Register(
                SourceTypeName,
                createTimelineType: () => new OutlookCalendarTimeline(
                    timelineType: timelineType,
                    typeName: TimelineTypeName,
                    genericTypeName: SourceTypeName,
                    getDefaultDisplayName: a => a.TimelineType.GetDefaultDisplayName()));

            // Activities for this source are fetched through a SingleGroupActivity instance made
            // for each request.
            var sourceService = context.ComputerTimelineType.SourceServices.Register(
                SourceTypeName,
                createActivityFetcher: () => new SingleGroupActivity());
        }
    }

    
}
