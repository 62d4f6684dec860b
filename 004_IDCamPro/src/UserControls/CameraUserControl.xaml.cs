/*
 * Shows the live picture of the camera given as DataContext, a wrapper whose Value is the capture
 * object. On each DataContext change it moves its FrameReceived and ConnectionStateChanged
 * subscriptions from the old camera to the new one and applies the new camera's connection state
 * at once. Incoming frames are throttled by FrameLoadInterval and then drawn on the UI thread,
 * either into a reused WriteableBitmap, as a decoded image, or not at all when a VisioForge
 * VideoView renders itself. A one-second timer, also run after each frame, uses the last frame
 * time to show a warning or restart the camera.
 */
using evdaro.CameraCapture;
using evdaro.CameraCapture.H264;
using evdaro.CameraCapture.Mjpeg;
using evdaro.CameraCapture.Webcam;
using evdaro.Communication;
using evdaro.Extensions;
using evdaro.Wpf.Extensions;
using IDCamPro.Cameras;
using IDCamPro.Measurement.Windows;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace IDCamPro.UserControls
{
    public partial class CameraUserControl : UserControl
    {
        /// <summary>
        /// Cached from Application.Current and used for Config, Settings, ExtraState and
        /// CameraDispatcher.
        /// </summary>
        private App app;
        /// <summary>
        /// Time the last frame was handed to the UI; null until the first, so the first frame is
        /// always drawn.
        /// </summary>
        private DateTime? lastFrameLoadTime;
        /// <summary>
        /// Time of the last frame of any kind, including throttled ones; while null the health
        /// check can neither warn nor restart.
        /// </summary>
        private DateTime? lastFrameReceivedTime;
        /// <summary>
        /// Keeps the warning panel from being set again on every tick and lets it be hidden once
        /// frames return.
        /// </summary>
        private bool isWarningShown;
        /// <summary>
        /// Reused while frames keep the same size, so WritePixels can refresh it in place.
        /// </summary>
        private WriteableBitmap previewBitmap;
        private Lock previewBitmapLock = new Lock();

        public CameraUserControl()
        {
            // Set before InitializeComponent because the Initialized event, whose handler reads
            // this.app, is raised during it.
            this.app = Application.Current as App;

            this.InitializeComponent();
        }

        // events

        private void CameraUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The previous camera's frames and state no longer reach this view.
            if (e.OldValue is Camera oldCamera)
            {
                // Without this the old camera would keep drawing into this view and holding a
                // reference to it.
                oldCamera.Value.FrameReceived -= this.Camera_FrameReceived;
                oldCamera.Value.ConnectionStateChanged -= this.Camera_ConnectionStateChanged;
            }

            // A camera removed from the dispatcher leaves its view without a camera.
            if (this.CurrentCamera == null) return;

            this.CurrentCamera.Value.FrameReceived += this.Camera_FrameReceived;
            this.CurrentCamera.Value.ConnectionStateChanged += this.Camera_ConnectionStateChanged;

            // A synthetic event with a null sender brings the panels in line with the new camera's
            // state without waiting for a change.
            this.Camera_ConnectionStateChanged(null, new CameraConnectionStateChangedEventArgs()
            {
                ConnectionState = this.CurrentCamera.Value.ConnectionState
            });

            // A camera that renders into its own VideoView is hosted in the panel, but only when
            // the panel has no child yet.
            if (this.CurrentCamera.Value is VisioForgeCameraCaptureBase visioForgeCameraCaptureBase && visioForgeCameraCaptureBase.VideoView != null && this.VideoViewPanel.Child == null)
            {
                this.VideoViewPanel.Child = visioForgeCameraCaptureBase.VideoView;
                this.VideoViewPanel.Visibility = Visibility.Visible;
            }
        }

        private void Camera_ConnectionStateChanged(object sender, CameraConnectionStateChangedEventArgs e)
        {
            // Invoke is needed because the event can come from a capture thread, and it blocks
            // that thread until the panels are updated.
            this.Dispatcher.Invoke(() =>
            {
                switch (e.ConnectionState)
                {
                    case ConnectionState.Disconnected:

                        this.DisconnectedPanel.Visibility = Visibility.Visible;
                        this.ConnectingPanel.Visibility = Visibility.Collapsed;

                        this.WarningPanel.Visibility = Visibility.Collapsed;

                        this.VideoViewPanel.Visibility = Visibility.Collapsed;

                        this.PreviewImage.Visibility = Visibility.Collapsed;

                        break;

                    case ConnectionState.Connecting:
                    {
                        this.DisconnectedPanel.Visibility = Visibility.Collapsed;
                        this.ConnectingPanel.Visibility = Visibility.Visible;

                        this.WarningPanel.Visibility = Visibility.Collapsed;

                        this.VideoViewPanel.Visibility = Visibility.Collapsed;

                        this.PreviewImage.Visibility = Visibility.Collapsed;

                        break;
                    }
                    // The warning panel is left as it is here; the health check shows and hides
                    // it.
                    case ConnectionState.Connected:
                    {
                        this.DisconnectedPanel.Visibility = Visibility.Collapsed;
                        this.ConnectingPanel.Visibility = Visibility.Collapsed;

                        this.VideoViewPanel.Visibility = Visibility.Visible;

                        this.PreviewImage.Visibility = Visibility.Visible;

                        // Serial numbers are assigned off the UI thread and not awaited, so the
                        // dispatcher call returns at once.
                        Task.Run(() => { this.app.CameraDispatcher.AssignSerialNumbers(); });
                        break;
                    }
                }
            });
        }

        private void CameraUserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void CameraUserControl_Initialized(object sender, EventArgs e)
        {
            // Both setup menu items are hidden when MeasurementMode is None; the distortion item
            // copies the measurement item's visibility.
            this.SetupMeasurementMenuItem.Visibility = this.app.Helper.Config.Value.MeasurementMode != MeasurementModes.None
                ? Visibility.Visible
                : Visibility.Collapsed;

            this.SetupDistortionMenuItem.Visibility = this.SetupMeasurementMenuItem.Visibility;

            var dispatcherTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1),
                IsEnabled = true,
            };
            dispatcherTimer.Tick += this.Timer_Tick;
            dispatcherTimer.Start();
        }

        private async void Timer_Tick(object sender, EventArgs e)
        {
            // Invoke with a Func<Task> returns that task, so the check runs on the UI thread even
            // when called from the frame thread and is awaited here.
            await this.Dispatcher.Invoke(this.CheckFrameHealthAsync);
        }

        private async Task CheckFrameHealthAsync()
        {
            // Only a connected camera is checked; other states leave the panels to the connection
            // handler.
            if (this.CurrentCamera?.Value is { ConnectionState: ConnectionState.Connected })
            {
                var now = DateTime.Now;

                // Subtracting from a null DateTime? gives null, so before the first frame both
                // checks below are skipped.
                var span = now - this.lastFrameReceivedTime;
                // Example: last frame 12 s ago, so the camera is restarted and the warning stays
                // as it was.
                if (span != null && span.Value.TotalSeconds >= 10)
                {
                    await this.CurrentCamera.Value.StartAsync();

                    return;
                }

                // Example: last frame 3 s ago, so the warning is shown once and later ticks return
                // early.
                if (span != null && span.Value.TotalSeconds >= 1)
                {
                    if (this.isWarningShown) return;

                    this.WarningPanel.Visibility = Visibility.Visible;
                    this.WarningTextBlock.Text = "Not receiving any image";

                    this.isWarningShown = true;

                    return;
                }

                // Frames are younger than a second again, so a shown warning is hidden.
                if (this.isWarningShown)
                {
                    this.WarningPanel.Visibility = Visibility.Collapsed;
                    this.isWarningShown = false;
                }
            }
        }

        private void Camera_FrameReceived(object sender, FrameReceivedEventHandler e)
        {
            // Recorded for every frame, even ones skipped below, so throttling never triggers the
            // warning.
            this.lastFrameReceivedTime = DateTime.Now;

            // Example: interval 2 and last load 1.5 s ago, so the frame is not drawn; an interval
            // of 0 draws every frame.
            if (this.lastFrameLoadTime == null || this.app.Helper.Settings.Value.FrameLoadInterval == 0 ||
                DateTime.Now.Subtract(this.lastFrameLoadTime.Value).TotalSeconds >= this.app.Helper.Settings.Value.FrameLoadInterval)
            {
                var frame = e.Frame;

                Dispatcher.Invoke(() =>
                {
                    var cam = this.CurrentCamera;
                    if (cam == null) return;

                    // A VideoView draws frames itself; only the panel is sized to the stream's
                    // aspect ratio, e.g. 1920x1080 in an 800-wide parent gives height 450.
                    if (cam.Value is VisioForgeCameraCaptureBase videoCapture)
                    {
                        if (videoCapture.VideoView != null)
                        {
                            if (videoCapture.StreamWidth > 0 && videoCapture.StreamHeight > 0)
                            {
                                this.VideoViewPanel.Width = (this.VideoViewPanel.Parent as FrameworkElement).ActualWidth;
                                this.VideoViewPanel.Height = (float)videoCapture.StreamHeight.Value / videoCapture.StreamWidth.Value *
                                                             this.VideoViewPanel.Width;
                            }

                            return;
                        }
                    }

                    if (frame is MemoryCameraFrame memoryFrame)
                    {
                        try
                        {
                            // The bitmap is recreated on the first frame or a size change; 24-bit
                            // frames use Bgr24 and all others Bgra32.
                            if (this.previewBitmap == null || this.previewBitmap.PixelWidth != frame.Width || this.previewBitmap.PixelHeight != frame.Height)
                            {
                                var dpi = VisualTreeHelper.GetDpi(this);

                                this.previewBitmap = new WriteableBitmap(memoryFrame.Width, memoryFrame.Height, dpi.PixelsPerInchX, dpi.PixelsPerInchY, memoryFrame.BitCount == 24
                                    ? PixelFormats.Bgr24
                                    : PixelFormats.Bgra32, null);

                                this.PreviewImage.Source = this.previewBitmap;
                            }

                            // The lock guards the copy into the shared bitmap.
                            lock (this.previewBitmapLock)
                            {
                                // The whole bitmap is overwritten from the frame buffer; any
                                // exception from creation or copying is swallowed and the frame is
                                // dropped.
                                this.previewBitmap.WritePixels(new Int32Rect(0, 0, this.previewBitmap.PixelWidth, this.previewBitmap.PixelHeight),
                                    memoryFrame.Data, memoryFrame.BufferSize, memoryFrame.Stride);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        return;
                    }

                    if (frame is ByteArrayCameraFrame byteArrayFrame)
                    {
                        // Byte-array frames are decoded into a new image source per drawn frame.
                        var image = byteArrayFrame.GetImage();

                        this.PreviewImage.Source = image;
                        
                        // The decompressed size is stored on the camera when its width or height
                        // differs from the frame's.
                        if (byteArrayFrame.Width != image.PixelWidth || byteArrayFrame.Height != image.PixelHeight)
                        {
                            if (cam?.Value != null)
                            {
                                cam.Value.DecompressedWidth = image.PixelWidth;
                                cam.Value.DecompressedHeight = image.PixelHeight;
                            }
                        }
                    }
                });

                // Set only after the synchronous Invoke returns, so the interval counts from when
                // drawing finished.
                this.lastFrameLoadTime = DateTime.Now;
            }

            // Running the check after every frame hides the warning without waiting for the next
            // tick.
            this.Timer_Tick(null, null);
        }

        private Camera CurrentCamera => this.DataContext as Camera;

        private void SetupMeasurementMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the camera set in GroupBox_MouseLeftButtonDown;
            // its index in the dispatcher list selects the camera in the setup window.
            var camera = (sender as FrameworkElement).DataContext as Camera;

            new SetupMeasurementWindow((Application.Current as App).CameraDispatcher.Cameras.IndexOf(camera)).ShowDialog();
        }

        private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var camera = (sender as FrameworkElement).DataContext as Camera;
            if (camera == null) return;

            // The settings action depends on the capture type; other types do nothing.
            if (camera.Value is WebcamCapture webcamCapture)
            {
                webcamCapture.OpenSettings();

                return;
            }

            if (camera.Value is MjpegCamera mjpegCamcorder)
            {
                mjpegCamcorder.OpenBrowser();

                return;
            }

            if (camera.Value is H264Camera h264Camcorder)
            {
                h264Camcorder.OpenBrowser();

                return;
            }
        }

        private async void StartMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var camera = (sender as FrameworkElement).DataContext as Camera;
            if (camera == null) return;

            // Starting is awaited so the handler finishes only after StartAsync completes.
            await camera.Value.StartAsync();
        }

        private void SetupDistortionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var camera = (sender as FrameworkElement).DataContext as Camera;

            new SetupDestortingWindow((Application.Current as App).CameraDispatcher.Cameras.IndexOf(camera)).ShowDialog();
        }

        private async void StartButton_Click(object sender, RoutedEventArgs e)
        {
            var camera = (sender as FrameworkElement).DataContext as Camera;
            if (camera == null) return;

            await camera.Value.StartAsync();
        }

        private async void DetectSerialNumberMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var camera = (sender as FrameworkElement).DataContext as Camera;
            if (camera == null) return;

            try
            {
                // A detected serial number is stored on the camera and persisted through
                // ExtraState; an empty result or any exception is reported in a message box.
                var serialnumber = await camera.Value.GetSerialnumberAsync();
                if (serialnumber.IsNotNullOrEmpty())
                {
                    camera.Value.Serialnumber = serialnumber;

                    await this.app.ExtraState.UpdateAsync();

                    MessageBox.Show("Serial number successfully detected" + ": " + serialnumber);

                    return;
                }

                MessageBox.Show("Serial number not detected!");
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void GroupBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as GroupBox).ContextMenu.DataContext = (sender as FrameworkElement).DataContext;
            (sender as GroupBox).OpenContextMenu();

            // Marking the event handled stops it routing further up after the menu opens.
            e.Handled = true;
        }
    }
}
