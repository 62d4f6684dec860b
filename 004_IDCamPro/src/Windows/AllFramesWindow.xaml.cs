/*
 * Lists every frame of the current competition and shows the selected one in the image area. It
 * can write the selected frames, or all frames when none are selected, as JPEG files into the
 * configured export directory, and it can delete the selected frames. The app reference is set in
 * the Initialized handler before the Loaded handler fills the list. The frames collection is the
 * ListBox source, so deletions remove items from both the competition and this collection. Export
 * runs on a background task, pushes progress back through the dispatcher, and closes the window
 * when done.
 */
using evdaro.Extensions;
using evdaro.Wpf.Extensions;
using IDCamPro.Competition;
using Syncfusion.Data.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Forms = System.Windows.Forms;

namespace IDCamPro.Windows
{
    /// <summary>
    /// Interaction logic for AllFramesWindow.xaml
    /// </summary>
    public partial class AllFramesWindow : Window
    {
        App app;

        /// <summary>
        /// The ListBox's item source. Removing from it updates the visible list.
        /// </summary>
        ObservableCollection<FrameViewModel> frames;

        public AllFramesWindow()
        {
            this.SetTheme();

            InitializeComponent();
        }

        private void AllFramesWindow_Initialized(object sender, EventArgs e)
        {
            app = Application.Current as App;
            // Binds the window to the shared Config, the object that ExportImagesDirectory lives
            // on.
            DataContext = app.Helper.Config.Value;

            Owner = (Application.Current as App).MainWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadFrames();
        }

        private void LoadFrames()
        {
            frames = app.CompetitionDispatcher.Competition.Frames.ToObservableCollection();
            FramesListBox.ItemsSource = frames;
        }

        private void FramesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when nothing, or something other than a frame, is selected, for example
            // after a deletion clears the selection.
            if(FramesListBox.SelectedItem is not FrameViewModel frameToLoad)
            {
                return;
            }

            LoadFrame(frameToLoad);
        }

        private void LoadFrame(FrameViewModel frame)
        {
            frame.LoadImage();
            FrameImage.Source = frame.Image;
        }

        private async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // This local shadows the frames field. It holds the export set, not the ListBox
            // source.
            var frames = FramesListBox.SelectedItems.Cast<FrameViewModel>().ToList();

            // An empty selection means exporting every frame of the competition.
            if(!frames.Any())
            {
                frames = app.CompetitionDispatcher.Competition.Frames.ToList();
            }

            if(app.Helper.Config.Value.ExportImagesDirectory.IsNullOrEmpty())
            {
                // Reuses the folder handler with null arguments to ask for a directory.
                SelectFolderButton_Click(null, null);
            }

            // Checked again because the user may cancel the folder dialog, leaving the directory
            // empty; in that case nothing is exported.
            if(app.Helper.Config.Value.ExportImagesDirectory.IsNullOrEmpty())
            {
                return;
            }

            Progressbar.Minimum = 0;
            // The maximum equals the frame count, so the bar is full after the last file.
            Progressbar.Maximum = frames.Count;

            ProgressPanel.Visibility = Visibility.Visible;
            ButtonPanel.Visibility = Visibility.Collapsed;

            int framesSaved = 0;

            // File writes run off the UI thread so the window stays responsive. Each progress
            // update is marshalled back with Dispatcher.Invoke, because the progress bar belongs
            // to the UI thread.
            await Task.Run(() =>
            {
                var progress = 0;

                foreach(var frame in frames)
                {
                    // One file per frame, named for the frame's camera.
                    var imageData = frame.GetFramePayload();

                    // CameraIndex is zero-based, so camera index 0 gives a name ending in
                    // "_C1.jpg". The timestamp is kept to the millisecond.
                    var filename = $"{ frame.TimestampToUse:yyyy-MM-dd-HH-mm-ss-fff}_C{frame.CameraIndex + 1}.jpg";
                    filename = Path.Combine(app.Helper.Config.Value.ExportImagesDirectory, filename);

                    File.WriteAllBytes(filename, imageData.JpegBytes);
                    framesSaved++;

                    progress++;
                    Dispatcher.Invoke(() => Progressbar.Value = progress);
                }
            });

            MessageBox.Show($"{framesSaved} were exported successfully.");

            this.Close();
        }

        private void SelectFolderButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Forms.FolderBrowserDialog();

            if(dlg.ShowDialog() == Forms.DialogResult.OK)
            {
                app.Helper.Config.Value.ExportImagesDirectory = dlg.SelectedPath;
                // Config's property has no notifying setter, so the notification is raised here so
                // that bindings show the new folder.
                app.Helper.Config.Value.OnPropertyChanged(nameof(app.Helper.Config.Value.ExportImagesDirectory));
            }
        }
        
        private void DeleteFrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var toDelete = FramesListBox.SelectedItems.Cast<FrameViewModel>().ToList();

            // Removes the frames from the competition first, then from this window's list.
            app.CompetitionDispatcher.Competition.DeleteFrames(toDelete);

            foreach(var frame in toDelete)
            {
                this.frames.Remove(frame);
            }
        }
    }
}
