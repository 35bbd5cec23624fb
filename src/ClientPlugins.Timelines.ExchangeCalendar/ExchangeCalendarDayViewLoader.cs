using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Enums;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Helpers;
using Microsoft.Identity.Client;
using CyveTor.Office365Calendar;
using CyveTor.Office365Calendar.Dto;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Settings;
using TimelineCategories = Oblatix.CyveTor.Enums.TimelineCategories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarDayViewLoader : IDayViewLoader
{
    readonly ITimelineEntityFactory _timelineEntityFactory;
    readonly Office365Credentials _credentials;
    readonly Office365CalendarService _office365CalenderService;
    private readonly IPE _passwordProtection;
    readonly GlobalAppSettings _globalAppSettings;

    public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
        Office365Credentials credentials, Office365CalendarService office365CalenderService, 
        IPE passwordProtection, GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _office365CalenderService = office365CalenderService;
        _passwordProtection = passwordProtection;
        _globalAppSettings = globalAppSettings;
    }

    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
        DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        ThreadHelper.QueueUserWorkItem(delegate
        {
            Exception exception = null;
            Dictionary<Timeline, DayViewLoadResult> dictionary = null;
            try
            {
                dictionary = timelinesWithTimestamps.Keys.ToDictionary((Timeline a) => a, (Timeline a) => (DayViewLoadResult)null);
                int dateFromUser = fromLocalTime.ToOADate().ToJson() ;
                int dateToUser = toLocalTime.ToOADate().ToJson();
                foreach (var shift in DayStartShift.GetAllShiftsForRange(dateFromUser, dateToUser, _globalAppSettings.ShiftStartTime))
                {

                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
                        if (exchangeTimeline.AccessToken != null)
                        {
                            _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
                        }
                        var item = (
                            from act in ExchangeCalendarImporter.GetEvents(exchangeTimeline,
                                () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline),
                                shift.Start.AsStartDateTime(shift.DayStartShift), shift.End.AsEndDateTime(shift.DayStartShift),
                                _office365CalenderService, _passwordProtection.Decrypt, shift.DayStartShift)
                            orderby act.EndTime
                            select act).ToArray();
                        dictionary[timeline] = new DayViewLoadResult(item, new Folder[0], null);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
                // ignored
            }
            catch (Exception ex)
            {
                exception = ex;
            }
            finally
            {
                onLoadComplete(dictionary, exception);
            }
        });
    }
}
