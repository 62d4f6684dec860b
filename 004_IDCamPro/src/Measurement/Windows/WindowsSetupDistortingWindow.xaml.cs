/*
 * Calibrates lens distortion for one camera. It loads or creates that camera's distortion settings
 * in the current competition, wraps them in a calibration session and shows the camera's live
 * frames undistorted by it. Frames arrive on the camera's event and are throttled by the
 * FrameLoadInterval setting. They are handed through an AutoResetEvent to a background thread,
 * which grabs the image and applies it on the UI thread. Selecting chessboard images recalibrates
 * from them, and the settings are written back to the competition when the window closes.
 */
using evdaro.CameraCapture;
using evdaro.Extensions;
using evdaro.Wpf;
using evdaro.Wpf.Extensions;
using evdaro.Wpf.Settings;
using IDCamPro.Cameras;
using IDCamPro.Measurement.Distortion;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Wpf.Controls.PanAndZoom;

namespace IDCamPro.Measurement.Windows;

/// <summary>
/// Interaction logic for SetupDestortingWindow.xaml.
/// </summary>
public partial class SetupDestortingWindow : Window
{
    private int _cameraIndex;

    private App _app;

    private Camera _camera;

    private CalibrationSession _settingsVm;

    private DistortionEntity _settingsEntity;

    private evdaro.CameraCapture.CameraFrame _cameraFrame;

    /// <summary>
    /// Auto-reset, so several Sets before the worker waits collapse into one wake-up; the worker
    /// then reads only the newest frame and skips those in between.
    /// </summary>
    private AutoResetEvent _targetImageProcessEvent = new(false);

    /// <summary>
    /// MinValue lets the first frame pass the interval check.
    /// </summary>
    private DateTime _lastImageApplied = DateTime.MinValue;

    private volatile bool _paused;

    private volatile bool _closed;

    public SetupDestortingWindow(int cameraIndex)
    {
        _cameraIndex = cameraIndex;
        _app = (System.Windows.Application.Current as App)!;
        this.SetTheme();
        InitializeComponent();
    }

    private void Window_Initialized(object sender, EventArgs e)
    {
        new WindowPersistance(this, _app.Helper.Config.Value.SetupDistortionWindowPosition);

        _camera = _app.CameraDispatcher!.Cameras[_cameraIndex];
        _camera.Value.FrameReceived += Cameras_FrameReceived;

        if (_app.CompetitionDispatcher.Competition != null)
        {
            try
            {
                // Any exception from the lookup is treated like no match, so a new entity is
                // created and inserted.
                _settingsEntity = _app.CompetitionDispatcher.Competition._distortionCollection.FindOne(r => r.CameraIndex == _cameraIndex);
            }
            catch (Exception)
            {
            }

            if (_settingsEntity == null)
            {
                _settingsEntity = new()
                {
                    CameraIndex = _cameraIndex
                };

                _app.CompetitionDispatcher.Competition._distortionCollection.Insert(_settingsEntity);
            }
        }

        InfoTextBlock.Text = $"Distortion {_cameraIndex}";

        // Without a competition a default entity is used, stored nowhere.
        _settingsEntity ??= new() { CameraIndex = _cameraIndex };
        _settingsVm = new(_settingsEntity);
        DataContext = _settingsVm;
        // Background, so it does not keep the process alive; it loops until Window_Closing sets
        // _closed and signals the event.
        new Thread(DoProcessImages) { IsBackground = true }.Start();
        _settingsVm.LoadImages();
    }

    private void SetDistortion_Click(object sender, RoutedEventArgs e)
    {
        _settingsEntity.ShowSettingsWindow(null, true, this);
    }

    private void Btn_ContextMenu_ClickHandler(object sender, RoutedEventArgs e)
    {
        (sender as FrameworkElement)!.OpenContextMenu();
    }

    private void CtxmMeasurement_Click(object sender, RoutedEventArgs e)
    {
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        // Unsubscribing first stops new signals; setting _closed before Set lets the woken worker
        // return instead of processing another frame.
        _camera.Value.FrameReceived -= Cameras_FrameReceived;
        _closed = true;
        _targetImageProcessEvent.Set();
        _settingsVm.ReloadImages();
        // Settings are saved only on close, so calibration changes made in the window are kept
        // when it closes normally with a competition loaded.
        _app!.CompetitionDispatcher.Competition?._distortionCollection.Update(_settingsEntity);
    }

    private void SetTargetImages_Click(object sender, RoutedEventArgs e)
    {
        var saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "TargetMarker|*.settar"
        };
        if (saveFileDialog.ShowDialog() != true)
        {
            return;
        }

        DistortionEntity newTarget = _settingsEntity.DeepCopy();
        // The Id is cleared on a deep copy, so the written JSON carries no database id and the
        // live entity keeps its own.
        newTarget.Id = null;
        var json = System.Text.Json.JsonSerializer.Serialize(newTarget);
        File.WriteAllText(saveFileDialog.FileName, json);
    }

    private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.F5)
        {
            LiveModeCheckBox.IsChecked = !LiveModeCheckBox.IsChecked!.Value;
        }
    }

    private void DistortImage_Click(object sender, RoutedEventArgs e)
    {
        _settingsVm.LoadImages();
    }

    private void ButtonRedistort_Click(object sender, RoutedEventArgs e)
    {
        // With nothing selected, calibration uses every loaded image.
        var selectedImages = ImagesListBox.SelectedItems.Cast<ChessboardImage>().ToList();
        if (!selectedImages.Any())
        {
            selectedImages = _settingsVm.Images.ToList();
        }

        _settingsVm.Calibrate(selectedImages);
    }

    private void TargetImage_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Any change of selection recalibrates; the handler does not use the null sender and
        // arguments.
        ButtonRedistort_Click(null, null);
    }

    private void Cameras_FrameReceived(object? sender, FrameReceivedEventHandler e)
    {
        _cameraFrame = e.Frame;
        // With an interval of 0.5 seconds and a 30 fps camera, about two of every 30 frames signal
        // the worker, while the frame field is still updated for every frame.
        if (!_paused && DateTime.Now.Subtract(_lastImageApplied).TotalSeconds > _app.Helper.Settings.Value.FrameLoadInterval)
        {
            _lastImageApplied = DateTime.Now;
            _targetImageProcessEvent.Set();
        }
    }

    private void DoProcessImages(object? state)
    {
        while (true)
        {
            _targetImageProcessEvent.WaitOne();
            if (_closed)
            {
                return;
            }
            var bitmapImage = _cameraFrame.GetImage();
            // A frame with no image is skipped, and the worker waits for the next signal.
            if (bitmapImage == null)
            {
                continue;
            }
            // Invoke blocks the worker until the frame is shown, so at most one frame is processed
            // at a time.
            Dispatcher.Invoke(() => ApplyFrame(bitmapImage));
        }
    }

    private void ApplyFrame(BitmapSource image)
    {
        // The canvas takes the raw frame's pixel size before undistortion.
        ImageCanvas.Width = image.PixelWidth;
        ImageCanvas.Height = image.PixelHeight;
        image = _settingsVm.Undistort(image);
        LiveImage.Source = image;
    }

    private void LiveModeCheckBox_Checked(object sender, RoutedEventArgs e)
    {
        // Unchecked pauses the live preview on the last frame shown; checked resumes it.
        _paused = ((System.Windows.Controls.CheckBox)sender).IsChecked != true;
    }
}
