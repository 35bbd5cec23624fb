/*
 * Registers two singletons that share one JumpListRecentFileRetriever: that retriever and a
 * CustomTitleRetreiver built around it from the plugin's assembly and content directories.
 */
using CyveTor;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle;

public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
    private readonly PluginContext _pluginContext;

    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        _pluginContext = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        var recentFileRetriever = new JumpListRecentFileRetriever();
        var customTitleRetriever = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir, recentFileRetriever);
        services.AddSingleton(customTitleRetriever);
        // The same title retriever instance is also exposed through IDocumentRetreiver, so both
        // lookups return one object.
        services.AddSingleton<IDocumentRetreiver>(customTitleRetriever);
        services.AddSingleton(recentFileRetriever);
    }
}
