/*
 * Registers the Exchange calendar plugin's services with the dependency injection container when
 * the host calls ConfigureServices.
 */
using CyveTor;
using CyveTor.Office365Calendar;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        // These are singletons, so every consumer in the container shares one authentication
        // instance, with its cached token bytes, and one credentials object that it writes.
        services.AddSingleton<Office365Authentication>();
        services.AddSingleton<ExchangeCalendarActivityFetcher>();
        services.AddSingleton<ExchangeCalendarDayViewLoader>();
        services.AddSingleton<Office365Credentials>();
        services.AddSingleton<Office365CalendarService>();
        services.AddSingleton<DataAccessApi>();
        // Transient, so each resolution of the wizard view model gets a fresh instance.
        services.AddTransient<Wizard.AddExchangeCalendarSourceTimelineViewModel>();
    }
}
