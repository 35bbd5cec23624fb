using CyveTor;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.AutoDeskInventor;

/// <summary>
/// Plugin configurator for Inventor application document information retrieval.
/// </summary>
public class AutoDeskInventorPluginServiceConfigurator : IServiceConfigurator
{
    /// <summary>
    /// Configures services required for tracking Inventor documents.
    /// </summary>
    /// <param name="services">Service collection to configure.</param>
    public void ConfigureServices(IServiceCollection services)
    {
        // One shared retriever serves every lookup; it is registered under the interface so the
        // tracker can resolve it without naming the Inventor type.
        services.AddSingleton<IDocumentRetreiver, InventorRetriever>();
    }
}
