/*
 * Supplies the activities of a file-backed timeline for a requested date range. It loads all rows
 * through FileSourceService, keeps those whose local interval meets the range, sorts them by end
 * time and hands them to FileSourceActivityFactory to build the activities.
 */
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.CyveTorGrammar;

namespace CyveTor.ClientPlugins.Timelines.FileSource
{
    public class FileSourceActivityFetcher : IActivityFetcher
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly FileSourceService _fileSourceService;
        private readonly FileSourceActivityFactory _fileSourceActivityFactory;

        public FileSourceActivityFetcher(GlobalAppSettings appSettings, FileSourceService fileSourceService, FileSourceActivityFactory fileSourceActivityFactory)
        {
            _appSettings = appSettings;
            _fileSourceService = fileSourceService;
            _fileSourceActivityFactory = fileSourceActivityFactory;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
        {
            var appTimeline = (Wizard.FileSourceTimeline)timeline;
            // Only CSV sources are handled. Because Enumerate is an iterator, this exception
            // surfaces when enumeration starts, not when Enumerate is called.
            if (appTimeline.FileSourceType != Wizard.FileSourceType.Csv)
            {
                throw new NotImplementedException();
            }

            var settings = appTimeline.CsvSourceSettings;
            var dayStartShift = _appSettings.GetSnapshot().GetDayStartShift();
            // The day numbers become a date-time interval, shifted by the start of day read from a
            // settings snapshot.
            var displayInterval = Interval.Create(startDate.AsStartDateTime(dayStartShift), endDate.AsEndDateTime(dayStartShift));

            // Blocks until the asynchronous load finishes, and the load cannot be cancelled from
            // here.
            var sourceItems = _fileSourceService.LoadItemsAsync(timeline.SourceAddress, settings, CancellationToken.None).Result;
            foreach (var activity in _fileSourceActivityFactory.CreateActivities(
                appTimeline,
                sourceItems
                    .Where(e => e.LocalInterval.Intersects(displayInterval))
                    .OrderBy(x => x.LocalInterval.End)))
            {
                yield return activity;
            }
        }
    }
}
