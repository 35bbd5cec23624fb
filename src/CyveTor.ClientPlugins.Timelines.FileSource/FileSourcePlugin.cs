using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using CyveTor.ClientPlugins.Timelines.FileSource.Wizard;

namespace CyveTor.ClientPlugins.Timelines.FileSource
{
    /// <summary>
    /// Registration happens in the constructor: the timeline type and factory, the activity fetcher and the
    /// source type, all under one type name.
    /// </summary>
    [Plugin]
    public class FileSourcePlugin
    {
        public const string TimelineTypeName = "CyveTor/FileSource";
        public const string SourceTypeName = "CyveTor/FileSource";
        private const string PluginName = "CyveTor.Plugin.FileSource.Name";

        public FileSourcePlugin(
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            FileSourceActivityFetcher fileSourceActivityFetcher)
        {
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginName))
                .WithAllowMultipleInstances(true);

            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
                () => new FileSourceTimeline(
                    timelineType,
                    TimelineTypeName,
                    SourceTypeName,
                    timeline => timeline.TimelineType.GetDefaultDisplayName()
                )
            );
            timelineTypeRegistry.RegisterTimeline(timelineType);

            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, fileSourceActivityFetcher);
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(SourceTypeName, () => translator.GetTranslation("CyveTor.Plugin.FileSource.NewTitle"), 1));
        }
    }
}
