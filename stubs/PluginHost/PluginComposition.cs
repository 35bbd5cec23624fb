// Stand-in for the host application's plug-in loading: the container with the host's services,
// every plug-in's IServiceConfigurator and every [Plugin] class.
using System.Reflection;
using System.Text.Json;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using CyveTor;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Timelines.Messaging;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Settings;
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
        "CyveTor.ClientPlugins.Timelines.FileSource",
        "ClientPlugins.Timelines.OutlookCalendar",
        "ClientPlugins.Timelines.ExchangeCalendar",
        "ClientPlugins.Timelines.GoogleCalendar",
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
        services.AddSingleton(Registry);
        services.AddSingleton<ITimelineTypeRegistry>(Registry);
        services.AddSingleton<ISourceTypeRegistry>(Registry);
        services.AddSingleton<ITimelineEntityFactory>(Registry);
        services.AddSingleton<ITimelineFactory>(Registry);
        services.AddSingleton<ITranslator, Translator>();
        services.AddSingleton<TimelinesMessageClient>();
        services.AddSingleton<IPE, PasswordProtection>();

        var contexts = PluginAssemblyNames.Select(Assembly.Load).ToDictionary(a => a,
            a => new PluginContext(Path.GetDirectoryName(a.Location)!, dataDir, a.GetName().Name!));
        foreach (var (assembly, context) in contexts)
        {
            foreach (var type in LoadableTypes(assembly).Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var configurator = (IServiceConfigurator)ActivatorUtilities.CreateInstance(new ContextProvider(context), type);
                configurator.ConfigureServices(services);
            }
        }

        var builder = new ContainerBuilder();
        builder.Populate(services);
        _container = builder.Build();
        Services = new AutofacServiceProvider(_container);

        // Each plug-in class is created in a scope that also knows its plug-in's context.
        Plugins = contexts
            .SelectMany(c => LoadableTypes(c.Key).Where(t => t.GetCustomAttribute<PluginAttribute>() != null)
                .Select(t => _container.BeginLifetimeScope(b =>
                {
                    b.RegisterInstance(c.Value).ExternallyOwned();
                    b.RegisterType(t).ExternallyOwned();
                }).Resolve(t)))
            .ToList();
    }

    public GlobalAppSettings Settings { get; }

    public IServiceProvider Services { get; }

    public TimelineRegistry Registry { get; } = new();

    public IReadOnlyList<object> Plugins { get; }

    /// <summary>The document retrievers in the order the tracker asks them.</summary>
    public IEnumerable<IDocumentRetreiver> DocumentRetrievers =>
        Services.GetServices<IDocumentRetreiver>()
            .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);

    /// <summary>Reads a timeline file (type, name, key, source address, properties) and creates the timeline
    /// through the factory registered for its type.</summary>
    public Timeline LoadTimeline(string fileName)
    {
        var file = JsonSerializer.Deserialize<TimelineFile>(File.ReadAllText(fileName), JsonSerializerOptions.Web)!;
        var timeline = Registry.Create(file.Type, file.Name ?? file.Type);
        timeline.SourceAddress = file.SourceAddress!;
        timeline.TimelineKey = file.TimelineKey ?? timeline.TimelineKey;
        foreach (var (key, value) in file.Properties ?? [])
        {
            timeline.Properties[key] = value.ValueKind == JsonValueKind.String ? value.GetString()! : value;
        }
        return timeline;
    }

    public void Dispose()
    {
        foreach (var plugin in Plugins.OfType<IDisposable>())
        {
            plugin.Dispose();
        }
        _container.Dispose();
    }

    /// <summary>The types of an assembly that load here: WPF views do not load without WPF.</summary>
    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.OfType<Type>();
        }
    }

    private sealed record TimelineFile(string Type, string? Name, string? TimelineKey, string? SourceAddress, Dictionary<string, JsonElement>? Properties);

    private sealed class ContextProvider(PluginContext context) : IServiceProvider
    {
        public object? GetService(Type serviceType) => serviceType == typeof(PluginContext) ? context : null;
    }
}
