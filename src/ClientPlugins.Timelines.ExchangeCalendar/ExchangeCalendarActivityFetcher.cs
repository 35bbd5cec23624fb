using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Enums;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using Oblatix.CyveTor.Shared.Time;
using Microsoft.Identity.Client;
using CyveTor.Office365Calendar;
using CyveTor.Office365Calendar.Dto;
using Oblatix.CyveTor.Settings;
using TimelineCategories = Oblatix.CyveTor.Enums.TimelineCategories;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarActivityFetcher :
    IActivityFetcher
{
    readonly ITimelineEntityFactory _timelineEntityFactory;
    readonly Office365Credentials _credentials;
    readonly Office365CalendarService _office365CalendarService;
    private readonly IPE _passwordProtection;
    readonly GlobalAppSettings _globalAppSettings;

    public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
        Office365Credentials credentials, Office365CalendarService office365CalenderService,
        IPE passwordProtection, GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _office365CalendarService = office365CalenderService;
        _passwordProtection = passwordProtection;
        _globalAppSettings = globalAppSettings;
    }

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, 
        DefaultNodeBehavior defaultNodeBehavior)
    {
        foreach (var shift in DayStartShift.GetAllShiftsForRange(startDate, endDate, _globalAppSettings.ShiftStartTime))
        {

            var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
            if (exchangeTimeline.AccessToken != null)
            {
                _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
            }

            IEnumerable<Activity> activities =
                from act in ExchangeCalendarImporter.GetEvents(exchangeTimeline,
                    () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline),
                    shift.Start.AsStartDateTime(shift.DayStartShift), shift.End.AsEndDateTime(shift.DayStartShift),
                    _office365CalendarService, _passwordProtection.Decrypt, shift.DayStartShift)
                orderby act.EndTime
                select act;

            foreach (Activity activity in activities)
                yield return activity;
        }
    }
}
