/*
 * Loads calendar events for a day view on a queued work item and reports them through
 * onLoadComplete. Each timeline gets its own callback with a one-entry dictionary holding its
 * events, an empty folder list and a null third argument. A failing timeline is logged and
 * reported with a null result and its exception, and the loop then moves on to the next timeline.
 * The local time range is passed to the importer unchanged, together with the current day-start
 * shift.
 */
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Common;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory _timelineEntityFactory;
		private readonly GlobalAppSettings _globalAppSettings;

		public OutlookCalendarDayViewLoader(
			ITimelineEntityFactory timelineEntityFactory,
			GlobalAppSettings globalAppSettings)
		{
			_timelineEntityFactory = timelineEntityFactory;
			_globalAppSettings = globalAppSettings;
		}

		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			// BeginLoad returns at once, so onLoadComplete runs on the worker thread.
			ThreadHelper.QueueUserWorkItem(() =>
			{
				try
				{
					foreach (var timeline in timelinesWithTimestamps.Keys)
					{
						try
						{
							var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
							var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
							onLoadComplete(
								new[] { timeline }.ToDictionary(t => t,
									t => new DayViewLoadResult(OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline), fromLocalTime,
										toLocalTime, dayStartShift), Array.Empty<Folder>(), null)), null);
						}
						catch (Exception ex)
						{
							ApplicationLog.WriteError(ex);
							// Reporting a null result lets the caller see which timeline failed
							// while the others still load.
							onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
						}
					}
				}
				catch (Exception ex)
				{
					ApplicationLog.WriteError(ex);
					// Reached only when something outside the per-timeline handler throws. Every
					// key is then reported null with that exception, including timelines that were
					// already reported.
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
				}
			});
		}
	}
}
