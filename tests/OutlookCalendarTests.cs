using ClientPlugins.Timelines.OutlookCalendar;
using Oblatix.CyveTor.Plugins.Groups;

namespace Tests;

public class OutlookCalendarTests
{
    [Fact]
    public void PluginsListsTheOutlookTimeline()
    {
        using var host = new Host();

        var lines = host.Plugins();

        Assert.Contains("timeline factory: CyveTor/OutlookCalendar -> ClientPlugins.Timelines.OutlookCalendar.OutlookCalendarTimeline", lines);
        Assert.Contains("entity factory: CyveTor/OutlookCalendar -> Oblatix.CyveTor.Plugins.Activities.SingleGroupActivity", lines);
        Assert.Contains("day view loader: CyveTor/OutlookCalendar -> ClientPlugins.Timelines.OutlookCalendar.OutlookCalendarDayViewLoader", lines);
        Assert.Contains("add timeline page: CyveTor/OutlookCalendar -> ClientPlugins.Timelines.OutlookCalendar.Wizard.AddOutlookCalendarSourceTimelineViewModel", lines);
        Assert.Contains("activity fetcher: CyveTor/OutlookCalendar -> ClientPlugins.Timelines.OutlookCalendar.OutlookCalendarActivityFetcher", lines);
        Assert.Contains("source type: CyveTor/OutlookCalendar (CyveTor.Plugin.OutlookCalendar.Name)", lines);
        Assert.Contains(lines, l => l.StartsWith("timeline type: CyveTor/OutlookCalendar "));
    }

    [Fact]
    public void WithoutOutlookTheDayViewAndFetcherEndInTheImportError()
    {
        using var host = new Host();
        var timeline = host.Timeline(new
        {
            Type = OutlookCalendarPlugin.TimelineTypeName,
            Properties = new { OutlookCalendars = new[] { new OutlookCalendar { Name = "Calendar", Color = 255 } } }
        });

        // No COM here: the running Outlook is not found, and no new one can be started.
        Assert.Equal(["error: Value cannot be null. (Parameter 'type')"], host.DayView(timeline, "2026-03-02", "2026-03-03"));
        Assert.Throws<ArgumentNullException>(() => host.Activities(timeline, "2026-03-02", "2026-03-02"));
    }

    [Fact]
    public void ColourIndexesMapToColoursAndOthersThrow()
    {
        Assert.Equal(0xFFFFFF, OutlookGroups.MapOutlookColorToColor(0));
        Assert.Equal(0x400080, OutlookGroups.MapOutlookColorToColor(25));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(-1));
    }

    [Fact]
    public void AnEventIsInTheGroupOfItsFirstCategoryOrTheDefaultGroup()
    {
        var groups = new OutlookGroups();
        Assert.Throws<Exception>(() => groups.GetGroup("Work"));
        var work = new Group { DisplayName = "Work" };
        groups.Add(work);
        var first = new Group { DisplayName = "Calendar A" };
        var second = new Group { DisplayName = "Calendar B" };
        groups.SetDefaultGroup(first);
        groups.SetDefaultGroup(second);

        Assert.Equal([work, second], groups);
        Assert.Same(work, groups.GetGroup("Work; Travel"));
        Assert.Same(second, groups.GetGroup("Travel; Work"));
        Assert.Same(second, groups.GetGroup("work"));
        Assert.Same(second, groups.GetGroup(""));
    }
}
