/*
 * Runs the dockable navigation panel, whose Syncfusion grids list bib markers, record markers,
 * recordings and measurements, plus grids that cross-list one kind inside another. When the
 * docking host opens the view, OnOpened binds it to the App instance and sets the grids' date and
 * time display patterns. After that, edits in the three main grids are written back through the
 * competition's Update methods. A selection in any grid copies that item's timestamp into the
 * competition's SelectedTimestamp. Buttons refresh, delete or rescan items through the same
 * app.CompetitionDispatcher.Competition, so most handlers depend on the App reference stored at
 * open time.
 */
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.ScrollAxis;
using System.Windows.Input;

using evdaro.Wpf.Docking;
using evdaro.Extensions;
using evdaro.Wpf.Extensions;

using IDCamPro;
using IDCamPro.Competition;
using IDCamPro.Cameras;
using IDCamPro.Exchange;
using IDCamPro.Windows;

namespace IDCamPro.Views
{
    /// <summary>
    /// Interaction logic for NavigationView.xaml.
    /// </summary>
    public partial class NavigationView : UserControl, IDockingView
    {
        #region properties
        /// <summary>
        /// Shared by the handlers below; the null-forgiving initializer only silences the nullable
        /// warning until the docking host supplies the real instance.
        /// </summary>
        private App app = null!;
        #endregion


        #region life-cycle
        public NavigationView()
        {
            InitializeComponent();
        }

        private void NavigationView_Initialized(object sender, EventArgs e)
        {
        }
        #endregion


