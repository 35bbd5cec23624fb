/*
 * Yields the activities of a Google calendar timeline one day at a time, newest day first. For
 * each day it asks the importer for events between that day's start and end, both adjusted by the
 * day-start shift from global settings. Within a day, activities come out latest end time first.
 * Because the method uses yield, no work runs until the caller iterates, and one importer call is
 * made per day reached.
 */
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarActivityFetcher : IActivityFetcher
	{
		#region Public Methods and Operators

		public IEnumerable<Activity> Enumerate(
			Timeline timeline,
			int startDate,
			int endDate,
			string query,
			DefaultNodeBehavior defaultNodeBehavior)
		{

			// With yield, this cast runs on the first MoveNext, so a non-Google timeline throws
			// InvalidCastException during iteration rather than at the call.
			var googleTimeline = (GoogleCalendarTimeline)timeline;

			// Read once per enumeration, so every day in this pass uses the same shift.
			var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

			// Counts down inclusively: startDate 5 and endDate 7 give days 7, 6 and 5. If
			// startDate is greater than endDate, nothing is yielded.
			for (var day = endDate; day >= startDate; day--)
			{
				var googleCalendarEvents = _googleCalendarImporter.GetEvents(
					googleTimeline.TimelineKey,
					() => _timelineEntityFactory.Create<Group>(timeline),
					() => _timelineEntityFactory.Create<Activity>(timeline),
					googleTimeline.CalendarsToShow,
					day.AsStartDateTime(dayStartShift),
					day.AsEndDateTime(dayStartShift));

				foreach (var activity in googleCalendarEvents.OrderByDescending(a => a.EndTime))
				{
					yield return activity;
				}
			}
		}

		private readonly ITimelineEntityFactory _timelineEntityFactory;

		private readonly GoogleCalendarImporter _googleCalendarImporter;

		private readonly GlobalAppSettings _globalAppSettings;

		public GoogleCalendarActivityFetcher(
			ITimelineEntityFactory timelineEntityFactory,
			GoogleCalendarImporter googleCalendarImporter,
			GlobalAppSettings globalAppSettings)
		{
			_timelineEntityFactory = timelineEntityFactory;
			_googleCalendarImporter = googleCalendarImporter;
			_globalAppSettings = globalAppSettings;
		}

		#endregion
	}
}
