/*
 * Plots a competition's measurements as a scatter chart of X/Y positions, draws rings one axis
 * unit apart around the origin, and exports the data. Window_Initialized takes the app's
 * CompetitionDispatcher as DataContext, picks the points with both coordinates, sizes the axes and
 * schedules the rings. Selecting grid rows replaces the plotted points. The buttons write measured
 * entries to an Excel sheet, the chart to SVG or the printer, or each measurement to its own PNG,
 * all reading the competition through _App.
 */
using evdaro.Wpf.Extensions;
using IDCamPro.Competition;
using Syncfusion.UI.Xaml.Charts;
using Syncfusion.XlsIO;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace IDCamPro.Windows;

public partial class MeasurementEvaluationWindow
{
    #region fields

    /// <summary>
    /// Assigned in Window_Initialized; every handler below reads the competition through it.
    /// </summary>
    private App _App;

    #endregion

    #region constructor

    public MeasurementEvaluationWindow()
    {
        // Runs before InitializeComponent, so it takes effect before the XAML content is built.
        this.SetTheme();
        InitializeComponent();
    }

    #endregion
    #region event handlers

    private void Window_Initialized(object sender, EventArgs e)
    {
        _App = Application.Current as App;
        DataContext = _App.CompetitionDispatcher;

        // Only entries with both coordinates are plotted, so the chart never binds a null X or Y.
        List<MeasurementViewModel> measurements = _App.CompetitionDispatcher.Competition.Measurements.Where(m =>
                m.MeasurementXMeters != null &&
                m.MeasurementYMeters != null).ToList();

        ScatterSeries.ItemsSource = measurements;
        ScatterSeries.XBindingPath = "MeasurementXMeters";
        ScatterSeries.YBindingPath = "MeasurementYMeters";

        // Half-width is the largest absolute X plus a margin of 2; with X values -3 and 5 this is
        // max(3, 5) + 2 = 7. With no points, DefaultIfEmpty yields 0 and the result is 2.
        double horizontal = Math.Max(
            Math.Abs(measurements.Select(m => m.MeasurementXMeters ?? 0).DefaultIfEmpty().Min()),
            Math.Abs(measurements.Select(m => m.MeasurementXMeters ?? 0).DefaultIfEmpty().Max())) + 2;

        double vertical = Math.Max(
            Math.Abs(measurements.Select(m => m.MeasurementYMeters ?? 0).DefaultIfEmpty().Min()),
            Math.Abs(measurements.Select(m => m.MeasurementYMeters ?? 0).DefaultIfEmpty().Max())) + 2;

        // Both axes get the larger extent, so rings stay round; with X extent 7 and Y extent 6, X
        // spans -7..7 and Y spans -1..7.
        double axis = Math.Max(horizontal, vertical);
        vertical = axis;

        XAxis.Minimum = -1 * axis;
        XAxis.Maximum = axis;

        YAxis.Minimum = -1;
        YAxis.Maximum = vertical;

        // Waits one second off the UI thread, then adds the rings through Dispatcher.Invoke,
        // because the chart may only be changed on its own thread.
        Task.Run(() =>
        {
            Thread.Sleep(1000);

            Dispatcher.Invoke(() =>
            {
                // One ring per whole unit up to the longest distance plus one; a maximum of 3.4
                // gives radii 1 to 4. The maximum is recomputed on each pass of the condition.
                for (int i = 1; i <= measurements.Select(m => m.MeasurementMeters ?? 0).DefaultIfEmpty().Max()+1; i++)
                {
                    // Corners (-i, -i) and (i, i) in axis coordinates make a circle of radius i
                    // centred on the origin.
                    EllipseAnnotation ellipse = new EllipseAnnotation
                    {
                        Stroke = new SolidColorBrush(Colors.White),
                        StrokeThickness = 1,
                        Fill = null,
                        X1 = 0-i,
                        Y1 = 0-i,
                        X2 = i,
                        Y2 = i,
                        CoordinateUnit = CoordinateUnit.Axis
                    };

                    ChartControl.Annotations.Add(ellipse);
                }
            });
        });
    }

    private void DataGrid_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
    {
        // An empty selection clears the plot; axes and rings are not resized.
        var measurements = MeasurementsDataGrid.SelectedItems.OfType<MeasurementViewModel>().ToList();
        ScatterSeries.ItemsSource = measurements;
    }

    private void SaveToExcelButton_Click(object sender, RoutedEventArgs e)
    {
        Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "Excel Worksheet (*.xlsx) | *.xlsx"
        };

