/*
 * Runs one measurement for the camera named in the view model. On load it looks up that camera's
 * reference settings in the current competition, applies them to the measurement control and
 * listens for measurement changes. Each change is copied into the view model, and its X value in
 * meters is shown. Enter closes the window with a true dialog result and Escape with false, while
 * Export passes a chosen PNG path to the view model.
 */
using evdaro.Wpf.Extensions;
using evdaro.Wpf.Settings;
using IDCamPro.Cameras;
using IDCamPro.Competition;
using IDCamPro.Exchange;
using IDCamPro.Measurement.UserControls;
using LiteDB;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace IDCamPro.Measurement.Windows;

/// <summary>
/// Interaction logic for PerformMesurementWindow.xaml.
/// </summary>
public partial class PerformMeasurementWindow : Window
{
    private readonly App _app;

    private IReferenceSettings _cameraSettings = null!;

    private readonly MeasurementViewModel _measurementViewModel;

    public PerformMeasurementWindow(MeasurementViewModel measurementViewModel)
    {
        _app = (System.Windows.Application.Current as App)!;
        this.SetTheme();
        _measurementViewModel = measurementViewModel;
        InitializeComponent();
    }

    private void Window_Initialized(object sender, EventArgs e)
    {
    }

    private void MeasurementControl_MeasurementChanged(object? sender, MeasurementChangedEventArgs e)
    {
        // Shown with three decimals, so 12.3456 becomes "12.346".
        MeasurementTextBlock.Text = $"{e.Measurement.MeasurementXMeters:0.000}";

        _measurementViewModel.ClickedPoint = e.Measurement.ClickedPoint;
        _measurementViewModel.MeasurementString = e.Measurement.MeasurementValueString;
        _measurementViewModel.MeasurementMeters = e.Measurement.MeasurementValue;
        _measurementViewModel.MeasurementXMeters = e.Measurement.MeasurementXMeters;
        _measurementViewModel.MeasurementYMeters = e.Measurement.MeasurementYMeters;
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
    }

    /// <summary>
    /// A preview handler, so Enter and Escape are seen before the focused control handles them.
    /// </summary>
    private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            DialogResult = true;
            Close();
            return;
        }

        if (e.Key == Key.Escape)
        {
            DialogResult = false;
            Close();
            return;
        }
    }

    private void Export_Click(object sender, RoutedEventArgs e)
    {
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "PNG|*.png"
        };
        if (saveFileDialog.ShowDialog() != true)
        {
            return;
        }

        _measurementViewModel.Export(saveFileDialog.FileName);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        new WindowPersistance(this, _app.Helper.Config.Value.ProcessMeasurementWindowPosition);
        _cameraSettings = _app.CompetitionDispatcher.Competition!._cameraReferencesCollection.FindOne(r => r.CameraIndex == _measurementViewModel.CameraIndex);

        // Without a reference for this camera the measurement cannot be set up, so the window
        // reports it and closes with a false result before any data binding.
        if (_cameraSettings == null)
        {
            System.Windows.MessageBox.Show("Error. No Camera Reference found in the Settings.");
            DialogResult = false;
            Close();
            return;
        }

        DataContext = _measurementViewModel;

        MeasurementControl.ApplyReferenceSettings(_measurementViewModel, _cameraSettings);
        MeasurementControl.Reference.MeasurementChanged += MeasurementControl_MeasurementChanged;
        // Called after subscribing, so any MeasurementChanged it raises for the current point
        // already reaches the handler and fills the view model.
        MeasurementControl.Reference.OnMeasurementPointChanged();

        InfoTextBlock.Text = $"SpeedTrap {_measurementViewModel.CameraIndex} - {MeasurementControl.Reference.GetType().Name}";
    }
}
