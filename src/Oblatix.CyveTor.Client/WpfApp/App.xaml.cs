/*
 * Starts the WPF client and catches its failures. The constructor hooks session-end and
 * unhandled-exception handlers and shows a splash screen, and Application_Startup runs
 * StartApplication, closing the splash even if it throws. StartApplication reads the arguments,
 * initializes settings, builds the service provider, gives it to the static service holders, picks
 * one set of startup services and runs the application controller synchronously. If that succeeds
 * it merges the theme resources and runs the client; if not it shuts down and shows any startup
 * failure message. The handlers use the controller, error report sender and settings fields that
 * StartApplication fills, so these can still be null when a handler runs early.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Oblatix.CyveTor.Client.AppSettings;
using Oblatix.CyveTor.Client.Logic.ClientApplication;
using Oblatix.CyveTor.Client.Logic.ClientApplication.CyveTorClient;
using Oblatix.CyveTor.Client.Logic.ClientApplication.SetLicenseClient;
using Oblatix.CyveTor.Client.Main.Logic;
using Oblatix.CyveTor.Client.Main.Views;
using Oblatix.CyveTor.Client.Shell.Properties;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Startup;
using Oblatix.CyveTor.Common.SystemTheme;
using Oblatix.CyveTor.Common.SystemInformation;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.SystemInformation;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using Oblatix.CyveTor.Shared.UserSettings.Extensions.DisplayDensities;
using CyveTor.Client.ApplicationControlling;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Client.WpfApp
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App
  {
    /// <summary>
    /// Works the mode out once and caches it. Unspecified is the enum's default, so the first get
    /// runs the probe. A temporary HwndSource supplies the device transform, whose M11 is the
    /// horizontal DPI scale. For example, 144 DPI gives 1.5 and so Linear, while exactly 1.0 gives
    /// NearestNeighbor.
    /// </summary>
    public BitmapScalingMode IconScalingMode
    {
      get
      {
        if (_iconScalingMode == BitmapScalingMode.Unspecified)
        {
          try
          {
            // The using disposes the source even on the early return below.
            using (var source = new HwndSource(new HwndSourceParameters()))
            {
              if (source.CompositionTarget != null)
              {
                double dpiScale = source.CompositionTarget.TransformToDevice.M11;
                if (dpiScale != 1.0)
                {
                  _iconScalingMode = BitmapScalingMode.Linear;
                  return _iconScalingMode;
                }
              }

              // Reached when there is no composition target or the scale is exactly 1.0.
              _iconScalingMode = BitmapScalingMode.NearestNeighbor;
            }
          }
          catch
          {
            // Any failure falls back to Linear, and the cached value stops the probe from running
            // again.
            _iconScalingMode = BitmapScalingMode.Linear;
          }
        }

        return _iconScalingMode;
      }
    }

    /// <summary>
    /// Captured when the App type is first initialized and later handed to WindowsSystemInfo.
    /// </summary>
    private static readonly DateTimeOffset ApplicationStartTime = DateTimeOffset.Now;

    /// <summary>
    /// These three stay null until StartApplication resolves them. The exception handlers pass them
    /// on as they are.
    /// </summary>
    private Logic.ClientApplication.IApplicationController? _applicationController;
    private Common.ErrorReports.ErrorReportSender? _errorReportSender;
    private GlobalAppSettings? _globalAppSettings;

    /// <summary>
    /// Created in the constructor and closed in Application_Startup.
    /// </summary>
    private readonly SplashScreen _splashScreen;
    private BitmapScalingMode _iconScalingMode;

    public App()
    {
      MainAssembly.Current = typeof(App).Assembly;

      SessionEnding += Application_SessionEnding;
      // Dispatcher exceptions can be marked handled. App-domain exceptions cannot, so the two are
      // routed differently into OnUnhandledException.
      DispatcherUnhandledException += Application_DispatcherUnhandledException;
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

      _splashScreen = new SplashScreen("images/Loadinglight.png");
      // With autoClose false the splash stays up until the explicit Close in Application_Startup.
      _splashScreen.Show(autoClose: false);
    }

    private void Application_Startup( object sender, StartupEventArgs e )
    {
      try
      {
        StartApplication(e);
      }
      finally
      {
        // TimeSpan.Zero closes the splash at once, without a fade.
        _splashScreen.Close(TimeSpan.Zero);
      }
    }

    private void StartApplication( StartupEventArgs e )
    {
      var systemInfo = new WindowsSystemInfo( ApplicationStartTime, e.Args );
      SystemInfo.Current = systemInfo;

      var startupArguments = new StartupArguments(e.Args);

      InitializedApp initializedApp;
      try
      {
        // If initialization throws, the error is logged and shown, and the app shuts down. The
        // return then skips everything else.
        initializedApp = AppInitializer.Initialize(
          args: e.Args,
          appName: "CyveTorClient",
          preAppSettingsUpdate: new DynamicSettings().Update("plugins.cacheDirSuffix", ".UI"),
          electronHostUrlGetter: () => new Electron().HostUrl,
          settingsSourceFilter: source => source is MessagingSettingsSource);
      }
      catch ( Exception exception )
      {
        ApplicationLog.WriteError(exception);

        MessageBox.Show( "Error initializing app!\n\n" + exception );
        Shutdown();
        return;
      }

      var applicationSettings = new ApplicationSettings( startupArguments, initializedApp.AppSettings );

      if ( applicationSettings.HardwareAccelerationDisabled )
      {
        RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
      }

      // Set the default screenshot storage provider
      Shared.Screenshots.ScreenshotStorageConfigurationService.DefaultProviderName = "LocalDisk";

      ClientModule.UiStylesParams = startupArguments.UiStylesParams;
      ClientModule.SetLicenseParams = startupArguments.SetLicenseParams;

      // Startup runs on the dispatcher thread, so Current here is the UI context. The ! only
      // silences the nullable warning.
      var serviceProvider = new ApplicationConfigurator()
        .WithInstance( applicationSettings )
        .WithInstance( initializedApp.AppSettings )
        .WithInstance( startupArguments )
        .WithInstance<System.Threading.SynchronizationContext>( System.Threading.SynchronizationContext.Current! )
        .WithAssembly( typeof( SharedModule ).Assembly ) // Oblatix.CyveTor.Shared
        .WithAssembly( typeof( CommonModule ).Assembly ) // Oblatix.CyveTor.Common
        .WithAssembly( typeof( CommonOModule ).Assembly ) // Oblatix.CyveTor.Common.O
        .WithAssembly( typeof( ClientModule ).Assembly ) // Oblatix.CyveTor.Client.Logic
        .WithAssembly( typeof( ApplicationControllingModule ).Assembly ) // CyveTor.Client.ApplicationControlling
        .Configure(builder => builder.RegisterWindowsClientUi( initializedApp.AppSettings, initializedApp.FileLoggerWriter, e.Args ));

      initializedApp.ServicesConfigured(serviceProvider);
      // The static holders all get the same provider. This must happen before any view, control or
      // markup extension asks them for services.
      ServicesBase.Initialize(serviceProvider);
      ServicesUserControl.Initialize(serviceProvider);
      ServicesMarkupExtension.Initialize(serviceProvider);
      ViewHelper.Services = serviceProvider;
      ViewHelper.PluginServices = serviceProvider.GetRequiredService<Shared.Plugins.IPluginServiceProvider>();

      MessagingSettingsSource messagingSettingsSource = serviceProvider.GetRequiredService<MessagingSettingsSource>();
      // The updater can only be set after the provider exists, because the messaging source is
      // resolved from it.
      initializedApp.AppSettings.SetSourceUpdater(messagingSettingsSource);

      // Captured here, on the UI thread, so tasks scheduled on it run on the dispatcher.
      UITaskScheduler.Current = TaskScheduler.FromCurrentSynchronizationContext();

      if ( applicationSettings.HardwareAccelerationDisabled )
      {
        ApplicationLog.WriteInfo( "ProcessRenderMode set to SoftwareOnly" );
      }

      // Exactly one service set is added. UiStylesParams takes precedence over SetLicenseParams,
      // and the full UI services are the fallback.
      if (startupArguments.UiStylesParams != null)
      {
        serviceProvider.GetRequiredService<IStartupServiceRegistry>().AddUiStylesClientServices();
      }
      else if (startupArguments.SetLicenseParams != null)
      {
        serviceProvider.GetRequiredService<IStartupServiceRegistry>().AddWindowsClientLicenseServices();
      }
      else
      {
        serviceProvider.GetRequiredService<IStartupServiceRegistry>().AddWindowsClientUiServices();
      }

      _errorReportSender = serviceProvider.GetRequiredService<Common.ErrorReports.ErrorReportSender>();
      _globalAppSettings = serviceProvider.GetRequiredService<GlobalAppSettings>();

      global::CyveTor.Client.ApplicationControlling.IApplicationController applicationController = serviceProvider.GetRequiredService<global::CyveTor.Client.ApplicationControlling.IApplicationController>();
      // .Result blocks the UI thread until RunAsync finishes. Any failure inside it surfaces as an
      // AggregateException.
      bool applicationInitialized = applicationController.RunAsync( e.Args ).Result;
      if ( applicationInitialized )
      {
        _applicationController = serviceProvider.GetRequiredService<Logic.ClientApplication.IApplicationController>();
        WindowsSystemTheme systemTheme = serviceProvider.GetRequiredService<WindowsThemeService>().WindowsSystemTheme;

        DisplayDensity displayDensity = _globalAppSettings.GetSnapshot().GetDisplayDensity();

        // Later merged dictionaries win on key lookups, so the theme and themed controls can
        // override the common and density variables. Compact density picks the Compact variables,
        // and any other value picks Comfortable. A theme name X loads Themes/XTheme/Main.xaml.
        Current.Resources.MergedDictionaries.Add( (ResourceDictionary)LoadComponent( new Uri( "Themes/CommonVariables.xaml", UriKind.Relative ) ) );
        Current.Resources.MergedDictionaries.Add( (ResourceDictionary)LoadComponent( displayDensity switch
        {
          DisplayDensity.Compact => new Uri( "Themes/DisplayDensities/Compact/Variables.xaml", UriKind.Relative ),
          _ => new Uri( "Themes/DisplayDensities/Comfortable/Variables.xaml", UriKind.Relative )
        } ) );
        Current.Resources.MergedDictionaries.Add( (ResourceDictionary)LoadComponent( new Uri( "Themes/" + initializedApp.AppSettings.GetSnapshot().GetCyveTorTheme(systemTheme) + "Theme/Main.xaml", UriKind.Relative ) ) );
        Current.Resources.MergedDictionaries.Add( (ResourceDictionary)LoadComponent( new Uri( "Themes/ThemedControls/Main.xaml", UriKind.Relative ) ) );

        // The culture is cloned so that it can be edited. With en-US, for example, MonthDayPattern
        // is "MMMM d", so the long date pattern becomes "dddd, MMMM d yyyy".
        CultureInfo ci = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
        ci.DateTimeFormat.LongDatePattern = "dddd, " + ci.DateTimeFormat.MonthDayPattern + " yyyy";
        System.Threading.Thread.CurrentThread.CurrentCulture = ci;

        // The return skips ExitAsync, which runs only after initialization has failed.
        serviceProvider.GetRequiredService<IClientApplicationInstance>().Run();
        return;
      }
      else
      {
        // Uses the controller's own shutdown when it was initialized, and otherwise shuts down the
        // Application directly.
        if ( Logic.ClientApplication.CyveTorClient.ApplicationController.IsInitialized )
        {
          _applicationController = serviceProvider.GetRequiredService<Logic.ClientApplication.IApplicationController>();
          _applicationController.ShutdownApplication();
        }
        else
        {
          Current.Shutdown();
        }
      }

      // Blocks until the controller's exit work completes, before any failure message is shown.
      applicationController.ExitAsync().Wait();

      if (StartupServiceFailureShutdownMessage.Message != null)
      {
        MessageBox.Show(StartupServiceFailureShutdownMessage.Message);
      }
    }

    private void Application_SessionEnding( object sender, SessionEndingCancelEventArgs e )
    {
      ApplicationLog.WriteInfo( "Session ending." );
      // Does nothing when a session ends before startup has resolved the controller.
      _applicationController?.ShutdownApplication();
    }

    private void CurrentDomain_UnhandledException( object sender, UnhandledExceptionEventArgs e )
    {
      // ExceptionObject may not be an Exception, in which case null is passed. True asks the
      // handler to wait for the user before the process goes down.
      OnUnhandledException( e.ExceptionObject as Exception, true );
    }

    private void Application_DispatcherUnhandledException( object sender, DispatcherUnhandledExceptionEventArgs e )
    {
      // The handler's result decides whether the dispatcher treats the exception as handled and
      // keeps running.
      e.Handled = OnUnhandledException( e.Exception, false );
    }

    private bool OnUnhandledException(Exception? exception, bool waitForUser)
    {
      return UnhandledExceptionHandler.Handle(exception, _applicationController, _errorReportSender, _globalAppSettings, waitForUser);
    }
  }
}
