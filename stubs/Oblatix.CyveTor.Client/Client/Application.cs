// Stand-in for the client's own framework that its WPF application start calls: initialisation, settings,
// the service container, the start-up service sets, the application controllers and the main window.
// Each type holds only the members the start calls; the container is a real one, the main window a plain one,
// and the licence service set grants nothing.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using CyveTor;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Common.SystemTheme;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>Marks the shared library's assembly.</summary>
    public class SharedModule
    {
    }

    public static class MainAssembly
    {
        public static Assembly? Current { get; set; }
    }
}

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>Settings given before the settings sources are read.</summary>
    public class DynamicSettings
    {
        public Dictionary<string, object?> Values { get; } = new();

        public DynamicSettings Update(string key, object? value)
        {
            Values[key] = value;
            return this;
        }
    }

    public interface ISettingsSourceUpdater
    {
        void Update(string key, object? value);
    }

    public abstract class SettingsSource
    {
    }

    /// <summary>The settings source that the client's messaging keeps; here it keeps the values in memory.</summary>
    public class MessagingSettingsSource : SettingsSource, ISettingsSourceUpdater
    {
        public Dictionary<string, object?> Values { get; } = new();

        public void Update(string key, object? value) => Values[key] = value;
    }

    public static class CyveTorThemeExtensions
    {
        /// <summary>The theme name: the "Theme" setting, Light or Dark, or the system's theme when it is not set.</summary>
        public static string GetCyveTorTheme(this IGlobalAppSettingsSnapshot snapshot, WindowsSystemTheme systemTheme) =>
            snapshot.Get<string?>("Theme") is "Light" or "Dark" ? snapshot.Get<string>("Theme") : systemTheme.ToString();
    }
}

namespace Oblatix.CyveTor.Shared.Logging
{
    /// <summary>The client's log file: holds its name only; nothing is written here.</summary>
    public class FileLoggerWriter(string fileName)
    {
        public string FileName { get; } = fileName;
    }
}

namespace Oblatix.CyveTor.Shared.SystemInformation
{
    public class SystemInfo
    {
        public static SystemInfo? Current { get; set; }
    }
}

namespace Oblatix.CyveTor.Shared.Screenshots
{
    public static class ScreenshotStorageConfigurationService
    {
        public static string? DefaultProviderName { get; set; }
    }
}

namespace Oblatix.CyveTor.Shared.Plugins
{
    /// <summary>The services that plug-ins get.</summary>
    public interface IPluginServiceProvider : IServiceProvider
    {
    }

    public class PluginServiceProvider(IServiceProvider services) : IPluginServiceProvider
    {
        public object? GetService(Type serviceType) => services.GetService(serviceType);
    }
}

namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common
{
    public enum DisplayDensity
    {
        Comfortable,
        Compact
    }
}

namespace Oblatix.CyveTor.Shared.UserSettings.Extensions.DisplayDensities
{
    using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

    public static class DisplayDensityExtensions
    {
        public static DisplayDensity GetDisplayDensity(this IGlobalAppSettingsSnapshot snapshot) =>
            Enum.TryParse<DisplayDensity>(snapshot.Get<string?>("DisplayDensity"), out var density) ? density : DisplayDensity.Comfortable;
    }
}

namespace Oblatix.CyveTor.Shared.StartupServices
{
    /// <summary>A service that must start for the client to run.</summary>
    public interface IStartupService
    {
        Task<bool> StartAsync();
    }

    public interface IStartupServiceRegistry
    {
        IReadOnlyList<IStartupService> StartupServices { get; }
        void AddUiStylesClientServices();
        void AddWindowsClientLicenseServices();
        void AddWindowsClientUiServices();
    }

    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<IStartupService> _startupServices = new();

        public IReadOnlyList<IStartupService> StartupServices => _startupServices;

        /// <summary>The UI styles tool and the client UI start with the main window alone.</summary>
        public void AddUiStylesClientServices()
        {
        }

        public void AddWindowsClientUiServices()
        {
        }

        public void AddWindowsClientLicenseServices() =>
            _startupServices.Add(new Oblatix.CyveTor.Client.Logic.ClientApplication.SetLicenseClient.SetLicenseStartupService());
    }

    public static class StartupServiceFailureShutdownMessage
    {
        public static string? Message { get; set; }
    }
}

namespace Oblatix.CyveTor.Common
{
    using Oblatix.CyveTor.Common.ErrorReports;

    /// <summary>Marks the common library's assembly.</summary>
    public class CommonModule
    {
    }

