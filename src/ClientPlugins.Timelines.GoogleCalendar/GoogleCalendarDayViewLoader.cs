/*
 * Loads day-view events for Google calendar timelines in queued background work, and BeginLoad
 * returns at once. Each timeline is queried across the same local time range and reported on its
 * own through onLoadComplete with a one-entry dictionary, so the callback fires once per timeline.
 * A failure on one timeline reports a null result plus its exception, and the loop moves on.
 */
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarDayViewLoader : IDayViewLoader
	{
		#region Public Methods and Operators

		public void BeginLoad(
			Dictionary<Timeline, object> timelinesWithTimestamps,
			DateTime fromLocalTime,
			DateTime toLocalTime,
			Action<Dictionary<Timeline, DayViewLoadResult>,
			Exception> onLoadComplete)
		{
			ThreadHelper.QueueUserWorkItem(
				() =>
				{
					try
					{
						foreach (var timeline in timelinesWithTimestamps.Keys)
						{
							try
							{
								onLoadComplete(new[] { timeline }.ToDictionary<Timeline, Timeline, DayViewLoadResult>(
									a => a, 
									a =>
									{
										// A failed cast throws inside the try, so the inner catch
										// reports it for this timeline only.
										var googleTimeline = (GoogleCalendarTimeline)a;
										var googleEvents = _googleCalendarImporter.GetEvents(
										googleTimeline.TimelineKey,
										() => _timelineEntityFactory.Create<Group>(timeline),
										() => _timelineEntityFactory.Create<Activity>(timeline),
										googleTimeline.CalendarsToShow,
										fromLocalTime,
										toLocalTime);

										// The result carries no folders, and its third argument is
										// null.
										return new DayViewLoadResult(googleEvents, new Folder[0], null);
									}), null);
								}
							catch (Exception exception)
							{
								// This also runs if the success callback itself throws, so the
								// same timeline can be reported twice.
								onLoadComplete(new[] { timeline }.ToDictionary<Timeline, Timeline, DayViewLoadResult>(a => a, a => null), exception);
							}
						}
					}
					catch (Exception exception)
					{
						// Reached only if something escapes the per-timeline handling, such as the
						// callback throwing inside the inner catch. Every timeline then gets null,
						// including ones already reported.
						onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary<Timeline, Timeline, DayViewLoadResult>(a => a, a => null), exception);
					}
				});
		}

		private readonly ITimelineEntityFactory _timelineEntityFactory;

		private readonly GoogleCalendarImporter _googleCalendarImporter;

		public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
		{
			_timelineEntityFactory = timelineEntityFactory;
			_googleCalendarImporter = googleCalendarImporter;
		}

		#endregion
	}
}