        if (dlg.ShowDialog() == true)
        {
            using ExcelEngine excelEngine = new();
            IWorkbook workbook = excelEngine.Excel.Workbooks.Create();
            IWorksheet sheet = workbook.Worksheets[0];

            // Row 1 holds headers; c is advanced after each write so columns fill left to right.
            int r = 1;
            int c = 1;

            sheet[r, c++].Value = "Timestamp";
            sheet[r, c++].Value2 = "Distanz";
            sheet[r, c++].Value2 = "X";
            sheet[r, c++].Value2 = "Y";
            sheet[r, c++].Value = "Startnummer";
            sheet[r, c++].Value = "Athlet";
            sheet[r, c++].Value = "Nation";

            // The extra header columns are added when any measurement has cliff-diving details;
            // rows add those columns whenever their own details are of that type.
            if (_App.CompetitionDispatcher.Competition.Measurements.Any(m => m.Details is CliffDivingMeasurementDetailsViewModel)) 
            {
                sheet[r, c++].Value = "Sparte";
                sheet[r, c++].Value = "Geschlecht";
                sheet[r, c++].Value = "Lauf";
                sheet[r, c++].Value = "Höhe";
                sheet[r, c++].Value = "Code";
                sheet[r, c++].Value = "Sprung";
                sheet[r, c++].Value = "Schwierigkeit";
                sheet[r, c++].Value = "Richtung";
                sheet[r, c++].Value = "Position";
            }

            // Data starts on row 2, and c is reset to column 1 for each row.
            r++;

            // Only measurements with a distance are written, unlike the chart, which needs X and Y
            // instead.
            foreach (MeasurementViewModel measurement in _App.CompetitionDispatcher.Competition.Measurements.Where(m => m.MeasurementMeters.HasValue))
            {
                c = 1;

                sheet[r, c++].Value = measurement.TimestampToUse.ToString();
                sheet[r, c++].Value2 = measurement.MeasurementMeters;
                sheet[r, c++].Value2 = measurement.MeasurementXMeters;
                sheet[r, c++].Value2 = measurement.MeasurementYMeters;
                sheet[r, c++].Value = measurement.Details?.Bib;
                sheet[r, c++].Value = measurement.Details?.AthleteName;
                sheet[r, c++].Value = measurement.Details?.AthleteNation;

                if (measurement.Details is CliffDivingMeasurementDetailsViewModel detailsViewModel)
                {
                    sheet[r, c++].Value = detailsViewModel.Event;
                    sheet[r, c++].Value = detailsViewModel.Gender;
                    sheet[r, c++].Value = detailsViewModel.Run.ToString();
                    sheet[r, c++].Value = detailsViewModel.DiveHeight.ToString();
                    sheet[r, c++].Value = detailsViewModel.DiveCode;
                    sheet[r, c++].Value = detailsViewModel.DiveName;
                    sheet[r, c++].Value = detailsViewModel.DiveDifficulty.ToString();
                    sheet[r, c++].Value = detailsViewModel.DiveDirection;
                    sheet[r, c++].Value = detailsViewModel.DivePosition;
                }

                r++;
            }

            workbook.SaveAs(dlg.FileName);
        }
    }

    private void SaveToImageButton_Click(object sender, RoutedEventArgs e)
    {
        Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "Svg Datei (*.svg) | *.svg"
        };

        if (dlg.ShowDialog() == true)
        {
            // The grid is collapsed only for the duration of the save and shown again right after.
            MeasurementsDataGrid.Visibility = Visibility.Collapsed;
            ChartControl?.Save(dlg.FileName);
            MeasurementsDataGrid.Visibility = Visibility.Visible;
        }
    }

    private void PrintButton_Click(object sender, RoutedEventArgs e)
    {
        // Prints the chart stretched in both directions.
        ChartControl?.Print(HorizontalAlignment.Stretch, VerticalAlignment.Stretch, new(1), false, true);
    }

    private void SaveAsFileButton_Click(object sender, RoutedEventArgs e)
    {
        System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new();

        if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            // ToList takes a snapshot of the measured entries before any export runs.
            foreach (MeasurementViewModel measurement in _App.CompetitionDispatcher.Competition.Measurements.Where(m =>
                m.MeasurementMeters.HasValue).ToList())
            {
                string directory = folderBrowserDialog.SelectedPath;
                // One PNG per measurement, named by its timestamp to the millisecond.
                string filename = Path.Combine(directory, $"{measurement.GetExportImageFilename()}.png");
                measurement.Export(filename);
            }
        }
    }
    #endregion
}
