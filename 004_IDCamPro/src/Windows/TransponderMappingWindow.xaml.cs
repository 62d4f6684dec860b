/*
 * Window for choosing, creating, importing, exporting and checking the transponder mapping file
 * held by the application. Each change of file first saves the current mapping, then loads the
 * chosen file and records its name in the configuration; closing the window saves again. Import
 * and the race-service download both need a target file, so when none is set the user must pick
 * one first, and cancelling aborts the operation. The download runs off the UI thread, merges
 * mappings from two sources and reports totals and any conflicting keys.
 */
using evdaro.Extensions;
using evdaro.Wpf.Extensions;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.ComponentModel;

namespace IDCamPro.Windows;

public partial class TransponderMappingWindow : Window
{
    App app = null!;

    public TransponderMappingWindow()
    {
        this.SetTheme();
        InitializeComponent();
    }

    private void Window_Initialized(object? sender, EventArgs e)
    {
        app = (Application.Current as App)!;
        DataContext = app;
        // Only the remembered name is displayed here; nothing is loaded.
        FilenameTextBlock.Text = app.Helper.Config.Value.LastLoadedTransponderMappingFilename;
    }

    private void NewMappingButton_Click(object sender, RoutedEventArgs e)
    {
        var fileDialog = new Microsoft.Win32.SaveFileDialog();
        // A save dialog lets the user name a file that may not exist yet; SetFilename then loads
        // from that path.
        fileDialog.Filter = FileExtensions.XML;

        if (fileDialog.ShowDialog() == true)
        {
            SetFilename(fileDialog.FileName);
        }
    }

    private void LoadMappingButton_Click(object sender, RoutedEventArgs e)
    {
        var fileDialog = new Microsoft.Win32.OpenFileDialog();
        fileDialog.Filter = FileExtensions.XML;

        if (fileDialog.ShowDialog() == true)
        {
            SetFilename(fileDialog.FileName);
        }
    }

    private void SetFilename(string filename)
    {
        // Saving before loading writes pending edits to the previously loaded file; reversing the
        // order would lose them.
        app.TransponderMapping.Save();
        app.TransponderMapping.LoadFile(filename);
        // Stored in configuration so the window and later sessions show this file.
        app.Helper.Config.Value.LastLoadedTransponderMappingFilename = filename;
        FilenameTextBlock.Text = filename;
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        app.TransponderMapping.Save();
        // The mapping's own filename is recorded rather than the displayed text, which keeps the
        // configuration in step with the loaded file.
        app.Helper.Config.Value.LastLoadedTransponderMappingFilename = app.TransponderMapping.Filename;
    }

    private void ImportButton_Click(object sender, RoutedEventArgs e)
    {
        var fileDialog = new Microsoft.Win32.OpenFileDialog();
        fileDialog.Filter = FileExtensions.EXCEL;

        if (fileDialog.ShowDialog() == true)
        {
            SetFilenameToImport(fileDialog.FileName);
        }
    }

    private void SetFilenameToImport(string filename)
    {
        // Imported rows need a file to live in, so without one the user must choose a destination;
        // cancelling drops the import entirely.
        if (app.TransponderMapping.Filename.IsNullOrEmpty())
        {
            var fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.Filter = FileExtensions.XML;

            if (fileDialog.ShowDialog() != true)
            {
                return;
            }

            SetFilename(fileDialog.FileName);

            // SetFilename already saved the previous content; this second save writes the mapping
            // just loaded to the chosen path before the import changes it.
            app.TransponderMapping.Save();
        }

        app.TransponderMapping.ImportFile(filename);
    }

