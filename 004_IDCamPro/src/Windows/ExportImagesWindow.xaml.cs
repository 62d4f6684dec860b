/*
 * Lets the user pick bib markers, preview the frame that matches each one, and write the matching
 * frames from every configured camera as JPEG files to a chosen folder. A frame matches when it is
 * the first one, in the competition's frame order, whose timestamp is at or after the marker's
 * timestamp plus the configured offset in seconds. The shared config object is the window's
 * DataContext, so bound controls edit it directly, and a change to the offset reruns the preview
 * lookup. Export runs on a background task, reports progress through the Dispatcher, then shows
 * how many files were written and closes.
 */
using evdaro.Extensions;
using evdaro.Wpf.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Forms = System.Windows.Forms;


namespace IDCamPro.Windows
{
    public partial class ExportImagesWindow : Window
    {
        App app;

        public ExportImagesWindow()
        {
            app = System.Windows.Application.Current as App;
            this.SetTheme();
            InitializeComponent();
        }

        private void OnInitialized(object sender, EventArgs e)
        {
            // Binding to the shared config means edits made in this window change the
            // application's settings directly.
            this.DataContext = app.Helper.Config.Value;
            this.Owner = (System.Windows.Application.Current as App).MainWindow;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The sender and event arguments are not used, so passing nulls is enough.
            LoadMarkers(null, null);
        }

        private void LoadMarkers(object sender, System.Windows.RoutedEventArgs e)
        {
            // ToList takes a snapshot, so the list box does not track later changes to the
            // competition's markers.
            var markers = app.CompetitionDispatcher.Competition.BibMarkers.ToList();
            EvaluationMarkersListBox.ItemsSource = markers;
        }

        private void OnEvaluationMarkersListBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var marker = EvaluationMarkersListBox.SelectedItem as IDCamPro.Competition.BibMarkerViewModel;
            if (marker == null) return;
            ShowMarkerFrame(marker);
        }

        private void ShowMarkerFrame(IDCamPro.Competition.BibMarkerViewModel marker)
        {
            var frame = FindFrameForMarker(marker);
            // Clears the preview so the previous marker's image does not stay on screen.
            if (frame == null)
            {
                FrameImage.Source = null;
                return;
            }
            frame.LoadImage();
            FrameImage.Source = frame.Image;
        }

        private IDCamPro.Competition.FrameViewModel? FindFrameForMarker(IDCamPro.Competition.BibMarkerViewModel marker, int cameraIndex = 0)
        {
            // Returns the first match in the collection's order, not the nearest one. For example,
            // a marker at 10:00:05 with an offset of -2 matches the first frame from that camera
            // stamped 10:00:03 or later.
            return app.CompetitionDispatcher.Competition.Frames.FirstOrDefault(e => e.TimestampToUse >= marker.TimestampToUse + TimeSpan.FromSeconds(app.Helper.Config.Value.ExportImagesTimeOffset) && e.CameraIndex == cameraIndex);
        }

        private async void ExportImages(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, every marker is exported.
            var markers = EvaluationMarkersListBox.SelectedItems.Cast<IDCamPro.Competition.BibMarkerViewModel>().ToList();
            if (!markers.Any())
            {
                markers = app.CompetitionDispatcher.Competition.BibMarkers.ToList();
            }

            if(app.Helper.Config.Value.ExportImagesDirectory.IsNullOrEmpty())
            {
                ChooseDirectory(null, null);
            }

            // Checked again because the user can cancel the folder dialog, leaving the directory
            // empty.
            if(app.Helper.Config.Value.ExportImagesDirectory.IsNullOrEmpty()) return;

            Progressbar.Minimum = 0;
            // The bar advances once per marker, not once per image written.
            Progressbar.Maximum = markers.Count;
            ProgressPanel.Visibility = Visibility.Visible;
            ButtonPanel.Visibility = Visibility.Collapsed;
            int exported = 0;
            // The loop runs off the UI thread, so controls may only be touched through
            // Dispatcher.Invoke.
            await Task.Run(() =>
            {
                int progress = 0;
                foreach (var marker in markers)
                {
                    for (int i = 0; i < app.Helper.Config.Value.Cameras.Count; i++)
                    {
                        var frame = FindFrameForMarker(marker, i);
                        if (frame != null)
                        {
                            var payload = frame.GetFramePayload();
                            // For example, bib 42 and camera index 0 give a name ending in
                            // "-BIB42-1.jpg", since the suffix counts cameras from one.
                            var filename = $"{marker.TimestampToUse:yyyyMMdd-HHmmss}-BIB{marker.Bib}-{(i + 1)}.jpg";
                            filename = Path.Combine(app.Helper.Config.Value.ExportImagesDirectory, filename);
                            File.WriteAllBytes(filename, payload.JpegBytes);
                            // Counts files written, not markers. Only this task changes the count,
                            // and it is read after the await.
                            exported++;
                        }
                    }
                    progress++;
                    // Invoke blocks the worker until the UI thread has updated the bar.
                    Dispatcher.Invoke(() =>
                    {
                        Progressbar.Value = progress;
                    });
                }
            });
            // After the await, execution is back on the UI thread, so showing a message box and
            // closing the window are allowed here.
            MessageBox.Show($"{exported} images saved.");
            Close();
        }

        private void OnOffsetChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Re-reads the offset from config, so the preview follows the value as it is edited.
            RefreshFrame();
        }

        private void RefreshFrame()
        {
            var marker = EvaluationMarkersListBox.SelectedItem as IDCamPro.Competition.BibMarkerViewModel;
            if (marker == null) return;
            ShowMarkerFrame(marker);
        }

        private void ChooseDirectory(object sender, RoutedEventArgs e)
        {
            var dlg = new Forms.FolderBrowserDialog();
           
            if (dlg.ShowDialog() == Forms.DialogResult.OK)
            {
                app.Helper.Config.Value.ExportImagesDirectory = dlg.SelectedPath;
                // The change notification is raised explicitly so that bound controls show the new
                // path.
                app.Helper.Config.Value.OnPropertyChanged("ExportImagesDirectory");
            }
        }
    }
}
