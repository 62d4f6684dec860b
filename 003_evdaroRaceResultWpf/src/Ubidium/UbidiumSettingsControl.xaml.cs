/*
 * Edits a RaceresultUbidiumTimingSettings object supplied as the DataContext. One button opens
 * that object's own settings window, and the other lets the user pick its hostname from a host
 * list dialog. Two flags, read when the control loads, decide whether the enabled check box and
 * the description fields are shown. Both button handlers do nothing when the DataContext is null
 * or of another type.
 */
using evdaro.Communication.Timing.Raceresult;
using evdaro.Wpf.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.RaceResult.Wpf.Ubidium
{
	/// <summary>
	/// Interaction logic for UbidiumSettingsControl.xaml
	/// </summary>
	public partial class UbidiumSettingsControl : UserControl
	{
		#region public flag Property(s)
		/// <summary>
		/// Defaults to true, so the enabled check box stays visible unless the host sets this to
		/// false before loading.
		/// </summary>
		public bool ShowEnabled
		{
			get; set;
		} = true;

		public bool ShowDescription
		{
			get; set;
		} = true;
		#endregion

		#region ctor
		public UbidiumSettingsControl()
		{
			this.InitializeComponent();
		}
		#endregion

		#region event handling fields
		private void Control_Initialized(object sender, EventArgs e)
		{
		}

		private void Control_Loaded(object sender, RoutedEventArgs e)
		{
			// ShowEnabled and ShowDescription take effect only at Loaded, so changing them after the
			// control has loaded does not hide or show their parts.
			IsEnabledCheckBox.Visibility = this.ShowEnabled ? Visibility.Visible : Visibility.Collapsed;
			DescriptionLabel.Visibility = DescriptionTextBox.Visibility = this.ShowDescription ? Visibility.Visible : Visibility.Collapsed;
		}

		private void HostnameSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			RaceresultUbidiumTimingSettings timingSettings = this.DataContext as RaceresultUbidiumTimingSettings;
			// A missing or differently typed DataContext makes the button a silent no-op instead
			// of throwing.
			if (timingSettings == null)
			{
				return;
			}

			var wnd = timingSettings.GetSettingsWindow(Localization.Strings.Settings, null);
			wnd.ShowDialog();
		}

		private void HostnameSelectButton_Click(object sender, RoutedEventArgs e)
		{
			RaceresultUbidiumTimingSettings timingSettings = this.DataContext as RaceresultUbidiumTimingSettings;
			if (timingSettings == null)
			{
				return;
			}

			// Seeds the dialog with the current hostname and hides the localhost entry; the chosen
			// host is read back from this same object afterwards.
			var settings = new evdaro.Wpf.Windows.HostnamesWindowSettings()
			{
				ShowLocalhost = false,

				SelectedHost = timingSettings.Hostname
			};
			// The dialog is owned by the nearest Window found above this control in the visual
			// tree.
			var result = evdaro.Wpf.Windows.HostnamesWindow.ShowDialog(settings, this.FindVisualParent<Window>());
			// ShowDialog returns a nullable bool, and only an explicit true commits, so cancelling
			// or closing leaves Hostname unchanged.
			if (result == true)
			{
				timingSettings.Hostname = settings.SelectedHost;
			}
		}
		#endregion
	}
}