    private async void SpecificRaceMapping_Click(object sender, RoutedEventArgs e)
    {
        // When the race service is not connected, the click does nothing and shows no message.
        if (app.RaceResult.IsConnected)
        {
            if (app.TransponderMapping.Filename.IsNullOrEmpty())
            {
                var fileDialog = new Microsoft.Win32.SaveFileDialog();
                fileDialog.Filter = FileExtensions.XML;

                if (fileDialog.ShowDialog() != true)
                {
                    return;
                }

                SetFilename(fileDialog.FileName);

                app.TransponderMapping.Save();
            }

            // The download runs on a worker thread. The two callbacks disable the clicked button
            // while it runs and re-enable it afterwards, which prevents repeated clicks.
            await Task.Run(AddSpecificRaceMappingDatabases).RunAsync(() => (sender as Button)!.IsEnabled = false, () => (sender as Button)!.IsEnabled = true);

            async Task AddSpecificRaceMappingDatabases()
            {
                // A null client ends the work without showing any summary.
                var eventClient = await app.RaceResult.GetEventClientAsync(false);

                if (eventClient is not null)
                {
                    var totalRowsAffected = 0;
                    var totalRowsNotFound = 0;

                    // Competitor mappings are added before the dedicated mapping list, so both
                    // sources pass through AddMany in this order.
                    var transponderMappingsFromCompetitors = await eventClient.GetTransponderMappingsFromCompetitorsAsync();
                    (int rowsAffectedCompetitors, int rowsNotFoundCompetitors) = app.TransponderMapping.AddMany(transponderMappingsFromCompetitors);
                    // Counts from both sources are summed. For example, 10 added and 2 unmatched
                    // from competitors plus 5 and 1 from the mapping list are reported as 15 and
                    // 3.
                    totalRowsAffected += rowsAffectedCompetitors;
                    totalRowsNotFound += rowsNotFoundCompetitors;

                    var transponderMappingsFromTransponderMappings = await eventClient.GetTransponderMappingsAsync();
                    (int rowsAffectedTransponderMappings, int rowsNotFoundTransponderMappings) = app.TransponderMapping.AddMany(transponderMappingsFromTransponderMappings);
                    totalRowsAffected += rowsAffectedTransponderMappings;
                    totalRowsNotFound += rowsNotFoundTransponderMappings;

                    var summary = $"Aggiunte al database di mapping di IDCamPro {totalRowsAffected} mappature. Non è stato trovato un match in IDCamPro per {totalRowsNotFound} mappature.";
                    // Keys mapped to different bibs across both sources are listed as a warning; for
                    // example, a chip present in both lists with two different bibs appears once
                    // with both values.
                    var duplicateKeys = transponderMappingsFromCompetitors.Concat(transponderMappingsFromTransponderMappings).GroupBy(x => x.Key).Where(x => x.Select(y => y.Value).Distinct().Count() > 1).ToList();

                    // The warning text also includes the summary, so the counts appear in both
                    // branches.
                    if (duplicateKeys.Any())
                    {
                        MessageBox.Show($"{summary}\nAttenzione, ci sono chiavi (transponder) ripetute in RaceResult che hanno mappature differenti. Per le seguenti chiavi vale l'ultima mappatura:\n\n{string.Join("\n\n", duplicateKeys.Select(x => $"{x.Key}: {string.Join(", ", x.Select(y => y.Value))}"))}", "Avviso", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show(summary, "Mapping caricato", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }
    }

    private void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        app.TransponderMapping.ExportFile();
    }

    private void CheckButton_Click(object sender, RoutedEventArgs e)
    {
        // Each result group is listed as its key followed by the codes of its entries; an empty
        // result shows an information box instead.
        var results = app.TransponderMapping.GetDuplicatedBibsKeys();

        if (results.Any())
        {
            MessageBox.Show($"Ci sono mappature in cui più chiavi sono uguali ad uno stesso pettorale:\n{string.Join("\n\n", results.Select(x => $"{x.Key}: {string.Join(", ", x.Select(y => y.Code))}"))}", "Avviso", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        else
        {
            MessageBox.Show("Non ci sono duplicati", "Nessun errore", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
