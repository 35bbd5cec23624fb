namespace ClientPlugins.Timelines.GoogleCalendar;

/// <summary>
/// The plug-in's type name and the client's default timeline title, under the names the add page uses.
/// </summary>
public static class Const
{
    public const string TimelineTypeName = GoogleCalendarPlugin.TimelineTypeName;
    public const string DefaultTimelineTitle = Oblatix.CyveTor.Client.Const.DefaultTimelineTitle;
}
