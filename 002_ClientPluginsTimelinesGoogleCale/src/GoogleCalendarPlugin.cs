using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using Oblatix.CyveTor.Shared.PluginStore;
using Oblatix.CyveTor.Plugins.Activities;

namespace ClientPlugins.Timelines.GoogleCalendar;

[Plugin]
public class GoogleCalendarPlugin
{
    /// <summary>
    /// The timeline and source type names share one value.
    /// </summary>
    public const string TimelineTypeName = "CyveTor/GoogleCalendar";
    public const string SourceTypeName = "CyveTor/GoogleCalendar";
    private const string GoogleCalendarName = "CyveTor.Plugin.GoogleCalendar.Name";

}
