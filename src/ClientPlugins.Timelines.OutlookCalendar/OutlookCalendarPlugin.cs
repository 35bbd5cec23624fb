using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using System.Collections.Concurrent;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;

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
        /// Registers this plugin when the host creates it.
        /// </summary>
        public OutlookCalendarPlugin(
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            OutlookCalendarDayViewLoader loader,
            Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel,
            OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
        {
            // The timeline type is registered first because the factory below captures it; both use
            // the same type and generic names.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(OutlookCalendarNameFieldName));

            // Each call to the factory builds a new timeline bound to the timeline type registered
            // above, with the same naming rules.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
                () => new OutlookCalendarTimeline(
                    timelineType: timelineType,
                    typeName: TimelineTypeName,
                    genericTypeName: SourceTypeName,
                    getDefaultDisplayName: a => a.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimeline(timelineType);

            // Activities for this source are created as SingleGroupActivity instances.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(
                TimelineTypeName,
                () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddOutlookCalendarSourceTimelineViewModel);
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, outlookCalendarActivityFetcher);
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(SourceTypeName, () => translator.GetTranslation(OutlookCalendarNameFieldName), 1));
        }
    }

    
}
