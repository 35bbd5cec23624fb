/*
 * Registers the plugin's services with the dependency container.
 */
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using CyveTor;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
    {
        _pluginContext = pluginContext;
    }

    private readonly PluginContext _pluginContext;

    public void ConfigureServices(IServiceCollection services)
    {
        // The calendar service is created here with the plugin's content directory, and that one
        // instance is shared by every consumer.
        services.AddSingleton(new GoogleCalendarService(_pluginContext.ContentDir));
        services.AddSingleton<GoogleCalendarDayViewLoader>();
        services.AddSingleton<GoogleCalendarImporter>();
        services.AddSingleton<GoogleCalendarActivityFetcher>();
        // Registered as transient, so each resolution returns a fresh view model.
        services.AddTransient<Wizard.AddGoogleCalendarTimelineViewModel>();
    }
}
