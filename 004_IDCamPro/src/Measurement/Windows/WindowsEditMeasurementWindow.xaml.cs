/*
 * Shows a measurement view model for editing in a dialog owned by the main window and titled with
 * its measurement string and timestamp; OK and Cancel close it with a true or false dialog result.
 */
using evdaro.Wpf.Extensions;
using IDCamPro.Competition;
using System.Windows;

namespace IDCamPro.Measurement.Windows;

/// <summary>
/// Interaction logic for EditMeasurementWindow.xaml
/// </summary>
public partial class EditMeasurementWindow : Window
{
    public EditMeasurementWindow(MeasurementViewModel viewModel)
    {
        this.SetTheme();
        this.InitializeComponent();
        Owner = System.Windows.Application.Current.MainWindow;
        DataContext = viewModel;
        Title = $"{viewModel.MeasurementString} - {viewModel.TimestampToUse}";
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
