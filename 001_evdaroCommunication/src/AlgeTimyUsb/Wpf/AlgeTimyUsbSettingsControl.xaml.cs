using System;
using System.Windows;
using System.Windows.Controls;
using evdaro.Extensions;

namespace evdaro.Communication.AlgeTimyUsb.Wpf {
	/// <summary>
	/// Interaction logic for AlgeTimyUsbSettingsControl.xaml
	/// </summary>
	public partial class AlgeTimyUsbSettingsControl : UserControl {
		public AlgeTimyUsbSettingsControl() {
			InitializeComponent();
		}

		/// <summary>
		/// Both handlers must exist with these signatures because the XAML wires them by name.
		/// </summary>
		private void UserControl_Initialized(object? sender, EventArgs e) { }

		private void ProgramComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e) { }
	}
}
