/*
 * Docking view for the competition's measurement list: it adds, edits, re-measures, deletes and
 * imports measurements and sets which one is pending as NextMeasurement. App is fetched in
 * View_Initialized, and OnOpened then binds the grid and toolbars to it. The grid's column options
 * are loaded from a documents file when the view opens and saved back when it closes. Measurements
 * imported from Rawmotion get DateTime.MinValue as timestamp, which the import uses to find the
 * first unmeasured one.
 */
using evdaro.Competition;
using evdaro.Wpf.Application;
using evdaro.Wpf.Docking;
using evdaro.Wpf.Extensions;
using IDCamPro.Competition;
using IDCamPro.Communication;
using IDCamPro.Measurement.Windows;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static Syncfusion.UI.Xaml.Grid.SfDataGrid;

namespace IDCamPro.Views;

/// <summary>
/// Interaction logic for MeasurementsView.xaml
/// </summary>
public partial class MeasurementsView : UserControl, IDockingView
{
    App App;

    public MeasurementsView()
    {
        InitializeComponent();
    }

    public string Title => "Messungsliste";
    public ImageSource Icon => null;

    public void OnOpened()
    {
        DataContext = App.CompetitionDispatcher;
        Toolbar.DataContext = App;
        RawmotionToolbar.DataContext = App;
        // The Rawmotion toolbar is shown only in BrireRoCliffDiving mode and collapsed in any
        // other.
        RawmotionToolbar.Visibility = App.Helper.Config.Value.MeasurementMode == MeasurementModes.BrireRoCliffDiving ? Visibility.Visible : Visibility.Collapsed;
        MeasurementsDataGrid.DeserializeOptions(App.Helper.GetDocumentsFilename("MeasurementsDataGrid.xml"));
    }

    public void OnClosed()
    {
        MeasurementsDataGrid.SerializeOptions();
    }

    private void View_Initialized(object sender, EventArgs e)
    {
        App = Application.Current as App;
        // With MeasurementMode None the whole view is disabled.
        IsEnabled = App.Helper.Config.Value.MeasurementMode != MeasurementModes.None;
    }

