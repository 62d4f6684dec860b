using System;
using System.Windows;
using System.Windows.Controls;
using evdaro.Extensions;
using evdaro.Communication.Timing.Alge;

namespace evdaro.Communication.AlgeTimyUsb.Wpf {
	/// <summary>
	/// Interaction logic for AlgeTimyUsbSettingsControl.xaml
	/// </summary>
	public partial class AlgeTimyUsbSettingsControl : UserControl {
		public AlgeTimyUsbSettingsControl() {
			InitializeComponent();
		}

		/// <summary>
		/// Both handlers must exist with these signatures because the XAML wires them by name. The
		/// programs show by their localized names (the enum's EnumDisplayTypeConverter); the settings
		/// arrive as DataContext after initialization.
		/// </summary>
		private void UserControl_Initialized(object? sender, EventArgs e) {
			ProgramComboBox.ItemsSource = Enum.GetValues<TimyUsbPrograms>();
			DataContextChanged += (_, _) => ProgramComboBox.SelectedItem = (DataContext as AlgeTimyUsbTimingSettings)?.Program;
		}

		private void ProgramComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e) {
			if (DataContext is AlgeTimyUsbTimingSettings settings && ProgramComboBox.SelectedItem is TimyUsbPrograms program)
				settings.Program = program;
		}
	}
}
