/*
 * Runs the WPF application's startup and shutdown and holds the shared services that other code
 * reaches through the App's properties. On startup it enforces a single instance, hooks exception
 * and assembly-resolve handlers, and finds timing and timing-settings types in three assemblies.
 * It then loads settings through an application helper whose JSON converters depend on those
 * settings types. After applying locale and theme and showing a splash screen, it builds the
 * dispatchers, web server, exchanges and mapper, then opens the main window. On exit it closes the
 * helper, destroys the camera SDK and ends the process.
 */
using AutoMapper;
using evdaro.CameraCapture;
using evdaro.Communication.AlgeTimyUsb;
using evdaro.Communication.Timing;
using evdaro.Logging;
using evdaro.RaceResult.WebServer;
using evdaro.Wpf.Application;
using evdaro.Wpf.Extensions;
using evdaro.Wpf.Splashscreen;
using IDCamPro.Cameras;
using IDCamPro.Communication;
using IDCamPro.Competition;
using IDCamPro.Mapping;
using IDCamPro.Models;
using IDCamPro.Views;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Windows;

namespace IDCamPro;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
    /// <summary>
    /// Filled during startup before Helper is created, because the timing settings JSON converter
    /// is given this list to know which concrete settings types it can deserialize.
    /// </summary>
    public List<Type> SupportedTimingSettingsTypes { get; private set; }
    /// <summary>
    /// Contains all available timing classes
    /// </summary>
    public List<Type> SupportedTimingTypes { get; private set; }

    public ApplicationHelper<Settings, Config> Helper { get; set; }
    public Logging Log { get; set; }
    public CompetitionDispatcher CompetitionDispatcher { get; set; }
    public CameraDispatcher CameraDispatcher { get; set; }
    public evdaro.RaceResult.WebServer.Webserver LocalRaceResultWebServer { get; private set; }
    public RemoteRedirectSignalR RemoteRedirect { get; private set; }

    public FrameBuffer FrameBuffer { get; set; }
    public FrameRecorder FrameRecorder { get; set; }
    public KeyboardBindings CommandBindings { get; set; }
    public TimingDispatcher TimingDispatcher { get; set; }
    public Communication.Exchange Exchange { get; set; }
    public DockingManager DockingManager { get; set; }
    public Mapper Mapper { get; set; }
    internal Rawmotion Rawmotion { get; set; }
    internal System.Windows.SplashScreen startupSplash;
    internal LicenseMenuController ExtraState { get; set; }
    public TransponderMappingHolder TransponderMapping { get; set; }
    public Communication.RaceResult RaceResult { get; set; }
    public CameraExchange CameraExchange { get; set; }

    public string DatePattern { get; internal set; }
    public string TimePattern { get; internal set; }

    public Splashscreen SplashScreen { get; internal set; }

    /// <summary>
    /// The program's product information (version of the program's assembly).
    /// </summary>
    public (string Name, System.Diagnostics.FileVersionInfo ProductInfo) Configuration { get; } = (Settings.ApplicationName, System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location));

    /// <summary>
    /// Step order matters: the type lists must exist before Helper, and logging, language and theme
    /// all read from Helper. When another instance already runs, the method returns early without
    /// calling base.OnStartup or creating any window.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        // return, if another instance already exists
        if (this.EnsureIsSingleInstance() == false)
            return;

        // attach unhandled exception event handler
        this.AttachExceptionHandler();

        // Registered before the timing types are scanned, so assembly loads that fail during
        // discovery can be passed to AlgeTimyUsb for resolution.
        AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

        //Set known settings types
        SupportedTimingSettingsTypes = ITimingSettings.GetAllTimingSettingsTypes
        (
            typeof(evdaro.Communication.Timing.TimingSettings).Assembly,
            typeof(evdaro.Communication.Timing.Raceresult.RaceresultUbidiumTimingSettings).Assembly,
            typeof(evdaro.Communication.Timing.Alge.AlgeTimyUsbTimingSettings).Assembly
        );

        //Set known timing types
        SupportedTimingTypes = ITiming.GetAllTimingTypes
        (
            typeof(evdaro.Communication.Timing.Timing).Assembly,
            typeof(evdaro.Communication.Timing.Raceresult.RaceresultUbidium).Assembly,
            typeof(evdaro.Communication.AlgeTimyUsb.AlgeTimyUsb).Assembly
        );

        // initialize application helper
        Helper = new ApplicationHelper<Settings, Config>
        (
            appName: Settings.ApplicationName,
            settingsFileName: Settings.ApplicationName,
            args: e.Args,
            null,
            new System.Collections.Generic.List<JsonConverter>()
            {
                new JsonCameraSettingsConverter(),
                new JsonTimingSettingsConverter(SupportedTimingSettingsTypes)
            },
            null,
            null
        );

        // get logging
        Log = Helper.GetLogging();

        // set language
        this.SetLanguage(Helper.Settings.Value.Locale);

        // set theme
        this.SetTheme(Helper.Settings.Value.Theme);

        //Splashscreen
        startupSplash = new System.Windows.SplashScreen("SplashScreen.png");
        // With autoClose false the splash does not close by itself and stays until closed
        // explicitly, while topMost keeps it above the main window shown later.
        startupSplash.Show(autoClose: false, topMost: true);

        CompetitionDispatcher = new CompetitionDispatcher();
        FrameRecorder = new FrameRecorder();
        FrameBuffer = new FrameBuffer();
        CameraDispatcher = new CameraDispatcher();
        LocalRaceResultWebServer = new(Helper.Config.Value.LocalRaceResultWebServer);
        // RemoteRedirect is handed the local web server instance, so that server must be
        // constructed first.
        RemoteRedirect = new(Helper.Config.Value.RemoteRedirect, LocalRaceResultWebServer);
        TimingDispatcher = new TimingDispatcher();
        Exchange = new Communication.Exchange();
        CameraExchange = new CameraExchange();
        CommandBindings = new KeyboardBindings();
        RaceResult = new Communication.RaceResult();

        var config = new MapperConfiguration(cfg => cfg.AddProfile<MapperProfile>());
        // Exceptions from validating the mapping profile are caught and ignored, so startup
        // continues and the mapper is built from the same configuration either way.
        try{config.AssertConfigurationIsValid();}catch(AutoMapperConfigurationException){}
        Mapper = new Mapper(config);
        Rawmotion = new Rawmotion();
        ExtraState = new LicenseMenuController();

        // show MainWindow
        this.MainWindow = new MainWindow();
        // The main window is created and shown only after every service above exists, so its
        // construction can read them from the App.
        this.MainWindow.Show();

        base.OnStartup(e);
    }

    /// <summary>
    /// Returns whatever AlgeTimyUsb.ResolveAssembly produces for the requested assembly name.
    /// </summary>
    private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
        return AlgeTimyUsb.ResolveAssembly(sender, args);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Null-conditional because OnExit can run after the early single-instance return, when
        // Helper was never assigned.
        Helper?.Close();
        VisioForgeCameraCaptureBase.DestroySdk();

        base.OnExit(e);

        // Called after the base exit handling and forces the process to end with code 0, including
        // any threads still running.
        Environment.Exit(0);
    }
}