        #region IDockingView interface
        /// <summary>
        /// Tab caption shown by the docking host, taken from the localized resources.
        /// </summary>
        public string Title => Properties.Resources._Navigation;

        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                return null!;
            }
        }

        public void OnOpened()
        {
            // The app instance is captured here rather than in the constructor, so every handler
            // that reads app relies on OnOpened having run first; an event raised before that would
            // dereference null.
            this.app = (Application.Current as App)!;
            this.DataContext = this.app;

            // For example, a DatePattern of "dd.MM.yyyy" and a TimePattern of "HH:mm:ss" give
            // "dd.MM.yyyy HH:mm:ss", so the first columns show both date and time.
            var pattern = this.app.DatePattern + " " + this.app.TimePattern;

            // Each grid listed here must have a GridDateTimeColumn as column 0; if it has another
            // column type, the cast yields null and setting CustomPattern throws.
            new SfDataGrid[] {
                this.BibMarkersDataGrid, 
                this.RecordingsDataGrid,
                this.RecordMarkersDataGrid,
                this.BibMarkersInRecordMarkersDataGrid,
                this.BibMarkersInRecordingsDataGrid,
                this.RecordMarkersInRecordingsDataGrid,
                this.MeasurementsDataGrid,
                this.EmptyRecordMarkersDataGrid

            }.ForEach(c => ((c.Columns[0] as GridDateTimeColumn)!).CustomPattern = pattern);

            ((RecordingsDataGrid.Columns[1] as GridDateTimeColumn)!).CustomPattern = app.TimePattern;
            ((RecordingsDataGrid.Columns[2] as GridDateTimeColumn)!).CustomPattern = app.TimePattern;
            // The measurements tab is hidden when MeasurementMode is Off and shown for any other
            // mode; this view reads the setting only here, when it is opened.
            MeasurementsTabItem.Visibility = app.Helper.Config.Value.MeasurementMode == MeasurementModes.Off ? Visibility.Collapsed : Visibility.Visible;
        }

        public void OnClosed()
        {
        }
        #endregion


        #region data grids
        private void OnBibMarkersDataGrid_CurrentCellEndEdit(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellEndEditEventArgs e)
        {
            // The edited row index is resolved to its bound item; rows that do not hold a
            // BibMarkerViewModel, such as header or empty rows, are ignored rather than sent to
            // the competition.
            if (SelectionHelper.GetRecordAtRowIndex(sender as SfDataGrid, e.RowColumnIndex.RowIndex) is BibMarkerViewModel bibMarker)
            {
                app.CompetitionDispatcher.Competition.UpdateBib(bibMarker);
            }
        }

        private void OnRecordMarkersDataGrid_CurrentCellEndEdit(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellEndEditEventArgs e)
        {
            // Same pattern as the bib grid: only a resolved RecordMarkerViewModel is pushed back
            // with UpdateRecord.
            if (SelectionHelper.GetRecordAtRowIndex(sender as SfDataGrid, e.RowColumnIndex.RowIndex) is RecordMarkerViewModel recordMarker)
            {
                app.CompetitionDispatcher.Competition.UpdateRecord(recordMarker);
            }
        }

        private void OnRecordingsDataGrid_CurrentCellEndEdit(object sender, Syncfusion.UI.Xaml.Grid.CurrentCellEndEditEventArgs e)
        {
            // Same pattern for recordings, which are pushed back with UpdateRecording.
            if (SelectionHelper.GetRecordAtRowIndex(sender as SfDataGrid, e.RowColumnIndex.RowIndex) is RecordingViewModel recording)
            {
                app.CompetitionDispatcher.Competition.UpdateRecording(recording);
            }
        }

        internal void ToggleShowNextRecordingMode()
        {
            // Works as a two-state switch: None becomes GotoNextFrameAndStop, and every other
            // mode, including any mode besides these two, becomes None.
            if (this.app.Helper.Config.Value.ShowNextRecordingMode == ShowNextRecordingModes.None)
            {
                this.app.Helper.Config.Value.ShowNextRecordingMode = ShowNextRecordingModes.GotoNextFrameAndStop;
            }
            else
            {
                this.app.Helper.Config.Value.ShowNextRecordingMode = ShowNextRecordingModes.None;
            }
        }

        /// <summary>
        /// Only the three main grids are scrolled; the cross-listing and measurement grids keep
        /// their scroll position.
        /// </summary>
        internal void ScrollAllSelectionsIntoView()
        {
            ScrollToSelectedItem(this.BibMarkersDataGrid);
            ScrollToSelectedItem(this.RecordMarkersDataGrid);
            ScrollToSelectedItem(this.RecordingsDataGrid);
        }

        private void ScrollToSelectedItem(SfDataGrid dataGrid)
        {
            object selectedItem = dataGrid.SelectedItem;
            if (selectedItem != null)
            {
                // Maps the item to its grid row index, which takes header rows into account; a
                // negative result means the item is not in the grid's current view, for example
                // because it is filtered out, so nothing is scrolled.
                int rowIndex = GridIndexResolver.ResolveToRowIndex(dataGrid, selectedItem);
                if (rowIndex >= 0)
                {
                    // Scrolls to the first data column of the row, so the row is brought into view
                    // from its start.
                    int columnIndex = GridIndexResolver.ResolveToStartColumnIndex(dataGrid);
                    dataGrid.ScrollInView(new RowColumnIndex(rowIndex, columnIndex));
                }
            }
        }

        private void BibMarkersDataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            // A cleared selection leaves SelectedItem null and the pattern fails, so
            // SelectedTimestamp keeps its last value instead of being reset.
            if ((sender as SfDataGrid)!.SelectedItem is BibMarkerViewModel item)
            {
                app.CompetitionDispatcher.Competition.SelectedTimestamp = item.Timestamp;
            }
        }

        private void RecordMarkersDataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if ((sender as SfDataGrid)!.SelectedItem is RecordMarkerViewModel item)
            {
                app.CompetitionDispatcher.Competition.SelectedTimestamp = item.Timestamp;
            }
        }

        /// <summary>
        /// The cross-listing grids write to the same SelectedTimestamp as the main grids, so
        /// whichever grid was selected most recently decides the shared timestamp.
        /// </summary>
        private void BibMarkersInRecordMarkersDataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if ((sender as SfDataGrid)!.SelectedItem is BibMarkerViewModel item)
            {
                app.CompetitionDispatcher.Competition.SelectedTimestamp = item.Timestamp;
            }
        }

        private void MeasurementsDataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if ((sender as SfDataGrid)!.SelectedItem is MeasurementViewModel item)
            {
                app.CompetitionDispatcher.Competition.SelectedTimestamp = item.Timestamp;
            }
        }

        private void RecordingsDataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if ((sender as SfDataGrid)!.SelectedItem is RecordingViewModel item)
            {
                app.CompetitionDispatcher.Competition.SelectedTimestamp = item.Timestamp;
            }
        }

        private void BibMarkersInRecordingsDataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if ((sender as SfDataGrid)!.SelectedItem is BibMarkerViewModel item)
            {
                app.CompetitionDispatcher.Competition.SelectedTimestamp = item.Timestamp;
            }
        }

        private void RecordMarkersInRecordingsDataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if ((sender as SfDataGrid)!.SelectedItem is RecordMarkerViewModel item)
            {
                app.CompetitionDispatcher.Competition.SelectedTimestamp = item.Timestamp;
            }
        }


        #endregion


        #region Warnings
        private async void OnRefreshWarningsButton_Click(object sender, RoutedEventArgs e)
        {
            // RunAsync wraps the refresh with the two helpers below. The button is disabled and
            // relabelled before the task runs, so the user cannot start a second refresh, and it
            // is re-enabled afterwards. The handler is async void because WPF click handlers must
            // return void.
            await this.app.CompetitionDispatcher.Competition.RefreshWarningsAsync()
                .RunAsync(
                    beforeAction: () => this.RefreshWarningsDisable()
                , afterAction: () => this.RefreshWarningsEnable());
        }
        private void RefreshWarningsDisable()
        {
            // The label is changed along with the enabled state, so the user can see a refresh is
            // in progress.
            RefreshWarningsTextBlock.Text = Properties.Resources.Refreshing_Warnings___;
            RefreshWarningsButton.IsEnabled = false;
        }

        private void RefreshWarningsEnable()
        {
            RefreshWarningsTextBlock.Text = Properties.Resources.Refresh_Warnings;
            RefreshWarningsButton.IsEnabled = true;
        }
        #endregion

        #region Show All frames
        private void OnShowAllFramesButton_Click(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog is modal, so this handler does not return until the all-frames window is
            // closed.
            var window = new AllFramesWindow();
            window.ShowDialog();
        }
        #endregion

        #region Refresh Buttons
        /// <summary>
        /// Refresh record markers.
        /// </summary>
        private void OnRefreshRecordMarkersButton_Click(object sender, RoutedEventArgs e)
        {
            // Refresh acts only on the single current SelectedItem, unlike the delete buttons,
            // which act on every selected row.
            if (this.RecordMarkersDataGrid.SelectedItem is RecordMarkerViewModel item)
            {
                item.Refresh();
            }
        }

        /// <summary>
        /// Refresh bib markers.
        /// </summary>
        private void OnBibMarkersRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.BibMarkersDataGrid.SelectedItem is BibMarkerViewModel item)
            {
                item.Refresh();
            }
        }

        /// <summary>
        /// Refresh recordings.
        /// </summary>
        private void OnRecordingsMarkersRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.RecordingsDataGrid.SelectedItem is RecordingViewModel item)
            {
                item.Refresh();
            }
        }
        #endregion

        #region Delete Buttons
        /// <summary>
        /// Delete Bib Markers.
        /// </summary>
        private void OnDeleteBibMarkersButton_Click(object sender, RoutedEventArgs e)
        {
            // OfType drops selected rows of any other type, and ToList copies them into a new
            // list, so the deletion works from a fixed snapshot even if SelectedItems changes as
            // rows disappear; an empty selection passes an empty list.
            var list = this.BibMarkersDataGrid.SelectedItems
                .OfType<BibMarkerViewModel>()!.ToList();

            this.app.CompetitionDispatcher.Competition.DeleteBibMarkers(list);
        }

        /// <summary>
        /// Delete Record Markers.
        /// </summary>
        private void OnDeleteRecordMarkersButton_Click(object sender, RoutedEventArgs e)
        {
            // Same snapshot pattern for record markers.
            var list = this.RecordMarkersDataGrid.SelectedItems
                .OfType<RecordMarkerViewModel>()!.ToList();

            this.app.CompetitionDispatcher.Competition.DeleteRecordMarkers(list);
        }

        /// <summary>
        /// Delete Recordings.
        /// </summary>
        private void OnDeleteRecordingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Same snapshot pattern for recordings.
            var list = this.RecordingsDataGrid.SelectedItems
                .OfType<RecordingViewModel>()!.ToList();

            this.app.CompetitionDispatcher.Competition.DeleteRecordings(list);
        }
        #endregion
    }
}
