/*
 * Shows the selected frame of one camera in its own window, titled with the one-based camera
 * number. On initialization it makes sure a saved position exists for this camera, applies it, and
 * binds the window to that camera's entry in the competition's SelectedFrames. A change handler
 * rebinds whenever that collection changes. Closing unsubscribes, and Escape closes the window,
 * while other key presses and releases are forwarded to the application's command bindings.
 */
using evdaro.Extensions;
using evdaro.Wpf.Extensions;
using evdaro.Wpf.Settings;
using IDCamPro.Localization;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace IDCamPro.Windows
{
    public partial class DetailsImageWindow : Window
    {
        /// <summary>
        /// Set in the Initialized handler, and used by every handler after it.
        /// </summary>
        App app;

        /// <summary>
        /// Zero-based. The title shows it plus one, and it indexes both DetailsWindowPositions and
        /// SelectedFrames.
        /// </summary>
        int cameraIndex;

        public DetailsImageWindow(int cameraIndex)
        {
            this.cameraIndex = cameraIndex;

            this.SetTheme();
            InitializeComponent();

            Title = Strings.DetailsImageWindowWithCamera.Format(cameraIndex + 1);
        }

        private void DetailsImageWindow_Initialized(object sender, EventArgs e)
        {
            app = System.Windows.Application.Current as App;

            // Initialize first time settings:
            while (app.Helper.Settings.Value.DetailsWindowPositions.Count < cameraIndex + 1)
            {
                app.Helper.Settings.Value.DetailsWindowPositions.Add(
                    new WindowPersistanceSettings { State = WindowState.Maximized, Height = 400, Width = 600 });
            }

            var settings = app.Helper.Settings.Value.DetailsWindowPositions.Skip(cameraIndex).First();
            this.AddWindowPersistance(settings);

            // Subscribes so the window follows selection changes. The Closing handler removes this
            // subscription.
            app.CompetitionDispatcher.Competition.SelectedFrames.CollectionChanged += SelectedFrames_CollectionChanged;
            DataContext = app.CompetitionDispatcher.Competition.SelectedFrames[cameraIndex];
        }

        private void SelectedFrames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rebinds on any change to the collection. FirstOrDefault yields a null DataContext
            // when the collection has fewer than cameraIndex + 1 entries.
            DataContext = app.CompetitionDispatcher.Competition.SelectedFrames.Skip(cameraIndex).FirstOrDefault();
        }

        private void DetailsImageWindow_Closing(object? sender, CancelEventArgs e)
        {
            var competition = app.CompetitionDispatcher.Competition;
            // With no competition, there is nothing to unsubscribe from.
            if (competition == null)
            {
                return;
            }

            competition.SelectedFrames.CollectionChanged -= SelectedFrames_CollectionChanged;
        }

        private void DetailsImageWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            else
            {
                // Keys other than Escape go to the application's command bindings. Key-ups take
                // the same route in the handler below, so each down has a matching up.
                app.CommandBindings.OnLocalKeyDown(e);
            }
        }

        private void DetailsImageWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            app.CommandBindings.OnLocalKeyUp(e);
        }
    }
}
