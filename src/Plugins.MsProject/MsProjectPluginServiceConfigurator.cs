using Microsoft.Extensions.DependencyInjection;
using CyveTor;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.MsProject;

/// <summary>
/// Configures services for the MsProject plugin.
/// </summary>
public class MsProjectPluginServiceConfigurator : IServiceConfigurator
{
    /// <summary>
    /// Configures services.
    /// </summary>
    public void ConfigureServices(IServiceCollection services)
    {
        // Registered as a singleton, so the single MsProjectRetriever instance and its cache are
        // shared by every document lookup.
        services.AddSingleton<IDocumentRetreiver, MsProjectRetriever>();
    }
}
