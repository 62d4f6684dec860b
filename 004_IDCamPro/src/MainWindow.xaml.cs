/*
 * Hosts the application's main window: it wires the shared App object into the UI, starts the
 * application's services in a fixed order on load, and shuts them down on close. A one-second
 * dispatcher timer drives the clock display and three periodic checks: free disk space, mapping
 * import and scheduled recording reset. Each check keeps its own last-run timestamp so it runs
 * less often than the timer. Menu handlers and the search box mostly forward to the competition
 * dispatcher, the frame recorder and the configuration helper held by App. Update checks and the
 * network time check run on the thread pool.
 */
using evdaro.Communication.Extensions;
using evdaro.Competition;
using evdaro.CameraCapture;
using evdaro.Extensions;
using evdaro.Logging;
using evdaro.RaceResult.WebServer.Event;
using evdaro.Wpf.CommandBindings;
using evdaro.Wpf.Docking;
using evdaro.Wpf.Extensions;
using evdaro.Wpf.Settings;
using evdaro.Wpf.Splashscreen;
using evdaro.Wpf.UserControls;
using evdaro.Wpf.Windows;
using IDCamPro.Competition;
using IDCamPro.Dialogs;
using IDCamPro.Models;
using IDCamPro.Views;
using IDCamPro.Windows;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SoftwareUpdate;

