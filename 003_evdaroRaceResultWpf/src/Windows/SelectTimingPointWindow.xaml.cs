/*
 * Shows a modal list of timing points and stores the chosen point's name, not an id, in the
 * supplied settings. On load it preselects the point whose name matches the stored one, and the
 * select button or a double-click accepts. There is no search filter here; DialogResult tells the
 * caller whether the choice was committed.
 */
using evdaro.RaceResult.WebServer.Event;
using evdaro.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.RaceResult.Wpf.Windows
{
	/// <summary>
	/// Interaction logic for SelectTimingPointWindow.xaml
	/// </summary>
	public partial class SelectTimingPointWindow : Window
	{
		#region private readonly field(s)
		private readonly EventClient _eventClient;

		private List<TimingPointModel> _timingPoints;
		private readonly ITimingPointSettings _settings;
		#endregion

		#region public Property(s)
		public List<TimingPointModel> TimingPoints
		{
			get { return _timingPoints; }
			private set { _timingPoints = value; }
		}

		/// <summary>
		/// Exposed so markup bindings can reach the settings through the window once it is the
		/// DataContext.
		/// </summary>
		public ITimingPointSettings Settings
		{
			get { return _settings; }
		}
		#endregion

		#region ctor
		public SelectTimingPointWindow(EventClient eventClient,
			ITimingPointSettings settings,
			List<TimingPointModel> timingPoints)
		{
			this.SetTheme();
			this.Owner = Application.Current.MainWindow;

			this._eventClient = eventClient;
			this._settings = settings;

			this.TimingPoints = timingPoints;

			this.InitializeComponent();
		}
		#endregion

		#region event handling fields
		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.DataContext = this;

			// Names are compared ignoring case under the current culture, so a stored "finish"
			// selects "Finish".
			TimingPointsListBox.SelectedItem = TimingPoints.FirstOrDefault(x => x.Name.Equals(Settings.TimingPointName, StringComparison.CurrentCultureIgnoreCase));
		}

		private void TimingPointSelectButton_Click(object sender, RoutedEventArgs e)
		{
			// With nothing selected, TimingPointName becomes null.
			this.Settings.TimingPointName = (this.TimingPointsListBox.SelectedItem as TimingPointModel)?.Name;

			this.DialogResult = true;
			this.Close();
		}

		private void TimingPointCancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void TimingPointsListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The select handler ignores its arguments, so null sender and event args are fine
			// here.
			this.TimingPointSelectButton_Click(null, null);
		}
		#endregion
	}
}