    /// <summary>Marks the assembly of the common library's other part.</summary>
    public class CommonOModule
    {
    }

    public static class UnhandledExceptionHandler
    {
        /// <summary>Logs and reports the error; true when the client can go on.</summary>
        public static bool Handle(Exception? exception, Oblatix.CyveTor.Client.Logic.ClientApplication.IApplicationController? applicationController,
            ErrorReportSender? errorReportSender, GlobalAppSettings? globalAppSettings, bool waitForUser)
        {
            if (exception == null)
            {
                return false;
            }
            ApplicationLog.WriteError(exception);
            errorReportSender?.Send(exception);
            if (waitForUser)
            {
                MessageBox.Show(exception.Message);
            }
            return !waitForUser;
        }
    }
}

namespace Oblatix.CyveTor.Common.ErrorReports
{
    /// <summary>Sends error reports to the client's maker; here they go to the log.</summary>
    public class ErrorReportSender
    {
        public void Send(Exception exception) => ApplicationLog.WriteInfo("Error report: {0}", exception);
    }
}

namespace Oblatix.CyveTor.Common.SystemTheme
{
    public enum WindowsSystemTheme
    {
        Light,
        Dark
    }

    public class WindowsThemeService
    {
        public WindowsSystemTheme WindowsSystemTheme => WindowsSystemTheme.Light;
    }
}

namespace Oblatix.CyveTor.Common.SystemInformation
{
    using Oblatix.CyveTor.Shared.SystemInformation;

    public class WindowsSystemInfo(DateTimeOffset applicationStartTime, string[] args) : SystemInfo
    {
        public DateTimeOffset ApplicationStartTime { get; } = applicationStartTime;
        public string[] Args { get; } = args;
    }
}

namespace Oblatix.CyveTor.Common.Startup
{
    public class Electron
    {
        /// <summary>The address of the client's web host; none runs here.</summary>
        public string? HostUrl => null;
    }

    public class InitializedApp(GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter)
    {
        public GlobalAppSettings AppSettings { get; } = appSettings;
        public FileLoggerWriter FileLoggerWriter { get; } = fileLoggerWriter;
        public IServiceProvider? Services { get; private set; }

        public void ServicesConfigured(IServiceProvider services) => Services = services;
    }

    public static class AppInitializer
    {
        /// <summary>Reads the settings (here: those given before the sources) and names the log file.</summary>
        public static InitializedApp Initialize(string[] args, string appName, DynamicSettings preAppSettingsUpdate,
            Func<string?> electronHostUrlGetter, Func<SettingsSource, bool> settingsSourceFilter)
        {
            var settings = new GlobalAppSettings(preAppSettingsUpdate.Values);
            var logFile = Path.Combine(settings.GetSnapshot().DataDir(), appName + ".log");
            return new InitializedApp(settings, new FileLoggerWriter(logFile));
        }
    }

    /// <summary>Builds the client's container: the given instances and the services each assembly configures.</summary>
    public class ApplicationConfigurator
    {
        private readonly ServiceCollection _services = new();
        private readonly HashSet<Assembly> _assemblies = new();

        public ApplicationConfigurator WithInstance<T>(T instance) where T : class
        {
            _services.AddSingleton(instance);
            return this;
        }

        public ApplicationConfigurator WithAssembly(Assembly assembly)
        {
            _assemblies.Add(assembly);
            return this;
        }

        public IServiceProvider Configure(Action<IServiceCollection> configure)
        {
            foreach (var type in _assemblies.SelectMany(a => a.GetTypes())
                         .Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
            {
                ((IServiceConfigurator)Activator.CreateInstance(type)!).ConfigureServices(_services);
            }
            configure(_services);
            return _services.BuildServiceProvider();
        }
    }
}

namespace Oblatix.CyveTor.Client.AppSettings
{
    public class StartupArguments
    {
        public StartupArguments(string[] args)
        {
            UiStylesParams = Value(args, "--ui-styles");
            SetLicenseParams = Value(args, "--set-license");
            HardwareAccelerationDisabled = args.Contains("--disable-hardware-acceleration");
        }

        public string? UiStylesParams { get; }
        public string? SetLicenseParams { get; }
        public bool HardwareAccelerationDisabled { get; }

        private static string? Value(string[] args, string name)
        {
            var index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }

    public class ApplicationSettings(StartupArguments startupArguments, GlobalAppSettings appSettings)
    {
        public bool HardwareAccelerationDisabled =>
            startupArguments.HardwareAccelerationDisabled || (appSettings.GetSnapshot().Get<bool?>("HardwareAccelerationDisabled") ?? false);
    }
}

namespace Oblatix.CyveTor.Client.Logic.ClientApplication
{
    public interface IApplicationController
    {
        void ShutdownApplication();
    }

