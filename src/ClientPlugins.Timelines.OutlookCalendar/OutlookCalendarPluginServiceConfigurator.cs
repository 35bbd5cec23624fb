/*
 * Registers the plugin's services with the dependency container: the day view loader and activity
 * fetcher as shared singletons, and the wizard view model as transient.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarPluginServiceConfigurator : CyveTor.IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<OutlookCalendarDayViewLoader>();
        services.AddSingleton<OutlookCalendarActivityFetcher>();
        // Transient, so each resolve gives a fresh view model.
        services.AddTransient<Wizard.AddOutlookCalendarSourceTimelineViewModel>();
    }
}