    private void MeasurementStatisticsBtn_Click(object sender, RoutedEventArgs e)
    {
        new Windows.MeasurementEvaluationWindow
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = Application.Current.MainWindow,
        }.ShowDialog();
    }

    private void MeasurementImportBtn_Click(object sender, RoutedEventArgs e)
    {
        var contest = App.Rawmotion.GetContest();

        // Null when no Rawmotion database is enabled; there is then nothing to import.
        if (contest is null)
            return;

        // One measurement is added per dive of the configured run number. The athlete name becomes
        // the upper-cased last name, a comma and the first name, and a missing DiveDegree counts
        // as 0.
        foreach (var dive in App.Rawmotion.GetDives(App.Helper.Config.Value.RawmotionDatabases.RunNr))
        {
            var measurement = new MeasurementViewModel()
            {
                Timestamp = DateTime.MinValue,
                Details = new CliffDivingMeasurementDetailsViewModel()
                {
                    Event = contest.ContestName,
                    Gender = contest.ContestPartName,
                    Bib = dive.Participant.Bib.ToString(),
                    AthleteName = dive.Participant.Lastname.ToUpper() + ", " + dive.Participant.Firstname,
                    AthleteNation = dive.Participant.Nation,
                    Run = dive.Run,
                    StartPosition = dive.Startposition,
                    DiveHeight = contest.Height,
                    DiveCode = dive.DiveCode,
                    DiveName = dive.DiveName,
                    DiveDifficulty = dive.DiveDegree ?? 0,
                    DivePosition = dive.DivePosition,
                    DiveDirection = dive.DiveDirection,
                }
            };

            App.CompetitionDispatcher.Competition.AddMeasurement(measurement);
        }

        // Unless one is pending, the first dive not yet measured becomes the pending measurement;
        // each Shift-click measurement then passes on to the next one.
        App.CompetitionDispatcher.Competition.NextMeasurement ??= App.CompetitionDispatcher.Competition.Measurements.FirstOrDefault(m => m.TimestampToUse == DateTime.MinValue);
    }

    private void MeasurementsDataGrid_RecordDeleting(object sender, RecordDeletingEventArgs e)
    {
        // Any answer but OK cancels the grid's deletion, leaving the competition untouched; on OK
        // every selected item is also removed from the competition.
        if (MessageBox.Show("Möchtest Du wirklich die ausgewählte Messung löschen?", "Messung löschen", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
        {
            e.Cancel = true;
            return;
        }

        foreach (var item in ((List<object>)e.Items).Cast<MeasurementViewModel>())
            App.CompetitionDispatcher.Competition.RemoveMeasurement(item);
    }

    private void MeasurementNewBtn_Click(object sender, RoutedEventArgs e)
    {
        PrepareNewMeasurement();
    }

    internal void PrepareNewMeasurement()
    {
        // Only the Generic and BrireRoCliffDiving modes have a details type; any other mode yields
        // null and nothing is created.
        var details = App.Helper.Config.Value.MeasurementMode switch
        {
            MeasurementModes.Generic => (MeasurementDetailsViewModel)new BasicMeasurementDetailsViewModel(),
            MeasurementModes.BrireRoCliffDiving => new CliffDivingMeasurementDetailsViewModel(),
            _ => null,
        };

        if (details is null)
            return;

        var measurement = new MeasurementViewModel()
        {
            Timestamp = Clock.DateTimeNow,
            Details = details
        };

        if (App.Helper.Config.Value.MeasurementMode == MeasurementModes.BrireRoCliffDiving)
        {
            var contest = App.Rawmotion.GetContest();

            var dvDetails = measurement.Details as CliffDivingMeasurementDetailsViewModel;

            // Without a Rawmotion contest the cliff-diving fields fall back to 0 and empty
            // strings; the run number comes from the configuration in both cases.
            dvDetails.DiveHeight = contest?.Height ?? 0;
            dvDetails.Event = contest?.ContestName ?? "";
            dvDetails.Gender = contest?.ContestPartName ?? "";
            dvDetails.Run = App.Helper.Config.Value.RawmotionDatabases.RunNr;
        }

        // Cancelling the dialog discards the new measurement; once confirmed it is added and
        // becomes the pending NextMeasurement.
        if (new EditMeasurementWindow(measurement).ShowDialog() == false)
            return;

        App.CompetitionDispatcher.Competition.AddMeasurement(measurement);
        App.CompetitionDispatcher.Competition.NextMeasurement = measurement;
    }

    private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Clicking this text clears the pending measurement.
        App.CompetitionDispatcher.Competition.NextMeasurement = null;
    }

    private void MeasurementEditBtn_Click(object sender, RoutedEventArgs e)
    {
        var measurement = MeasurementsDataGrid.SelectedItem as MeasurementViewModel;

        if (measurement is null)
            return;

        // The dialog edits the grid's own instance, and UpdateMeasurement runs only when the
        // dialog is confirmed.
        if (new EditMeasurementWindow(measurement) { Owner = App.MainWindow }.ShowDialog() == false)
            return;

        App.CompetitionDispatcher.Competition.UpdateMeasurement(measurement);
    }

    private void MeasurementEditListBtn_Click(object sender, RoutedEventArgs e)
    {
        var measurement = MeasurementsDataGrid.SelectedItem as MeasurementViewModel;

        if (measurement is null)
            return;

        // The measuring window edits this mapped copy, so cancelling leaves the original as it
        // was; only on OK is the copy mapped back onto it.
        var mappedMeasurement = App.Mapper.Map<MeasurementViewModel>(measurement);

        // If no frame of the competition has the measurement's FrameId the click does nothing;
        // otherwise the frame's image is loaded before the window opens.
        mappedMeasurement.Frame = App.CompetitionDispatcher.Competition.Frames.FirstOrDefault(x => x.Id == measurement.FrameId);

        if (mappedMeasurement.Frame is null)
            return;

        mappedMeasurement.Frame.LoadImage();

        if (new PerformMeasurementWindow(mappedMeasurement).ShowDialog() == true)
        {
            App.Mapper.Map(mappedMeasurement, measurement);
            // The timestamp is the measured frame's, as for a measurement made by Shift-click.
            measurement.Timestamp = mappedMeasurement.Frame.TimestampToUse;

            App.CompetitionDispatcher.Competition.UpdateMeasurement(measurement);
        }
    }

    private void MeasurementSelectRecordingBtn_Click(object sender, RoutedEventArgs e)
    {
        var measurement = MeasurementsDataGrid.SelectedItem as MeasurementViewModel;

        if (measurement is null)
            return;

        // Hands the selected measurement's timestamp to the competition as its SelectedTimestamp.
        App.CompetitionDispatcher.Competition.SelectedTimestamp = measurement.Timestamp;
    }

    private void ColumnChooserBtn_Click(object sender, RoutedEventArgs e)
    {
        MeasurementsDataGrid.ShowColumnChooserWindow();
    }
}