    /// <summary>Marks the client logic's assembly, and holds the tool parameters it was started with.</summary>
    public class ClientModule
    {
        public static string? UiStylesParams { get; set; }
        public static string? SetLicenseParams { get; set; }
    }
}

namespace Oblatix.CyveTor.Client.Logic.ClientApplication.SetLicenseClient
{
    /// <summary>Sets the licence given to the licence tool; the licence service here always refuses.</summary>
    public class SetLicenseStartupService : IStartupService
    {
        public Task<bool> StartAsync()
        {
            StartupServiceFailureShutdownMessage.Message = "The licence could not be set: the licence service refused it.";
            return Task.FromResult(false);
        }
    }
}

namespace Oblatix.CyveTor.Client.Logic.ClientApplication.CyveTorClient
{
    using Oblatix.CyveTor.Common.ErrorReports;
    using Oblatix.CyveTor.Shared.Plugins;

    public class ApplicationController : IApplicationController
    {
        public ApplicationController()
        {
            IsInitialized = true;
        }

        public static bool IsInitialized { get; private set; }

        public void ShutdownApplication() => Application.Current.Shutdown();
    }

    public interface IClientApplicationInstance
    {
        void Run();
    }

    /// <summary>The client's main window; a plain empty window stands in for it.</summary>
    public class ClientApplicationInstance : IClientApplicationInstance
    {
        public void Run()
        {
            Application.Current.MainWindow = new Window { Title = "CyveTor" };
            Application.Current.MainWindow.Show();
        }
    }

    public static class WindowsClientUiServiceCollectionExtensions
    {
        public static IServiceCollection RegisterWindowsClientUi(this IServiceCollection services, GlobalAppSettings appSettings,
            FileLoggerWriter fileLoggerWriter, string[] args)
        {
            services.AddSingleton(fileLoggerWriter);
            services.AddSingleton<IPluginServiceProvider>(provider => new PluginServiceProvider(provider));
            services.AddSingleton<MessagingSettingsSource>();
            services.AddSingleton<IStartupServiceRegistry, StartupServiceRegistry>();
            services.AddSingleton<ErrorReportSender>();
            services.AddSingleton<WindowsThemeService>();
            services.AddSingleton<IApplicationController, ApplicationController>();
            services.AddSingleton<global::CyveTor.Client.ApplicationControlling.IApplicationController, global::CyveTor.Client.ApplicationControlling.StartupController>();
            services.AddSingleton<IClientApplicationInstance, ClientApplicationInstance>();
            return services;
        }
    }
}

namespace Oblatix.CyveTor.Client.Main.Logic
{
    public static class UITaskScheduler
    {
        public static TaskScheduler? Current { get; set; }
    }
}

namespace Oblatix.CyveTor.Client.Main.Views
{
    /// <summary>A user control that resolves its services from the client's container.</summary>
    public class ServicesUserControl : UserControl
    {
        protected static IServiceProvider? Services { get; private set; }

        public static void Initialize(IServiceProvider services) => Services = services;
    }

    /// <summary>A markup extension that resolves its value from the client's container.</summary>
    public abstract class ServicesMarkupExtension : MarkupExtension
    {
        protected static IServiceProvider? Services { get; private set; }

        public static void Initialize(IServiceProvider services) => Services = services;
    }
}

namespace Oblatix.CyveTor.Client.Views
{
    /// <summary>A view model that resolves its services from the client's container.</summary>
    public class ServicesBase
    {
        protected static IServiceProvider? Services { get; private set; }

        public static void Initialize(IServiceProvider services) => Services = services;
    }
}

namespace CyveTor.Client.ApplicationControlling
{
    /// <summary>Marks the application controlling assembly.</summary>
    public class ApplicationControllingModule
    {
    }

    public interface IApplicationController
    {
        Task<bool> RunAsync(string[] args);
        Task ExitAsync();
    }

    /// <summary>Starts the start-up services of the service set that was added; true when all of them started.</summary>
    public class StartupController(IStartupServiceRegistry startupServiceRegistry) : IApplicationController
    {
        public async Task<bool> RunAsync(string[] args)
        {
            foreach (var startupService in startupServiceRegistry.StartupServices)
            {
                if (!await startupService.StartAsync().ConfigureAwait(false))
                {
                    return false;
                }
            }
            return true;
        }

        public Task ExitAsync() => Task.CompletedTask;
    }
}
