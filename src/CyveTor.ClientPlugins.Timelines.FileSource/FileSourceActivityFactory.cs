/*
 * Turns cached CSV rows into timeline activities and attaches each one to a group chosen by the
 * row's Group text. Rows with blank group text share a default group named after the source file,
 * and every other distinct text gets its own group. The returned sequence is a deferred query, so
 * groups and activities are created only as it is enumerated, and created again on each
 * enumeration.
 */
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using CyveTor.ClientPlugins.Timelines.FileSource.Wizard;

namespace CyveTor.ClientPlugins.Timelines.FileSource
{
    public class FileSourceActivityFactory
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        private readonly int _defaultGroupColor = ColorHelper.RgbValuesToColor(138, 160, 188);
        private readonly string _defaultGroupKey = "file";

        public FileSourceActivityFactory(ITimelineEntityFactory timelineEntityFactory)
        {
            _timelineEntityFactory = timelineEntityFactory;
        }

        public IEnumerable<Activity> CreateActivities(FileSourceTimeline timeline, IEnumerable<CsvLineCacheEntry> sourceItems)
        {
            // Built once per call, even if no row ends up using it.
            var defaultGroup = _timelineEntityFactory.Create<Group>(timeline);
            defaultGroup.Color = _defaultGroupColor;
            defaultGroup.DisplayKey = _defaultGroupKey;
            defaultGroup.SourceId = _defaultGroupKey;
            defaultGroup.DisplayName = Path.GetFileName(timeline.SourceAddress);

            return sourceItems
                .GroupBy(a => a.Group)
                .SelectMany(e =>
                {
                    Group group;
                    // Null, empty and whitespace-only keys are separate GroupBy keys, yet all of
                    // them map to this same default group object.
                    if (string.IsNullOrWhiteSpace(e.Key))
                    {
                        group = defaultGroup;
                    }
                    else
                    {
                        group = _timelineEntityFactory.Create<Group>(timeline);
                        group.DisplayKey = e.Key;
                        group.DisplayName = group.DisplayKey;
                        group.SourceId = group.DisplayKey;
                        group.Color = RandomColorGenerator.GetRandomColor(group.DisplayKey);
                    }

                    // GroupBy keeps source order within a group, so rows the caller sorted by end
                    // time stay sorted inside each group. The groups themselves come out one after
                    // another, in order of first appearance.
                    return e.Select(a =>
                    {
                        var activity = _timelineEntityFactory.Create<Activity>(timeline);
                        // The row's source line serves as both the numeric id and the text source
                        // id.
                        activity.ActivityId = (int)a.SourceLine;
                        activity.SourceId = a.SourceLine.ToString();

                        activity.DisplayName = a.Title;
                        activity.DetailsDescription = (activity.DisplayName ?? string.Empty).GetPluginDetailsDescription();
                        activity.TooltipDescription = (activity.DisplayName ?? string.Empty).GetPluginTooltipDescription();

                        activity.Group = group;
                        activity.StartTime = a.LocalInterval.Start.ToDateTime(DateTimeKind.Local);
                        activity.EndTime = a.LocalInterval.End.ToDateTime(DateTimeKind.Local);
                        return activity;
                    });
                });
        }
    }
}
