/*
 * Streams calendar activities for a range of day numbers, newest day first, by asking
 * OutlookCalendarImporter for each day's events separately. Each call gets factories that create
 * Group and Activity entities bound to the timeline, plus the day-start shift read from the global
 * settings. Because the method is an iterator, the cast, the settings read and each import run
 * only as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using Oblatix.CyveTor.Shared.Time;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarActivityFetcher : IActivityFetcher
	{
		private readonly ITimelineEntityFactory _timelineEntityFactory;
		private readonly GlobalAppSettings _globalAppSettings;

		public OutlookCalendarActivityFetcher(
			ITimelineEntityFactory timelineEntityFactory,
			GlobalAppSettings globalAppSettings)
		{
			_timelineEntityFactory = timelineEntityFactory;
			_globalAppSettings = globalAppSettings;
		}

		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
			DefaultNodeBehavior defaultNodeBehavior)
		{
			var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
			var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

			// Walks the day numbers backwards and includes both ends, so endDate 5 and startDate 3
			// give days 5, 4 and 3; a startDate after endDate yields nothing.
			for (var date = endDate; date >= startDate; date--)
			{
				var outlookCalendarEvents = OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline), date.AsStartDateTime(dayStartShift), date.AsEndDateTime(dayStartShift), dayStartShift);
				// Sorting each day by descending end time keeps the whole stream newest-first.
				foreach (var outlookCalendarEvent in outlookCalendarEvents.OrderByDescending(a => a.EndTime))
				{
					yield return outlookCalendarEvent;
				}
			}
		}
	}
}