namespace IDCamPro;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Set in MainWindow_OnInitialized from Application.Current, so every handler that runs after
    /// initialization can rely on it.
    /// </summary>
    private App App;
    /// <summary>
    /// Created lazily by whichever update path runs first; the manual check reuses an existing
    /// instance through ??=.
    /// </summary>
    private SoftwareUpdateService? _updateService;

    public MainWindow()
    {
        // The theme is applied before InitializeComponent so the XAML is built with the themed
        // resources already in place.
        WindowExtensions.SetTheme(this);

        InitializeComponent();
    }

    private void MainWindow_OnInitialized(object? sender, EventArgs e)
    {
        // Everything below reads or writes this shared App instance, so it has to be set first.
        App = System.Windows.Application.Current as App;

        var culture = CultureInfo.CurrentCulture;

        App.DatePattern = culture.DateTimeFormat.ShortDatePattern;
        // Fixed time-of-day format with hundredths, for example 14:03:22.57, independent of the
        // current culture's short time pattern.
        App.TimePattern = "HH:mm:ss.ff";

        // Bindings in the XAML resolve against App, not against the window.
        DataContext = App;

        // The debug menu is only shown while a debugger is attached.
        DebugMenuItem.Visibility = Debugger.IsAttached ? Visibility.Visible : Visibility.Collapsed;

        // A DispatcherTimer raises Tick on the UI thread, so the periodic checks may touch
        // controls such as ClockTextBlock and DiskSpaceElement directly.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        timer.Tick += BackgroundTimer_OnTick;
        timer.Start();
    }

    /// <summary>
    /// Startup sequence; the order matters because later steps rely on state that earlier ones
    /// load. Configuration-based services start before the docking layout, and the competition is
    /// loaded before the web server and the redirect service. Cameras start last.
    /// </summary>
    private async void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        // persist window states (position, size)

        _ = new WindowPersistance(this, App.Helper.Settings.Value.WindowPosition);

        // show startup screen

        App.SplashScreen = new Splashscreen(new System.Windows.Media.Imaging.BitmapImage(new Uri(Properties.Resources.SplashscreenImagePath)));
        // The application splash replaces the startup splash, which is closed right after, so one
        // splash stays visible throughout.
        App.SplashScreen.Show(Properties.Resources.Resetting);

        // close startup splash screen

        App.startupSplash.Close(TimeSpan.Zero);

        // Loads the transponder mappings, the communication channels and the camera definitions
        // from the current configuration.
        await InitializeServicesAsync();

        // initialize application

        App.SplashScreen.Show(Properties.Resources.InitializingApplication);

        // Wraps the XAML docking control in the application's own manager, which
        // App.DockingManager points to from here on.
        App.DockingManager = new IDCamPro.Views.DockingManager(DockingManager);

        // must be called after configuration has been loaded
        App.DockingManager.Show();

        // start recorder

        App.FrameRecorder.Start();

        // start frame buffer

        App.FrameBuffer.Start();

        // Add timing, exchange and axis exchange controls to status bar

        ExtendedCommunicationExtensions.AddElement(App.TimingDispatcher, TimingControl);

        // Each AddElement call links a communication object to its status bar control.
        CommunicationExtensions.AddElement(App.Exchange, ExchangeControl);

        CommunicationExtensions.AddElement(App.CameraExchange, AxisExchangeControl);

        // Subscribed before any Load call, so the title already reflects the competition loaded
        // below.
        App.CompetitionDispatcher.Loaded += CompetitionDispatcher_OnLoaded;

        // load configured competition

        if (StringExtensions.IsNotNullOrEmpty(App.Helper.Config.Value.LastUsedCompetition))
        {
            App.SplashScreen.Show(Properties.Resources.LoadingLastUsedCompetition);

            // A configured but missing file only produces a warning. The competition then stays
            // null, so the block below creates a fresh one.
            if (File.Exists(App.Helper.Config.Value.LastUsedCompetition))
            {
                // load configured competition
                App.CompetitionDispatcher.Load(App.Helper.Config.Value.LastUsedCompetition);
            }
            else
            {
                System.Windows.MessageBox.Show("Competition " + Path.GetFileNameWithoutExtension(App.Helper.Config.Value.LastUsedCompetition) + " could not be found in location " + App.Helper.Config.Value.LastUsedCompetition, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        // Also reached when no competition was configured at all.
        if (App.CompetitionDispatcher.Competition == null)
        {
            // create new competition if none was loaded

            App.SplashScreen.Show(Properties.Resources.CreatingEvent);

            // The fallback file name is stored back into the configuration, so it becomes the last
            // used competition.
            App.Helper.Config.Value.LastUsedCompetition = App.Helper.GetCompetitionsFilename("Current");

            App.CompetitionDispatcher.Load(App.Helper.Config.Value.LastUsedCompetition);
        }

        // start local RaceResult web server
        App.SplashScreen.Show(Properties.Resources.StartingServices);

        // The web server starts only after a competition is guaranteed to be loaded.
        App.LocalRaceResultWebServer.Start();

        // start remote redirect service

        CommunicationExtensions.AddElement(App.RemoteRedirect, RemoteRedirectControl);

        // Connects with the event id from the configuration's event settings.
        App.RemoteRedirect.Connect(App.Helper.Config.Value.RaceResultSettings.EventId);

        // setup command bindings

        App.CommandBindings.Start(App.Helper.KeyboardBindingsFilename, this);

        // Awaited before the background tasks start, so this state is ready before camera setup
        // and update checks run.
        await App.ExtraState.InitializeAsync();

        // prevent system to sleep

        if (App.Helper.Settings.Value.PreventSystemFromSleeping)
        {
            // Only done when the setting is enabled; nothing here turns it off again.
            evdaro.Environment.PreventSystemToSleep();
        }

        // initialize camera devices _after_ loading configuration (devices are defined in configuration not competition)

        _ = Task.Run(InitCameraDispatcherAsync);

        // check for update in background
        _ = Task.Run(CheckForUpdate);

        // check time against network clock in background

        await Task.Run(CheckTimeAsync);

        // navigate to the timestamp of a double clicked log entry

        LogView.TimeDoubleClicked += LogView_TimeDoubleClicked;
    }

    /// <summary>
    /// Runs on the thread pool without being awaited, so the rest of OnLoaded goes on while the
    /// cameras start. The splash stays up until both the capture SDK and the cameras are ready and
    /// is then hidden here.
    /// </summary>
    private async Task InitCameraDispatcherAsync()
    {
        App.SplashScreen.Show(Properties.Resources.InitializingCameraDevices, false);

        // The capture SDK must be initialized before the camera dispatcher starts any device.
        await VisioForgeCameraCaptureBase.InitSdkAsync();

        App.SplashScreen.Show(Properties.Resources.InitializingCameras, false);

        await App.CameraDispatcher.StartAsync();

        App.SplashScreen.Hide();
    }

    /// <summary>
    /// Stays null until the first disk space check finds a loaded competition; it then holds free
    /// space in gigabytes.
    /// </summary>
    public float? AvailableGigabytes { get; set; } = default;


    /// <summary>
    /// The title bar brushes swap between the active and inactive theme resources as the window
    /// gains or loses focus.
    /// </summary>
    private void MainWindow_OnActivated(object? sender, EventArgs e)
    {
        TitleBarBackground = this.FindResource("WindowTitleBarActiveBackgroundBrush") as Brush;
        TitleBarForeground = this.FindResource("WindowTitleBarActiveForegroundBrush") as Brush;
    }

    private void MainWindow_OnDeactivated(object? sender, EventArgs e)
    {
        TitleBarBackground = this.FindResource("WindowTitleBarInactiveBackgroundBrush") as Brush;
        TitleBarForeground = this.FindResource("WindowTitleBarInactiveForegroundBrush") as Brush;
    }

    /// <summary>
    /// Only the time of day of the log entry is used and combined with today's date. An entry at
    /// 14:03:22 jumps to today 14:03:22, even if the recording was made on another day.
    /// </summary>
    private void LogView_TimeDoubleClicked(object? sender, TimeDoubleClickedEventArgs e)
    {
        App.CompetitionDispatcher.Competition.GotoTimestamp(DateTime.Now.Date.Add(e.Timestamp.ToTimeSpan()));
    }

    /// <summary>
    /// Update the clock and run the periodical checks.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void BackgroundTimer_OnTick(object? sender, EventArgs e)
    {
        // "T" is the culture's long time pattern, so the clock shows seconds but no fractions.
        ClockTextBlock.Text = Clock.DateTimeNow.ToString("T");

        // Each check below decides for itself, from its own timestamp, whether it is due on this
        // tick.
        CheckAvailableDiskspace();

        CheckForPeriodicalMappingImport();

        CheckForAutomaticFrameRecordingIsAllowed();
    }

    /// <summary>
    /// Starts at MinValue so the first due tick imports right away instead of waiting a full
    /// interval.
    /// </summary>
    private DateTime _lastPeriodicalMappingImport = DateTime.MinValue;

    /// <summary>
    /// Starts at MinValue so the first tick after startup already measures the disk.
    /// </summary>
    private DateTime _lastDiskSpaceCheck = DateTime.MinValue;

    /// <summary>
    /// Runs on the thread pool; the logged value depends on the NTP server from the settings being
    /// set first.
    /// </summary>
    private async Task CheckTimeAsync()
    {
        Clock._ntpServer = App.Helper.Settings.Value.NtpServer;

        var dateTime = await Clock.GetTimeFromInternetAsync();

        if (dateTime.HasValue)
        {
            // Positive means the local clock is behind network time. For example, with a warning
            // limit of 2 seconds, an offset of -3.4 logs a warning and +0.8 logs only information.
            var timeSpan = dateTime.Value - DateTimeOffset.Now;

            if (Math.Abs(timeSpan.TotalSeconds) >= App.Helper.Settings.Value.OutOfSyncWarningSeconds)
                App.Log.Log(LogTypes.Warning, $"Competition system is {timeSpan.TotalSeconds:0.0} seconds out of sync.");
            else
                App.Log.Log(LogTypes.Information, $"Competition system is {timeSpan.TotalSeconds:0.0} seconds out of sync.");
        }
        else
        {
            // A null result means no network time could be got; the offset is then unknown and
            // only a warning is logged.
            App.Log.Log(LogTypes.Warning, "Unable to check up to date time server.");
        }
    }

    /// <summary>
    /// check periodically, if transponder mappings should be imported from RaceResult
    /// </summary>
    private void CheckForPeriodicalMappingImport()
    {
        // Compares against the last import in whole minutes. For example, with a 5-minute setting
        // the import starts again once 5 or more minutes have passed.
        DateTime now = DateTime.Now;

        if (App.Helper.Config.Value.PeriodicallyImportMappingFromRR12)
        {
            if ((now - _lastPeriodicalMappingImport).TotalMinutes >= App.Helper.Config.Value.PeriodicallyImportMappingFromRR12Minutes)
            {
                // The timestamp is set before the import starts, so ticks during a slow import
                // don't start another one.
                _lastPeriodicalMappingImport = now;

                Task.Run(PeriodicallyImportMappingFromRR12Async);
            }
        }
    }

    /// <summary>
    /// Imports mappings from the event client in two passes, first from competitors and then from
    /// devices, and adds up the counts of both. If no event client is available, nothing is
    /// imported or logged.
    /// </summary>
    private async Task PeriodicallyImportMappingFromRR12Async()
    {
        // import transponder mappings from RaceResult

        EventClient? rr = await App.RaceResult.GetEventClientAsync();

        if (rr is not null)
        {
            var added = 0;

            var updated = 0;

            var rfid = await rr.GetTransponderMappingsFromCompetitorsAsync();

            // ImportEntries returns a pair: Item1 is the number of added mappings and Item2 the
            // number of updated ones.
            var counts = App.TransponderMapping.ImportEntries(rfid);

            added += counts.Item1;

            updated += counts.Item2;

            var devices = await rr.GetTransponderMappingsAsync();

            counts = App.TransponderMapping.ImportEntries(devices);

            added += counts.Item1;

            updated += counts.Item2;

            var summaryLine = $"Imported {added} new mapping(s) and {updated} updated mapping(s) from external sources.";

            // Duplicates are found across both sources together. A key that appears once in each
            // list is reported, for example "ABC: 12, 15".
            var duplicateRfids = rfid.Concat(devices).GroupBy(m => m.Key).Where(m => m.Count() > 1).ToList();

            if (duplicateRfids.Any())
            {
                App.Log.Log(LogTypes.Warning, summaryLine + " Duplicate mappings found: " + string.Join(", ", duplicateRfids.Select(m => m.Key + ": " + string.Join(", ", m.Select(v => v.Value)))));
            }
            else
            {
                // With no duplicates the summary is logged only at debug level.
                App.Log.Log(LogTypes.Debug, summaryLine);
            }
        }
    }

    /// <summary>
    /// reset a scheduled recording once the configured time is reached
    /// </summary>
    private void CheckForAutomaticFrameRecordingIsAllowed()
    {
        // Once the current time of day reaches the scheduled time, the schedule flag and time are
        // both cleared, so the reset happens once.
        DateTime now = DateTime.Now;

        if (App.FrameRecorder.IsAllowRecordingScheduled && App.FrameRecorder.AllowRecordingBeginsAt is not null && now.ToTime() >= App.FrameRecorder.AllowRecordingBeginsAt)
        {
            App.FrameRecorder.IsAllowRecordingScheduled = false;

            App.FrameRecorder.AllowRecordingBeginsAt = null;

            App.Log.Log(LogTypes.Debug, "Resetting scheduled recording due to reaching the configured reset time.");
        }
    }

    /// <summary>
    /// Runs on the thread pool, two seconds after startup. Any exception from creating the service
    /// or checking for updates is swallowed, so a failed check never reaches the user.
    /// </summary>
    private void CheckForUpdate()
    {
        try
        {
            Thread.Sleep(2000);

            _updateService = new SoftwareUpdateService(SoftwareUpdateServiceSettings.ForEvdaroAppService("YOUR_UPDATE_APP_ID"));

            // A true result from the dialog makes the update service close the main window.
            if (_updateService.AutomaticallyCheckForUpdatesAndShowDialog(CheckForUpdate_WindowCreatedHandler, false) == true)
            {
                _updateService.CloseMainWindow();
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Used for the automatic check: the update window gets the theme but no owner.
    /// </summary>
    private void CheckForUpdate_WindowCreatedHandler(Window wnd)
    {
        wnd.SetTheme(this);
    }

    /// <summary>
    /// Used for the manual check: the update window is owned by the main window and themed from it.
    /// </summary>
    private void SetUpdateServiceTheme(Window wnd)
    {
        wnd.Owner = this;

        wnd.SetTheme(this);
    }

    /// <summary>
    /// Measures free space on the drive that holds the competition file, at the interval from the
    /// settings. A value of zero or less turns the check off. Exceptions are swallowed and leave
    /// the timestamp unchanged, so the next tick tries again.
    /// </summary>
    private void CheckAvailableDiskspace()
    {
        try
        {
            if (App.Helper.Settings.Value.CheckDiskspaceIntervalSeconds <= 0)
                return; // skip disk space periodical check if interval check is disabled

            var now = DateTime.Now;

            if ((now - _lastDiskSpaceCheck).TotalSeconds >= App.Helper.Settings.Value.CheckDiskspaceIntervalSeconds)
            {
                if (App.CompetitionDispatcher.Competition != null)
                {
                    DriveInfo info = new DriveInfo(Path.GetPathRoot(App.CompetitionDispatcher.Competition.Filename));

                    // Bytes are divided by 1024 three times. For example, 53,687,091,200 bytes
                    // shows as "50.00 GB".
                    AvailableGigabytes = info.AvailableFreeSpace / 1024f / 1024f / 1024f;

                    DiskSpaceElement.Text = $"{AvailableGigabytes:0.00} GB";

                    DiskSpaceElement.ToolTip = info.Name ?? "";

                    string key = "Diskspace";

                    // At or below the threshold the element gets a highlight brush and a sticky
                    // warning is logged under the key. Above it, the same key is removed and the
                    // background goes back to its style.
                    if (AvailableGigabytes <= App.Helper.Settings.Value.CheckDiskspaceWarningBelowGigabytes)
                    {
                        DiskSpaceElement.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Application.Current.Resources["ProgressBarFillColor2"]);

                        App.Log.AddStickyLog(key, LogTypes.Warning, $"Only {AvailableGigabytes:0.0} GB free space left on drive hosting event ");
                    }
                    else
                    {
                        App.Log.RemoveStickyLog(key);

                        DiskSpaceElement.ClearValue(TextBlock.BackgroundProperty);
                    }
                }

                // Updated even when no competition is loaded, so the next attempt waits a full
                // interval.
                _lastDiskSpaceCheck = DateTime.Now;
            }
        }
        catch (Exception)
        {
        }
    }

    private void SettingsMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        App.Helper.Settings.Value.ShowSettingsWindow();
    }

    /// <summary>
    /// Also called when a configuration is created or opened from the menu, so it must cope with
    /// services that already exist. The mapping holder is created once and then only reloaded from
    /// the configured file.
    /// </summary>
    internal async Task InitializeServicesAsync()
    {
        if (App.TransponderMapping == null)
        {
            App.TransponderMapping = new TransponderMappingHolder(App.Helper.Config.Value.LastLoadedTransponderMappingFilename);
        }
        else
        {
            App.TransponderMapping.LoadFile(App.Helper.Config.Value.LastLoadedTransponderMappingFilename);
        }

        App.Rawmotion.LoadSettings();

        App.Exchange.Initialize();

        App.CameraExchange.Initialize();

        App.TimingDispatcher.Initialize();

        await App.CameraDispatcher.LoadCamerasAsync();

        // The event settings from the configuration are passed as both arguments.
        App.RaceResult.Initialize(App.Helper.Config.Value.RaceResultSettings, App.Helper.Config.Value.RaceResultSettings);

        // The event client is started in the background, so the bib push and the race mapping
        // (both asking IsConnected) find it connected.
        if (App.RaceResult.IsEventEnabled)
        {
            // Started without being awaited, so initialization doesn't wait for the connection.
            _ = App.RaceResult.GetEventClientAsync();
        }
    }

    private void CompetitionDispatcher_OnLoaded(object? sender, LoadedEventArgs e)
    {
        UpdateTitle();
    }

    /// <summary>
    /// The title has the form "&lt;competition&gt; - &lt;configuration&gt; (&lt;version&gt;)". The
    /// configuration file name has its extension removed twice, so "Main.config.json" shows as
    /// "Main".
    /// </summary>
    private void UpdateTitle()
    {
        Title = $"{System.IO.Path.GetFileNameWithoutExtension(App.CompetitionDispatcher.Competition?.Filename)} - {Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(App.Helper.Config.Filename))} ({App.Configuration.ProductInfo.ProductVersion})";
    }

    /// <summary>
    /// The cancel decision is made before any await, so e.Cancel is set while the closing event is
    /// still running. Otherwise docking, the competition, timing and cameras are closed in that
    /// order before the application shuts down.
    /// </summary>
    private async void MainWindow_OnClosing(object? sender, CancelEventArgs e)
    {
        if (App.Helper.Settings.Value.AskBeforeClosing && System.Windows.MessageBox.Show("Do you really want to close the application?", Properties.Resources.Confirmation, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
        {
            e.Cancel = true;
        }
        else
        {
            App.DockingManager.Close();

            App.CompetitionDispatcher.Close();

            App.TimingDispatcher.Disconnect(false);

            await App.CameraDispatcher.StopAllAsync();

            App.Shutdown();
        }
    }

    /// <summary>
    /// save a bulk record when clicked into the recording indicator
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MainWindow_OnMouseLeftButtonDown(object? sender, MouseButtonEventArgs e)
    {
        App.FrameRecorder.SaveBulkRecordAsync();
    }

    private void MainWindow_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
    }

    private void MainWindow_OnPreviewKeyUp(object sender, KeyEventArgs e)
    {
    }

    /// <summary>
    /// Saving under a new name closes the competition, copies its file and loads the copy, so from
    /// then on the window works on the new file.
    /// </summary>
    private void SaveMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        var dlg = new SaveFileDialog
        {
            Filter = $"Competition files (*.idc) | *.idc",
            InitialDirectory = App.Helper.CompetitionsPath
        };

        if (dlg.ShowDialog() == true)
        {
            // The open competition is closed, copied to the new name, and the copy is loaded.
            var source = App.CompetitionDispatcher.Competition?.Filename;
            App.CompetitionDispatcher.Close();
            // The copy is skipped when the target is the source file itself, compared by full
            // path. Without a loaded competition nothing is copied and the chosen file is just
            // loaded.
            if (source is not null && Path.GetFullPath(source) != Path.GetFullPath(dlg.FileName))
            {
                File.Copy(source, dlg.FileName, true);
            }
            App.CompetitionDispatcher.Load(dlg.FileName);
        }
    }

    private void OpenMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Filter = "Competition files (*.idc) | *.idc",
            InitialDirectory = App.Helper.CompetitionsPath
        };

        if (dlg.ShowDialog() == true)
        {
            // The null-conditional calls let this run even if no splash screen was created.
            App.SplashScreen?.Show(Properties.Resources.LoadingCompetition);
            App.CompetitionDispatcher.Load(dlg.FileName);
            App.SplashScreen?.Hide();
        }
    }

    private void AboutMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        AboutWindow.Show(Properties.Resources.AboutText, this, true);
    }

    private void DocumentationMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        ProcessExtensions.StartProcess(App.Helper.DocumentsPath);
    }

    private async void LicenseMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        await App.ExtraState.CheckLicenseAndShowDialogAsync();
    }

    private void EditKeyboardBindingsMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        EditKeyboardBindingsWindow.Show(App.CommandBindings);
    }

    private void ForceUpdateMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        CheckUpdate();
    }

    private void CheckUpdate()
    {
        try
        {
            // Reuses the service from the automatic check if it already exists. Any exception is
            // swallowed here as well.
            _updateService ??= new SoftwareUpdateService(SoftwareUpdateServiceSettings.ForEvdaroAppService("YOUR_UPDATE_APP_ID"));
            if (_updateService.CheckForUpdatesAndShowDialog(SetUpdateServiceTheme, false) == true)
            {
                // A true dialog result shuts the whole application down.
                Application.Current.Shutdown();
            }
        }
        catch (Exception)
        {
        }
    }

    private void SearchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Any key clears the previous result text; only Enter starts a search.
        SearchResultTextBlock.Text = "";

        if (e.Key == Key.Enter)
        {
            SearchText(SearchTextBox.Text);
        }
    }

    private void SearchText(string text)
    {
        if (text.IsNullOrEmpty())
        {
            SearchResultTextBlock.Text = "";

            return;
        }

        // Input with ':', ',' or '.' is read as a time of day, for example "12:34:56.7". Anything
        // else, for example "123", is a bib.
        if (text.Contains(":") || text.Contains(",") || text.Contains("."))
        {
            SearchTimestamp(text);
        }
        else
        {
            SearchBib(text);
        }
    }

    private void SearchTimestamp(string time)
    {
        // The date comes from the latest recording, so a time entered after midnight still lands
        // on the competition's day. Today is used when there are no recordings.
        var today = App.CompetitionDispatcher.Competition.Recordings.MaxBy(m => m.TimestampToUse)?.TimestampToUse.Date ?? DateTime.Today.Date;

        var timestamp = today + evdaro.Competition.Time.ParseTimeOfDay(time).ToTimeSpan();

        App.CompetitionDispatcher.Competition.GotoTimestamp(timestamp);

        SearchTextBox.SelectAll();
    }

    private void SearchBib(string text)
    {
        var res = App.CompetitionDispatcher.Competition.GotoNextBib(text);

        // Item1 is a zero-based position and Item2 the number of hits, so Item1 = 2 and Item2 = 7
        // shows "3 of 7".
        SearchResultTextBlock.Text = res.Item2 <= 0 ? "no recordings" : $"{res.Item1 + 1} of {res.Item2}";

        // Selecting the text lets the next Enter step on to the next hit, and lets typing replace
        // the term.
        SearchTextBox.SelectAll();
    }

    public void FocusSearchBar()
    {
        SearchTextBox.Focus();
    }

    private void TransponderMappingMenu_OnClick(object sender, RoutedEventArgs e)
    {
        var dlg = new TransponderMappingWindow();

        dlg.Owner = this;

        dlg.ShowDialog();
    }

    public void ShowAddBibMarkerDialog(DateTime? time = null)
    {
        // Without an explicit time the selected timestamp is used; if neither is set, no dialog
        // opens.
        time ??= App.CompetitionDispatcher.Competition.SelectedTimestamp;

        if (!time.HasValue)
            return;

        // Holding left Shift moves the marker to the matching impulse marker nearest to the given
        // time.
        if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift))
        {
            // Picks the marker with the smallest absolute distance. For time 10:00:05 and markers
            // at 10:00:01 and 10:00:07, the one at 10:00:07 wins (2 s against 4 s).
            var start = App.CompetitionDispatcher.Competition.MatchingImpulseMarkers.MinBy(m => (time.Value - m.TimestampToUse).Duration())?.TimestampToUse;

            if (start.HasValue)
            {
                time = start;
            }
        }

        var dlg = new AddBibMarkerDialog(time.Value);

        dlg.ShowDialog();
    }

    private void SettingsCompetitionMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        var wnd = new SettingsWindow();

        wnd.ShowDialog();
    }

    private void CropSettingsMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        App.CompetitionDispatcher.Competition.Settings.ShowSettingsWindow();
    }

    private async void NewMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        // Services are reinitialized and the title updated only when the user confirms the new
        // configuration.
        if (App.Helper.PromptForNewConfig())
        {
            await InitializeServicesAsync();

            UpdateTitle();
        }
    }

    private async void OpenConfigurationMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        if (App.Helper.PromptForLoadConfig())
        {
            await InitializeServicesAsync();

            UpdateTitle();
        }
    }

    private void SaveConfigurationMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        if (App.Helper.PromptForSaveConfigAs())
        {
            UpdateTitle();
        }
    }

    private void ExitMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void ExportImagesMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        var wnd = new ExportImagesWindow();

        wnd.ShowDialog();
    }

    internal void HandleOpenWebsiteClick(object sender, RoutedEventArgs e)
    {
        "https://donate.example/".StartBrowser();
    }

    private void LiveTimingMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
    }

    private void SyncMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        new SyncUserControl { Width = 1000 }.ShowAsWindow("Time synchronization", true);
    }

    private void DockingManager_OnLoaded(object sender, RoutedEventArgs e)
    {
    }

    private void ResetLayoutMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        // Restores the layout from the default file in the documents folder.
        App.DockingManager.ResetDockingState(App.Helper.GetFilename(App.Helper.DocumentsPath, "DefaultDockingConfiguration.xml"));
    }

    private void RebuildComptetitionDatabaseMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        App.CompetitionDispatcher.Competition.RebuildDatabase();
    }

    private void SetRestartTimeMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
        // The prompt is prefilled with the currently scheduled time, if any, at seconds precision.
        var res = evdaro.Wpf.Dialogs.InputBox.ShowOkCancel("Restart time", "Enter restart time for recording:", App.FrameRecorder.AllowRecordingBeginsAt?.ToTimeOfDayString(Precision.Seconds) ?? "");

        // Null means the dialog was cancelled and nothing changes. An empty answer clears the
        // schedule, and any other text is parsed as a time of day and scheduled.
        if (res == null)
            return;

        if (StringExtensions.IsNullOrEmpty(res))
        {
            App.FrameRecorder.ResetScheduledAllowRecording();
        }
        else
        {
            App.FrameRecorder.ScheduleAllowRecordingAt(evdaro.Competition.Time.ParseTimeOfDay(res));
        }
    }
}
