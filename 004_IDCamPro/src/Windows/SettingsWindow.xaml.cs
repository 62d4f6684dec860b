/*
 * Provides a settings dialog that edits the application's shared configuration through a property
 * grid and adds or removes cameras and timing ports from button context menus. On initialization
 * it starts the NDI finder, binds to the App and subscribes to the timing dispatcher's passing and
 * impulse events so that incoming data is listed. On close it unsubscribes, serializes settings
 * and config, stops the finder and starts each camera still in the Disconnected state. Each add or
 * remove changes both the live dispatcher and the matching config list, so the two stay in step
 * until they are saved on close.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using evdaro.CameraCapture;
using evdaro.CameraCapture.Ndi;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Alge;
using evdaro.Communication.Timing.Fds;
using evdaro.Communication.Timing.Microgate;
using evdaro.Communication.Timing.Raceresult;
using evdaro.Communication.Timing.TagHeuer;
using evdaro.Extensions;
using evdaro.Wpf.Extensions;
using IDCamPro.Cameras;
using IDCamPro.Communication;
using Syncfusion.Windows.PropertyGrid;
using Syncfusion.Windows.Shared;

namespace IDCamPro.Windows;

/// <summary>
/// Interaction logic for SettingsWindow.xaml
/// </summary>
public partial class SettingsWindow
{
    private App App;

    public SettingsWindow()
    {
        this.SetTheme();

        // The owner is the current App's main window, assigned before the XAML is loaded.
        Owner = (Application.Current as App)!.MainWindow;
        InitializeComponent();
	}

    private async void OnInitialized(object? sender, EventArgs e)
    {
        App = Application.Current as App;

		// The finder runs only while this window is open; OnClosed stops it.
		NdiCapture.StartFinder();

		DataContext = this.App;

        PropertyGrid.ApplyDefaults();
        // The grid edits the live config object in place, and its changes reach disk only when
        // OnClosed serializes it.
        PropertyGrid.SelectedObject = this.App!.Helper.Config.Value;

        this.InitCameraMenu();
        this.InitTimingMenu();

		// Both handlers add items through Dispatcher.Invoke, so the list view is changed on the UI
		// thread even if an event is raised on another thread.
		this.App.TimingDispatcher.PassingReceived += this.OnTimingPassingReceived;
		this.App.TimingDispatcher.ImpulseReceived += this.OnTimingImpulseReceived;
	}

	private void OnTimingImpulseReceived(object? sender, ImpulseEventArgs e)
	{
        // Invoke blocks the raising thread until the item has been added.
        this.Dispatcher.Invoke(() =>
        {
			this.TimingPassingsListView.Items.Add(e);
		});
	}

	private void OnTimingPassingReceived(object? sender, PassingEventArgs e)
	{
        this.Dispatcher.Invoke(() =>
        {
			this.TimingPassingsListView.Items.Add(e);
		});
	}

    private async void OnClosed(object? sender, EventArgs e)
    {
		// Unsubscribing keeps the App-owned dispatcher from calling into this window after it has
		// closed.
		this.App!.TimingDispatcher.PassingReceived -= this.OnTimingPassingReceived;
		this.App!.TimingDispatcher.ImpulseReceived -= this.OnTimingImpulseReceived;

		this.App!.Helper.Settings.Serialize();
        this.App!.Helper.Config.Serialize();

		evdaro.CameraCapture.Ndi.NdiCapture.StopFinder();

		// Cameras that are not Disconnected are skipped, and the others are started one after
		// another by awaiting each in turn.
		foreach (var camera in this.App.CameraDispatcher.Cameras)
		{
			if(camera.Value.ConnectionState != evdaro.Communication.ConnectionState.Disconnected)
			{
				continue;
			}
            await camera.Value.StartAsync();
		}
    }

    private void InitCameraMenu()
    {
        AddCameraButton.ContextMenu = new ContextMenu();

        // Entries are sorted by type name, and each header is the localized name with "Capture"
        // removed.
        foreach (var type in ICameraCaptureSettings.VisibleCameraSettingsTypes.OrderBy(i => i.Name))
        {
			var menuItem = new MenuItem
            {
                Header = type.Name.Replace("Capture", "").ToLocalizedString(evdaro.CameraCapture.Localization.Strings.ResourceManager),
            };
            // Each handler captures its own loop variable, so every entry adds the type it was
            // built for.
            menuItem.Click += async (sender, args) => await this.AddCamera(type);

            AddCameraButton.ContextMenu.Items.Add(menuItem);
        }
    }

	private void InitTimingMenu()
	{
		AddTimingButton.ContextMenu = new ContextMenu();

        Type? lastType = null;
		foreach (var type in this.App!.SupportedTimingSettingsTypes.OrderBy(i => i.Name))
		{
			// A separator is inserted whenever a type's namespace differs from the previous
			// entry's, so sorted entries from one namespace appear as a group.
			if(lastType != null && lastType.Namespace != type.Namespace)
            {
				AddTimingButton.ContextMenu.Items.Add(new Separator());
			}

            var menuItem = new MenuItem
			{
				Header = evdaro.Localization.Strings.ResourceManager.GetStringOrPlaceholder(type.Name.Replace("TimingSettings", "")!),
			};
			menuItem.Click += (sender, args) => this.AddTiming(type);

			AddTimingButton.ContextMenu.Items.Add(menuItem);

			lastType = type;
		}
	}

	private void AddCamera_OnClick(object? sender, RoutedEventArgs e)
	{
		(sender as Button)!.OpenContextMenu();
	}

	private async void RemoveCamera_OnClick(object? sender, RoutedEventArgs e)
    {
        // The clicked element's DataContext is the camera row being removed.
        await this.RemoveCamera((sender as FrameworkElement)!.DataContext as Camera);
    }

    private async Task AddCamera(Type type)
    {
		// The description is the localized type name with "CameraSettings" removed, and the
		// capture settings come from the type's parameterless constructor.
		var settings = new CameraSettings
		{
			Description = type.Name.Replace("CameraSettings", "").ToLocalizedString(Localization.Strings.ResourceManager),
			Camera = (Activator.CreateInstance(type) as ICameraCaptureSettings)!
		};

        // The camera is registered with the dispatcher first and recorded in the config
        // afterwards.
        await this.App!.CameraDispatcher.AddCameraAsync(settings);

        this.App!.Helper.Config.Value.Cameras.Add(settings);
	}

    private async Task RemoveCamera(Camera? camera)
    {
		await this.App!.CameraDispatcher.RemoveCameraAsync(camera!);
		this.App!.Helper.Config.Value.Cameras.Remove(camera!.Settings);
	}

	private void AddTiming_OnClick(object? sender, RoutedEventArgs e)
	{
		(sender as Button)!.OpenContextMenu();
	}

    private void AddTiming(Type type)
    {
        var settings = new IDCamPro.Communication.TimingSettings
        {
            Timing = evdaro.Communication.Timing.TimingSettings.CreateTimingSettings(type)
        };

        // Default recording and bib channels are chosen by protocol family, and all three
        // Raceresult types share the decoder defaults; types that match no branch keep the values
        // of a new TimingSettings.
        if (settings.Timing is RaceresultDecoderTimingSettings or RaceresultRawDataExporterTimingSettings or RaceresultUbidiumTimingSettings)
        {
            settings.RecordingChannels = RaceresultDecoderTimingSettings.DefaultRecordingChannels;
            settings.BibChannels = RaceresultDecoderTimingSettings.DefaultBibChannels;
        }
        else if (settings.Timing is TagHeuerTHCOM08TimingSettings)
        {
            settings.RecordingChannels = TagHeuerTHCOM08TimingSettings.DefaultRecordingChannels;
            settings.BibChannels = TagHeuerTHCOM08TimingSettings.DefaultBibChannels;
        }
        else if (settings.Timing is AlgeTimyBackupTimingSettings or AlgeTimyPcTimerTimingSettings or AlgeTimyStopwatchTimingSettings or AlgeMt1TimingSettings)
        {
            settings.RecordingChannels = Alge.DefaultRecordingChannels;
            settings.BibChannels = Alge.DefaultBibChannels;
        }
        else if (settings.Timing is MicrogateRei2ProtocolTimingSettings)
        {
            settings.RecordingChannels = MicrogateRei2ProtocolTimingSettings.DefaultRecordingChannels;
            settings.BibChannels = MicrogateRei2ProtocolTimingSettings.DefaultBibChannels;
        }
        else if (settings.Timing is FdsProtocolTimingSettings)
        {
            settings.RecordingChannels = FdsProtocolTimingSettings.DefaultRecordingChannels;
            settings.BibChannels = FdsProtocolTimingSettings.DefaultBibChannels;
        }

        // The port wraps the new settings, is registered with the dispatcher and is then added to
        // the persisted config.
        var port = new IDCamPro.Communication.Timing(this.App!.TimingDispatcher, settings);
        this.App.TimingDispatcher.AddPort(port);
		this.App.Helper.Config.Value.TimingPorts.Add(settings);
	}

	private void RemoveTiming_OnClick(object? sender, RoutedEventArgs e)
	{
		// Clicks whose DataContext is not a timing port are ignored.
		if (((sender as FrameworkElement)!.DataContext is not IDCamPro.Communication.Timing timing))
		{
			return;
		}

		this.App!.TimingDispatcher.RemovePort(timing);
		this.App.Helper.Config.Value.TimingPorts.Remove(timing.Settings);
	}

    private void TimingAutoStart_OnLoaded(object? sender, RoutedEventArgs e)
    {
        // The auto-start control is shown only for ports whose SupportsFlanke is true and is
        // collapsed for all others.
        if (((sender as FrameworkElement)!.DataContext is not IDCamPro.Communication.Timing timing))
        {
            return;
        }

        (sender as FrameworkElement)!.Visibility = timing.Port.SupportsFlanke ? Visibility.Visible : Visibility.Collapsed;
    }

    private void CameraCheckBox_OnChecked(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The check skips frame-marker syncing for changes raised before the window has loaded.
        if (this.IsLoaded)
        {
            this.App!.CompetitionDispatcher.Competition!.SyncCameraFrameMarkers();
        }
    }
}
