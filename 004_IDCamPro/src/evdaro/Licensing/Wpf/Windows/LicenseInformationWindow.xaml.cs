using System.Windows;

namespace evdaro.Licensing.Wpf.Windows;

/// <summary>
/// Shows a licence view model: state, licensee, validity, why a licence or an activation was refused,
/// the restrictions, and the licence file's details (XmlLicenseInfo.GetSummary).
/// </summary>
internal partial class LicenseInformationWindow : Window
{
    public LicenseInformationWindow(LicenseInformationViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
