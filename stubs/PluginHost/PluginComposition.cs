// Stand-in for the host application's plug-in loading: the container with the host's services,
// every plug-in's IServiceConfigurator and every [Plugin] class.
using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using CyveTor;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace PluginHost;

public sealed class PluginComposition : IDisposable
{
    public static readonly string[] PluginAssemblyNames =
    [
        "Plugins.AutoDeskInventor",
        "Plugins.MsProject",
        "Plugins.Visio",
        "Plugins.CustomTitle",
    ];

    private readonly IContainer _container;

    public PluginComposition(string dataDir, IDictionary<string, object?> settings)
    {
        Directory.CreateDirectory(dataDir);
        Settings = new GlobalAppSettings(settings);
        Settings.Set(GlobalAppSettings.DataDirKey, dataDir);

        var services = new ServiceCollection();
        services.AddSingleton(Settings);
        services.AddLogging();

        var assemblies = PluginAssemblyNames.Select(Assembly.Load).ToArray();
        foreach (var assembly in assemblies)
        {
            var context = new PluginContext(Path.GetDirectoryName(assembly.Location)!, dataDir, assembly.GetName().Name!);
            foreach (var type in assembly.GetTypes().Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var configurator = (IServiceConfigurator)ActivatorUtilities.CreateInstance(new ContextProvider(context), type);
                configurator.ConfigureServices(services);
            }
        }

        var builder = new ContainerBuilder();
        builder.Populate(services);
        _container = builder.Build();
        Services = new AutofacServiceProvider(_container);

        Plugins = assemblies
            .SelectMany(a => a.GetTypes())
            .Where(t => t.GetCustomAttribute<PluginAttribute>() != null)
            .Select(t => ActivatorUtilities.CreateInstance(Services, t))
            .ToList();
    }

    public GlobalAppSettings Settings { get; }

    public IServiceProvider Services { get; }

    public IReadOnlyList<object> Plugins { get; }

    /// <summary>The document retrievers in the order the tracker asks them.</summary>
    public IEnumerable<IDocumentRetreiver> DocumentRetrievers =>
        Services.GetServices<IDocumentRetreiver>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);

    public void Dispose()
    {
        foreach (var plugin in Plugins.OfType<IDisposable>())
        {
            plugin.Dispose();
        }
        _container.Dispose();
    }

    private sealed class ContextProvider(PluginContext context) : IServiceProvider
    {
        public object? GetService(Type serviceType) => serviceType == typeof(PluginContext) ? context : null;
    }
}
