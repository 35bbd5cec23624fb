/*
 * Plugs the Google Calendar timeline into the host application. The constructor builds a
 * TimelineType that allows several instances, and registers a factory that creates
 * GoogleCalendarTimeline objects for it. It then wires the injected day-view loader, add-timeline
 * view model factory and activity fetcher to that same type name. A SourceType with a help topic
 * is registered last.
 */
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using Oblatix.CyveTor.Shared.PluginStore;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarPlugin
{
    /// <summary>
    /// Both names hold the same value, so the timeline and source registrations line up under one
    /// key.
    /// </summary>
    public const string TimelineTypeName = "CyveTor/GoogleCalendar";
    public const string SourceTypeName = "CyveTor/GoogleCalendar";
    /// <summary>
    /// Translation key, looked up each time one of the name lambdas runs rather than once at
    /// construction.
    /// </summary>
    private const string GoogleCalendarName = "CyveTor.Plugin.GoogleCalendar.Name";

    /// <summary>
    /// Registration happens in the constructor, under the one type name.
    /// </summary>
    public GoogleCalendarPlugin(
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        PluginContext pluginContext,
        GoogleCalendarDayViewLoader loader,
        Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel,
        GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
    {
        var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(GoogleCalendarName))
            .WithAllowMultipleInstances(true);

        // Each call to the factory yields a new timeline whose default display name comes from its
        // timeline type.
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
            () => new GoogleCalendarTimeline(
                timelineType,
                TimelineTypeName,
                SourceTypeName,
                timeline => timeline.TimelineType.GetDefaultDisplayName()));
        timelineTypeRegistry.RegisterTimeline(timelineType);

        sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, loader);
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, createAddGoogleCalendarTimelineViewModel);
        sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, googleCalendarActivityFetcher);
        sourceTypeRegistry.RegisterSourceType(
            new SourceType(SourceTypeName, () => translator.GetTranslation(GoogleCalendarName), 1)
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));
    }
}
