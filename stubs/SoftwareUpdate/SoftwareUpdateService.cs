// Stand-in for the maker's software update service (not to be had), written from its caller
// (004_IDCamPro/src/MainWindow.xaml.cs). Only the members it uses exist; there is never an update.

using System.Windows;

namespace SoftwareUpdate;

/// <summary>Where the updates of an application are looked up.</summary>
public sealed class SoftwareUpdateServiceSettings
{
    public static SoftwareUpdateServiceSettings ForEvdaroAppService(string appId) => new();
}

/// <summary>Checks for updates of the application; this stand-in finds none.</summary>
public sealed class SoftwareUpdateService
{
    public SoftwareUpdateService(SoftwareUpdateServiceSettings settings)
    {
    }

    /// <summary>
    /// The check at start-up: silent when there is no update. True would mean that an update was
    /// accepted and the application should close; with no update it is false.
    /// </summary>
    public bool? AutomaticallyCheckForUpdatesAndShowDialog(Action<Window> windowCreated, bool includePrereleases) => false;

    /// <summary>
    /// The check the user asks for: tells that no update is available and returns false.
    /// </summary>
    public bool? CheckForUpdatesAndShowDialog(Action<Window> windowCreated, bool includePrereleases)
    {
        MessageBox.Show("No update is available.", "Software update", MessageBoxButton.OK, MessageBoxImage.Information);
        return false;
    }

    /// <summary>Closes the application's main window (on its own thread).</summary>
    public void CloseMainWindow() => Application.Current?.Dispatcher.Invoke(() => Application.Current.MainWindow?.Close());
}
