/*
 * Shows the images a reference produces for its OpenCV step, one window at a time, with a red
 * "Biggest" marker at the measurement point and a green "Center" marker at the center point. The
 * static Instance guards against a second window: Show creates and opens one only when none is
 * open, and Closing clears it and unsubscribes from the reference's image event.
 */
using evdaro.Wpf;
using evdaro.Wpf.Extensions;
using IDCamPro.Cameras;
using IDCamPro.Competition;
using IDCamPro.Measurement.UserControls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IDCamPro.Measurement.Windows;

/// <summary>
/// Interaction logic for OpenCVTest.xaml
/// </summary>
public partial class OpenCvWindow : Window
{
    private PointUserControl? _measurementPointUc;
    private PointUserControl? _centerPointUc;
    private readonly IReference _reference;

    /// <summary>
    /// Set both in Show and in the constructor; null means no window is open.
    /// </summary>
    internal static OpenCvWindow? Instance = null;

    /// <summary>
    /// Creates and shows the OpenCv window unless an instance is already open.
    /// </summary>
    public static void Show(IReference reference)
    {
        if (Instance != null)
        {
            return;
        }

        Instance = new OpenCvWindow(reference);

        Instance.Show();
    }

    private OpenCvWindow(IReference reference)
    {
        InitializeComponent();
        // Closing unsubscribes, so a closed window is neither kept nor updated by the reference.
        _reference = reference;
        reference.NewOpenCvImage += Reference_NewOpenCvImage;
        Instance = this;
    }

    private void OpenCvWindow_Closing(object sender, CancelEventArgs e)
    {
        Instance = null;
        _reference.NewOpenCvImage -= Reference_NewOpenCvImage;
    }

    private void Reference_NewOpenCvImage(object? sender, OpenCvTestEventArgs e)
    {
        OpenCvImage.Width = e.BitmapSource.Width;
        OpenCvImage.Height = e.BitmapSource.Height;

        OpenCvImage.Source = e.BitmapSource;

        // Markers from the previous image are taken off the canvas before the new pair is created
        // on it, so each image shows only its own two points.
        if (_measurementPointUc != null)
        {
            OpenCvTestCanvas.Children.Remove(_measurementPointUc);
        }

        if (_centerPointUc != null)
        {
            OpenCvTestCanvas.Children.Remove(_centerPointUc);
        }

        _measurementPointUc = new PointUserControl(OpenCvTestCanvas, e.MeasurementPoint, "Biggest", new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.Red));
        _centerPointUc = new PointUserControl(OpenCvTestCanvas, e.CenterPoint, "Center", new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.Green));
    }
}
