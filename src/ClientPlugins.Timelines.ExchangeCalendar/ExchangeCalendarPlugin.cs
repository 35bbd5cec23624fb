/*
 * Registers the Exchange calendar timeline with the client's registries when the plugin is
 * constructed. Every registration uses the same timeline type name as its key. Together they let
 * the client create, load, fetch and add Exchange calendar timelines.
 */
using System;
using Oblatix.CyveTor.Activities;
using Oblatix.CyveTor.Client.ActivityTimelines;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// All the work happens in the constructor; the injected loader, fetcher and view-model factory
    /// are handed to the registries unchanged.
    /// </summary>
    [Plugin]
    public class ExchangeCalendarPlugin
    {
        // ReSharper disable once InconsistentNaming
        private const string PluginName = "CyveTor.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarPlugin(
            ITranslator translator, 
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry, 
            PluginContext pluginContext, 
            ExchangeCalendarDayViewLoader loader,  
            Func<AddExchangeCalendarSourceTimelineViewModel>
            createAddExchangeCalendarSourceTimelineViewModel, 
            ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
        {

            // The display name is a delegate, so the translation is looked up each time it is
            // needed. Multiple instances are allowed, so several Exchange calendar timelines can
            // exist at once.
            var timelineType = new TimelineType(pluginContext.Spec, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.GetTranslation(PluginName))
                .WithAllowMultipleInstances(true);
            
            // Every timeline made by this factory shares the single timelineType object built
            // above and takes its default display name from that type.
            timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                () => new ExchangeCalendarTimeline(
                    timelineType,
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    "CyveTor.Plugin.ExchangeCalendar.DescriptionTimeline",
                    timeline => timeline.TimelineType.GetDefaultDisplayName()
                )
            );
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Entities of this timeline type are created as SingleGroupActivity objects.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(
                ExchangeCalendarLoaderPluginConstants.TimelineTypeName, 
                () => new SingleGroupActivity()
            );

            sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, loader);
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                createAddExchangeCalendarSourceTimelineViewModel);

            sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                exchangeCalendarActivityFetcher);
            // The source type shown when adding a timeline gets a translated title and
            // description, a help topic and an icon; the 1 passed here has no stated meaning in
            // this code.
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                    () => translator.GetTranslation("CyveTor.Plugin.ExchangeCalendar.NewTitle"),
                    1
                )
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path("/images/Icon32-ExchangeCalendar.png")
                .WithGetDescription(() => translator.GetTranslation("CyveTor.Plugin.ExchangeCalendar.DescriptionNew"))
            );
        }
    }
}
