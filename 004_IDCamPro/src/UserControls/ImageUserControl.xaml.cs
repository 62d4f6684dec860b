/*
 * Shows one frame's image in a pan-and-zoom panel and handles the user's actions on it. Changing
 * the DataContext stores the new frame and signals a background loop. That loop loads the image
 * under the frame's lock, hands it to the UI thread and unloads it again. A left click with left
 * Shift opens the measurement dialog for the clicked pixel, and the mouse wheel with Ctrl or Shift
 * steps between frames. Other handlers save the frame as JPEG or open the bib marker dialog.
 */
using IDCamPro;
using IDCamPro.Competition;
using IDCamPro.Exchange;
using IDCamPro.Measurement.Windows;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using AutoMapper;
using evdaro.Extensions;
using evdaro.Wpf.Extensions;
using IDCamPro.Windows;
using Microsoft.Win32;
using Wpf.Controls.PanAndZoom;

namespace IDCamPro.UserControls
{
    /// <summary>
    /// Interaction logic for ImageUserControl.xaml
    /// </summary>
    public partial class ImageUserControl : UserControl
    {
        App _app;
        FrameViewModel _frame;
        /// <summary>
        /// The event resets itself, so several DataContext changes before the loop wakes cost a
        /// single load, of the latest frame.
        /// </summary>
        AutoResetEvent _backgroundEvent = new AutoResetEvent(false);

        public ImageUserControl()
        {
            _app = App.Current as App;
            InitializeComponent();
        }
        /// <summary>
        /// Every call starts another loop thread; background threads do not keep the process alive.
        /// </summary>
        private void GetImageAsyncStart(object? sender, EventArgs e)
        {
            new Thread(GetImageAsync) { IsBackground = true }.Start();
        }
        private void GetImageAsync(object? state)
        {
            while (true)
            {
                // WaitOne has no timeout here, so the loop blocks until Image_DataContextChanged
                // signals.
                if (_backgroundEvent.WaitOne())
                {
                    var frame = _frame;
                    if (frame == null)
                        continue;

                    // Holding the frame's lock across load, display and unload keeps other holders
                    // of _thisLock from loading or unloading the image in between.
                    using (_ = frame._thisLock.EnterScope())
                    {
                        frame.LoadImage();

                        // Invoke blocks until the UI thread has taken frame.Image, so the unload
                        // below comes after it.
                        Dispatcher.Invoke(() => Image.Source = frame.Image);

                        frame.UnloadImage();
                    }
                }
            }
        }
        private void Image_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            // Only the left Shift key counts, and the click is ignored in Manual mode.
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                if (_app.Helper.Config.Value.MeasurementMode != MeasurementModes.Manual)
                    OnMeasurementClicked(sender as Image, e);
            }
        }

        void OnMeasurementClicked(Image image, MouseButtonEventArgs e)
        {
            if (DataContext is not FrameViewModel frame)
                return;

            var clickPoint = e.GetPosition(image);
            // Maps control coordinates to image pixels by the width ratio. A 1920-pixel image
            // shown 960 wide gives a ratio of 2, so a click at (100, 50) becomes (200, 100). The
            // same ratio is applied to Y, which holds only while the image keeps its aspect ratio.
            var ratio = ((System.Windows.Media.Imaging.BitmapSource)image.Source).PixelWidth / image.ActualWidth;
            clickPoint = new Point(clickPoint.X * ratio, clickPoint.Y * ratio);
            // Without a pending measurement a new one is made. The dialog edits a mapped copy, so
            // cancelling leaves the original untouched.
            var measurement = _app.CompetitionDispatcher.Competition.NextMeasurement ?? new MeasurementViewModel { Timestamp = frame.Timestamp };
            var mappedMeasurement = _app.Mapper.Map<MeasurementViewModel>(measurement);
            mappedMeasurement.CameraIndex = frame.CameraIndex;
            mappedMeasurement.FrameId = frame.Id;
            mappedMeasurement.Frame = frame;
            mappedMeasurement.Timestamp = frame.TimestampToUse;
            mappedMeasurement.ClickedPoint = clickPoint;
            // The image is loaded before the dialog opens and is not unloaded here.
            frame.LoadImage();
            var performMeasurementDialog = new PerformMeasurementWindow(mappedMeasurement);
            var success = performMeasurementDialog.ShowDialog();
            if (success == true)
            {
                // Map back the changes
                _app.Mapper.Map(mappedMeasurement, measurement);
                // A null Id means the measurement is not yet in the competition, so it is added
                // rather than updated.
                if (measurement.Id != null)
                    _app.CompetitionDispatcher.Competition.UpdateMeasurement(measurement);
                else
                    _app.CompetitionDispatcher.Competition.AddMeasurement(measurement);

                // The measurement is sent after it is stored, whether it was added or updated.
                _app.Exchange.SendMeasurement(measurement);
                // Advances to the next measurement with no timestamp yet (imports carry
                // DateTime.MinValue), or null if there is none.
                _app.CompetitionDispatcher.Competition.NextMeasurement = _app.CompetitionDispatcher.Competition.Measurements.NextOrNull(measurement, m => m.TimestampToUse == DateTime.MinValue);
            }
        }

        private void ResetZoom(object sender, RoutedEventArgs e)
        {
            PanZoomPanel.Uniform();
        }
        private void SaveAsClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is not FrameViewModel frame)
                return;

            SaveFileDialog sfd = new SaveFileDialog
            {
                Filter = "Jpeg files (*.jpg, *jpeg)|*.jpg;*.jpeg"
            };
            // The sortable timestamp has its colons replaced, because Windows file names can't
            // hold them, which gives a time part like HH_mm_ss. Camera index 0 becomes C1.
            sfd.FileName = $"{frame.TimestampToUse.ToString("s").Replace(":","_")}_C{frame.CameraIndex + 1}";


            if (sfd.ShowDialog() == true)
            {
                var framePayload = frame.GetFramePayload();

                framePayload.JpegBytes.Save(sfd.FileName);
            }
        }

        private void Image_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Drops the old frame's image before switching, so it is not kept while another frame
            // is shown.
            if (e.OldValue is FrameViewModel frame)
                frame.Image = null;
            _frame = e.NewValue as FrameViewModel;
            // Wakes the loader, which reads _frame, so _frame must be set first.
            _backgroundEvent.Set();
        }

        private void ImageUserControl_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Ctrl+wheel and Shift+wheel step one frame (the competition has no filter for selected
            // frames). Wheel up (positive delta) means next. Handled stops the zoom border from zooming.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                GotoNextFrame(next: e.Delta > 0, selectedFramesOnly: false);
                e.Handled = true;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                GotoNextFrame(next: e.Delta > 0, selectedFramesOnly: true);
                e.Handled = true;
            }
        }

        private void GotoNextFrame(bool next, bool selectedFramesOnly)
        {
            // Competition's second parameter is the 10-frame step, not a frame filter: both wheel
            // modes step one frame.
            _app.CompetitionDispatcher.Competition.GotoNextFrame(next);
        }
        /// <summary>
        /// Only elements bound to a frame open the dialog; without a MainWindow nothing happens.
        /// </summary>
        private void AddBibMarkerClick(object? sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe)
            {
                if (fe.DataContext is FrameViewModel)
                {
                    (_app.MainWindow as MainWindow)?.ShowAddBibMarkerDialog();
                }
            }

        }
    }
}
